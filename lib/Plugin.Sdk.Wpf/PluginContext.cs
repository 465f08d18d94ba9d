using Autofac;

namespace Plugin.Sdk.Wpf
{
    /// <summary>
    ///     The plug-in's container, for what can't have it injected.
    /// </summary>
    public static class PluginContext
    {
        public static IContainer Container { get; private set; }

        public static void SetContainer(IContainer container) => Container = container;
    }
}
