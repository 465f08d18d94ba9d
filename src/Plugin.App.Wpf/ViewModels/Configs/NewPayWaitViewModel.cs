/*
 * Drives a payment waiting screen that shows an elapsed-time counter and polls a status delegate
 * in the background. Each PayStatus result becomes a status message, a completion or a close.
 * Automatic polling calls isComplete, while ForceCheckCommand calls isForceComplete once; either
 * one passes Paid to CompleteCommand, which stops polling, shows success and runs onComplete.
 * CancelCommand runs onCancel instead. Every ending path closes the view through the dispatcher
 * and then disposes _disposables, which stops both timers and the error logging. Delegates and
 * callbacks run on worker threads, and bound properties are set only inside Dispatcher.Invoke.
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
using Plugin.Sdk.Wpf.Controls;
using Plugin.Sdk.Wpf.ViewModels;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Serilog;

namespace Plugin.App.Wpf.ViewModels.Configs
{
    using Enums;

    public class NewPayWaitViewModel : ReactiveObject, IRoutableViewModel
    {
        /// <summary>
        /// Filled at the end of the constructor with the error subscriptions and both timers.
        /// Disposing it ends all timed activity.
        /// </summary>
        private readonly CompositeDisposable _disposables;
        private readonly ILogger _logger;
        /// <summary>
        /// Called on each poll. It returns Error, Cancelled, Paid or NotPaid, and each result leads
        /// to a different reaction in the polling switch.
        /// </summary>
        private readonly Func<PayStatus> _isComplete;
        private readonly Func<PayStatus> _isForceComplete;
        /// <summary>
        /// Both callbacks run on a worker thread just before the view closes. If either one throws,
        /// the exception is logged and the view still closes.
        /// </summary>
        private readonly Action _onCancel;
        private readonly Action _onComplete;
        /// <summary>
        /// Kept apart from _disposables so Complete can stop polling on its own while the elapsed
        /// timer keeps running until the view closes.
        /// </summary>
        private readonly IDisposable _polling;

        /// <summary>
        /// ForceCheck sets this to the time of the latest manual check, and CanForceCheck measures
        /// from it.
        /// </summary>
        [Reactive]
        public DateTime LastForce { get; set; }

        [Reactive]
        public string Title { get; set; }

        [Reactive]
        public string Description { get; set; }

        [Reactive]
        public string CancelButtonText { get; set; }

        [Reactive]
        public TimeSpan Timer { get; set; }

        [Reactive]
        public string StatusMessage { get; set; }

        [Reactive]
        public StatusPanelState StatusState { get; set; }

        [Reactive]
        public DrawingImage QrCodeSource { get; set; }

        /// <summary>
        /// Requires HostScreen to be an AppRouterScreen. Background code reaches the UI thread only
        /// through this dispatcher.
        /// </summary>
        public Dispatcher Dispatcher => (HostScreen as AppRouterScreen).View.Dispatcher;

        public NewPayWaitViewModel(ILogger logger, IScreen screen, string title, string description, string cancelButtonText, Func<PayStatus> isComplete, Func<PayStatus> isForceComplete, Action onCancel, Action onComplete)
        {
            _logger = logger;
            _isComplete = isComplete;
            _isForceComplete = isForceComplete;
            _onCancel = onCancel;
            _onComplete = onComplete;

            Title = title;
            Description = description;
            CancelButtonText = cancelButtonText;

            HostScreen = screen;
            CancelCommand = ReactiveCommand.CreateFromObservable(Cancel);
            CompleteCommand = ReactiveCommand.CreateFromObservable(Complete);
            ForceCheckCommand = ReactiveCommand.CreateFromObservable(ForceCheck);

            // Starts with the same text that ShowWaitingPaymentMessage sets, before any poll has
            // run.
            StatusMessage = "Ожидание оплаты";
            // Built in a local and assigned to the field only at the end. The polling callbacks
            // read the field, and it is set before the first poll fires 10 seconds later.
            var disposables = new CompositeDisposable();
            disposables.Add(CancelCommand.ThrownExceptions.Subscribe((ex) =>
            {
                _logger.Error(ex, ex.Message);
            }));

            disposables.Add(CompleteCommand.ThrownExceptions.Subscribe((ex) =>
            {
                _logger.Error(ex, ex.Message);
            }));


            disposables.Add(Observable.Timer(TimeSpan.FromSeconds(0), TimeSpan.FromSeconds(1),
                //  it needs for bind to current dispatcher
                RxApp.MainThreadScheduler).Subscribe((_) =>
            {
                // The tick at time zero already adds one second. Three seconds after opening, four
                // ticks have run, so Timer reads 4 seconds.
                Timer += TimeSpan.FromSeconds(1);
            }));

            //  every 5 second, ignored if error
            disposables.Add(_polling = Observable.Timer(TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(5),
                //  it needs for bind to current dispatcher
                RxApp.MainThreadScheduler).Subscribe((x) =>
            {
                // The status delegate may block on the network, so each poll runs on the task pool
                // rather than on the scheduler's UI thread.
                Task.Run(() =>
                {
                    try
                    {
                        var complete = _isComplete.Invoke();
                        switch (complete)
                        {
                            // On Error the screen stays open with the no-connection message, and
                            // the next tick tries again.
                            case PayStatus.Error:
                                Dispatcher.Invoke(() =>
                                {
                                    ShowNoConnectionMessage();
                                });
                                break;
                            case PayStatus.Cancelled:
                                Dispatcher.Invoke(() =>
                                {
                                    ShowCancelPaymentMessage();
                                });
                                // Keeps the cancelled message on screen for half a second before
                                // the close. onCancel is not invoked on this path.
                                Thread.Sleep(500);
                                Dispatcher.Invoke(() =>
                                {
                                    try
                                    {
                                        (HostScreen as AppRouterScreen).View.Close();
                                    }
                                    finally
                                    {
                                        _disposables.Dispose();
                                    }
                                });
                                break;
                            case PayStatus.Paid:
                                // Passes Paid to CompleteCommand, which stops polling first.
                                // RunAsync starts the execution without this worker waiting for
                                // it.
                                CompleteCommand.Execute().RunAsync(CancellationToken.None);
                                break;
                            // Resets the status to waiting, which replaces an earlier
                            // no-connection message.
                            case PayStatus.NotPaid:
                                Dispatcher.Invoke(() =>
                                {
                                    ShowWaitingPaymentMessage();
                                });
                                break;
                        }
                    }
                    catch (Exception e)
                    {
                        // An exception from the delegate or the dispatcher is logged and only this
                        // tick is lost; the timer keeps polling.
                        _logger.Error(e, e.Message);
                    }
                });
            }));


            _disposables = disposables;
        }

        public string UrlPathSegment { get; } = nameof(NewPayWaitViewModel);
        public IScreen HostScreen { get; }
        public ReactiveCommand<Unit, Unit> CancelCommand { get; }
        public ReactiveCommand<Unit, Unit> ForceCheckCommand { get; }
        public ReactiveCommand<Unit, Unit> CompleteCommand { get; }

        /// <summary>
        /// Shows the cancelled message, waits 300 ms, then calls onCancel on another worker and
        /// closes the view. Polling keeps running until the close disposes it.
        /// </summary>
        public IObservable<Unit> Cancel()
        {
            return Observable.StartAsync(() => Task.Factory.StartNew(() =>
            {
                Dispatcher.Invoke(() =>
                {
                    ShowCancelPaymentMessage();
                });
                Thread.Sleep(300);
                Task.Run(() =>
                {
                    try
                    {
                        _onCancel.Invoke();
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e, e.Message);
                    }
                    // The close happens only after onCancel has returned or thrown.
                    Dispatcher.Invoke(() =>
                    {
                        try
                        {
                            (HostScreen as AppRouterScreen).View.Close();
                        }
                        finally
                        {
                            _disposables.Dispose();
                        }
                    });
                });
            }), RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Runs when CompleteCommand executes. It follows the same close sequence as Cancel but
        /// with the success message, a 250 ms pause and onComplete.
        /// </summary>
        public IObservable<Unit> Complete()
        {
            //  paid: no more polling, so it can't complete again
            _polling.Dispose();
            return Observable.StartAsync(() => Task.Factory.StartNew(() =>
            {
                Dispatcher.Invoke(() =>
                {
                    ShowSuccessPaymentMessage();
                });
                Thread.Sleep(250);
                Task.Run(() =>
                {
                    try
                    {
                        _onComplete.Invoke();
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e, e.Message);
                    }
                    Dispatcher.Invoke(() =>
                    {
                        try
                        {
                            (HostScreen as AppRouterScreen).View.Close();
                        }
                        finally
                        {
                            _disposables.Dispose();
                        }
                    });
                });
            }), RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Makes one manual status check through isForceComplete and handles the result like
        /// polling does. The exception is NotPaid, which shows a "not yet paid" warning instead of
        /// the waiting text.
        /// </summary>
        public IObservable<Unit> ForceCheck()
        {
            return Observable.StartAsync(() => Task.Factory.StartNew(() =>
            {
                try
                {
                    Dispatcher.Invoke(() =>
                    {
                        // Set before the delegate call, so LastForce records the attempt even if
                        // the call throws.
                        LastForce = DateTime.Now;
                    });
                    var check = _isForceComplete.Invoke();
                    switch (check)
                    {
                        case PayStatus.Error:
                            Dispatcher.Invoke(() =>
                            {
                                ShowNoConnectionMessage();
                            });
                            break;
                        case PayStatus.Paid:
                            CompleteCommand.Execute().RunAsync(CancellationToken.None);
                            break;
                        case PayStatus.Cancelled:
                            Dispatcher.Invoke(() =>
                            {
                                ShowCancelPaymentMessage();
                            });
                            Thread.Sleep(500);
                            Dispatcher.Invoke(() =>
                            {
                                try
                                {
                                    (HostScreen as AppRouterScreen).View.Close();
                                }
                                finally
                                {
                                    _disposables.Dispose();
                                }
                            });
                            break;
                        case PayStatus.NotPaid:
                            Dispatcher.Invoke(() =>
                            {
                                ShowForceFailMessage();
                            });
                            break;
                    }
                }
                catch (Exception e)
                {
                    _logger.Error(e, e.Message);
                }
            }), RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Each Show method starts a task that sets the message and the panel state together
        /// through the dispatcher. Callers invoke these from inside Dispatcher.Invoke and ignore
        /// the returned observable, so the inner update runs after the caller's dispatcher call
        /// finishes.
        /// </summary>
        private IObservable<Unit> ShowForceFailMessage()
        {
            return Observable.StartAsync(() => Task.Factory.StartNew(() =>
            {
                Dispatcher.Invoke(() =>
                {
                    StatusMessage = "Оплата еще не произведена";
                    StatusState = StatusPanelState.Warning;
                });
            }), RxApp.MainThreadScheduler);
        }

        private IObservable<Unit> ShowNoConnectionMessage()
        {
            return Observable.StartAsync(() => Task.Factory.StartNew(() =>
            {
                Dispatcher.Invoke(() =>
                {
                    StatusMessage = "Плохое соединение с интернетом.\nНажмите “Проверить статус оплаты” или отмените операцию";
                    StatusState = StatusPanelState.Error;
                });
            }), RxApp.MainThreadScheduler);
        }

        private IObservable<Unit> ShowWaitingPaymentMessage()
        {
            return Observable.StartAsync(() => Task.Factory.StartNew(() =>
            {
                Dispatcher.Invoke(() =>
                {
                    StatusMessage = "Ожидание оплаты";
                    StatusState = StatusPanelState.Waiting;
                });
            }), RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Used by a user cancel and by Cancelled results from both polling and force checks.
        /// </summary>
        private IObservable<Unit> ShowCancelPaymentMessage()
        {
            return Observable.StartAsync(() => Task.Factory.StartNew(() =>
            {
                Dispatcher.Invoke(() =>
                {
                    StatusState = StatusPanelState.Error;
                    StatusMessage = "Операция отменена";
                });
            }), RxApp.MainThreadScheduler);
        }

        private IObservable<Unit> ShowSuccessPaymentMessage()
        {
            return Observable.StartAsync(() => Task.Factory.StartNew(() =>
            {
                Dispatcher.Invoke(() =>
                {
                    StatusMessage = "Операция успешно оплачена";
                    StatusState = StatusPanelState.Success;
                });
            }), RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Returns true once at least 10 seconds have passed since lastForce. A check 9 seconds ago
        /// gives false; one 10 or more seconds ago gives true.
        /// </summary>
        public bool CanForceCheck(DateTime lastForce)
        {
            return lastForce.AddSeconds(10) <= DateTime.Now;
        }
    }
}
