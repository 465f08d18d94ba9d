/*
 * Opens the plugin's NewPay dialogs and guest-screen QR view through the dialog service. Autofac
 * named parameters pass values to each view model. The admin configurator opens only after a
 * permission check. ShowWaitPaymentDialog connects a purchase service to a wait dialog and the
 * optional guest QR view. Its callbacks poll payment status, cancel the payment and switch the QR
 * view's displayed state.
 */
using Plugin.App.Enums;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Plugin.App.Wpf.ViewModels;
using Plugin.App.Wpf.ViewModels.Configs;
using Plugin.Sdk.Wpf.Enums;
using Plugin.Sdk.Wpf.Extensions;
using Plugin.Sdk.Wpf.Helpers;
using Plugin.Sdk.Wpf.Interfaces;
using Resto.Front.Api.UI;
using Serilog;
using System;
using System.Reactive.Linq;
using Autofac;
using Resto.Front.Api;

namespace Plugin.App.Services
{
    public class ViewService : IViewService
    {
        private readonly ILogger _logger;
        private readonly IDialogService _dialogService;
        public ViewService(ILogger logger, IDialogService dialogService)
        {
            _logger = logger;
            _dialogService = dialogService;
        }

        /// <summary>
        /// The action is handed to the view model under the name "action"; the dialog decides when
        /// to run it.
        /// </summary>
        public void ShowNewPayActionDialog(Action action)
        {
            _dialogService.ShowDialog<NewPayActionViewModel>(
                new NamedParameter("action", action)
            );
        }
        
        public void ShowNewPayConfiguratorDialog(IViewManager viewManager)
        {
            // Without admin permission the cashier gets a notification instead, and the
            // configurator is not opened.
            if (viewManager.CheckAdminPermission())
            {
                _dialogService.ShowDialog<NewPayConfiguratorViewModel>(
                    new NamedParameter("viewManager", viewManager)
                );
            }
            else
            {
                _dialogService.ShowNotification("Ошибка", "Для сохранения данных необходимо использовать пин код пользователя с правами администратора.", "Назад");
            }
        }
        
        public void ShowUiConfiguratorDialog(IViewManager viewManager)
        {
            _dialogService.ShowDialog<UiConfiguratorViewModel>(
				new NamedParameter("viewManager", viewManager)
			);
        }

        public GuestQrViewModel ShowGuestQr(string qrCodeString)
        {
            // Looks for a non-primary screen. With only one display there is no guest screen, and
            // the method returns null.
            var screen = ScreenHelper.GetScreen(item => !item.Primary);
            
            if (screen is null)
            {
                _logger.Information("Гостевой экран отсутствует, вывод QR кода для гостя не производится.");
                return null;
            }
            
            // ReuseAlreadyExistent is passed so an already open guest QR view can be reused
            // instead of stacking new windows.
            return _dialogService.Show<GuestQrViewModel>(
                ProcessAttachingType.ReuseAlreadyExistent,
                screen,
                new NamedParameter("qrCodeString", qrCodeString)
            );
        }

        /// <summary>
        /// isComplete and isForceComplete are status probes for the view model to call; onCancel
        /// and onComplete run on the outcome it decides.
        /// </summary>
        public void ShowNewPayWait(string title, string description, string cancelButtonText, Func<PayStatus> isComplete, Func<PayStatus> isForceComplete, Action onCancel, Action onComplete)
        {
            _dialogService.ShowDialog<NewPayWaitViewModel>(
                new NamedParameter("title", title),
                new NamedParameter("description", description),
                new NamedParameter("cancelButtonText", cancelButtonText),
                new NamedParameter("isComplete", isComplete),
                new NamedParameter("isForceComplete", isForceComplete),
                new NamedParameter("onCancel", onCancel),
                new NamedParameter("onComplete", onComplete)
            );
        }

        public void ShowWaitPaymentDialog(IPurchaseService purchaseService, NewPayPaymentData paymentData)
        {
            // May be null when there is no guest screen, which is why both callbacks below use
            // null-conditional calls.
            var guestQrViewModel = ShowGuestQr(paymentData.PayLink);

            ShowNewPayWait("Ожидание оплаты гостя через NewPay",
                "Если возникли проблемы с оплатой, нажмите на кнопку \"Отмена\" и предложите гостю другой способ оплаты.",
                "Отмена",
                () => purchaseService.IsPaid(paymentData.SaleToken, false),
                () => purchaseService.IsPaid(paymentData.SaleToken, true),
                () =>
                {
                    // paymentData is changed in place, so the caller reads the cancel result from
                    // the same object after the dialog closes.
                    paymentData.Success = false;
                    paymentData.ErrorMessage = "Оплата была отменена.";
                    // Cancels the client's pending work first, then switches the guest QR view to
                    // its cancel state.
                    purchaseService.CancelPay();
                    guestQrViewModel?.SetCancelStateCommand.Execute().RunAsync(default);
                },
                () =>
                {
                    // On completion only the guest view changes; paymentData keeps the success
                    // state set when the payment was created.
                    guestQrViewModel?.SetPaidStateCommand.Execute().RunAsync(default);
                }
            );
        }
    }
}
