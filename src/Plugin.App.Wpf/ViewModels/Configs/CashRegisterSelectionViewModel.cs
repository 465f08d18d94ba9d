/*
 * Lets the user pick one cash register from the list the NewPay client returns and stores its key
 * in the saved NewPay configuration. LoadConfigCommand starts LoadPosItemsCommand, which fetches
 * the list off the UI thread, marks the item whose key matches the stored PosKey, and refills
 * Items through the view's Dispatcher. A DynamicData pipeline watches Items and copies the first
 * item seen selected into Item, and Item gates SaveConfigCommand. Saving and going back both
 * dispose the shared subscriptions before the view closes or the router navigates away.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Clients.NewPay.Models;
using Clients.NewPay.Pos;
using DynamicData;
using DynamicData.Aggregation;
using DynamicData.Binding;
using Plugin.App.Models;
using Plugin.Sdk.Services;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Resto.Front.Api.UI;
using Serilog;
using Splat;
using System.Windows;
using Plugin.Sdk.Wpf;
using Plugin.Sdk.Wpf.Interfaces;
using System.Reactive.Subjects;

namespace Plugin.App.Wpf.ViewModels.Configs
{
    public class CashRegisterSelectionViewModel : ReactiveObject, IRoutableViewModel, IEnableLogger
    {
        #region Private Fields
        
        /// <summary>
        /// Holds the four ThrownExceptions logging subscriptions and the selection pipeline.
        /// SaveConfig and Back dispose it before leaving, and after that command failures are no
        /// longer logged and Item stops tracking selection.
        /// </summary>
        private readonly CompositeDisposable _disposables;
        private readonly ILogger _logger;
        private readonly BaseConfigurationService<NewPayConfig> _configurationService;
        private readonly IPosClient _posClient;
        private readonly IDialogService _dialogService;

        #endregion

        #region Public Properties

        /// <summary>
        /// Read anew on each access from HostScreen, which must be an AppRouterScreen with a view
        /// or this throws. The thread-pool work below uses it to reach the UI thread.
        /// </summary>
        public Dispatcher Dispatcher => (HostScreen as Sdk.Wpf.ViewModels.AppRouterScreen).View.Dispatcher;
        
        public string UrlPathSegment => nameof(CashRegisterSelectionViewModel);
        
        public IScreen HostScreen { get; }
        
        public IViewManager ViewManager { get; }
        
        [Reactive] 
        public ObservableCollection<PosItem> Items { get; set; }
        
        /// <summary>
        /// Set only by the selection pipeline in the constructor and never reset to null, so it
        /// keeps the last item that was seen selected.
        /// </summary>
        [Reactive]
        public PosItem Item { get; set; }

        [Reactive]
        public int ItemsCount { get; set; } = 0;

        #endregion

        #region Commands

        public ReactiveCommand<Unit, Unit> LoadPosItemsCommand { get; }
        
        public ReactiveCommand<Unit, Unit> LoadConfigCommand { get; }
        
        public ReactiveCommand<Unit, Unit> SaveConfigCommand { get; }
        
        public ReactiveCommand<Unit, Unit> BackCommand { get; }
        
        #endregion

        #region Observable

        public IObservable<bool> CanSaveConfigObservable { get; }
        #endregion

        #region Constructor

        public CashRegisterSelectionViewModel(ILogger logger,
            BaseConfigurationService<NewPayConfig> configurationService,
            IScreen screen, IPosClient posClient, IDialogService dialogService)
        {
            _posClient = posClient;
            _configurationService = configurationService;
            _dialogService = dialogService;
            _logger = logger;
            HostScreen = screen;
            Items = new ObservableCollection<PosItem>();
            // Emits true only when the newly assigned Item is non-null and its Selected flag is
            // set at that moment.
            CanSaveConfigObservable = this.WhenAnyValue(x => x.Item)
                .Select(CanSaveConfig);
            
            LoadPosItemsCommand = ReactiveCommand.CreateFromObservable(LoadPosItems);
            LoadConfigCommand = ReactiveCommand.CreateFromObservable(LoadConfig);
            BackCommand = ReactiveCommand.CreateFromObservable(Back);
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

            BackCommand.ThrownExceptions
                .Subscribe(ex =>
                {
                    _logger.Error(ex, ex.Message);
                })
                .DisposeWith(disposables);

            LoadPosItemsCommand.ThrownExceptions
                .Subscribe(ex =>
                {
                    _logger.Error(ex, ex.Message);
                })
                .DisposeWith(disposables);

            // AutoRefresh re-emits an item when one of its properties changes, so ticking an item
            // produces a change set holding that item. The first change whose current item is
            // selected becomes Item. Sets with no selected item, such as a deselection or a clear,
            // map to null and are dropped. Example: after a load with keys A and B and stored
            // PosKey A, the add of A passes and Item becomes A. Selecting B later makes Item B.
            Items.ToObservableChangeSet()
                .AutoRefresh()
                .Select(x => x.FirstOrDefault(item => item.Item.Current?.Selected ?? false))
                .Where(x => x != null)
                .Select((x) => x.Item.Current)
                .Subscribe(item =>
                {
                    Item = item;
                })
                .DisposeWith(disposables);

            _disposables = disposables;
        }
        #endregion

        #region Methods

        public IObservable<Unit> LoadPosItems()
        {
            // Runs the client call and the list building on a thread-pool task. The returned
            // observable completes when that task finishes.
            return Observable
                .StartAsync(() => Task.Factory.StartNew(() =>
                {
                    var config = _configurationService.Load();
                    // A null result from GetPosList becomes an empty list. An item is pre-selected
                    // when its PosKey equals the stored PosKey.
                    var result = _posClient.GetPosList()?.Select(item =>
                            new PosItem
                            {
                                Name = item.PosName,
                                Key = item.PosKey,
                                Selected = item.PosKey == config.PosKey
                            })
                        ?.ToList() ?? Enumerable.Empty<PosItem>().ToList();

                    // Items is bound to the view, so the count and the collection are replaced on
                    // the view's UI thread. Clearing first keeps a reload from duplicating
                    // entries.
                    Dispatcher.Invoke(() =>
                    {
                        ItemsCount = result?.Count() ?? 0;
                        Items.Clear();
                        Items.AddRange(result);
                    });
                }), RxApp.MainThreadScheduler);
        }

        public IObservable<Unit> LoadConfig()
        {
            return Observable
                .Start(  () =>
                {
                    // The load is started but not awaited, so LoadConfigCommand completes before
                    // the list is filled. Load errors surface on
                    // LoadPosItemsCommand.ThrownExceptions.
                    LoadPosItemsCommand.Execute().RunAsync(CancellationToken.None);
                }, RxApp.MainThreadScheduler);
        }
        
        public IObservable<Unit> SaveConfig()
        {
            return Observable
                .StartAsync(() => Task.Factory.StartNew(() =>
                {
                    // Reloads the stored configuration so its other settings are kept and only
                    // PosKey is overwritten. A null Item stores a null key.
                    var config = _configurationService.Load();
                    config.PosKey = Item?.Key;

                    _configurationService.Save(config);
                    
                    _dialogService.ShowNotification("Настройка завершена успешно",
                        "Теперь вы можете принимать оплату\nс помощью NewPay.",
                        "Хорошо");
                    
                    // Subscriptions are disposed and the window closed on the UI thread, only
                    // after the save and the notification have returned.
                    Dispatcher.Invoke(() =>
                    {
                        _disposables.Dispose();
                        (HostScreen as Sdk.Wpf.ViewModels.AppRouterScreen).View.Close();
                    });
                }), RxApp.MainThreadScheduler);
        }
        
        public IObservable<Unit> Back()
        {
            return Observable
                .StartAsync(() => Task.Factory.StartNew(() =>
                {
                    Dispatcher.Invoke(() =>
                    {
                        // Disposes this view model's subscriptions before navigating back. The
                        // navigation is started and not awaited.
                        _disposables.Dispose();
                        HostScreen.Router.NavigateBack.Execute().RunAsync(CancellationToken.None);
                    });
                }), RxApp.MainThreadScheduler);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns false for a null item or an item whose Selected flag is false.
        /// </summary>
        bool CanSaveConfig(PosItem item) => item?.Selected ?? false;
        
        #endregion

    }
}
