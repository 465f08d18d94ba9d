/*
 * Connects a configuration view model to a WPF control. Server, API key and user token inputs are
 * two-way bound, and the continue and close buttons run the save and close commands. The control's
 * Visibility tracks the save command's IsExecuting through TrueToHiddenConverter. On load each
 * input first gets the view model's ViewManager, and then the load command starts.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Windows;
using DynamicData.Binding;
using Plugin.App.Wpf.ViewModels.Configs;
using Plugin.Sdk.Wpf.Converters;
using Plugin.Sdk.Wpf.Services;
using ReactiveUI;
using Splat;

namespace Plugin.App.Wpf.Views.Configs
{
    public partial class NewPayConfiguratorView : IViewFor<NewPayConfiguratorViewModel>
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel), typeof(NewPayConfiguratorViewModel), typeof(NewPayConfiguratorView));

        public NewPayConfiguratorView()
        {
            InitializeComponent();

            // Two-way Bind pushes typed text into the view model and view-model changes back into
            // the inputs; DisposeWith removes these bindings when the view deactivates.
            this.WhenActivated(disposable =>
            {
                this.Bind(ViewModel, x => x.Server, x => x.ServerInput.Text)
                    .DisposeWith(disposable);
                
                this.Bind(ViewModel, x => x.ApiKey, x => x.ApiKeyInput.Text)
                    .DisposeWith(disposable);
                
                this.Bind(ViewModel, x => x.UserToken, x => x.UserTokenInput.Text)
                    .DisposeWith(disposable);
                
                this.BindCommand(ViewModel, x => x.SaveConfigCommand, x => x.ContinueButton)
                    .DisposeWith(disposable);
                
                this.WhenAnyObservable(x => x.ViewModel.SaveConfigCommand.IsExecuting)
                    .BindTo(this, x => x.Visibility, null, new TrueToHiddenConverter())
                    .DisposeWith(disposable);
                
                this.BindCommand(ViewModel, x => x.CloseCommand, x => x.CloseButton)
                    .DisposeWith(disposable);
            });
            
            // Theming is skipped when there is no locator or no ResourceService is registered.
            Locator.Current?.GetService<ResourceService>()?.SetTheme(Resources);
        }
        
        public NewPayConfiguratorViewModel ViewModel
        {
            get => (NewPayConfiguratorViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object? IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (NewPayConfiguratorViewModel)value!;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The inputs get the ViewManager before the load command runs; ViewModel must already
            // be set when Loaded fires.
            ServerInput.ViewManager = ViewModel.ViewManager;
            ApiKeyInput.ViewManager = ViewModel.ViewManager;
            UserTokenInput.ViewManager = ViewModel.ViewManager;
            
            // The load starts without being awaited and cannot be cancelled, so the handler
            // returns while loading may still be in progress.
            ViewModel.LoadConfigCommand.Execute().RunAsync(CancellationToken.None);
        }
    }
}
