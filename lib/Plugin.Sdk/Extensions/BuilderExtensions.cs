using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reflection;
using Autofac;
using Autofac.Builder;
using Autofac.Features.Scanning;
using Plugin.Sdk.Interfaces;
using Resto.Front.Api;

namespace Plugin.Sdk.Extensions.Builder
{
    public static class BuilderExtensions
    {
        public static ContainerBuilder AddAndRegisterWorkers(this ContainerBuilder builder, Assembly assembly,
            CompositeDisposable subscription) => AddAndRegister<IWorker>(builder, assembly, subscription);

        public static ContainerBuilder AddAndRegisterHandlers(this ContainerBuilder builder, Assembly assembly,
            CompositeDisposable subscription) => AddAndRegister<IHandler>(builder, assembly, subscription);

        public static ContainerBuilder AddAndRegisterPaymentProcessors(this ContainerBuilder builder, Assembly assembly,
            CompositeDisposable subscription) => AddAndRegister<IExternalPaymentProcessor>(builder, assembly, subscription,
            (context, processor) => context.Resolve<IOperationService>().RegisterPaymentSystem(processor));

        public static ContainerBuilder AddAndRegisterChequeTaskProcessor(this ContainerBuilder builder, Assembly assembly,
            CompositeDisposable subscription) => AddAndRegister<IChequeTaskProcessor>(builder, assembly, subscription,
            (context, processor) => context.Resolve<IOperationService>().RegisterChequeTaskProcessor(processor));

        /// <summary>
        ///     Registers the assembly's classes of that kind, creates them when the plug-in starts and hands them to the host;
        ///     what the host returns, and the instances, are disposed of with the subscription.
        /// </summary>
        private static ContainerBuilder AddAndRegister<T>(ContainerBuilder builder, Assembly assembly,
            CompositeDisposable subscription, Func<IComponentContext, T, IDisposable> register = null)
        {
            builder.RegisterLoadableTypes(assembly).AssignableTo<T>().As<T>().SingleInstance().ExternallyOwned();
            builder.RegisterBuildCallback(scope =>
            {
                foreach (var instance in scope.Resolve<IEnumerable<T>>())
                {
                    if (register != null)
                        subscription.Add(register(scope, instance));
                    if (instance is IDisposable disposable)
                        subscription.Add(disposable);
                }
            });
            return builder;
        }

        /// <summary>
        ///     The assembly's classes that load here: a host without WPF can't load the views,
        ///     nor the classes that hold WPF values.
        /// </summary>
        public static IRegistrationBuilder<object, ScanningActivatorData, DynamicRegistrationStyle> RegisterLoadableTypes(
            this ContainerBuilder builder, Assembly assembly)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                types = ex.Types.Where(type => type != null).ToArray();
            }

            return builder.RegisterTypes(types.Where(CanLoad).ToArray());
        }

        private static bool CanLoad(Type type)
        {
            try
            {
                // Asking what it implements makes the runtime load the class and its fields' types.
                typeof(IDisposable).IsAssignableFrom(type);
                return true;
            }
            catch (TypeLoadException)
            {
                return false;
            }
        }

        public static ContainerBuilder AddPluginConfigurations(this ContainerBuilder builder, Interfaces.IFrontPlugin frontPlugin)
        {
            frontPlugin.Configuration(builder);
            return builder;
        }

        public static ContainerBuilder AddGeneralConstantsService<T>(this ContainerBuilder builder)
            where T : IGeneralConstantsService
        {
            builder.RegisterType<T>().As<IGeneralConstantsService>().SingleInstance();
            return builder;
        }

        /// <summary>
        ///     The assembly's *Service classes as their interfaces and their base classes, a new one for each resolve.
        /// </summary>
        public static ContainerBuilder RegisterServices(this ContainerBuilder builder, Assembly assembly)
        {
            builder.RegisterLoadableTypes(assembly)
                .Where(type => type.Name.EndsWith("Service"))
                .AsImplementedInterfaces()
                .As(type => type.BaseType == typeof(object) ? Type.EmptyTypes : new[] { type.BaseType });
            return builder;
        }
    }
}
