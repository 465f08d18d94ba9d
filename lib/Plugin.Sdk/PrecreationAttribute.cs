using System;

namespace Plugin.Sdk
{
    /// <summary>
    ///     A registered class that the SDK creates when the plug-in starts.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PrecreationAttribute : Attribute
    {
    }
}
