using System.Collections.Generic;
using System.Reactive.Disposables;
using Autofac;

namespace Plugin.Sdk.Interfaces
{
    /// <summary>
    ///     What a plug-in adds to the SDK's start: its log tags, its registrations, and its own run and stop.
    /// </summary>
    public interface IFrontPlugin
    {
        Dictionary<string, string> GetTags(IComponentContext context);
        void Configuration(ContainerBuilder builder);
        void Run(IContainer container, CompositeDisposable subscription);
        void Stop(IContainer container);
    }
}
