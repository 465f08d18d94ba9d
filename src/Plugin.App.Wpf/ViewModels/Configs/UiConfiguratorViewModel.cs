/*
 * Edits two interface settings, dark mode and speech templates, and saves them to the UI
 * configuration store. LoadConfigCommand reads the stored configuration on the main scheduler into
 * the two bound flags. SaveConfigCommand writes a new configuration built from those flags on a
 * thread-pool task, then closes the host window. CloseCommand closes the window without saving.
 * Both save and close first dispose the shared subscriptions that log command failures.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows.Threading;
using Clients.NewPay.Models;
using Clients.NewPay.Pos;
using Plugin.App.Models;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf;
using Plugin.Sdk.Wpf.Interfaces;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Resto.Front.Api.UI;
using Serilog;
using Splat;
using System.Windows;

namespace Plugin.App.Wpf.ViewModels.Configs
{
    public class UiConfiguratorViewModel: ReactiveObject, IRoutableViewModel, IEnableLogger
    {
        #region Private Fields

        /// <summary>
        /// Holds the three ThrownExceptions logging subscriptions. It is disposed by both
        /// SaveConfig and Close before the window closes.
        /// </summary>
        private readonly CompositeDisposable _disposables;
        private readonly ILogger _logger;
        private readonly BaseConfigurationService<UiConfig> _configurationService;
        private readonly IDialogService _dialogService;
        private UiConfig _config;

        #endregion

        #region Public Properties

        [Reactive]
        public bool DarkMode { get; set; }
        
        [Reactive]
        public bool EnableSpeechTemplate { get; set; }

        #endregion

        #region IRoutableViewModel
        /// <summary>
        /// The host screen must be an AppRouterScreen with a view, or reading this throws.
        /// </summary>
        public Dispatcher Dispatcher => (HostScreen as Sdk.Wpf.ViewModels.AppRouterScreen).View.Dispatcher;
        
        public string UrlPathSegment { get; } = nameof(UiConfiguratorViewModel);
        
        public IScreen HostScreen { get; }
        
        public IViewManager ViewManager { get; }
        
        #endregion

        #region Commands

        public ReactiveCommand<Unit, Unit> LoadConfigCommand { get; }
        public ReactiveCommand<Unit, Unit> SaveConfigCommand { get; }
        public ReactiveCommand<Unit, Unit> CloseCommand { get; }
        
        #endregion

        #region Constructor
        public UiConfiguratorViewModel(ILogger logger, BaseConfigurationService<UiConfig> configurationService,
            IDialogService dialogService,
            IScreen screen, IViewManager viewManager)
        {
            HostScreen = screen;
            _configurationService = configurationService;
            _dialogService = dialogService;
            ViewManager = viewManager;
            _logger = logger;
            
            LoadConfigCommand = ReactiveCommand.CreateFromObservable(LoadConfig);
            // No can-execute observable is given, so saving is always enabled, even before
            // LoadConfig has run.
            SaveConfigCommand = ReactiveCommand.CreateFromObservable(SaveConfig);
            CloseCommand = ReactiveCommand.CreateFromObservable(Close);

            var disposables = new CompositeDisposable();
            LoadConfigCommand.ThrownExceptions
                .Subscribe(ex =>
                {
                    _logger.Error(ex, ex.Message);
                })
                .DisposeWith(disposables);
            
            SaveConfigCommand.ThrownExceptions
                .Subscribe(ex =>
                {
                    _logger.Error(ex, ex.Message);
                })
                .DisposeWith(disposables);
            
            CloseCommand.ThrownExceptions
                .Subscribe(ex =>
                {
                    _logger.Error(ex, ex.Message);
                })
                .DisposeWith(disposables);

            _disposables = disposables;
        }

        #endregion

        #region Public Methods

        public IObservable<Unit> LoadConfig()
        {
            return Observable
                .Start(  () =>
                {
                    // The stored values replace whatever the toggles held. Running this again
                    // discards unsaved edits.
                    _config = _configurationService.Load();
                    DarkMode = _config.DarkMode;
                    EnableSpeechTemplate = _config.EnableSpeechTemplate;
                }, RxApp.MainThreadScheduler);
        }
        
        public IObservable<Unit> SaveConfig()
        {
            return Observable
                .StartAsync(() => Task.Factory.StartNew(() =>
                {
                    // A fresh object is saved rather than the loaded one. Only the two flags are
                    // set, and any other members keep the values UiConfig gives a new instance.
                    var saveConfig = new UiConfig
                    {
                        DarkMode = DarkMode,
                        EnableSpeechTemplate = EnableSpeechTemplate
                    };

                    _configurationService.Save(saveConfig);
                        
                    // The window is closed on the UI thread only after Save has returned. A Save
                    // that throws leaves the window open, and the error is logged.
                    Dispatcher.Invoke(() =>
                    {
                        _disposables.Dispose();
                        (HostScreen as Sdk.Wpf.ViewModels.AppRouterScreen).View.Close();   
                    });
                }), RxApp.MainThreadScheduler);
        }
        
        /// <summary>
        /// Performs the same disposal and close as SaveConfig, without writing anything.
        /// </summary>
        public IObservable<Unit> Close()
        {
            return Observable
                .StartAsync(() => Task.Factory.StartNew(() =>
                {
                    Dispatcher.Invoke(() =>
                    {
                        _disposables.Dispose();
                        (HostScreen as Sdk.Wpf.ViewModels.AppRouterScreen).View.Close();   
                    });
                }), RxApp.MainThreadScheduler);
        }

        #endregion
    }
}
