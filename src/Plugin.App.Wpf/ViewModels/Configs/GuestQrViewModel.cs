/*
 * Shows a QR code for a string fixed at construction, then shows a payment outcome on the same
 * view before closing it. GenerateQrCodeCommand encodes the string off the UI thread and sets the
 * image and the Wait state through the view's dispatcher. SetPaidStateCommand and
 * SetCancelStateCommand each set a final state, hold it for a few seconds and then close the view.
 * Closing also disposes the error-logging subscriptions, so command failures are no longer logged
 * after that.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Plugin.Sdk.Wpf;
using Plugin.Sdk.Wpf.ViewModels;
using QRCoder;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Serilog;

namespace Plugin.App.Wpf.ViewModels.Configs
{
    using Enums;
    
    public class GuestQrViewModel : ReactiveObject, IRoutableViewModel
    {

        /// <summary>
        /// Holds the three ThrownExceptions subscriptions and is disposed by SetStateAndClose once
        /// the view is closed.
        /// </summary>
        private readonly CompositeDisposable _disposables;
        private readonly ILogger _logger;
        private readonly string _qrCodeString;

        [Reactive] public DrawingImage QrCodeSource { get; set; }

        [Reactive] public GuestQrViewState State { get; set; }

        /// <summary>
        /// Requires HostScreen to be an AppRouterScreen. Worker threads use this dispatcher so that
        /// bound properties are only set on the view's UI thread.
        /// </summary>
        public Dispatcher Dispatcher => (HostScreen as AppRouterScreen).View.Dispatcher;
        
        public GuestQrViewModel(ILogger logger, IScreen screen,  string qrCodeString)
        {
            _qrCodeString = qrCodeString;
            _logger = logger;
            HostScreen = screen;

            // Each wrapped method starts its work on a task pool thread, so building the QR code
            // or waiting before the close never blocks the UI.
            GenerateQrCodeCommand = ReactiveCommand.CreateFromObservable(GenerateQrCode);
            SetPaidStateCommand = ReactiveCommand.CreateFromObservable(SetPaidState);
            SetCancelStateCommand = ReactiveCommand.CreateFromObservable(SetCancelState);
            _disposables = new CompositeDisposable
            {
                GenerateQrCodeCommand.ThrownExceptions.Subscribe((ex) =>
                {
                    _logger.Error(ex, ex.Message);
                }),
                SetPaidStateCommand.ThrownExceptions.Subscribe((ex) =>
                {
                    _logger.Error(ex, ex.Message);
                }),
                SetCancelStateCommand.ThrownExceptions.Subscribe((ex) =>
                {
                    _logger.Error(ex, ex.Message);
                }),
            };
        }

        public string UrlPathSegment { get; } = nameof(GuestQrViewModel);
        public IScreen HostScreen { get; }
        public ReactiveCommand<Unit, Unit> GenerateQrCodeCommand { get; }
        public ReactiveCommand<Unit, Unit> SetPaidStateCommand { get; }
        public ReactiveCommand<Unit, Unit> SetCancelStateCommand { get; }

        public IObservable<Unit> GenerateQrCode()
        {
            return Observable.StartAsync(() => Task.Factory.StartNew(() =>
            {
                var gen = new QRCodeGenerator();
                // L is the lowest QR error-correction level, which gives the least dense code for
                // a given string length.
                var qrcodeData = gen.CreateQrCode(_qrCodeString, QRCodeGenerator.ECCLevel.L);
                var xamlQrCode = new XamlQRCode(qrcodeData);
                Dispatcher.Invoke(() =>
                {
                    State = GuestQrViewState.Wait;
                    // 10 is the number of pixels per module. The dark colour is opaque black and
                    // the light colour is fully transparent, so the view's background shows
                    // through. false leaves out the quiet-zone border.
                    QrCodeSource = xamlQrCode.GetGraphic(10, "#FF000000", "#00FFFFFF", false);
                });
            }), RxApp.MainThreadScheduler);
            
        }

        public IObservable<Unit> SetPaidState()
        {
            return Observable.StartAsync(() => Task.Factory.StartNew(
                () => { SetStateAndClose(GuestQrViewState.Paid, TimeSpan.FromSeconds(5)); }),
                RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Works like SetPaidState but holds the Cancel state for 3 seconds instead of 5.
        /// </summary>
        public IObservable<Unit> SetCancelState()
        {
            return Observable.StartAsync(() => Task.Factory.StartNew(
                () => { SetStateAndClose(GuestQrViewState.Cancel, TimeSpan.FromSeconds(3)); }),
                RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Runs on a worker thread. The state is set through the dispatcher, and Thread.Sleep then
        /// blocks only this worker while the user sees the outcome. For example, SetPaidState shows
        /// Paid for 5 seconds before the view closes.
        /// </summary>
        private void SetStateAndClose(GuestQrViewState state, TimeSpan sleepBeforeClose)
        {
            Dispatcher.Invoke(() =>
            {
                State = state;
            });
            Thread.Sleep(sleepBeforeClose);
            Dispatcher.Invoke(() =>
            {
                try
                {
                    (HostScreen as AppRouterScreen).View.Close();
                }
                finally
                {
                    // Placed in finally so the subscriptions are released even if closing the view
                    // throws.
                    _disposables.Dispose();
                }
            });
        }
    }
}
