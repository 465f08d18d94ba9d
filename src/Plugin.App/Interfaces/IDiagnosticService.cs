using System.Collections.Generic;
using Plugin.Sdk.Wpf.Dialogs.Diagnostics.Models;

namespace Plugin.App.Interfaces
{
    /// <summary>
    ///     Checks of the plug-in's set-up.
    /// </summary>
    public interface IDiagnosticService
    {
        IEnumerable<DiagnosticItem> GetDiagnosticItems();
    }
}
