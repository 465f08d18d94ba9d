/*
 * Supplies NewPay connection settings through the shared configuration base. It names the base and
 * user config files and builds the default config used when no stored values apply.
 */
using Clients.NewPay.Models;
using LazyCache;
using Plugin.Sdk.Services;
using Resto.Front.Api;
using Serilog;
using System;

namespace Plugin.App.Services.Configs
{
    /// <summary>
    ///     Сервис конфигурации приложения
    /// </summary>
    public sealed class NewPayConfigurationService : BaseConfigurationService<NewPayConfig>
    {
        /// <summary>
        /// Passes null in the third base-constructor slot, where UiConfigurationService passes its
        /// logger.
        /// </summary>
        public NewPayConfigurationService(IPluginIntegrationService integrationService, IAppCache appCache) 
            : base(integrationService, appCache, null)
        {
        }

        #region Overrides of BaseConfigurationService<NewPayConfig>

        protected override string BaseConfigFileName => "base.newpay_config.xml";
        protected override string ConfigFileName => "newpay_config.xml";
        
        protected override NewPayConfig GetDefaultConfig() => new NewPayConfig
        {
            Server = "https://newpayb2b.pro",
            ApiKey = string.Empty,
            UserToken = string.Empty,
            PosKey = string.Empty,
            PayLifetimeInSecond = (int)TimeSpan.FromMinutes(10).TotalSeconds
        };

        #endregion
    }
}
