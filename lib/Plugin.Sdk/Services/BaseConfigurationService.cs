/*
 * Reads and writes one XML settings object of type T in the host's configs directory and caches
 * the loaded value under the type's full name. Get serves the value from the cache or loads it.
 * Save writes the file and evicts the entry, so the next Get reads the file again.
 */
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using LazyCache;
using Resto.Front.Api;
using Serilog;

namespace Plugin.Sdk.Services
{
    /// <summary>
    ///     A settings file of the plug-in in the host's configs directory, kept in the cache.
    /// </summary>
    public abstract class BaseConfigurationService<T> where T : class
    {
        private readonly IPluginIntegrationService _integrationService;
        private readonly IAppCache _appCache;
        private readonly ILogger _logger;

        protected BaseConfigurationService(IPluginIntegrationService integrationService, IAppCache appCache, ILogger logger)
        {
            _integrationService = integrationService;
            _appCache = appCache;
            _logger = logger;
        }

        protected abstract string BaseConfigFileName { get; }
        protected abstract string ConfigFileName { get; }
        protected abstract T GetDefaultConfig();

        /// <summary>
        /// There is one entry per settings type, so two services for the same T share it.
        /// </summary>
        private string CacheKey => typeof(T).FullName;

        private string GetPath(string fileName) => Path.Combine(_integrationService.GetConfigsDirectoryPath(), fileName);

        public T Get() => _appCache.GetOrAdd(CacheKey, Load);

        /// <summary>The saved settings, else the base ones, else the defaults.</summary>
        public T Load()
        {
            // ConfigFileName wins over BaseConfigFileName; with neither file present, the defaults
            // are returned but not written to disk.
            var path = new[] { ConfigFileName, BaseConfigFileName }.Select(GetPath).FirstOrDefault(File.Exists);
            if (path == null)
                return GetDefaultConfig();

            using var stream = File.OpenRead(path);
            // A malformed file makes the deserializer throw, and Load does not catch it.
            return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
        }

        public void Save(T config)
        {
            using (var stream = File.Create(GetPath(ConfigFileName)))
                new XmlSerializer(typeof(T)).Serialize(stream, config);

            // The entry is evicted only after the write, so a failed write leaves the cached value
            // as it was.
            _appCache.Remove(CacheKey);
            _logger?.Information("Настройки сохранены в {ConfigFileName}", ConfigFileName);
        }
    }
}
