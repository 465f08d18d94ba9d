/*
 * Supplies UI settings through the shared configuration base. It names its base and user XML files
 * and builds the defaults, with dark mode and speech template both on.
 */
using LazyCache;
using Plugin.App.Models;
using Plugin.Sdk.Services;
using Resto.Front.Api;
using Serilog;

namespace Plugin.App.Services.Configs
{
    /// <summary>
    ///     Сервис конфигурации приложения
    /// </summary>
    public sealed class UiConfigurationService : BaseConfigurationService<UiConfig>
    {
        /// <summary>
        /// The logger goes straight to the base; this class adds no state of its own.
        /// </summary>
        public UiConfigurationService(IPluginIntegrationService integrationService, IAppCache appCache, ILogger logger) 
            : base(integrationService, appCache, logger)
        {
        }

        #region Overrides of BaseConfigurationService<UiConfig>

        protected override string BaseConfigFileName => "base.ui_config.xml";
        protected override string ConfigFileName => "ui_config.xml";
        
        protected override UiConfig GetDefaultConfig() => new UiConfig
        {
            DarkMode = true,
            EnableSpeechTemplate = true,
        };

        #endregion
    }
}
