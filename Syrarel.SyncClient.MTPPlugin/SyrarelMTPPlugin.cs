/*
 * Holds the plugin's saved device profile type, a background monitor that notices newly connected
 * devices, and a post-sync step. The monitor polls every five seconds until cancelled. It lists
 * connected device IDs and compares them with the previous poll. For each new ID it shows a
 * preference dialog if the config does not know the device, or otherwise checks the stored
 * preference. It raises a notification when any new device should sync. The post-sync class keeps
 * the two callbacks given to Initialize, and its DoPostSync only waits three seconds.
 */
using System;
using System.Collections.Generic;

namespace Syrarel.SyncClient.MTPPlugin
{
    using Syrarel.SyncClient.Common;
    using log4net;
    using System.Windows.Forms;
    using Syrarel.SyncClient.MTPConnector;
	using System.Threading;
	using PortableDeviceApiLib;
	using PortableDeviceConstants;
	using Microsoft.Win32;
    using System.IO.IsolatedStorage;
    using System.ComponentModel;

    /// <summary>
    /// One device's saved choice; a new profile defaults to Sync, and LastSynced stays
    /// DateTime.MinValue until set.
    /// </summary>
    [System.Serializable]
    public class KnownMTPDeviceProfile
    {
        private string _deviceID = "";
        private string _friendlyName = "";
        private KnownMTPDeviceSyncPreference _syncPreference = KnownMTPDeviceSyncPreference.Sync;
        private DateTime _lastSynced;

        public KnownMTPDeviceProfile()
        {

        }

        public string DeviceID
        {
            get { return _deviceID; }
            set { _deviceID = value; }
        }
        public string FriendlyName
        {
            get { return _friendlyName; }
            set { _friendlyName = value; }
        }
        public KnownMTPDeviceSyncPreference SyncPreference
        {
            get { return _syncPreference; }
            set { _syncPreference = value; }
        }
        public DateTime LastSynced
        {
            get { return _lastSynced; }
            set { _lastSynced = value; }
        }
    }

    public class MTPTargetMonitor: PluginTargetMonitor
    {
        private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(typeof(MTPTargetMonitor)); 

        /// <summary>
        /// IDs seen on the previous poll, replaced wholesale each time, so a device that is
        /// unplugged and plugged back in counts as new again.
        /// </summary>
        private List<string> _knownMTPDevices = new List<string>(); 

        /// <summary>
        /// An exception from one check is logged and the loop goes on. The sleep also runs while
        /// paused, so pausing only skips checks, and cancellation is noticed within about five
        /// seconds.
        /// </summary>
        protected override void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            //  This worker contains an event loop that will fire the FireNotify() event when a device issue is noticed.
            //
            while (!((BackgroundWorker)sender).CancellationPending)
            {
                if (!_paused)
                {                    
                    try
                    {
                        if (ShouldSync())
                            FireNotify();
                    }
                    catch (Exception ex)
                    {
                        _log.Error("MTP Monitor Exception", ex);
                    }
                }

                Thread.Sleep(5000);
            }
        }

        /// <summary>
        /// Only devices absent from the previous poll are considered, so each connection is checked
        /// at most once; on the first poll every connected device counts as new.
        /// </summary>
        private bool ShouldSync()
        {
            MTPConnector mtpConnector = new MTPConnector();

            string[] connectedDevices = mtpConnector.EnumerateConnectedDevices();

            List<string> foundDevices = new List<string>();
            foreach (string connectedDevice in connectedDevices)
            {
                if (!_knownMTPDevices.Contains(connectedDevice))
                {
                    foundDevices.Add(connectedDevice);
                }
            }

            // Updated before any dialog runs, so a device is not offered again on the next poll
            // even if a dialog or config read throws.
            _knownMTPDevices = new List<string>(connectedDevices);

            bool shouldSync = false;
            foreach (string foundDevice in foundDevices)
            {
                _log.Info("MTP checking config for device: " + foundDevice);
                if (!MTPPluginConfigManager.Instance.Config.KnownDevices.ContainsKey(foundDevice))
                {
                    //  See if the user wants to sync the device
                    //
                    DialogResult wantToSync = GetDeviceSyncPreference(mtpConnector, foundDevice);
                    // Only OK counts as agreement; any other result leaves shouldSync unchanged.
                    if (wantToSync == DialogResult.OK)
                        shouldSync = true;
                }
                else if (MTPPluginConfigManager.Instance.Config.KnownDevices[foundDevice].SyncPreference == KnownMTPDeviceSyncPreference.Sync)
                {
                    shouldSync = true;
                }
            }

            return shouldSync;
        }

        private DialogResult GetDeviceSyncPreference(MTPConnector connector, string foundDevice)
        {
            SyncPreferenceDialog syncPreferenceDialog = new SyncPreferenceDialog(connector, foundDevice);

            // ShowDialog blocks this worker thread until the user answers, so polling waits
            // meanwhile.
            return syncPreferenceDialog.ShowDialog();  
        }


	}

    [Serializable]
    public class IPodMediaDevicePostSync: PluginWorker, IMediaDevicePostSync
    {
        private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(typeof(IPodMediaDevicePostSync));

        private EventHandler<UpdateMediaDeviceEventArgs> _mediaDeviceUpdateStarted;
        private EventHandler<UpdateMediaDeviceEventArgs> _mediaDeviceUpdateCompleted;

        private MTPPluginConfig _config;

        public IPodMediaDevicePostSync()
        {
            // The config object is fetched once here and kept for the life of this instance.
            _config = MTPPluginConfigManager.Instance.Config;
        }

        public void Initialize(
            System.EventHandler<UpdateMediaDeviceEventArgs> mediaDeviceUpdateStarted, 
            System.EventHandler<UpdateMediaDeviceEventArgs> mediaDeviceUpdateCompleted)
        {
            this._mediaDeviceUpdateStarted = mediaDeviceUpdateStarted;
            this._mediaDeviceUpdateCompleted = mediaDeviceUpdateCompleted;
        }

        public void DoPostSync()
        {
			// Only pauses for three seconds; the stored callbacks are not invoked here.
			Thread.Sleep(3000);
        }


    }
}
