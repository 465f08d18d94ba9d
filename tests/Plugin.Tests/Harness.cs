using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reactive.Disposables;
using System.Threading;
using Autofac;
using Autofac.Core;
using Clients.NewPay.Models;
using Plugin.App.Enums;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Plugin.App.Services;
using Plugin.App.Wpf.ViewModels.Configs;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Extensions.Builder;
using Plugin.Sdk.Extensions.Container;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf.Enums;
using Plugin.Sdk.Wpf.Extensions;
using Plugin.Sdk.Wpf.Interfaces;
using ReactiveUI;
using Resto.Front.Api.InMemory;
using Resto.Front.Api.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Plugin.Tests
{
    /// <summary>The NewPay stand-in server on a free loopback port, for the whole run.</summary>
    public sealed class NewPayServer : IDisposable
    {
        private readonly Process _process;

        public NewPayServer()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
            listener.Stop();

            var directory = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(directory.FullName, "Plugin.sln")))
                directory = directory.Parent;
            var configuration = AppDomain.CurrentDomain.BaseDirectory.Contains("Release") ? "Release" : "Debug";
            var dll = Path.Combine(directory.FullName, "stubs", "NewPayServer", "bin", configuration, "net10.0", "NewPayServer.dll");
            _process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --urls {Url}") { UseShellExecute = false });

            using var client = new HttpClient();
            for (var attempt = 0; ; attempt++)
            {
                try
                {
                    client.GetStringAsync(Url).Wait();
                    return;
                }
                catch (Exception) when (attempt < 100)
                {
                    Thread.Sleep(300);
                }
            }
        }

        public string Url { get; }

        /// <summary>What the server answers the test account.</summary>
        public string Get(string path)
        {
            using var client = new HttpClient();
            client.DefaultRequestHeaders.Add("ApiKey", "test-api-key");
            client.DefaultRequestHeaders.Add("UserToken", "test-user-token");
            return client.GetStringAsync(path.StartsWith("http") ? path : Url + path).Result;
        }

        public void Dispose()
        {
            _process.Kill();
            _process.WaitForExit();
        }
    }

    [CollectionDefinition("NewPay")]
    public class NewPayCollection : ICollectionFixture<NewPayServer>
    {
    }

    /// <summary>
    ///     The plug-in in the in-memory host, its container built by the SDK's chain as EntryPoint builds it,
    ///     less the WPF application that this machine can't run; its windows are recorded by <see cref="Views" />.
    /// </summary>
    public sealed class PluginHarness : IDisposable
    {
        public const string UserPin = "YOUR_IIKO_USER_PIN";
        private readonly CompositeDisposable _subscription = new CompositeDisposable();

        public PluginHarness(string server, string apiKey = "test-api-key", string userToken = "test-user-token",
            bool fakeViewService = false)
        {
            Host = new FrontHost(Path.Combine(Path.GetTempPath(), "plugin-tests", Guid.NewGuid().ToString("N"))).Install();
            Host.PaymentTypes.Add(NewPayType);
            Host.Users[UserPin] = false;

            var frontPlugin = new FrontPlugin();
            var assembly = typeof(EntryPoint).Assembly;
            var builder = new ContainerBuilder()
                .AddIiko()
                .AddLogger(() => new Serilog.LoggerConfiguration(), frontPlugin.GetTags)
                .AddAndRegisterWorkers(assembly, _subscription)
                .AddAndRegisterHandlers(assembly, _subscription)
                .AddPluginConfigurations(frontPlugin)
                .AddGeneralConstantsService<GeneralConstantsService>()
                .AddAndRegisterPaymentProcessors(assembly, _subscription)
                .AddAndRegisterChequeTaskProcessor(assembly, _subscription)
                .RegisterScreens(assembly)
                .RegisterServices(assembly);
            builder.RegisterInstance(Views).As<IDialogService>();
            if (fakeViewService)
                builder.RegisterInstance(Views).As<IViewService>();

            Container = builder.Build()
                .SetContainerToLocator(Sdk.Wpf.PluginContext.SetContainer)
                .SetReactiveLifetimeScope()
                .CreateAllWithPrecreationAttribute()
                .RunPlugin(frontPlugin, _subscription);
            Container.Resolve<BaseConfigurationService<NewPayConfig>>().Save(Config(server, apiKey, userToken));
            // LazyCache's default cache is the process's: what an earlier test saved must not stay in it.
            Container.Resolve<BaseConfigurationService<UiConfig>>().Save(new UiConfig { DarkMode = true, EnableSpeechTemplate = true });
        }

        public FrontHost Host { get; }
        public IContainer Container { get; }
        public PaymentType NewPayType { get; } = new PaymentType { Name = "NewPay", PaymentSystemKey = "new_pay_key" };
        public FakeViews Views { get; } = new FakeViews();

        public static NewPayConfig Config(string server, string apiKey = "test-api-key", string userToken = "test-user-token") =>
            new NewPayConfig { Server = server, ApiKey = apiKey, UserToken = userToken, PosKey = "pos-1", PayLifetimeInSecond = 600 };

        public NewPayConfiguratorViewModel Configurator() => Container.Resolve<NewPayConfiguratorViewModel>(
            new TypedParameter(typeof(IScreen), null), new NamedParameter("viewManager", Host));

        public void Dispose()
        {
            _subscription.Dispose();
            Container.Dispose();
            Serilog.Log.CloseAndFlush();
        }
    }

    /// <summary>Records the windows that the plug-in asks for, since WPF doesn't run here.</summary>
    public class FakeViews : IDialogService, IViewService
    {
        public List<string> Shown { get; } = new List<string>();
        public Action SpeechTemplateAction { get; private set; }
        public Action<IPurchaseService, NewPayPaymentData> GuestAction { get; set; }

        public void ShowDialog<TViewModel>(params Parameter[] parameters) where TViewModel : class, IRoutableViewModel =>
            Shown.Add(typeof(TViewModel).Name);

        public TViewModel Show<TViewModel>(ProcessAttachingType attachingType, System.Windows.Forms.Screen screen,
            params Parameter[] parameters) where TViewModel : class, IRoutableViewModel => throw new NotSupportedException();

        public void Navigate<TViewModel>(IScreen screen) where TViewModel : class, IRoutableViewModel => Shown.Add(typeof(TViewModel).Name);

        public void ShowNotification(string title, string message, string buttonText) => Shown.Add($"{title}: {message}");

        public void ShowNewPayActionDialog(Action action)
        {
            Shown.Add(nameof(ShowNewPayActionDialog));
            SpeechTemplateAction = action;
        }

        public void ShowNewPayConfiguratorDialog(IViewManager viewManager) => Shown.Add(nameof(ShowNewPayConfiguratorDialog));

        public void ShowUiConfiguratorDialog(IViewManager viewManager) => Shown.Add(nameof(ShowUiConfiguratorDialog));

        public GuestQrViewModel ShowGuestQr(string qrCodeString) => throw new NotSupportedException();

        public void ShowNewPayWait(string title, string description, string cancelButtonText, Func<PayStatus> isComplete,
            Func<PayStatus> isForceComplete, Action onCancel, Action onComplete) => throw new NotSupportedException();

        public void ShowWaitPaymentDialog(IPurchaseService purchaseService, NewPayPaymentData paymentData)
        {
            Shown.Add(nameof(ShowWaitPaymentDialog));
            GuestAction?.Invoke(purchaseService, paymentData);
        }
    }
}
