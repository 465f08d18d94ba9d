using System.Linq;
using Autofac;
using Plugin.App.Interfaces;
using Plugin.Sdk.Wpf.Dialogs.Diagnostics.Enums;
using Xunit;

namespace Plugin.Tests
{
    [Collection("NewPay")]
    public class DiagnosticsTests
    {
        private readonly NewPayServer _server;

        public DiagnosticsTests(NewPayServer server) => _server = server;

        private static string[] Diagnose(PluginHarness plugin) => plugin.Container.Resolve<IDiagnosticService>()
            .GetDiagnosticItems()
            .Select(item => item.Status == DiagnosticsStatus.Success ? "ok" : item.Information)
            .ToArray();

        [Fact]
        public void AGoodSetUpPassesEveryCheck()
        {
            using var plugin = new PluginHarness(_server.Url);
            Assert.Equal(new[] { "ok", "ok", "ok", "ok" }, Diagnose(plugin));
        }

        [Fact]
        public void EachFaultGivesItsError()
        {
            using (var plugin = new PluginHarness(_server.Url, apiKey: "wrong"))
            {
                plugin.Host.PaymentTypes.Clear();
                Assert.Equal(new[] { "Система NewPay ответила ошибкой.", "Тип оплаты не создан.", "ok", "ok" }, Diagnose(plugin));
            }

            using (var plugin = new PluginHarness(_server.Url, "empty-api-key", "empty-user-token"))
                Assert.Equal("Система NewPay не активирована.", Diagnose(plugin)[0]);

            using (var plugin = new PluginHarness("http://127.0.0.1:1"))
            {
                plugin.Host.Users.Clear();
                Assert.Equal(new[]
                {
                    "Неудалось получить доступ к сервису. Проверьте доступ к сети интернет.", "ok", "Не найден пользователь для плагина.",
                    "Хост NewPay недоступен, проверьте доступ к сети интернет."
                }, Diagnose(plugin));
            }
        }
    }
}
