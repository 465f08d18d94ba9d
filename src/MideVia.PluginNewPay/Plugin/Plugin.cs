/*
 * Hosts the NewPay payment plugin inside the front application. The `EntryPoint` constructor
 * builds an Autofac container by scanning the executing assembly for workers, handlers, payment
 * and cheque processors, screens and services, then starts it through `FrontPlugin`. `Dispose`
 * shuts down in order: stop the plugin, dispose the container, dispose the shared subscriptions,
 * then flush logging. `FrontPlugin` provides logger tags from the NewPay configuration and
 * registers the cache, the configuration object and the payment and POS clients. A single
 * `CompositeDisposable` is handed to every registration step and to `RunPlugin`, so one `Dispose`
 * call releases all their subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using Autofac;
using Clients.NewPay.Models;
using Plugin.App.Services;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Extensions.Builder;
using Plugin.Sdk.Wpf.Extensions;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Services;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Plugin.Sdk.Extensions.Container;

namespace Plugin
{
    [PluginLicenseModuleId(21016318)]
    public sealed class EntryPoint : Resto.Front.Api.IFrontPlugin
    {
        private readonly IContainer _container;
        private readonly Plugin.Sdk.Interfaces.IFrontPlugin _frontPlugin;
        /// <summary>
        /// Collects the subscriptions created by the registration steps and by `RunPlugin`; it is
        /// disposed only after the container.
        /// </summary>
        private readonly System.Reactive.Disposables.CompositeDisposable _subscription;

        public EntryPoint()
        {
            // Startup failures are logged and not rethrown, so the host still receives an
            // instance; any field assigned after the failing step stays null.
            try
            {
                var executingAssembly = Assembly.GetExecutingAssembly();

                System.Windows.Application.Current.Initialize();

                _subscription = new System.Reactive.Disposables.CompositeDisposable();

                // Created before the builder because the logger's tag delegate,
                // `AddPluginConfigurations` and `RunPlugin` all take this instance.
                _frontPlugin = new FrontPlugin();

                // Registrations come before `Build`; the steps after it act on the built
                // container: publishing it to the WPF locator, creating precreated components and
                // finally running the plugin.
                _container = new ContainerBuilder()
                    .AddIiko()
                    .AddLogger(() => new Serilog.LoggerConfiguration(), _frontPlugin.GetTags)
                    .AddAndRegisterWorkers(executingAssembly, _subscription)
                    .AddAndRegisterHandlers(executingAssembly, _subscription)
                    .AddPluginConfigurations(_frontPlugin)
                    .AddGeneralConstantsService<GeneralConstantsService>()
                    .AddAndRegisterPaymentProcessors(executingAssembly, _subscription)
                    .AddAndRegisterChequeTaskProcessor(executingAssembly, _subscription)
                    .RegisterScreens(executingAssembly)
                    .RegisterServices(executingAssembly)
                    .Build()
                    .SetContainerToLocator(Plugin.Sdk.Wpf.PluginContext.SetContainer)
                    .SetReactiveLifetimeScope()
                    .CreateAllWithPrecreationAttribute()
                    .RunPlugin(_frontPlugin, _subscription);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Each teardown step has its own try block, so a failure in one still lets the later steps
        /// run. `InvalidComObjectException` is logged only as a warning; anything else is logged as
        /// an error.
        /// </summary>
        public void Dispose()
        {
            try
            {
                _frontPlugin.Stop(_container);
            }
            catch (InvalidComObjectException ex)
            {
                PluginContext.Log.Warn(ex.Message);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex.Message, ex);
            }

            try
            {
                _container.Dispose();
            }
            catch (InvalidComObjectException ex)
            {
                PluginContext.Log.Warn(ex.Message);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex.Message, ex);
            }

            try
            {
                _subscription.Dispose();
            }
            catch (InvalidComObjectException ex)
            {
                PluginContext.Log.Warn(ex.Message);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex.Message, ex);
            }

            // Runs after all teardown so Serilog events written while stopping are flushed.
            Serilog.Log.CloseAndFlush();
            PluginContext.Log.Info("Plugin stopped.");
        }
    }
    
    public class FrontPlugin : Plugin.Sdk.Interfaces.IFrontPlugin
    {
        /// <summary>
        /// Resolves the configuration service on every call and returns one tag, "UserToken",
        /// holding the currently configured token.
        /// </summary>
        public Dictionary<string, string> GetTags(IComponentContext context)
        {
            return new Dictionary<string, string>()
            {
                {"UserToken", context.Resolve<BaseConfigurationService<NewPayConfig>>().Get().UserToken}
            };
        }

        public void Configuration(ContainerBuilder builder)
        {
            // One shared cache instance for the whole container.
            builder.Register(context => new LazyCache.CachingService()).As<LazyCache.IAppCache>().SingleInstance();

            // `Get()` runs on each resolution, so every consumer receives the configuration
            // current at that moment.
            builder.Register(context => context.Resolve<BaseConfigurationService<NewPayConfig>>().Get()).AsSelf();

            builder.RegisterType<Clients.NewPay.Payment.PaymentClient>()
                .As<Clients.NewPay.Payment.IPaymentClient>();

            builder.RegisterType<Clients.NewPay.Pos.PosClient>()
                .As<Clients.NewPay.Pos.IPosClient>();
        }

        /// <summary>
        /// Run and Stop do nothing, so all startup and shutdown work lies in the container pipeline
        /// and `EntryPoint.Dispose`.
        /// </summary>
        public void Run(IContainer container, System.Reactive.Disposables.CompositeDisposable subscription)
        {
        }

        public void Stop(IContainer container)
        {
        }
    }
}
