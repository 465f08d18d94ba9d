using System;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reflection;
using System.Threading;
using System.Windows;
using Autofac;
using Autofac.Core;
using Plugin.Sdk.Extensions.Builder;
using Plugin.Sdk.Wpf.Interfaces;
using Plugin.Sdk.Wpf.Services;
using ReactiveUI;
using Resto.Front.Api.UI;
using Splat;

namespace Plugin.Sdk.Wpf.Extensions
{
    public static class WpfExtensions
    {
        /// <summary>
        ///     Starts a WPF application on an STA thread of its own when the host has none,
        ///     and runs ReactiveUI's main thread scheduler on its dispatcher.
        /// </summary>
        public static void Initialize(this Application application)
        {
            if (application == null)
            {
                var started = new ManualResetEventSlim();
                var thread = new Thread(() =>
                {
                    var app = new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
                    app.Startup += (_, _) => started.Set();
                    app.Run();
                }) { IsBackground = true };
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                started.Wait();
            }

            RxApp.MainThreadScheduler = new DispatcherScheduler(Application.Current.Dispatcher);
        }

        /// <summary>Asks a PIN and says whether its user is an administrator; a cancelled or unknown PIN says no.</summary>
        public static bool CheckAdminPermission(this IViewManager viewManager)
        {
            var pin = viewManager.ShowKeyboard("Введите пин-код администратора", isPassword: true);
            if (pin == null)
                return false;

            try
            {
                var operations = Resto.Front.Api.PluginContext.Operations;
                return operations.IsAdministrator(operations.AuthenticateByPin(pin));
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Each view as IViewFor of its view model, each view model, and the dialog service.</summary>
        public static ContainerBuilder RegisterScreens(this ContainerBuilder builder, Assembly assembly)
        {
            builder.RegisterLoadableTypes(assembly).AsClosedTypesOf(typeof(IViewFor<>));
            builder.RegisterLoadableTypes(assembly).AssignableTo<IRoutableViewModel>().AsSelf();
            builder.RegisterType<DialogService>().As<IDialogService>().SingleInstance();
            return builder;
        }

        public static IContainer SetContainerToLocator(this IContainer container, Action<IContainer> setContainer)
        {
            setContainer(container);
            return container;
        }

        /// <summary>ReactiveUI's locator serves the themes and the views from the container.</summary>
        public static IContainer SetReactiveLifetimeScope(this IContainer container)
        {
            var types = container.ComponentRegistry.Registrations
                .SelectMany(registration => registration.Services.OfType<TypedService>())
                .Select(service => service.ServiceType)
                .Where(type => type.Name == nameof(ResourceService) || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IViewFor<>))
                .Distinct();
            foreach (var type in types)
                Locator.CurrentMutable.Register(() => container.Resolve(type), type);
            return container;
        }
    }
}
