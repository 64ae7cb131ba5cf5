/*
 * Holds the MTP plugin's settings as a single shared instance, backed by MTPPlugin.config in the
 * application data path. The config is loaded lazily on first read, and a failed or missing load
 * yields a new default config. Assigning a non-null config saves it straight away.
 */
using System;
using System.IO;
using Syrarel.SyncClient.Common.Factory;

namespace Syrarel.SyncClient.MTPPlugin
{
    [Serializable]
    public class MTPPluginConfigManager
    {
        //singleton
        public static readonly MTPPluginConfigManager Instance = new MTPPluginConfigManager();
        private MTPPluginConfigManager() { }

        private MTPPluginConfig _config;
        public MTPPluginConfig Config
        {
            get
            {
                if (_config == null)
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

        /// <summary>
        /// Computed when Instance is built, so the storage provider must already be registered when
        /// this class is first used.
        /// </summary>
        string _configPath = GetConfigFilePath();

        public void LoadConfig()
        {
            _config = MTPPluginConfig.Load(_configPath);
            if (_config == null)
            {
                _config = new MTPPluginConfig();
            }
        }

        /// <summary>
        /// Writes whatever _config holds, so Config must have been read or set beforehand.
        /// </summary>
        public void SaveConfig()
        {
            _config.Save(_configPath);
        }

        public static string GetConfigFilePath()
        {
            return Path.Combine(ServiceLocator.GetStorageProvider().ApplicationDataPath, "MTPPlugin.config");
        }
    }
}
