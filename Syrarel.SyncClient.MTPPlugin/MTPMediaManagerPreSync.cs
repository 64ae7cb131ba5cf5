/*
 * Gathers play data from the Syrarel-managed files on each connected MTP device before a sync.
 * GetExperiencedItems refreshes the connected device list, then for each device that passes
 * DeviceFilter finds the managed media files and asks the connector to turn them into
 * PlaylistItems against the library. Results from all devices are joined into one list. A started
 * event fires once for the whole pass and once for each device, and a completed event for each
 * device that gets through. Initialize must store the handlers first.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;

using Syrarel.SyncClient.Common;
using Syrarel.SyncClient.MTPConnector;
using SyncService = Syrarel.SyncClient.Common.SyncService;

using log4net;

namespace Syrarel.SyncClient.MTPPlugin
{
    [Serializable]
    public class MTPMediaManagerPreSync : PluginWorker, IMediaManagerPreSync
    {
        /// <summary>
        /// Created on first read and cached, so the logo is encoded to PNG only once per instance.
        /// </summary>
        private byte[] _mtpImageByteArray = null;
        public byte[] MTPImageByteArray
        {
            get
            {
                if (_mtpImageByteArray == null)
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        Images.playforsure_logo.Save(ms, ImageFormat.Png);
                        _mtpImageByteArray = ms.ToArray();
                    }
                }

                return _mtpImageByteArray;
            }
        }

        private static readonly ILog _log = LogManager.GetLogger(typeof(MTPMediaManagerPreSync));

        private EventHandler<MediaManagerEventArgs> _mediaManagerProcessLibraryStarted;
        private EventHandler<MediaManagerEventArgs> _mediaManagerProcessLibraryCompleted;

        #region IWorker Members

        /// <summary>
        /// Hashes a freshly made, empty device list, so the result does not depend on any connected
        /// device.
        /// </summary>
        public byte[] GetMD5Hash()
        {
            var managedDevices = new List<Guid>();
            return HashUtils.MD5Hash(managedDevices);
        }

        public List<SyncService.PlaylistItem> GetExperiencedItems(ISyncLibrary library)
        {
            MediaManagerEventArgs argsToFire = new MediaManagerEventArgs(MTPImageByteArray, "MTP", "Collecting MTP Play data");
            EventManager.FireEvent(_mediaManagerProcessLibraryStarted, argsToFire, this);
            List<SyncService.PlaylistItem> experiencedItems = new List<SyncService.PlaylistItem>();

            var deviceManager = MTPDeviceManager.Instance;

            // Refreshes the device list that the loop below reads.
            deviceManager.MtpConnector.GetConnectedDevices();

            var syncClientToMTPConnector = new SyncClientToMTPConnector();
            foreach (MTPDevice device in deviceManager.MtpConnector.Devices.Values)
            {
                if (DeviceFilter.Check(device))
                {
                    try
                    {
                        var items = ExtractExperiencedItems(library, syncClientToMTPConnector, device);
                        foreach (var item in items)
                        {
                            experiencedItems.Add(item);
                        }
                    }
                    catch (Exception ex)
                    {
                        AddPluginException(ex);
                    }
                    // Pauses one second after each checked device, whether its read succeeded or
                    // failed.
                    Thread.Sleep(1000);
                }
            }
            return experiencedItems;
        }

        /// <summary>
        /// The Syrarel folders are created if absent even though this pass only reads play data.
        /// Their object ids are needed to find the managed media files.
        /// </summary>
        private List<SyncService.PlaylistItem> ExtractExperiencedItems(ISyncLibrary library, SyncClientToMTPConnector syncClientToMTPConnector, MTPDevice device)
        {
            MediaManagerEventArgs argsToFire = new MediaManagerEventArgs(MTPImageByteArray, "MTP", "Collecting play data\nfrom " + device.FriendlyName);
            EventManager.FireEvent(_mediaManagerProcessLibraryStarted, argsToFire, this);
            if (_log.IsInfoEnabled)
            {
                _log.Info("Firing ProcessLibraryStarted");
            }

            string syrarelFolderObject = syncClientToMTPConnector.CreateOrGetSyrarelFolder(device);
            string syrarelMediaFolderObject = syncClientToMTPConnector.CreateOrGetSyrarelMediaFolder(device, syrarelFolderObject);
            // The returned id is unused; the call only makes sure the playlist folder exists.
            syncClientToMTPConnector.CreateOrGetSyrarelPlaylistFolder(device, syrarelFolderObject);
            
            Dictionary<string, string> syrarelManagedFiles = syncClientToMTPConnector.GetSyrarelManagedMediaFiles(device, syrarelMediaFolderObject);
            
            // A device that throws before this point fires no completed event.
            List<SyncService.PlaylistItem> list = syncClientToMTPConnector.GeneratePlaylistForExperiencedItems(device, syrarelManagedFiles, library);
            
            if (_log.IsInfoEnabled)
            {
                _log.Info("Firing ProcessLibraryCompleted");
            }
            argsToFire = new MediaManagerEventArgs(MTPImageByteArray, "MTP", "Finished collecting play\ndata from " + device.FriendlyName);
            EventManager.FireEvent(_mediaManagerProcessLibraryCompleted, argsToFire, this);

            return list;
        }

        #endregion

        #region IMediaManagerPreSync Members

        /// <summary>
        /// Stores the two handlers used by every event this class raises.
        /// </summary>
        public void Initialize(EventHandler<MediaManagerEventArgs> mediaManagerProcessLibraryStarted, EventHandler<MediaManagerEventArgs> mediaManagerProcessLibraryCompleted)
        {
            _mediaManagerProcessLibraryStarted = mediaManagerProcessLibraryStarted;
            _mediaManagerProcessLibraryCompleted = mediaManagerProcessLibraryCompleted;
        }

        #endregion
    }
}
