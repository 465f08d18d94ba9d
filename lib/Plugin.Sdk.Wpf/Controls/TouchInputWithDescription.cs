/*
 * Shows a description above a read-only text box. A press on the box is consumed and opens the
 * host's keyboard, with the description as the title and the current text. A non-null answer
 * becomes Text, which binds two-way by default.
 */
using System.Windows;
using System.Windows.Controls;
using Resto.Front.Api.UI;

namespace Plugin.Sdk.Wpf.Controls
{
    /// <summary>
    ///     An input under its description; touching it opens the host's keyboard dialog.
    /// </summary>
    public class TouchInputWithDescription : UserControl
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string),
            typeof(TouchInputWithDescription), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (input, e) => ((TouchInputWithDescription)input)._input.Text = (string)e.NewValue));

        private readonly TextBlock _description = new TextBlock { Margin = new Thickness(0, 8, 0, 4) };
        /// <summary>
        /// Being read-only, the box changes only through the keyboard dialog or the Text property.
        /// </summary>
        private readonly TextBox _input = new TextBox { IsReadOnly = true, MinWidth = 320 };

        public TouchInputWithDescription()
        {
            Content = new StackPanel { Children = { _description, _input } };
            _input.PreviewMouseDown += (_, e) =>
            {
                // Marking the press as handled keeps it from reaching the text box.
                e.Handled = true;
                // When no ViewManager is set, nothing opens; a cancelled keyboard returns null. In
                // both cases Text keeps its value.
                var text = ViewManager?.ShowKeyboard(Description, Text);
                if (text != null)
                    Text = text;
            };
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public string Description
        {
            get => _description.Text;
            set => _description.Text = value;
        }

        public IViewManager ViewManager { get; set; }
    }
}
