/*
 * WPF view with an action button and a continue button bound to view-model commands. The whole
 * control's visibility tracks whether `ActionCommand` is executing. A theme is applied from
 * `ResourceService` when one is available.
 */
using System.Windows;
using ReactiveUI;
using Plugin.App.Wpf.ViewModels;
using Plugin.Sdk.Wpf.Converters;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Controls;
using Plugin.Sdk.Wpf.Services;
using Splat;

namespace Plugin.App.Wpf.Views
{
    public partial class NewPayActionView : UserControl, IViewFor<NewPayActionViewModel>
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel), typeof(NewPayActionViewModel), typeof(NewPayActionView));

        public NewPayActionView()
        {
            InitializeComponent();

            this.WhenActivated(disposable =>
            {
                // Follows `IsExecuting` of whichever `ActionCommand` the current view model holds,
                // resubscribing if `ViewModel` is replaced. `TrueToHiddenConverter` turns the flag
                // into the control's `Visibility`.
                this.WhenAnyObservable(x => x.ViewModel.ActionCommand.IsExecuting)
                    .BindTo(this, x => x.Visibility, null, new TrueToHiddenConverter()).DisposeWith(disposable);

                // `BindCommand` also ties each button's enabled state to the command's
                // `CanExecute`.
                this.BindCommand(ViewModel, x => x.ActionCommand, x => x.ActionButton).DisposeWith(disposable);
                this.BindCommand(ViewModel, x => x.ContinueCommand, x => x.ContinueButton).DisposeWith(disposable);
            });

            Locator.Current?.GetService<ResourceService>()?.SetTheme(this.Resources);
        }

        public NewPayActionViewModel ViewModel
        {
            get => (NewPayActionViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (NewPayActionViewModel)value;
        }
    }
}
