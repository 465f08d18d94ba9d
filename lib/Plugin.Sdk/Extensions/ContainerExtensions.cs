/*
 * Lets startup code chained on a built container first create every component marked with
 * PrecreationAttribute, and then pass the container to the plug-in's Run together with the
 * subscription.
 */
using System.Linq;
using System.Reactive.Disposables;
using System.Reflection;
using Autofac;
using Autofac.Core;
using Plugin.Sdk.Interfaces;

namespace Plugin.Sdk.Extensions.Container
{
    public static class ContainerExtensions
    {
        /// <summary>Creates each registered class that carries <see cref="PrecreationAttribute" />.</summary>
        public static IContainer CreateAllWithPrecreationAttribute(this IContainer container)
        {
            // A marked registration is resolved once, through its first typed service; if a marked
            // registration has no typed service, First throws.
            var services = container.ComponentRegistry.Registrations
                .Where(registration => registration.Activator.LimitType.GetCustomAttribute<PrecreationAttribute>() != null)
                .Select(registration => registration.Services.OfType<TypedService>().First().ServiceType)
                .ToList();
            services.ForEach(service => container.Resolve(service));
            return container;
        }

        public static IContainer RunPlugin(this IContainer container, IFrontPlugin frontPlugin, CompositeDisposable subscription)
        {
            frontPlugin.Run(container, subscription);
            return container;
        }
    }
}
