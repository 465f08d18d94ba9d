/*
 * Edits the NewPay connection settings (server, API key and user token) and checks them against
 * the service before storing them. LoadConfigCommand copies the stored configuration into the
 * three bound properties and keeps it in _config. SaveConfigCommand is enabled only while all
 * three are non-empty. On save, it builds a candidate configuration, queries the service with a
 * client resolved for those settings, and stops at the first failure with a notification. On
 * success it stores the configuration and routes to the cash register selection screen.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using Autofac;
using Clients.NewPay.Models;
using Clients.NewPay.Pos;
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
    public class NewPayConfiguratorViewModel:  ReactiveObject, IRoutableViewModel, IEnableLogger
    {
        #region Private Fields

        private readonly CompositeDisposable _disposables;
        private readonly ILogger _logger;
        private readonly BaseConfigurationService<NewPayConfig> _configurationService;
        private readonly IDialogService _dialogService;
        /// <summary>
        /// Set by LoadConfig and read by SaveConfig for the pay lifetime and the PosKey, so
        /// LoadConfig has to run before a save.
        /// </summary>
        private NewPayConfig _config;

        #endregion

        public IObservable<bool> CanSaveConfigObservable { get; }
        
        #region Public Properties
        
        [Reactive]
        public string Server { get; set; }

        [Reactive]
        public string ApiKey { get; set; }
        
        [Reactive]
        public string UserToken { get; set; }

        #endregion
        
        public Dispatcher Dispatcher => (HostScreen as Sdk.Wpf.ViewModels.AppRouterScreen).View.Dispatcher;
        
        public string UrlPathSegment { get; } = nameof(NewPayConfiguratorViewModel);
        
        public IScreen HostScreen { get; }
        
        public IViewManager ViewManager { get; }
        
        
        #region Commands

        public ReactiveCommand<Unit, Unit> LoadConfigCommand { get; }
        public ReactiveCommand<Unit, Unit> SaveConfigCommand { get; }

        /// <summary>
        /// Each read of this property builds a new command that closes the host window without
        /// saving.
        /// </summary>
        public ReactiveCommand<Unit, Unit> CloseCommand => ReactiveCommand
            .Create((() => (HostScreen as Sdk.Wpf.ViewModels.AppRouterScreen).View.Close()));

        #endregion

        #region Constructor

        public NewPayConfiguratorViewModel(ILogger logger, BaseConfigurationService<NewPayConfig> configurationService,
            IScreen screen, IViewManager viewManager,
            IDialogService dialogService)
        {
            HostScreen = screen;
            _configurationService = configurationService;
            ViewManager = viewManager;
            _dialogService = dialogService;
            _logger = logger;
            
            // Re-evaluates whenever any of the three fields changes. For example, server "s", API
            // key "" and token "t" yields false, which keeps SaveConfigCommand disabled.
            CanSaveConfigObservable = this
                .WhenAnyValue(
                    x => x.Server,
                    x => x.ApiKey,
                    x => x.UserToken,
                    (server, apiKey, userToken) => CanSaveConfig(server, apiKey, userToken));
            
            LoadConfigCommand = ReactiveCommand.CreateFromObservable(LoadConfig);
            SaveConfigCommand = ReactiveCommand.CreateFromObservable(SaveConfig, CanSaveConfigObservable);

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

            _disposables = disposables;
        }
        #endregion

        #region Methods

        public IObservable<Unit> LoadConfig()
        {
            return Observable
                .Start(  () =>
                {
                    // Runs on the main scheduler, so the reactive properties update the bound
                    // fields on the UI thread.
                    _config = _configurationService.Load();
                    Server = _config.Server;
                    ApiKey = _config.ApiKey;
                    UserToken = _config.UserToken;
                }, RxApp.MainThreadScheduler);
        }
        
        public IObservable<Unit> SaveConfig()
        {
            return Observable
                .StartAsync(() => Task.Factory.StartNew(() =>
                {
                    // Only the three edited fields come from the form. PayLifetimeInSecond is
                    // carried over from the loaded configuration.
                    var saveConfig = new NewPayConfig
                    {
                        Server = Server,
                        ApiKey = ApiKey,
                        UserToken = UserToken,
                        PayLifetimeInSecond = _config.PayLifetimeInSecond
                    };

                    // A failed check has already shown its notification, so the save returns
                    // without storing anything or navigating.
                    if (!CheckAccessToNewPay(saveConfig))
                        return;
                        
                    // The stored cash register key is kept, so a previously chosen register shows
                    // as pre-selected on the next screen.
                    saveConfig.PosKey = _config.PosKey;
                    _configurationService.Save(saveConfig);
                        
                    // Navigation runs on the UI thread. This view model's subscriptions are left
                    // in place.
                    Dispatcher.Invoke(() => _dialogService.Navigate<CashRegisterSelectionViewModel>(HostScreen));
                }), RxApp.MainThreadScheduler);
        }
        
        #endregion

        #region Internal Methods

        internal bool CanSaveConfig(string server, string apiKey, string userToken) {

            if(string.IsNullOrEmpty(server))
                return false;

            if (string.IsNullOrEmpty(apiKey))
                return false;

            if (string.IsNullOrEmpty(userToken))
                return false;

            return true;
        }
        
        internal bool CheckAccessToNewPay(NewPayConfig config)
        {
            // The named parameter makes Autofac build the client with the candidate settings
            // instead of the stored ones, so the check uses the values just typed.
            var posClient = PluginContext.Container.Resolve<IPosClient>(new NamedParameter("settings", config));
            
            var check = posClient.GetPos();
            // The checks run in order. A status code of 0 is handled as no response at all, then
            // any non-success status, then a success with no POS data.
            if (check.StatusCode == 0)
            {
                _dialogService.ShowNotification("Ошибка",
                    "Неудалось получить доступ к сервису.\nПроверьте доступ к сети интернет.", "Назад");
                return false;
            }

            if (!check.IsSuccessStatusCode)
            {
                _dialogService.ShowNotification("Ошибка",
                    "Система NewPay ответила ошибкой попробуйте еще раз.", "Назад");
                return false;
            }
                
            // Null Data and an empty collection are both rejected.
            if(!(check.Data?.Any() ?? false))
            {
                _dialogService.ShowNotification("Ошибка",
                    "Система NewPay не активирована. Вернитесь на предыдущий шаг и проверьте корректность введенных данных.", "Назад");
                return false;
            }

            return true;
        }
        

        #endregion
    }
}
