/*
 * WPF view for the payment waiting screen. On activation it binds the title, description,
 * cancel-button caption, countdown timer and status panel to the view model. It wires the cancel
 * and force-check buttons to their commands. A theme is applied from `ResourceService` when one is
 * available.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using Plugin.App.Wpf.ViewModels.Configs;
using Plugin.Sdk.Wpf.Services;
using Splat;

namespace Plugin.App.Wpf.Views
{
    public partial class NewPayWaitView : UserControl, IViewFor<NewPayWaitViewModel>
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel), typeof(NewPayWaitViewModel), typeof(NewPayWaitView));

        public NewPayWaitView()
        {
            InitializeComponent();

            this.WhenActivated((disposable) =>
            {
                this.OneWayBind(ViewModel, x => x.Title, x => x.TitleTextBlock.Text).DisposeWith(disposable);
                this.OneWayBind(ViewModel, x => x.Description, x => x.DescriptionTextBlock.Text).DisposeWith(disposable);
                this.OneWayBind(ViewModel, x => x.CancelButtonText, x => x.CancelButton.Content).DisposeWith(disposable);

                // The colon is escaped because custom `TimeSpan` formats require it. `mm` shows
                // only the minutes component, so 90 seconds shows "01:30" and 65 minutes shows
                // "05:00".
                this.OneWayBind(ViewModel, x => x.Timer, x => x.TimerTextBlock.Text, x => x.ToString(@"mm\:ss")).DisposeWith(disposable);

                this.OneWayBind(ViewModel, x => x.StatusMessage, x => x.StatePanel.Text).DisposeWith(disposable);
                this.OneWayBind(ViewModel, x => x.StatusState, x => x.StatePanel.State).DisposeWith(disposable);

                this.BindCommand(ViewModel, x => x.CancelCommand, x => x.CancelButton).DisposeWith(disposable);
                // Assigns the command straight to the button's `Command` property. The button
                // therefore follows a replaced `ForceCheckCommand` and still runs it on click
                // through WPF commanding.
                this.OneWayBind(ViewModel, x=> x.ForceCheckCommand, x => x.ForceCheckButton.Command).DisposeWith(disposable);
            });

            // If there is no locator or no registered `ResourceService`, theming is skipped
            // without error.
            Locator.Current?.GetService<ResourceService>()?.SetTheme(this.Resources);
        }

        public NewPayWaitViewModel ViewModel
        {
            get => (NewPayWaitViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (NewPayWaitViewModel)value;
        }
    }
}
