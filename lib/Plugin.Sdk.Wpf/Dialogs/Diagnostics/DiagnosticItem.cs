/*
 * Holds the result of one set-up check: a name, Success or Error, and information text, which the
 * diagnostics button shows only for checks that are not Success.
 */
using Plugin.Sdk.Wpf.Dialogs.Diagnostics.Enums;

namespace Plugin.Sdk.Wpf.Dialogs.Diagnostics.Enums
{
    public enum DiagnosticsStatus
    {
        Success,
        Error
    }
}

namespace Plugin.Sdk.Wpf.Dialogs.Diagnostics.Models
{
    /// <summary>
    ///     One check of the plug-in's set-up.
    /// </summary>
    public class DiagnosticItem
    {
        public string Name { get; set; }
        public string Information { get; set; }
        public DiagnosticsStatus Status { get; set; }
    }
}
