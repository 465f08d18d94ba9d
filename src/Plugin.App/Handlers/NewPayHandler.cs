/*
 * Adds three buttons to iikoFront's plugins menu and a prompt before each order's bill, and keeps
 * every registration in one CompositeDisposable that Dispose releases. Two buttons open the
 * connection settings and the interface settings. The third runs the diagnostic checks and shows
 * their results in one notification. The prompt appears only while the interface settings enable
 * the speech template. Its action adds the NewPay payment type to the billed order as the user of
 * the configured PIN.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Plugin.App.Extensions;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf.Dialogs.Diagnostics.Enums;
using Plugin.Sdk.Wpf.Interfaces;
using Resto.Front.Api;

namespace Plugin.App.Handlers
{
    /// <summary>
    ///     The plug-in's buttons in iikoFront's plugins menu, and the NewPay prompt before an order's bill.
    /// </summary>
    public class NewPayHandler : IHandler
    {
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();

        public NewPayHandler(IOperationService operationService, INotificationService notificationService,
            IViewService viewService, IDiagnosticService diagnosticService, IDialogService dialogService,
            BaseConfigurationService<UiConfig> uiConfigurationService, IGeneralConstantsService constantsService)
        {
            _subscriptions.Add(operationService.AddButtonToPluginsMenu("NewPay: настройки подключения",
                viewService.ShowNewPayConfiguratorDialog));

            _subscriptions.Add(operationService.AddButtonToPluginsMenu("NewPay: настройки интерфейса",
                viewService.ShowUiConfiguratorDialog));

            // Each check gives one line: its name with "успешно" on success, otherwise its name
            // with its information.
            _subscriptions.Add(operationService.AddButtonToPluginsMenu("NewPay: диагностика", _ =>
                dialogService.ShowNotification("Диагностика NewPay",
                    string.Join(Environment.NewLine, diagnosticService.GetDiagnosticItems().Select(item =>
                        item.Status == DiagnosticsStatus.Success ? $"{item.Name}: успешно" : $"{item.Name}: {item.Information}")),
                    "Закрыть")));

            _subscriptions.Add(notificationService.BeforeOrderBill
                .Where(_ => uiConfigurationService.Get().EnableSpeechTemplate)
                .Subscribe(bill => viewService.ShowNewPayActionDialog(() =>
                    operationService.AddNewPayPaymentType(bill.Order,
                        operationService.AuthenticateByPin(constantsService.IikoUserPin)))));
        }

        public void Dispose() => _subscriptions.Dispose();
    }
}
