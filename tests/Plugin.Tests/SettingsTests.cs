/*
 * Checks the plugin's settings path against the shared NewPayServer. PosClient is queried directly
 * for the account's cash registers, and configuration services are resolved from a PluginHarness
 * to test saving and loading of NewPay and UI settings. The configurator and cash register
 * selection view models are driven through their properties. Their commands' CanExecute and the
 * messages collected by the harness views are then read back.
 */
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using Autofac;
using Clients.NewPay.Models;
using Clients.NewPay.Pos;
using Plugin.App.Models;
using Plugin.App.Wpf.ViewModels.Configs;
using Plugin.Sdk.Services;
using ReactiveUI;
using Xunit;

namespace Plugin.Tests
{
    [Collection("NewPay")]
    public class SettingsTests
    {
        private readonly NewPayServer _server;

        public SettingsTests(NewPayServer server) => _server = server;

        [Fact]
        public void PosClientListsTheAccountsCashRegisters()
        {
            var registers = new PosClient(PluginHarness.Config(_server.Url)).GetPosList();
            // A valid account lists two registers as key and name pairs.
            Assert.Equal(new[] { "pos-1:Касса 1", "pos-2:Касса 2" }, registers.Select(pos => $"{pos.PosKey}:{pos.PosName}"));

            var refused = new PosClient(PluginHarness.Config(_server.Url, apiKey: "wrong"));
            // A wrong API key gives 401 from GetPos, and GetPosList returns null rather than an
            // empty list.
            Assert.Equal(401, (int)refused.GetPos().StatusCode);
            Assert.Null(refused.GetPosList());

            // This account is reachable but has no registers, so the list is empty, not null.
            Assert.Empty(new PosClient(PluginHarness.Config(_server.Url, "empty-api-key", "empty-user-token")).GetPosList());
        }

        [Fact]
        public void NewPaySettingsAreSavedAndLoadedBackElseBaseElseDefaults()
        {
            using var plugin = new PluginHarness(_server.Url);
            var service = plugin.Container.Resolve<BaseConfigurationService<NewPayConfig>>();
            Assert.Equal("test-api-key", service.Load().ApiKey);
            // The NewPayConfig resolved from the container carries the same saved key as Load.
            Assert.Equal("test-api-key", plugin.Container.Resolve<NewPayConfig>().ApiKey);

            // Without newpay_config.xml, Load falls back to defaults: the public server, an empty
            // key and a 600 second pay lifetime.
            File.Delete(Path.Combine(plugin.Host.ConfigsDirectory, "newpay_config.xml"));
            var defaults = service.Load();
            Assert.Equal(("https://newpayb2b.pro", "", 600), (defaults.Server, defaults.ApiKey, defaults.PayLifetimeInSecond));

            // With only base.newpay_config.xml present, Load takes its values from that base file.
            File.WriteAllText(Path.Combine(plugin.Host.ConfigsDirectory, "base.newpay_config.xml"),
                "<NewPayConfig><Server>http://base</Server></NewPayConfig>");
            Assert.Equal("http://base", service.Load().Server);
        }

        [Fact]
        public void InterfaceSettingsSavedAreWhatTheNextGetHas()
        {
            using var plugin = new PluginHarness(_server.Url);
            var service = plugin.Container.Resolve<BaseConfigurationService<UiConfig>>();
            // Dark mode is on before any UI settings are saved.
            Assert.True(service.Get().DarkMode);

            service.Save(new UiConfig { DarkMode = false, EnableSpeechTemplate = false });

            Assert.Equal((false, false), (service.Get().DarkMode, service.Get().EnableSpeechTemplate));
        }

        [Fact]
        public void ConfiguratorRefusesAnEmptyServerKeyOrToken()
        {
            using var plugin = new PluginHarness(_server.Url);
            var configurator = plugin.Configurator();

            // Saving is allowed only when server, key and token are all non-empty. Either an empty
            // string or null blocks it.
            Assert.True(configurator.CanSaveConfig("http://server", "key", "token"));
            Assert.False(configurator.CanSaveConfig("", "key", "token"));
            Assert.False(configurator.CanSaveConfig("http://server", null, "token"));
            Assert.False(configurator.CanSaveConfig("http://server", "key", ""));

            configurator.Server = "http://server";
            configurator.ApiKey = "key";
            // FirstAsync().Wait() reads the command's current CanExecute value synchronously, and
            // it stays false until the token is also set.
            Assert.False(configurator.SaveConfigCommand.CanExecute.FirstAsync().Wait());
            configurator.UserToken = "token";
            Assert.True(configurator.SaveConfigCommand.CanExecute.FirstAsync().Wait());
        }

        [Fact]
        public void ConfiguratorChecksTheAccountBeforeSaving()
        {
            using var plugin = new PluginHarness(_server.Url);
            var configurator = plugin.Configurator();

            // Unreachable server, wrong key and an account with no registers each fail the check.
            Assert.False(configurator.CheckAccessToNewPay(PluginHarness.Config("http://127.0.0.1:1")));
            Assert.False(configurator.CheckAccessToNewPay(PluginHarness.Config(_server.Url, apiKey: "wrong")));
            Assert.False(configurator.CheckAccessToNewPay(PluginHarness.Config(_server.Url, "empty-api-key", "empty-user-token")));
            Assert.True(configurator.CheckAccessToNewPay(PluginHarness.Config(_server.Url)));

            // Each failed check shows exactly one error message in order, and the successful check
            // shows none.
            Assert.Equal(new[]
            {
                "Ошибка: Неудалось получить доступ к сервису.\nПроверьте доступ к сети интернет.",
                "Ошибка: Система NewPay ответила ошибкой попробуйте еще раз.",
                "Ошибка: Система NewPay не активирована. Вернитесь на предыдущий шаг и проверьте корректность введенных данных."
            }, plugin.Views.Shown);
        }

        [Fact]
        public void ChoosingACashRegisterEnablesSaving()
        {
            using var plugin = new PluginHarness(_server.Url);
            // The view model takes an IScreen, and null is passed here to build it outside any
            // navigation host.
            var selection = plugin.Container.Resolve<CashRegisterSelectionViewModel>(new TypedParameter(typeof(IScreen), null));
            var register = new PosItem { Name = "Касса 2", Key = "pos-2" };
            selection.Items.Add(new PosItem { Name = "Касса 1", Key = "pos-1" });
            selection.Items.Add(register);
            Assert.False(selection.SaveConfigCommand.CanExecute.FirstAsync().Wait());

            // Selecting an item makes it the view model's Item, which is what enables saving.
            register.Selected = true;

            Assert.Same(register, selection.Item);
            Assert.True(selection.SaveConfigCommand.CanExecute.FirstAsync().Wait());
        }
    }
}
