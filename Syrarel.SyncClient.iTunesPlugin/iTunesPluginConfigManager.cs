/*
 * Process-wide holder for the single iTunesPluginConfig. The config is loaded lazily from
 * iTunesPlugin.config under the storage provider's application data path the first time Config is
 * read. Setting Config to a non-null object saves it at once. SaveConfig writes whatever instance
 * is current, so changes made to the shared object reach disk only when SaveConfig is called.
 */
using System;
using System.IO;
using Syrarel.SyncClient.Common.Factory;

namespace Syrarel.SyncClient.iTunesPlugin
{
    [Serializable]
    public class iTunesPluginConfigManager
    {
        public static readonly iTunesPluginConfigManager Instance = new iTunesPluginConfigManager();

        private iTunesPluginConfigManager()
        {
        }

        private iTunesPluginConfig _config = null;
        public iTunesPluginConfig Config
        {
            get
            {
                if (null == _config)
                {
                    LoadConfig();
                }
                return _config;
            }
            set
            {
                _config = value;
                if (_config != null)
                {
                    SaveConfig();
                }
            }
        }

        public void LoadConfig()
        {
            _config = iTunesPluginConfig.Load(_configPath);

            // Load never returns null, so this check is a second guard.
            if (null == _config)
            {
                _config = new iTunesPluginConfig();
            }
        }

        public void SaveConfig()
        {
            _config.Save(_configPath);
        }

        public static string GetConfigFilePath()
        {
            return Path.Combine(ServiceLocator.GetStorageProvider().ApplicationDataPath, "iTunesPlugin.config");
        } 

        /// <summary>
        /// Field initializers run before the constructor body, so ServiceLocator is queried once,
        /// when the class is first initialized.
        /// </summary>
        private string _configPath = GetConfigFilePath();
    }
}
