// Replacement for ReactiveUI.Fody's helpers (not served): the attribute that the weaver looks for.
using System;

namespace ReactiveUI.Fody.Helpers
{
    /// <summary>An auto-property whose setter raises PropertyChanged, once woven.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ReactiveAttribute : Attribute
    {
    }
}
