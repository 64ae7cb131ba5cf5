/*
 * Pre-sync step for the iPod device. It reads the shared plugin config when it is constructed and
 * stores the update-started and update-completed handlers given to Initialize, while DoPreSync
 * takes no action.
 */
using System;
using log4net;
using Syrarel.SyncClient.Common;

namespace Syrarel.SyncClient.iTunesPlugin
{
    [Serializable]
    public class IPodMediaDevicePreSync : PluginWorker, IMediaDevicePreSync
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(IPodMediaDevicePreSync));

        private iTunesPluginConfig _config;
        private EventHandler<UpdateMediaDeviceEventArgs> _mediaDeviceUpdateStarted;
        private EventHandler<UpdateMediaDeviceEventArgs> _mediaDeviceUpdateCompleted;

        public IPodMediaDevicePreSync()
        {
            _config = iTunesPluginConfigManager.Instance.Config;
        }

        public void Initialize(EventHandler<UpdateMediaDeviceEventArgs> mediaDeviceUpdateStarted, 
            EventHandler<UpdateMediaDeviceEventArgs> mediaDeviceUpdateCompleted)
        {
            _mediaDeviceUpdateStarted = mediaDeviceUpdateStarted;
            _mediaDeviceUpdateCompleted = mediaDeviceUpdateCompleted;
        }

        /// <summary>
        /// Returns at once, so the pre-sync phase does no device work for the iPod.
        /// </summary>
        public void DoPreSync()
        {
        }
    }
}
