/*
 * Shows a wrapped, centred white message on a background coloured by its state. The Text and State
 * dependency properties have change callbacks that copy each new value into the inner TextBlock
 * and into Background, so a binding and a direct set change the look in the same way.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Plugin.Sdk.Wpf.Controls
{
    public enum StatusPanelState
    {
        Waiting,
        Warning,
        Error,
        Success
    }

    /// <summary>
    ///     A message whose colour tells its state.
    /// </summary>
    public class StatusPanel : Border
    {
        /// <summary>
        /// Indexed by the StatusPanelState value, so its order must match the enum: Waiting is
        /// SteelBlue, Warning DarkOrange, Error Firebrick and Success SeaGreen; a new state needs a
        /// brush here.
        /// </summary>
        private static readonly Brush[] StateBrushes = { Brushes.SteelBlue, Brushes.DarkOrange, Brushes.Firebrick, Brushes.SeaGreen };

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string),
            typeof(StatusPanel), new PropertyMetadata(null, (panel, e) => ((StatusPanel)panel)._text.Text = (string)e.NewValue));

        public static readonly DependencyProperty StateProperty = DependencyProperty.Register(nameof(State), typeof(StatusPanelState),
            typeof(StatusPanel), new PropertyMetadata(StatusPanelState.Waiting,
                (panel, e) => ((StatusPanel)panel).Background = StateBrushes[(int)e.NewValue]));

        private readonly TextBlock _text = new TextBlock
        {
            Foreground = Brushes.White, TextWrapping = TextWrapping.Wrap, TextAlignment = TextAlignment.Center, Margin = new Thickness(8)
        };

        public StatusPanel()
        {
            Child = _text;
            // The default Waiting value raises no change callback, so its colour is set here.
            Background = StateBrushes[(int)StatusPanelState.Waiting];
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public StatusPanelState State
        {
            get => (StatusPanelState)GetValue(StateProperty);
            set => SetValue(StateProperty, value);
        }
    }
}
