/*
 * Connects a cash-register selection view model to a WPF control. While the control is active, the
 * item list, the count text, and the visibility of the count label and both scroll buttons follow
 * the view model. The continue and back buttons run its save and back commands, and the control's
 * Visibility tracks the save command's IsExecuting through TrueToHiddenConverter. When the control
 * loads it starts the view model's load command. The scroll handlers move the list and enable each
 * scroll button only while it can still move.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using DynamicData.Binding;
using Plugin.App.Wpf.ViewModels.Configs;
using Plugin.Sdk.Wpf.Converters;
using Plugin.Sdk.Wpf.Services;
using ReactiveUI;
using Splat;

namespace Plugin.App.Wpf.Views.Configs
{
    public partial class CashRegisterSelectionView : IViewFor<CashRegisterSelectionViewModel>
    {
        /// <summary>
        /// Backing dependency property for ViewModel, so the view model is held in WPF's property
        /// system rather than in a plain field.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel), typeof(CashRegisterSelectionViewModel), typeof(CashRegisterSelectionView));

        public CashRegisterSelectionView()
        {
            InitializeComponent();

            // Every binding below is tied to activation: DisposeWith removes each one when the
            // view deactivates, and a new set is made on the next activation.
            this.WhenActivated(disposable =>
            {
                this.OneWayBind(ViewModel, x => x.Items, x => x.ItemsControl.ItemsSource)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, x => x.ItemsCount, x => x.CountRun.Text)
                    .DisposeWith(disposable);
                
                // The threshold is strictly greater than 5, so 6 items show the count label and 5
                // or fewer collapse it; the two scroll buttons below use the same rule.
                this.OneWayBind(ViewModel, x => x.ItemsCount, x => x.CountBlock.Visibility,
                        x => x > 5 ? Visibility.Visible : Visibility.Collapsed)
                    .DisposeWith(disposable);
                
                this.OneWayBind(ViewModel, x => x.ItemsCount, x => x.UpScrollButton.Visibility,
                        x => x > 5 ? Visibility.Visible : Visibility.Collapsed)
                    .DisposeWith(disposable);
                
                this.OneWayBind(ViewModel, x => x.ItemsCount, x => x.DownScrollButton.Visibility,
                        x => x > 5 ? Visibility.Visible : Visibility.Collapsed)
                    .DisposeWith(disposable);

                this.BindCommand(ViewModel, x => x.SaveConfigCommand, x => x.ContinueButton)
                    .DisposeWith(disposable);
                
                // WhenAnyObservable follows whatever ViewModel is currently set and switches to
                // the new command's IsExecuting stream if ViewModel is replaced.
                this.WhenAnyObservable(x => x.ViewModel.SaveConfigCommand.IsExecuting)
                    .BindTo(this, x => x.Visibility, null, new TrueToHiddenConverter())
                    .DisposeWith(disposable);
                
                this.BindCommand(ViewModel, x => x.BackCommand, x => x.BackButton)
                    .DisposeWith(disposable);
            });
            
            // The null-conditional calls skip theming when there is no locator or no
            // ResourceService is registered.
            Locator.Current?.GetService<ResourceService>()?.SetTheme(Resources);
        }
        
        private void ScrollUp(object sender, RoutedEventArgs e)
        {
            // Each click calls LineUp twice, so one press scrolls two line steps.
            ScrollView.LineUp();
            ScrollView.LineUp();
        }

        private void ScrollDown(object sender, RoutedEventArgs e)
        {
            ScrollView.LineDown();
            ScrollView.LineDown();
        }

        private void ScrollView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // The offset is compared exactly with 0, so the up button is disabled only when the
            // view is fully at the top.
            bool isTop = e.VerticalOffset == 0;
            // Using >= catches the exact end: offset 200, viewport 100 and extent 300 give 300 >=
            // 300, so the down button is disabled.
            bool isBottom = e.VerticalOffset + e.ViewportHeight >= e.ExtentHeight;

            UpScrollButton.IsEnabled = !isTop;
            DownScrollButton.IsEnabled = !isBottom;
        }

        public CashRegisterSelectionViewModel ViewModel
        {
            get => (CashRegisterSelectionViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object? IViewFor.ViewModel
        {
            get => ViewModel;
            // A value of any other type throws InvalidCastException, and null is stored as is.
            set => ViewModel = (CashRegisterSelectionViewModel)value!;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // RunAsync subscribes to the command's observable so it starts running; the result is
            // not awaited and CancellationToken.None means the load cannot be cancelled from here;
            // ViewModel must already be set when Loaded fires.
            ViewModel.LoadConfigCommand.Execute().RunAsync(CancellationToken.None);
        }
    }
}
