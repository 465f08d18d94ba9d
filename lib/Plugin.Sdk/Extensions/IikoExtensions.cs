using System;
using System.Collections.Generic;
using System.IO;
using Autofac;
using Resto.Front.Api;
using Serilog;

namespace Plugin.Sdk.Extensions
{
    public static class IikoExtensions
    {
        /// <summary>The host's services into the container.</summary>
        public static ContainerBuilder AddIiko(this ContainerBuilder builder)
        {
            builder.Register(context => PluginContext.Operations).As<IOperationService>().ExternallyOwned();
            builder.Register(context => PluginContext.Integration).As<IPluginIntegrationService>().ExternallyOwned();
            builder.Register(context => PluginContext.Notifications).As<INotificationService>().ExternallyOwned();
            return builder;
        }

        /// <summary>
        ///     A Serilog logger enriched with the plug-in's tags, writing to the host's configs directory;
        ///     it is also the static <see cref="Log.Logger" />, set when the container is built.
        /// </summary>
        public static ContainerBuilder AddLogger(this ContainerBuilder builder,
            Func<LoggerConfiguration> configuration, Func<IComponentContext, Dictionary<string, string>> getTags)
        {
            builder.Register(context =>
            {
                var loggerConfiguration = configuration();
                foreach (var tag in getTags(context))
                    loggerConfiguration.Enrich.WithProperty(tag.Key, tag.Value);

                var path = Path.Combine(context.Resolve<IPluginIntegrationService>().GetConfigsDirectoryPath(), "logs", "plugin.log");
                return Log.Logger = loggerConfiguration.WriteTo.File(path).CreateLogger();
            }).As<ILogger>().SingleInstance();

            builder.RegisterBuildCallback(scope => scope.Resolve<ILogger>());
            return builder;
        }
    }
}
