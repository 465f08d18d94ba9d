/*
 * Fixed constants for the plugin: license module id, release version, user pin, error-reporting
 * and logging endpoints, project name and release type.
 */
using Plugin.Sdk.Interfaces;

namespace Plugin.App.Services
{
    /// <inheritdoc cref="IGeneralConstantsService" />
    public sealed class GeneralConstantsService : IGeneralConstantsService
    {
        public const int PluginLicense = 21016318;
        /// <summary>
        /// Exposes the compile-time license constant through the interface, so both views always
        /// give the same number.
        /// </summary>
        public int PluginLicenseModuleId => PluginLicense;

        public const string Version = "0.8.58";
        public string IikoUserPin { get; } = "YOUR_IIKO_USER_PIN";
        public string ReleaseVersion { get; } = Version;
        public string SentryDsn { get; } = "https://YOUR_SENTRY_KEY@sentry.vendor.example/38";
        public string ElkUrl { get; } = "https://crm4rest.elk.vendor.example";
        public string ProjectName { get; } = "iiko-newpay";
        public string ReleaseType { get; } = "official";
    }
}
