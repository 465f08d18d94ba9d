/*
 * Shows a prompt with two commands. One runs the injected action on a background task and then
 * closes the host window. The other closes the window without running anything. Failures from
 * either command are logged through subscriptions kept in _disposables, and both paths dispose
 * those subscriptions on the UI thread before closing.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using Plugin.Sdk.Wpf.ViewModels;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Resto.Front.Api.UI;
using Serilog;

namespace Plugin.App.Wpf.ViewModels;

public class NewPayActionViewModel : ReactiveObject, IRoutableViewModel
{
    /// <summary>
    /// Holds the ThrownExceptions log subscriptions. It is disposed just before the window closes,
    /// and after that command errors are no longer logged.
    /// </summary>
    private readonly CompositeDisposable _disposables;
    private readonly ILogger _logger;
    private readonly Action _action;

    public NewPayActionViewModel(
        ILogger logger,
        IScreen screen,
        Action action)
    {
        HostScreen = screen;
        _action = action;

        _logger = logger;
        ActionCommand = ReactiveCommand.CreateFromObservable(DoAction);
        ContinueCommand = ReactiveCommand.CreateFromObservable(Continue);
        
        var disposables = new CompositeDisposable();

        disposables.Add(ActionCommand.ThrownExceptions.Subscribe(ex =>
        {
            _logger.Error(ex, ex.Message);
        }));

        disposables.Add(ContinueCommand.ThrownExceptions.Subscribe(ex =>
        {
            _logger.Error(ex, ex.Message);
        }));

        _disposables = disposables;
    }

    [Reactive] public bool DarkMode { get; set; }

    [Reactive] public bool EnableSpeechTemplate { get; set; }

    /// <summary>
    /// Requires HostScreen to be an AppRouterScreen. Otherwise the cast yields null and reading
    /// View throws despite the null-forgiving operator.
    /// </summary>
    public Dispatcher Dispatcher => (HostScreen as AppRouterScreen)!.View.Dispatcher;

    public string UrlPathSegment => nameof(NewPayActionViewModel);

    public IScreen HostScreen { get; }
    
    public IViewManager ViewManager { get; }
    
    public ReactiveCommand<Unit, Unit> ActionCommand { get; }

    public ReactiveCommand<Unit, Unit> ContinueCommand { get; }
    
    public IObservable<Unit> DoAction() => Observable.StartAsync(() => Task.Factory.StartNew(() =>
    {
        try
        {
            _action.Invoke();
        }
        catch (Exception e)
        {
            _logger.Error(e, e.Message);
        }

        // Closing touches the view, which belongs to the UI thread, so it is marshalled through
        // Dispatcher.Invoke.
        Dispatcher.Invoke(() =>
        {
            _disposables.Dispose();
            (HostScreen as AppRouterScreen)!.View.Close();
        });
    }), RxApp.MainThreadScheduler);

    public IObservable<Unit> Continue() => Observable.StartAsync(() => Task.Factory.StartNew(() =>
    {
        // Runs the same closing sequence as DoAction but never invokes the action.
        Dispatcher.Invoke(() =>
        {
            _disposables.Dispose();
            (HostScreen as AppRouterScreen)!.View.Close();
        });
    }), RxApp.MainThreadScheduler);
}
