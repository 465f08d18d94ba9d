/*
 * Declares the plug-in's screens: the set-up dialogs opened with a view manager, the bill prompt
 * that runs an action, the guest QR screen, and wait screens driven by status callbacks.
 */
using System;
using Plugin.App.Enums;
using Plugin.App.Models;
using Plugin.App.Wpf.ViewModels.Configs;
using Resto.Front.Api.UI;

namespace Plugin.App.Interfaces
{
    /// <summary>
    ///     The plug-in's screens.
    /// </summary>
    public interface IViewService
    {
        void ShowNewPayActionDialog(Action action);
        void ShowNewPayConfiguratorDialog(IViewManager viewManager);
        void ShowUiConfiguratorDialog(IViewManager viewManager);
        GuestQrViewModel ShowGuestQr(string qrCodeString);
        void ShowNewPayWait(string title, string description, string cancelButtonText, Func<PayStatus> isComplete,
            Func<PayStatus> isForceComplete, Action onCancel, Action onComplete);
        /// <summary>
        /// Receives the same purchase service that the payment processor used to create the sale.
        /// </summary>
        void ShowWaitPaymentDialog(IPurchaseService purchaseService, NewPayPaymentData paymentData);
    }
}
