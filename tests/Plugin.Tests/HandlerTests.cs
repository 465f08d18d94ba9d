using System.Linq;
using Autofac;
using Plugin.App.Models;
using Plugin.Sdk.Services;
using Resto.Front.Api.InMemory;
using Xunit;

namespace Plugin.Tests
{
    [Collection("NewPay")]
    public class HandlerTests
    {
        private readonly NewPayServer _server;

        public HandlerTests(NewPayServer server) => _server = server;

        [Fact]
        public void BeforeTheBillThePromptOffersNewPayWhileTheSpeechTemplateIsOn()
        {
            using var plugin = new PluginHarness(_server.Url, fakeViewService: true);
            var order = new Order { ResultSum = 300 };
            plugin.Host.Orders.Add(order);

            plugin.Host.RaiseBeforeOrderBill(order);
            Assert.Equal(new[] { "ShowNewPayActionDialog" }, plugin.Views.Shown);
            plugin.Views.SpeechTemplateAction();
            Assert.Equal("NewPay 300", order.Payments.Select(p => $"{((PaymentType)p.Type).Name} {p.Sum}").Single());

            plugin.Container.Resolve<BaseConfigurationService<UiConfig>>().Save(new UiConfig { EnableSpeechTemplate = false });
            plugin.Host.RaiseBeforeOrderBill(order);
            Assert.Single(plugin.Views.Shown);
        }

        [Fact]
        public void TheMenuButtonsOpenTheSettingsBehindTheAdministratorsPinAndTheDiagnostics()
        {
            var plugin = new PluginHarness(_server.Url);
            plugin.Host.Users["1111"] = true;
            plugin.Host.KeyboardAnswers.Enqueue("1111");
            plugin.Host.KeyboardAnswers.Enqueue(PluginHarness.UserPin);

            plugin.Host.PressButton("NewPay: настройки подключения");
            plugin.Host.PressButton("NewPay: настройки подключения");
            plugin.Host.PressButton("NewPay: настройки подключения");
            plugin.Host.PressButton("NewPay: настройки интерфейса");
            plugin.Host.PressButton("NewPay: диагностика");

            const string refused = "Ошибка: Для сохранения данных необходимо использовать пин код пользователя с правами администратора.";
            Assert.Equal(new[]
            {
                "NewPayConfiguratorViewModel", refused, refused, "UiConfiguratorViewModel",
                "Диагностика NewPay: Доступность токена: успешно\nНастройка типов оплаты: успешно\n"
                + "Настройка пользователя плагина: успешно\nДоступность хоста: успешно"
            }, plugin.Views.Shown);

            plugin.Dispose();
            Assert.Empty(plugin.Host.PluginsMenu);
            Assert.Empty(plugin.Host.PaymentSystems);
        }
    }
}
