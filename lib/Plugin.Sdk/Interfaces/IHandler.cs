using System;

namespace Plugin.Sdk.Interfaces
{
    /// <summary>
    ///     Subscribes to the host when the plug-in starts; disposed of when it stops.
    /// </summary>
    public interface IHandler : IDisposable
    {
    }

    /// <summary>
    ///     Works in the background from the plug-in's start; disposed of when it stops.
    /// </summary>
    public interface IWorker : IDisposable
    {
    }
}
