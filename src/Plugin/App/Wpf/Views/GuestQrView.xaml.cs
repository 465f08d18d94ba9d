/*
 * WPF view for the guest QR payment screen. On activation it binds the QR image and turns the view
 * model's `State` into a status caption and two overlay visibilities. QR generation starts when
 * the control loads. A theme is applied from `ResourceService` when one is available.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Plugin.App.Wpf.ViewModels.Configs;
using Plugin.Sdk.Wpf.Services;
using ReactiveUI;
using Splat;

namespace Plugin.App.Wpf.Views
{
    public partial class GuestQrView : UserControl, IViewFor<GuestQrViewModel>
    {
        /// <summary>
        /// Dependency property backing `ViewModel`, so the view model can be supplied through WPF
        /// binding.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel), typeof(GuestQrViewModel), typeof(GuestQrView));

        public GuestQrView()
        {
            InitializeComponent();

            // Every binding is disposed with `disposable` when the view deactivates.
            this.WhenActivated((disposable) =>
            {
                this.OneWayBind(ViewModel, x => x.QrCodeSource, x => x.QrCodeImage.Source).DisposeWith(disposable);
                // `Cancel` and `Paid` get their own captions; every other state falls back to the
                // waiting-for-payment caption.
                this.OneWayBind(ViewModel, x => x.State, x => x.StateTextBlock.Text, x =>
                {
                    switch (x)
                    {
                        case Enums.GuestQrViewState.Cancel: return "Отмена";
                        case Enums.GuestQrViewState.Paid: return "Оплачено";
                        default: return "Ожидание оплаты";
                    }
                }).DisposeWith(disposable);
                // The state can equal only one value, so at most one of the two overlays is
                // visible; while waiting, both are collapsed.
                this.OneWayBind(ViewModel, x => x.State, x => x.PaidBackgroundGrid.Visibility, x => x == Enums.GuestQrViewState.Paid
                    ? Visibility.Visible
                    : Visibility.Collapsed).DisposeWith(disposable);
                this.OneWayBind(ViewModel, x => x.State, x => x.CancelBackgroundGrid.Visibility, x => x == Enums.GuestQrViewState.Cancel
                    ? Visibility.Visible
                    : Visibility.Collapsed).DisposeWith(disposable);
            });

            // If there is no locator or no registered `ResourceService`, theming is skipped
            // without error.
            Locator.Current?.GetService<ResourceService>()?.SetTheme(this.Resources);
        }

        public GuestQrViewModel ViewModel
        {
            get => (GuestQrViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (GuestQrViewModel)value;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Starts QR generation without waiting for it. WPF can raise `Loaded` more than once,
            // and each time runs the command again.
            ViewModel.GenerateQrCodeCommand.Execute().ToTask().ConfigureAwait(false);
        }
    }
}
