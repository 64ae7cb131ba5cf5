/*
 * Brings each connected MTP device that passes DeviceFilter in line with the sync library after a
 * sync, then rebuilds its playlists. UpdateMediaManager resets the session counters and visits
 * every device in turn. For each device it compares library item ids with the files already in the
 * Syrarel media folder, copies the missing items and deletes files whose items have left the
 * library. It then recreates one playlist per genre plus "All", ordered by context.ItemOrder, and
 * records the device in the plugin config. The session fields are written before each copy and
 * read by CopyStatusHandler, so Initialize must supply the event handlers before any update runs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using Syrarel.SyncClient.Common;
using Syrarel.SyncClient.MTPConnector;

using log4net;
using System.Drawing.Imaging;

namespace Syrarel.SyncClient.MTPPlugin
{
    [Serializable]
    public class MTPMediaManagerPostSync : PluginWorker, IMediaManagerPostSync
    {
        /// <summary>
        /// Prepended to every playlist name this class creates.
        /// </summary>
        string PlaylistToken = "Syrarel - ";
        /// <summary>
        /// Joined with the device id, e.g. "mtp" + DeviceID, to tag items in the library as placed
        /// on that device.
        /// </summary>
        private string managedByPrefix = "mtp";

        private static readonly ILog _log = LogManager.GetLogger(typeof(MTPMediaManagerPostSync));

        /// <summary>
        /// The session fields are progress state shared with CopyStatusHandler, which reads them
        /// while CopyFile runs.
        /// </summary>
        private int _sessionTotalCount = 0;
        private int _sessionCurrentPos = 0;
        private string _sessionTitle = "";
        private string _sessionDeviceName = "";
        private MediaManagerEventArgs _statusEventArgs;
        private EventHandler<MediaManagerEventArgs> _mediaManagerUpdateLibraryStarted;
        private EventHandler<MediaManagerEventArgs> _mediaManagerUpdateLibraryCompleted;
        private EventHandler<MediaManagerEventArgs> _mediaManagerUpdateLibraryStatus;

        #region IMediaManagerPostSync Members

        public IList<SyncLibraryItem> UpdateMediaManager(SyncContext context)
        {
            _sessionTotalCount = 0;
            _sessionCurrentPos = 0;
            _sessionTitle = "";
            return ManagePlaylist(context);
        }

        private IList<SyncLibraryItem> ManagePlaylist(SyncContext context)
        {
            var deviceManager = MTPDeviceManager.Instance;

            var syncClientToMTPConnector = new SyncClientToMTPConnector();
            var affectedItems = new List<SyncLibraryItem>();
            foreach (MTPDevice device in deviceManager.MtpConnector.Devices.Values)
            {
                if (DeviceFilter.Check(device))
                {
                    // Restarts the item counter for each device, so ItemCount counts from 1 again
                    // on every player.
                    _sessionCurrentPos = 0;
                    try
                    {
                        // Items are added only if the whole device pass returns, so a device that
                        // throws adds nothing, while the remaining devices are still processed.
                        var items = ManageDevicePlaylist(context, syncClientToMTPConnector, device);
                        affectedItems.AddRange(items);
                    }
                    catch (Exception ex)
                    {
                        _log.Error("Failed to Update Device", ex);
                        AddPluginException(ex);
                    }
                }
            }

            return affectedItems;
        }

        private List<SyncLibraryItem> ManageDevicePlaylist(SyncContext context, SyncClientToMTPConnector syncClientToMTPConnector, MTPDevice device)
        {
            // Built once and reused for every event raised for this device.
            var deviceImageBytes = GetDeviceImage(device);

            // The media and playlist folders are both created under the Syrarel folder's object
            // id.
            string syrarelFolderObject = syncClientToMTPConnector.CreateOrGetSyrarelFolder(device);
            string syrarelMediaFolderObject = syncClientToMTPConnector.CreateOrGetSyrarelMediaFolder(device, syrarelFolderObject);
            string syrarelPlaylistFolderObject = syncClientToMTPConnector.CreateOrGetSyrarelPlaylistFolder(device, syrarelFolderObject);

            // CopyStatusHandler mutates and refires this one instance, so it must exist before the
            // first CopyFile.
            _statusEventArgs = new MediaManagerEventArgs(deviceImageBytes, "MTP", "");
            if (_log.IsInfoEnabled)
            {
                _log.Info("Firing UpdateLibraryStarted");
            }

            MediaManagerEventArgs argsToFire = new MediaManagerEventArgs(deviceImageBytes, "MTP", "Updating " + device.FriendlyName);
            EventManager.FireEvent(_mediaManagerUpdateLibraryStarted, argsToFire, this);

            // Keys are library item Guid strings, matched against item.ItemId.ToString(); values
            // are the MTP object ids used for deletion and playlists.
            Dictionary<string, string> syrarelManagedFiles = syncClientToMTPConnector.GetSyrarelManagedMediaFiles(device, syrarelMediaFolderObject);


            List<SyncLibraryItem> filesToAdd = new List<SyncLibraryItem>();
            List<string> filesToRemove = new List<string>();

            foreach (SyncLibraryItem item in context.SyncLibrary.Items)
            {
                //if the managed library does not contain the item...
                if (!syrarelManagedFiles.ContainsKey(item.ItemId.ToString()))
                {
                    //add file
                    filesToAdd.Add(item);
                }
            }

            // Nested scan over the library for each managed file, so cost grows with managed files
            // times library items.
            foreach (string itemId in syrarelManagedFiles.Keys)
            {
                bool found = false;
                foreach (SyncLibraryItem item in context.SyncLibrary.Items)
                {
                    if (itemId == item.ItemId.ToString())
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    //remove file
                    filesToRemove.Add(syrarelManagedFiles[itemId]);
                }
            }

            // Only new copies count toward ItemTotal; deletions are not reported as progress.
            _sessionTotalCount = filesToAdd.Count;
            // The trailing line break puts the current title on a second line of the status text,
            // and an empty device name falls back to "Updating USB Player".
            _sessionDeviceName = string.IsNullOrEmpty(device.FriendlyName) ? "Updating USB Player\r\n" : "Updating " + device.FriendlyName + "\r\n";

            List<string> deviceContent = new List<string>();
            foreach (SyncLibraryItem item in filesToAdd)
            {
                _sessionCurrentPos++;
                _sessionTitle = item.Title;
                // A null or empty id means no object was created: the item is neither referenced
                // nor marked, yet it stays in filesToAdd and is still returned.
                string newMTPObjectID = syncClientToMTPConnector.CopyFile(device, context.SyncLibrary, item, syrarelMediaFolderObject, CopyStatusHandler);
                if (!String.IsNullOrEmpty(newMTPObjectID))
                {
                    //add object to return list
                    deviceContent.Add(newMTPObjectID);
                    try
                    {
                        // A marking failure is recorded without stopping the remaining copies.
                        context.SyncLibrary.MarkItemManaged(item, managedByPrefix + device.DeviceID);
                    }
                    catch (Exception ex)
                    {
                        _log.Error("Failed to mark item as managed by MTP", ex);
                        AddPluginException(ex);
                    }
                }
            }
            // References only the objects copied in this pass, and is set before the old files are
            // deleted.
            device.SetObjectReferences(syrarelMediaFolderObject, deviceContent);
            foreach (string mtpMediaFileObject in filesToRemove)
            {
                syncClientToMTPConnector.DeleteFile(device, mtpMediaFileObject);
            }

            // Read again after copying and deleting, so the playlists reflect what is now on the
            // device.
            var allSyrarelManagedFiles = syncClientToMTPConnector.GetSyrarelManagedMediaFiles(device, syrarelMediaFolderObject);
            // Orders ids by their position in ItemOrder; with ItemOrder [B, A], B's file comes
            // before A's in every playlist.
            var sortedSyrarelManagedFiles = new SortedDictionary<string, string>(allSyrarelManagedFiles, new CustomComparer(context.ItemOrder));
            var playlists = new Dictionary<string, List<string>>();
            //maintain an "All" List of tracks
            var allTracksList = new List<string>();
            // "All" is registered first. A genre literally named "All" therefore shares this list,
            // and its tracks are added to it once.
            playlists.Add("All", allTracksList);
            foreach (string id in sortedSyrarelManagedFiles.Keys)
            {
                // Each key must parse as a Guid and resolve to a library item, because its Genre
                // is read right away.
                SyncLibraryItem item = context.SyncLibrary.GetItem(new Guid(id));
                if (!playlists.ContainsKey(item.Genre))
                {
                    playlists.Add(item.Genre, new List<string>());
                }
                List<string> playlist = playlists[item.Genre];
                if (playlist != allTracksList)
                    playlist.Add(sortedSyrarelManagedFiles[id]);
                allTracksList.Add(sortedSyrarelManagedFiles[id]);
            }
            // remove any old playlists
            List<string> mtpPlaylists = MTPDeviceManager.Instance.MtpConnector.GetPlaylists(device, syrarelPlaylistFolderObject);
            // Every playlist in the Syrarel playlist folder is dropped and rebuilt on each sync,
            // so edits made on the player are lost.
            foreach (var mtpPlaylist in mtpPlaylists)
            {
                // Old playlists go before the new ones are created with the same names.
                device.DeleteObject(mtpPlaylist);
            }
            // Keys are sorted alphabetically, so "All" is created in its place by name, not first.
            string[] keys = new string[playlists.Keys.Count];
            playlists.Keys.CopyTo(keys, 0);
            Array.Sort(keys);

            foreach (string key in keys)
            {
                List<string> playlist = playlists[key];
                // Names take the form "Syrarel - Rock", with "Syrarel - All" for the full list.
                MTPDeviceManager.Instance.MtpConnector.CreatePlaylist(device.Device, syrarelPlaylistFolderObject, PlaylistToken + key, playlist);
            }

            // Runs only when the copy, delete and playlist steps all succeed.
            AddConfigEntry(device);


            argsToFire = new MediaManagerEventArgs(deviceImageBytes, "MTP", "Finished updating " + device.FriendlyName);
            EventManager.FireEvent(_mediaManagerUpdateLibraryCompleted, argsToFire, this);

            // Returns what was planned for adding, not only what CopyFile actually created.
            return filesToAdd;
        }

        /// <summary>
        /// Adds a profile with the Sync preference for a device seen for the first time, then
        /// stamps LastSynced and saves the config on every call.
        /// </summary>
        private static void AddConfigEntry(MTPDevice device)
        {
            if (!MTPPluginConfigManager.Instance.Config.KnownDevices.ContainsKey(device.DeviceID))
            {
                var profile = new KnownMTPDeviceProfile();
                profile.DeviceID = device.DeviceID;
                profile.FriendlyName = device.FriendlyName;
                profile.SyncPreference = KnownMTPDeviceSyncPreference.Sync;
                MTPPluginConfigManager.Instance.Config.KnownDevices.Add(device.DeviceID, profile);
            }
            MTPPluginConfigManager.Instance.Config.KnownDevices[device.DeviceID].LastSynced = DateTime.Now;
            MTPPluginConfigManager.Instance.SaveConfig();
        }

        /// <summary>
        /// Returns PNG bytes of the device's own icon, or of the bundled logo when the device
        /// reports none.
        /// </summary>
        private static byte[] GetDeviceImage(MTPDevice device)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                if (device.DeviceIcon != null)
                {
                    using (Bitmap bmp = device.DeviceIcon.ToBitmap())
                    {
                        bmp.Save(ms, ImageFormat.Png);
                    }
                }
                else
                {
                    Images.playforsure_logo.Save(ms, ImageFormat.Png);
                }

                return ms.ToArray();
            }
        }

        /// <summary>
        /// Called by CopyFile for each progress report; the status reads e.g. "Updating
        /// Player\r\nSong title", with the byte counts narrowed to int.
        /// </summary>
        private void CopyStatusHandler(object sender, EventArgs e)
        {
            var args = e as Mobile.MTPFileManager.MTPCopyStatusEventArgs;
            _statusEventArgs.Status = _sessionDeviceName + _sessionTitle;
            _statusEventArgs.ItemCount = _sessionCurrentPos;
            _statusEventArgs.ItemTotal = _sessionTotalCount;
            _statusEventArgs.ProgressPosition = (int)args.Transfered;
            _statusEventArgs.ProgressTotal = (int)args.Total;
            _statusEventArgs.StatusStyle = StatusStyle.PROGRESS_BAR;
            EventManager.FireEvent(_mediaManagerUpdateLibraryStatus, _statusEventArgs, this);
        }
        private delegate DialogResult DialogInvokeHandler();
        /// <summary>
        /// Shows the first-sync dialog only while the config's FirstSync flag is set, and goes
        /// through Invoke when the dialog requires it.
        /// </summary>
        private void ShowFirstSync()
        {
            if (MTPPluginConfigManager.Instance.Config.FirstSync)
            {
                var dialog = new FirstSyncComplete();
                if (dialog.InvokeRequired) {
                    dialog.Invoke(new DialogInvokeHandler(dialog.ShowDialog));
                } else {
                    dialog.ShowDialog();
                }
            }
        }


        /// <summary>
        /// The started handler's Target is cast to MarshalByRefObject, so it must be an instance
        /// method on such an object; a static handler has a null Target and fails here.
        /// </summary>
        public void Initialize(EventHandler<MediaManagerEventArgs> mediaManagerUpdateLibraryStarted, EventHandler<MediaManagerEventArgs> mediaManagerUpdateLibraryCompleted, EventHandler<MediaManagerEventArgs> mediaManagerUpdateLibraryStatus)
        {
            _mediaManagerUpdateLibraryStarted = mediaManagerUpdateLibraryStarted;
            _mediaManagerUpdateLibraryCompleted = mediaManagerUpdateLibraryCompleted;
            _mediaManagerUpdateLibraryStatus = mediaManagerUpdateLibraryStatus;
            //since this is a long running process, extend the lease life time of the remoting object to 2 hours
            var marshalByRef = (MarshalByRefObject)this._mediaManagerUpdateLibraryStarted.Target;
            System.Runtime.Remoting.Lifetime.ILease lease = (System.Runtime.Remoting.Lifetime.ILease)marshalByRef.GetLifetimeService();
            lease.Renew(TimeSpan.FromHours(2));
        }

        #endregion
    }

    /// <summary>
    /// Orders item-id Guid strings by their index in an item order list; an id that is absent gets
    /// index -1 and sorts before every listed id.
    /// </summary>
    public class CustomComparer : IComparer<string>
    {
        private readonly List<Guid> _itemOrder;

        public CustomComparer(List<Guid> itemOrder)
        {
            _itemOrder = itemOrder;
        }

        public int Compare(string x, string y)
        {
            // Each string must parse as a Guid, or the constructor throws.
            Int32 xIndex = _itemOrder.IndexOf(new Guid(x));
            Int32 yIndex = _itemOrder.IndexOf(new Guid(y));
            return Comparer<Int32>.Default.Compare(xIndex, yIndex);
        }
    }
}
