/*
 * Owns a centred, topmost window that sizes to its content and follows the router's current view
 * model. On each change it resolves that model's view through ReactiveUI's view locator, gives the
 * view the model and makes it the window's content.
 */
using System;
using System.Windows;
using ReactiveUI;

namespace Plugin.Sdk.Wpf.ViewModels
{
    /// <summary>
    ///     A window that shows the view of its router's current view model.
    /// </summary>
    public class AppRouterScreen : ReactiveObject, IScreen
    {
        public AppRouterScreen()
        {
            View = new Window
            {
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Topmost = true
            };
            Router.CurrentViewModel.Subscribe(viewModel =>
            {
                // A null model, or one with no registered view, leaves the window empty.
                var view = viewModel == null ? null : ViewLocator.Current.ResolveView(viewModel);
                if (view != null)
                    view.ViewModel = viewModel;
                View.Content = view;
            });
        }

        public RoutingState Router { get; } = new RoutingState();

        public Window View { get; }
    }
}
