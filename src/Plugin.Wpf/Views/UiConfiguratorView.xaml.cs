/*
 * View for the configurator. On activation it binds two boolean settings, DarkMode and
 * EnableSpeechTemplate, each to a pair of radio buttons, one mirroring the value and one its
 * inverse. It also wires the save and close buttons to commands and hides the whole control while
 * a save is running. The theme is applied at construction if a ResourceService is registered, and
 * the Loaded handler starts loading the configuration.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Plugin.App.Wpf.ViewModels.Configs;
using Plugin.Sdk.Wpf.Converters;
using Plugin.Sdk.Wpf.Services;
using ReactiveUI;
using Splat;

namespace Plugin.App.Wpf.Views.Configs;

/// <summary>
/// Interaction logic for UiConfiguratorView.xaml
/// </summary>
public partial class UiConfiguratorView : UserControl, IViewFor<UiConfiguratorViewModel>
{
    /// <summary>
    /// Backs ViewModel as a dependency property, so the view model is stored through WPF's property
    /// system.
    /// </summary>
    public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
        nameof(ViewModel), typeof(UiConfiguratorViewModel), typeof(UiConfiguratorView));

    public UiConfiguratorView()
    {
        InitializeComponent();

        this.WhenActivated(disposable =>
        {
            // In the view-to-model direction, a null IsChecked is treated as true. For example, a
            // DarkRadio left indeterminate sets DarkMode to true.
            this.Bind(ViewModel,
                    x => x.DarkMode,
                    x => x.DarkRadio.IsChecked,
                    x => x,
                    x => x ?? true)
                .DisposeWith(disposable);

            this.Bind(ViewModel,
                    x => x.EnableSpeechTemplate,
                    x => x.EnableSpeechTemplateRadio.IsChecked,
                    x => x,
                    x => x ?? true)
                .DisposeWith(disposable);

            // Inverse binding. DarkMode true leaves LightRadio unchecked, and checking LightRadio
            // (true) sets DarkMode to !true = false. A null IsChecked becomes !(true), which is
            // also false.
            this.Bind(ViewModel,
                    x => x.DarkMode,
                    x => x.LightRadio.IsChecked,
                    x => !x,
                    x => !(x ?? true))
                .DisposeWith(disposable);

            this.Bind(ViewModel,
                    x => x.EnableSpeechTemplate,
                    x => x.DisableSpeechTemplateRadio.IsChecked,
                    x => !x,
                    x => !(x ?? true))
                .DisposeWith(disposable);

            this.BindCommand(ViewModel,
                    x => x.SaveConfigCommand,
                    x => x.ContinueButton)
                .DisposeWith(disposable);

            // The IsExecuting stream sets this control's own Visibility through
            // TrueToHiddenConverter, so the view's visibility follows whether a save is in
            // progress.
            this.WhenAnyObservable(x => x.ViewModel!.SaveConfigCommand.IsExecuting)
                .BindTo(this,
                    x => x.Visibility,
                    null,
                    new TrueToHiddenConverter())
                .DisposeWith(disposable);
            
            this.BindCommand(ViewModel,
                    x => x.CloseCommand,
                    x => x.CloseButton)
                .DisposeWith(disposable);
        });

        // Both the locator and the service may be null. In that case no theme is set and
        // construction continues.
        Locator.Current?.GetService<ResourceService>()?.SetTheme(Resources);
    }

    object? IViewFor.ViewModel
    {
        get => ViewModel;
        // A value of any other type makes this cast throw.
        set => ViewModel = (UiConfiguratorViewModel?) value;
    }

    public UiConfiguratorViewModel? ViewModel
    {
        get => (UiConfiguratorViewModel?) GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        // Requires ViewModel to be assigned before Loaded fires. The returned task is not awaited,
        // so the handler returns before loading finishes.
        ViewModel!.LoadConfigCommand
            .Execute()
            .RunAsync(CancellationToken.None);
    }
}
