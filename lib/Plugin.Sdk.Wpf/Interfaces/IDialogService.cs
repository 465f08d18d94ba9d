using System.Windows.Forms;
using Autofac.Core;
using Plugin.Sdk.Wpf.Enums;
using ReactiveUI;

namespace Plugin.Sdk.Wpf.Interfaces
{
    /// <summary>
    ///     The plug-in's windows. Each call runs on the WPF application's dispatcher, whatever thread calls it.
    /// </summary>
    public interface IDialogService
    {
        /// <summary>A modal window; returns when it is closed.</summary>
        void ShowDialog<TViewModel>(params Parameter[] parameters) where TViewModel : class, IRoutableViewModel;

        /// <summary>A window that doesn't block, on the given monitor.</summary>
        TViewModel Show<TViewModel>(ProcessAttachingType attachingType, Screen screen, params Parameter[] parameters)
            where TViewModel : class, IRoutableViewModel;

        /// <summary>The next view model in the same window.</summary>
        void Navigate<TViewModel>(IScreen screen) where TViewModel : class, IRoutableViewModel;

        /// <summary>A modal message with one button.</summary>
        void ShowNotification(string title, string message, string buttonText);
    }
}
