/*
 * Holds a dark and a light theme dictionary, loaded from relative URIs that subclasses supply;
 * SetTheme merges one of them into a view's resources, chosen by IsDarkTheme.
 */
using System;
using System.Windows;

namespace Plugin.Sdk.Wpf.Services
{
    /// <summary>
    ///     The plug-in's dark and light themes.
    /// </summary>
    public abstract class ResourceService
    {
        private ResourceDictionary _dark;
        private ResourceDictionary _light;

        protected abstract string DarkThemeUri { get; }
        protected abstract string LightThemeUri { get; }
        protected abstract bool IsDarkTheme { get; }

        /// <summary>
        /// Must run before SetTheme, because until then both dictionary fields are null.
        /// </summary>
        public void Load()
        {
            _dark = new ResourceDictionary { Source = new Uri(DarkThemeUri, UriKind.Relative) };
            _light = new ResourceDictionary { Source = new Uri(LightThemeUri, UriKind.Relative) };
        }

        /// <summary>Merges the chosen theme into a view's resources.</summary>
        public void SetTheme(ResourceDictionary resources) => resources.MergedDictionaries.Add(IsDarkTheme ? _dark : _light);
    }
}
