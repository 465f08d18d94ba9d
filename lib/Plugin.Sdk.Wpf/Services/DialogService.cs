/*
 * Shows the plug-in's windows. Each window is an AppRouterScreen whose View is the Window and
 * whose router holds the view models. Every public method runs its body through Dispatcher.Invoke,
 * so the caller blocks until it finishes and _windows is touched only on the dispatcher thread.
 * View models come from the Autofac scope with the window's screen as their IScreen. Only Show
 * records windows, one per view model type, for later reuse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Autofac;
using Autofac.Core;
using Plugin.Sdk.Wpf.Enums;
using Plugin.Sdk.Wpf.Interfaces;
using Plugin.Sdk.Wpf.ViewModels;
using ReactiveUI;
using Screen = System.Windows.Forms.Screen;

namespace Plugin.Sdk.Wpf.Services
{
    /// <inheritdoc />
    public class DialogService : IDialogService
    {
        private readonly ILifetimeScope _scope;
        /// <summary>
        /// Maps each view model type to the screen of the newest window Show opened for it. An
        /// entry is removed when that window closes.
        /// </summary>
        private readonly Dictionary<Type, AppRouterScreen> _windows = new Dictionary<Type, AppRouterScreen>();

        public DialogService(ILifetimeScope scope)
        {
            _scope = scope;
        }

        public void ShowDialog<TViewModel>(params Parameter[] parameters) where TViewModel : class, IRoutableViewModel =>
            Application.Current.Dispatcher.Invoke(() =>
            {
                var screen = new AppRouterScreen();
                Navigate<TViewModel>(screen, parameters, false);
                // A modal window is never put in _windows, so Show with reuse never targets it.
                screen.View.ShowDialog();
            });

        public TViewModel Show<TViewModel>(ProcessAttachingType attachingType, Screen monitor, params Parameter[] parameters)
            where TViewModel : class, IRoutableViewModel =>
            Application.Current.Dispatcher.Invoke(() =>
            {
                // On reuse, the view model replaces the window's navigation stack. The monitor
                // argument is ignored, and the window is neither moved nor activated.
                if (attachingType == ProcessAttachingType.ReuseAlreadyExistent && _windows.TryGetValue(typeof(TViewModel), out var open))
                    return Navigate<TViewModel>(open, parameters, true);

                var screen = new AppRouterScreen();
                var window = screen.View;
                window.WindowStartupLocation = WindowStartupLocation.Manual;
                //  the monitor's area is in pixels, the window's place in device-independent units
                var dpi = VisualTreeHelper.GetDpi(window);
                // For example, a working area starting at 1920 pixels with a scale of 1.5 gives
                // Left = 1280 units.
                window.Left = monitor.WorkingArea.Left / dpi.DpiScaleX;
                window.Top = monitor.WorkingArea.Top / dpi.DpiScaleY;
                // Maximizing only after loading keeps the window on the monitor it was placed on.
                window.Loaded += (_, _) => window.WindowState = WindowState.Maximized;
                window.Closed += (_, _) =>
                {
                    // A later CreateNew window of the same type overwrites this entry. The check
                    // stops the older window's close from removing the newer window's entry.
                    if (_windows.TryGetValue(typeof(TViewModel), out var current) && current == screen)
                        _windows.Remove(typeof(TViewModel));
                };
                _windows[typeof(TViewModel)] = screen;
                var viewModel = Navigate<TViewModel>(screen, parameters, false);
                window.Show();
                return viewModel;
            });

        /// <summary>
        /// Unlike reuse, this pushes onto the existing stack, so the previous view model stays
        /// behind it.
        /// </summary>
        public void Navigate<TViewModel>(IScreen screen) where TViewModel : class, IRoutableViewModel =>
            Application.Current.Dispatcher.Invoke(() => Navigate<TViewModel>(screen, new Parameter[0], false));

        public void ShowNotification(string title, string message, string buttonText) =>
            Application.Current.Dispatcher.Invoke(() =>
            {
                // IsDefault lets Enter press the button, which closes the window.
                var button = new Button { Content = buttonText, IsDefault = true, Margin = new Thickness(0, 16, 0, 0) };
                var window = new Window
                {
                    Title = title,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    Topmost = true,
                    Content = new StackPanel { Margin = new Thickness(16), Children = { new TextBlock { Text = message }, button } }
                };
                button.Click += (_, _) => window.Close();
                window.ShowDialog();
            });

        /// <summary>Resolves the view model with the window's screen and shows it in that window.</summary>
        private TViewModel Navigate<TViewModel>(IScreen screen, IEnumerable<Parameter> parameters, bool reset)
            where TViewModel : class, IRoutableViewModel
        {
            // The appended TypedParameter fills the view model's IScreen constructor argument with
            // this window's screen. After it, ReactiveUI's navigation command runs only once
            // Subscribe is called.
            var viewModel = _scope.Resolve<TViewModel>(parameters.Append(new TypedParameter(typeof(IScreen), screen)));
            (reset ? screen.Router.NavigateAndReset : screen.Router.Navigate).Execute(viewModel).Subscribe();
            return viewModel;
        }
    }
}
