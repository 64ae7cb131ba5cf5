/*
 * Runs after a sync and pushes changes to the connected iPod through the shared iTunesAppManager
 * instance. It does so only when that instance's DeviceUpdateNeeded flag is set and the plugin
 * config has AutoSyncIpod on. Initialize must run before DoPostSync, so that the handlers it
 * stores can be passed on to SyncIPod.
 */
using System;
using log4net;
using Syrarel.SyncClient.Common;

namespace Syrarel.SyncClient.iTunesPlugin
{
    [Serializable]
    public class IPodMediaDevicePostSync : PluginWorker, IMediaDevicePostSync
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(IPodMediaDevicePostSync));

        private iTunesPluginConfig _config;
        private EventHandler<UpdateMediaDeviceEventArgs> _mediaDeviceUpdateStarted;
        private EventHandler<UpdateMediaDeviceEventArgs> _mediaDeviceUpdateCompleted;

        public IPodMediaDevicePostSync()
        {
            _config = iTunesPluginConfigManager.Instance.Config;
        }

        public void Initialize(EventHandler<UpdateMediaDeviceEventArgs> mediaDeviceUpdateStarted, 
            EventHandler<UpdateMediaDeviceEventArgs> mediaDeviceUpdateCompleted)
        {
            _mediaDeviceUpdateStarted = mediaDeviceUpdateStarted;
            _mediaDeviceUpdateCompleted = mediaDeviceUpdateCompleted;
        }

        public void DoPostSync()
        {
            if (NeedsToSyncToDevice())
            {
                iTunesAppManager.Instance.SyncIPod(_mediaDeviceUpdateStarted, _mediaDeviceUpdateCompleted, this);
                // The flag is cleared only after SyncIPod returns. If SyncIPod throws, the flag
                // stays set and the next DoPostSync tries again.
                iTunesAppManager.Instance.DeviceUpdateNeeded = false;
            }
        }

        private bool NeedsToSyncToDevice()
        {
            if (iTunesAppManager.Instance.DeviceUpdateNeeded && _config.AutoSyncIpod)
                return true;
            return false;
        }
    }
}
