/*
 * Runs four health checks for the NewPay integration and returns one DiagnosticItem per check, in
 * the order token, payment type, plugin user, host. Each item is Success unless its condition
 * fails, in which case it becomes Error with an explanatory Information text. The token and host
 * checks call the remote service over HTTP using settings resolved from PluginContext.Container.
 * The payment type and plugin user checks go through the injected services.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autofac;
using Clients.NewPay.Models;
using Clients.NewPay.Pos;
using Plugin.App.Interfaces;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Wpf;
using Plugin.Sdk.Wpf.Dialogs.Diagnostics.Enums;
using Plugin.Sdk.Wpf.Dialogs.Diagnostics.Models;
using RestSharp;
using Resto.Front.Api;
using Resto.Front.Api.Data.Payments;
using NamedParameter = Autofac.NamedParameter;
using PluginContext = Plugin.Sdk.Wpf.PluginContext;

namespace Plugin.App.Services
{
    public class DiagnosticService : IDiagnosticService
    {
        private readonly IOperationService _operationService;
        private readonly IGeneralConstantsService _constantsService;

        public DiagnosticService(IOperationService operationService, IGeneralConstantsService constantsService)
        {
            _operationService = operationService;
            _constantsService = constantsService;
        }

        /// <summary>
        /// The checks run one after another while the list is built, so a slow network call delays
        /// the later checks.
        /// </summary>
        public IEnumerable<DiagnosticItem> GetDiagnosticItems()
        {
            return new List<DiagnosticItem>
            {
                CheckTokenAccess(),
                CheckPaymentType(),
                CheckPluginUser(),
                CheckHostAccess()
            };
        }

        private DiagnosticItem CheckTokenAccess()
        {
            const string name = "Доступность токена";
            var item = new DiagnosticItem
            {
                Information = string.Empty,
                Status = DiagnosticsStatus.Success,
                Name = name
            };
            // A new config, and a POS client bound to it through the "settings" parameter, are
            // resolved on every call.
            var config = PluginContext.Container.Resolve<NewPayConfig>();
            var pos = PluginContext.Container.Resolve<IPosClient>(new NamedParameter("settings", config));
            var response = pos.GetPos();
            // RestSharp leaves StatusCode at 0 when no HTTP response arrived, so this branch means
            // a transport failure rather than an error reply.
            if (response.StatusCode == default)
            {
                item.Information = "Неудалось получить доступ к сервису. Проверьте доступ к сети интернет.";
                item.Status = DiagnosticsStatus.Error;
                item.Name = name;
            } 
            else if (!response.IsSuccessStatusCode)
            {
                // Any HTTP error status lands here, for example 401 or 500.
                item.Information = "Система NewPay ответила ошибкой.";
                item.Status = DiagnosticsStatus.Error;
                item.Name = name;
            }
            else if (response.Data?.Any() != true)
            {
                // A successful reply whose Data is null or empty counts as the system not being
                // activated.
                item.Information = "Система NewPay не активирована.";
                item.Status = DiagnosticsStatus.Error;
                item.Name = name;
            }
            
            return item;
        }

        private DiagnosticItem CheckPaymentType()
        {
            const string name = "Настройка типов оплаты";
            // Success requires at least one payment type whose system key is "new_pay_key". With
            // no payment types at all, Any returns false and the item is an Error.
            return _operationService.GetPaymentTypes().Any(item => _operationService.GetPaymentSystemKey(item) == "new_pay_key")
            ? new DiagnosticItem
            {
                Status = DiagnosticsStatus.Success,
                Name = name,
            } : new DiagnosticItem
            {
                Information = "Тип оплаты не создан.",
                Status = DiagnosticsStatus.Error,
                Name = name
            };
        }

        private DiagnosticItem CheckHostAccess()
        {
            const string name = "Доступность хоста";
            var item = new DiagnosticItem
            {
                Information = string.Empty,
                Status = DiagnosticsStatus.Success,
                Name = name
            };
            try
            {
                var client = new RestClient(PluginContext.Container
                    .Resolve<NewPayConfig>().Server);
                var request = new RestRequest("/");
                var response = client.Execute(request);
                // Only a missing response is an error. Any HTTP status, including 404 or 500 for
                // "/", shows that the host answered.
                if (response.StatusCode == default)
                {
                    item.Status = DiagnosticsStatus.Error;
                    item.Information = "Хост NewPay недоступен, проверьте доступ к сети интернет.";
                }
            }
            catch (Exception e) {
                // Exceptions from resolving the config, creating the client or running the request
                // are reported using their message.
                item.Status = DiagnosticsStatus.Error;
                item.Information = e.Message;
            }
            return item;
        }
        
        private DiagnosticItem CheckPluginUser()
        {
            const string name = "Настройка пользователя плагина";
            try
            {
                // Success only means AuthenticateByPin returned without throwing for the
                // configured PIN. Any exception, whatever its cause, is reported as a missing
                // plugin user.
                var pin = _constantsService.IikoUserPin;
                _operationService.AuthenticateByPin(pin);
                return new DiagnosticItem
                {
                    Status = DiagnosticsStatus.Success,
                    Name = name
                };
            }
            catch (Exception)
            {
                return new DiagnosticItem
                {
                    Information = "Не найден пользователь для плагина.",
                    Status = DiagnosticsStatus.Error,
                    Name = name
                };
            }
        }
    }
}
