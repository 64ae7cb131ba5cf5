/*
 * Runs the MTP plugin's media-manager start-up. Initialize stores the started handler.
 * InitializeMediaManager then checks the config read at construction. Only when the plugin is
 * enabled does it PNG-encode the logo, fire the started event with that image and a scanning
 * message, and report the manager as running.
 */
using System;
using System.IO;
using log4net;
using Syrarel.SyncClient.Common;
using System.Drawing.Imaging;

namespace Syrarel.SyncClient.MTPPlugin
{
    [Serializable]
    public class MTPMediaManagerInitialize : PluginWorker, IMediaManagerInitialize
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(MTPMediaManagerInitialize));

        MTPPluginConfig _config;
        EventHandler<MediaManagerEventArgs> _mediaManagerInterfaceStarted;

        public MTPMediaManagerInitialize()
        {
            _config = MTPPluginConfigManager.Instance.Config;
        }

        public MediaManagerInfo InitializeMediaManager()
        {
            MediaManagerInfo mediaManagerInfo = new MediaManagerInfo();

            if (_log.IsInfoEnabled)
            {
                _log.Info("MTP InitializeMediaManager running in AppDomain:" + AppDomain.CurrentDomain.FriendlyName);
            }

            // When the plugin is disabled, the info object is returned as newly constructed and no
            // event fires.
            if (!_config.IsEnabled)
            {
                return mediaManagerInfo;
            }

            byte[] imageData = null;
            using (MemoryStream ms = new MemoryStream())
            {
                Images.playforsure_logo.Save(ms, ImageFormat.Png);
                imageData = ms.ToArray();
            }

            MediaManagerEventArgs args = new MediaManagerEventArgs(imageData, "MTP", "Scanning for USB Players");
            // The handler comes from Initialize, so that call must come first for anyone to
            // receive this event.
            EventManager.FireEvent<MediaManagerEventArgs>(_mediaManagerInterfaceStarted, args, this);

            mediaManagerInfo.IsMediaManagerRunning = true;
            
            return mediaManagerInfo;
        }

        /// <summary>
        /// Store the events we need
        /// </summary>
        public void Initialize(EventHandler<MediaManagerEventArgs> mediaManagerInterfaceStarted)
        {
            _mediaManagerInterfaceStarted = mediaManagerInterfaceStarted;
        }
    }
}
