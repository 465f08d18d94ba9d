/*
 * Chooses the light or dark theme resource for the plugin's WPF views from the UI configuration's
 * DarkMode setting.
 */
using Plugin.App.Models;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf.Services;

namespace Plugin.App.Services
{
    public class SimpleResourceService : ResourceService
    {
        private readonly BaseConfigurationService<UiConfig> _config;
        protected override string DarkThemeUri => "/Plugin;component/App/Wpf/Styles/Theme.Colors.Dark.xaml";
        protected override string LightThemeUri => "/Plugin;component/App/Wpf/Styles/Theme.Colors.Light.xaml";

        public SimpleResourceService(BaseConfigurationService<UiConfig> config)
        {
            _config = config;
            // _config is assigned before Load runs, so the theme check has its configuration
            // available.
            Load();
        }

        /// <summary>
        /// The configuration is read on every access, so the theme follows the current DarkMode
        /// value.
        /// </summary>
        protected override bool IsDarkTheme => _config.Get().DarkMode;
    }
}
