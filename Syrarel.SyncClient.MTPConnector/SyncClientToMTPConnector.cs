using System;
using System.Collections.Generic;
using PortableDeviceApiLib;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Syrarel.SyncClient.Common;
using Syrarel.SyncClient.Common.SyncService;
using log4net;
namespace Syrarel.SyncClient.MTPConnector
{
    /// <summary>
    /// Holds one MTPConnector and keeps the folder layout on each device: "Syrarel" at the root of
    /// primary storage, with "Media" and "Playlists" beneath it.
    /// </summary>
    public class SyncClientToMTPConnector
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(SyncClientToMTPConnector));
        #region Members
        private MTPConnector _mtpConnector = new MTPConnector();
        #endregion Members

        #region Methods
        /// <summary>
        /// Refreshes the connected MTP devices and enumerates them
        /// </summary>
        public void GetDevices()
        {
            // Devices are refreshed before they are enumerated, so GetDevice sees only players
            // found by the last pair of calls.
            _mtpConnector.GetConnectedDevices();
            _mtpConnector.EnumerateDevices();
        }

        /// <summary>
        /// Fetch an MTPDevice object for a device with the deviceID specified
        /// </summary>
        /// <param name="deviceID">The device ID of the device to communicate with</param>
        /// <returns>The device with the specified device ID</returns>
        public MTPDevice GetDevice(string deviceID)
        {
            // Looks up only devices found by the last GetDevices call.
            return _mtpConnector.Devices[deviceID];
        }

        /// <summary>
        /// Create's our syrarel folder on the device, or gets it's ObjectID if it already exists
        /// </summary>
        /// <param name="device">The MTP device object to create the folder on</param>
        /// <returns>The object id of our Syrarel Folder</returns>
        public string CreateOrGetSyrarelFolder(MTPDevice device)
        {
            string storageId = device.PrimaryStorageID;
            string syrarelObjectID = device.GetFolder(storageId, "Syrarel");
            // An empty string from GetFolder means no folder of that name exists. The folder is
            // created on first sync and reused after that.
            if (syrarelObjectID == "")
            {
                syrarelObjectID = device.CreateFolder(storageId, "Syrarel");
            }

            return syrarelObjectID;
        }

        public void DeleteFile(MTPDevice device, string objectID)
        {
            device.DeleteObject(objectID);
        }

        /// <summary>
        /// Create's our syrarel music folder on the device, or gets it's ObjectID if it already exists
        /// </summary>
        /// <param name="device">The MTP device object to create the folder on</param>
        /// <param name="syrarelFolderID">The parent folder ID for the media folder</param>
        /// <returns>The object id of our media folder</returns>
        public string CreateOrGetSyrarelMediaFolder(MTPDevice device, string syrarelFolderID)
        {
            // Same find-or-create rule as the Syrarel folder. The folder is looked up by name
            // under the parent and created only when missing.
            string mediaFolderObjectID = device.GetFolder(syrarelFolderID, "Media");
            if (mediaFolderObjectID == "")
            {
                mediaFolderObjectID = device.CreateFolder(syrarelFolderID, "Media");
            }

            return mediaFolderObjectID;
        }

        /// <summary>
        /// Create's our syrarel playlist folder on the device, or gets it's ObjectID if it already exists
        /// </summary>
        /// <param name="device">The MTP device object to create the folder on</param>
        /// <param name="syrarelFolderID">The parent folder ID for the playlist folder</param>
        /// <returns>The object id of our playlist folder</returns>
        public string CreateOrGetSyrarelPlaylistFolder(MTPDevice device, string syrarelFolderID)
        {
            // Same find-or-create rule, applied to the Playlists folder under the Syrarel folder.
            string playlistFolderObjectID = device.GetFolder(syrarelFolderID, "Playlists");
            if (playlistFolderObjectID == "")
            {
                playlistFolderObjectID = device.CreateFolder(syrarelFolderID, "Playlists");
            }

            return playlistFolderObjectID;
        }

        /// <summary>
        /// Fetch all the syrarel managed object IDs on the passed device.
        /// </summary>
        /// <param name="device">The MTPDevice to fetch syrarel managed files from</param>
        /// <returns>A Dictionary of Keys (Original filenames minus the extension i.e. "GUID" from the GUID.mp3) and Values (the Object IDs)</returns>
        public Dictionary<string, string> GetSyrarelManagedMediaFiles(MTPDevice device, string mediaFolder)
        {
            // Files are copied as "<ItemId><ext>", so each key is the item GUID string. For
            // example, "<ItemId>.mp3" gives the key "<ItemId>".
            Dictionary<string, string> syrarelManagedObjects = new Dictionary<string, string>();

            List<string> objs = device.GetChildObjects(mediaFolder);

            foreach (string objectId in objs)
            {
                IPortableDeviceValues propertiesForObject = device.GetPropertiesForObject(objectId);

                string originalFileName;
                propertiesForObject.GetStringValue(ref PortableDeviceConstants.PortableDevicePKeys.WPD_OBJECT_ORIGINAL_FILE_NAME, out originalFileName);

                originalFileName = Path.GetFileNameWithoutExtension(originalFileName);

                // Indexer assignment instead of Add, so when two objects share a base name the
                // later one wins instead of throwing.
                syrarelManagedObjects[originalFileName] = objectId;
            }

            return syrarelManagedObjects;
        }

        /// <summary>
        /// Copies one library item into the destination folder and tags it. Returns the new object
        /// ID, or whatever empty result the device copy gave.
        /// </summary>
        public string CopyFile(MTPDevice device, ISyncLibrary library, SyncLibraryItem item, string destinationFolderID, EventHandler copyStatusHandler)
        {
            string extension = Path.GetExtension(item.FileName);
            Guid mtpFormatType = Guid.Empty;
            Guid mtpContentType = Guid.Empty;
            // Maps the extension to a WPD format and content type. An extension not listed, or no
            // extension, is sent as MP3 audio.
            switch (extension.ToLower())
            {
                case ".mp3":
                    mtpFormatType = PortableDeviceConstants.PortableDeviceGuids.WPD_OBJECT_FORMAT_MP3;
                    mtpContentType = PortableDeviceConstants.PortableDeviceGuids.WPD_CONTENT_TYPE_AUDIO;
                    break;
                case ".mp4":
                    mtpFormatType = PortableDeviceConstants.PortableDeviceGuids.WPD_OBJECT_FORMAT_MP4;
                    mtpContentType = PortableDeviceConstants.PortableDeviceGuids.WPD_CONTENT_TYPE_VIDEO;
                    break;
                case ".m4a":
                    mtpFormatType = PortableDeviceConstants.PortableDeviceGuids.WPD_OBJECT_FORMAT_MP4;
                    mtpContentType = PortableDeviceConstants.PortableDeviceGuids.WPD_CONTENT_TYPE_AUDIO;
                    break;
                case ".m4b":
                    mtpFormatType = PortableDeviceConstants.PortableDeviceGuids.WPD_OBJECT_FORMAT_MP4;
                    mtpContentType = PortableDeviceConstants.PortableDeviceGuids.WPD_CONTENT_TYPE_AUDIO;
                    break;
                case ".m4v":
                    mtpFormatType = PortableDeviceConstants.PortableDeviceGuids.WPD_OBJECT_FORMAT_MP4;
                    mtpContentType = PortableDeviceConstants.PortableDeviceGuids.WPD_CONTENT_TYPE_VIDEO;
                    break;
                case ".wav":
                    mtpFormatType = PortableDeviceConstants.PortableDeviceGuids.WPD_OBJECT_FORMAT_WAVE;
                    mtpContentType = PortableDeviceConstants.PortableDeviceGuids.WPD_CONTENT_TYPE_AUDIO;
                    break;
                case ".wma":
                    mtpFormatType = PortableDeviceConstants.PortableDeviceGuids.WPD_OBJECT_FORMAT_WMA;
                    mtpContentType = PortableDeviceConstants.PortableDeviceGuids.WPD_CONTENT_TYPE_AUDIO;
                    break;
                case ".wmv":
                    mtpFormatType = PortableDeviceConstants.PortableDeviceGuids.WPD_OBJECT_FORMAT_WMV;
                    mtpContentType = PortableDeviceConstants.PortableDeviceGuids.WPD_CONTENT_TYPE_VIDEO;
                    break;
                case ".aiff":
                    mtpFormatType = PortableDeviceConstants.PortableDeviceGuids.WPD_OBJECT_FORMAT_AIFF;
                    mtpContentType = PortableDeviceConstants.PortableDeviceGuids.WPD_CONTENT_TYPE_AUDIO;
                    break;
                default:
                    mtpFormatType = PortableDeviceConstants.PortableDeviceGuids.WPD_OBJECT_FORMAT_MP3;
                    mtpContentType = PortableDeviceConstants.PortableDeviceGuids.WPD_CONTENT_TYPE_AUDIO;
                    break;
            }

            // The device file is named after the item ID so GetSyrarelManagedMediaFiles can map it
            // back to the library item.
            string destinationName = GetOriginalFilename(item);

            string localFileName = library.StorageProvider.MapMediaPath(item.FileName, item);

            string copiedObjectID = device.CopyFileToDevice(localFileName, destinationName, item.Title, destinationFolderID, mtpContentType, mtpFormatType, copyStatusHandler);

            SyncLibraryFeed feed = library.GetFeed(item.FeedId);

            // Tagging is skipped when the copy gave no object ID. The failure is only logged, and
            // the empty result is still returned.
            if (!string.IsNullOrEmpty(copiedObjectID))
            {
                IPortableDeviceValues propertiesForObject = device.GetPropertiesForObject(copiedObjectID);
                // Every synced item gets album "Syrarel". Genre and artist get an "syrarel:"
                // prefix: feed "News" gives artist "syrarel:News".
                propertiesForObject.SetStringValue(ref PortableDeviceConstants.PortableDevicePKeys.WPD_MUSIC_ALBUM, "Syrarel");
                propertiesForObject.SetStringValue(ref PortableDeviceConstants.PortableDevicePKeys.WPD_MEDIA_GENRE, "syrarel:" + item.Genre);
                propertiesForObject.SetStringValue(ref PortableDeviceConstants.PortableDevicePKeys.WPD_MEDIA_ARTIST, "syrarel:" + feed.Title);
                propertiesForObject.SetStringValue(ref PortableDeviceConstants.PortableDevicePKeys.WPD_MEDIA_ALBUM_ARTIST, "syrarel:" + feed.Title);
                // Written as "SYRAREL+" followed by the item GUID.
                propertiesForObject.SetStringValue(ref PortableDeviceConstants.PortableDevicePKeys.WPD_MEDIA_SUBSCRIPTION_CONTENT_ID, "SYRAREL+" + item.ItemId.ToString());

                device.SetPropertiesForObject(copiedObjectID, propertiesForObject);
            }
            else
            {
                _log.Error("CopyFileToDevice failed to return objectID for item: " + item.Title);
            }

            return copiedObjectID;
        }

        /// <summary>
        /// Returns "&lt;ItemId&gt;&lt;extension&gt;", e.g. "song.mp3" gives "&lt;ItemId&gt;.mp3".
        /// With no extension it returns just the ID string.
        /// </summary>
        private string GetOriginalFilename(SyncLibraryItem item)
        {
            string fileExtension = Path.GetExtension(item.FileName);

            if (!string.IsNullOrEmpty(fileExtension))
            {
                return item.ItemId.ToString() + fileExtension;
            }

            return item.ItemId.ToString();
        }

        /// <summary>
        /// Builds report entries only for managed files with a play count above zero. If an
        /// exception ends the loop, entries built before it are still returned.
        /// </summary>
        public List<PlaylistItem> GeneratePlaylistForExperiencedItems(MTPDevice device, Dictionary<string, string> syrarelManagedObjects, ISyncLibrary library)
        {
            List<PlaylistItem> playlistItems = null;

            try
            {
                playlistItems = new List<PlaylistItem>();

                foreach (string localItemId in syrarelManagedObjects.Keys)
                {
                    uint playCount;

                    // A missing or unreadable use count counts as zero, so that object is left out
                    // instead of stopping the loop.
                    try
                    {
                        IPortableDeviceValues deviceValues = device.GetPropertiesForObject(syrarelManagedObjects[localItemId]);

                        deviceValues.GetUnsignedIntegerValue(ref PortableDeviceConstants.PortableDevicePKeys.WPD_MEDIA_USE_COUNT, out playCount);
                    }
                    catch
                    {
                        playCount = 0;
                    }

                    if (playCount > 0)
                    {
                        PlaylistItem playlistItem = null;

                        // A key that is not a GUID, such as a file not named by CopyFile, finds no
                        // item.
                        Guid itemId;
                        SyncLibraryItem experiencedLibraryItem = Guid.TryParse(localItemId, out itemId) ? library.GetItem(itemId) : null;

                        // Items no longer in the library are skipped.
                        if (experiencedLibraryItem != null)
                        {
                            playlistItem = new PlaylistItem();
                            playlistItem.Id = experiencedLibraryItem.ItemId;
                            playlistItem.FeedItemId = experiencedLibraryItem.ItemId;
                            playlistItem.FeedId = experiencedLibraryItem.FeedId;
                            playlistItem.SubscriptionId = experiencedLibraryItem.SubscriptionId;
                            playlistItem.UserRemoved = experiencedLibraryItem.UserRemoved;
                        }

                        if (playlistItem != null)
                        {
                            // Cast from uint: counts above int.MaxValue become negative.
                            playlistItem.CompletePlayCount = (int)playCount;

                            if (_log.IsInfoEnabled)
                            {
                                // Partial, ResumeAt and Length are logged as the PlaylistItem
                                // constructor left them. Only the complete play count comes from
                                // the device.
                                _log.InfoFormat("Track: {0} Played:{1} Partial:{2} ResumeAt:{3} Length:{4})", 
                                    experiencedLibraryItem.Title, playlistItem.CompletePlayCount, playlistItem.PartialPlayCount, playlistItem.ResumeAt, playlistItem.TotalTime);
                            }

                            playlistItems.Add(playlistItem);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (_log.IsErrorEnabled)
                {
                    _log.Error("Exception Generating Playlist For Experienced Tracks", ex);
                }
            }

            return playlistItems;
        }

        /// <summary>
        /// The playlist is always created on primary storage, not in the Playlists folder ID.
        /// </summary>
        public void CreatePlaylist(MTPDevice device, string playlistName, List<string> objectIDs)
        {
            _mtpConnector.CreatePlaylist(device.Device, device.PrimaryStorageID, playlistName, objectIDs);
        }
        #endregion Methods
    }
}
