/*
 * Maps sync library objects to places on disk and does the file work around them. Per-user
 * application data folders hold the meta XML, image cache, logs, config and saved playlist. Media
 * files go under a configurable root, optionally in per-genre subfolders. Configure must run
 * before any media path is used, since MediaPath derives from the root it sets, and the path
 * getters create their folders on access. CreateItem ties these together: it builds a unique media
 * name, records it on the item, then moves the downloaded temp file into place.
 */
using System;
using log4net;
using Syrarel.SyncClient.Common.SyncService;
using Syrarel.SyncClient.Common.Properties;
using System.IO;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Syrarel.SyncClient.Common
{
    [Serializable]
    public class StorageProvider : IStorageProvider
    {
        #region declarations
        /// <summary>
        /// The logger is registered under the SyncLibrary type, so messages from this class appear
        /// under that logger's name.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(typeof(SyncLibrary));
        /// <summary>
        /// Defaults to the current user's roaming application data folder.
        /// OverrideApplicationDataPath replaces it, and every meta, image, log, config and playlist
        /// path follows the new value.
        /// </summary>
        private string _appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        private string _mediaStorageRootPath;
        private bool _useChannelStorage;
        /// <summary>
        /// Cap on the number of top-level media subfolders; DeleteEmptyStorageLocations does
        /// nothing when there are more than this.
        /// </summary>
        private const int MAX_GENRE_FOLDERS = 100;
        /// <summary>
        /// Length limit passed to FileHelper.LimitFileNameSize for the title part of a media name,
        /// before "." and the extension are appended.
        /// </summary>
        private const int MAX_MEDIA_FILENAME_LENGTH = 64;
        #endregion

        /// <summary>
        /// The constructor is internal, so instances are created inside this assembly, and
        /// Configure must still set the media root before media paths work.
        /// </summary>
        internal StorageProvider()
        {}

        public void Configure(string mediaStorageRootPath, bool useChannelStorage)
        {
            _mediaStorageRootPath = mediaStorageRootPath;
            UseChannelStorage = useChannelStorage;
        }

        public void OverrideApplicationDataPath(string newPath)
        {
            _appDataPath = newPath;
        }

        private string MediaPath
        {
            // Each read ensures the media root directory exists before returning it.
            get { return FileHelper.VerifyOrCreateDirectory(_mediaStorageRootPath); }
        }

        public string MetaPath
        {
            get { return FileHelper.VerifyOrCreateDirectory(Path.Combine(_appDataPath, @"Syrarel\SyrarelSyncClient\Meta")); }
        }

        public string ImageCachePath
        {//DIRECTORY STRUCTURE: C:\Documents and Settings\<user>\Application Data\Syrarel\SyrarelSyncClient\Image Cache
            get { return FileHelper.VerifyOrCreateDirectory(Path.Combine(_appDataPath, @"Syrarel\SyrarelSyncClient\Image Cache")); }
        }

        public string ApplicationDataPath
        {
            // Like MetaPath and ImageCachePath, this joins a fixed relative folder to _appDataPath
            // and creates it if needed, so callers can write into the result directly.
            get { return FileHelper.VerifyOrCreateDirectory(Path.Combine(_appDataPath, @"Syrarel\SyrarelSyncClient")); }
        }

        public string MediaStorageRootPath
        {
            get { return _mediaStorageRootPath; }
        }

        public bool UseChannelStorage
        {
            get { return _useChannelStorage; }
            set { _useChannelStorage = value; }
        }

        /// <summary>
        /// Location of SyncLibraryItem XML file
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public string MapMetaPath(SyncLibraryItem item)
        {
            return Path.Combine(MetaPath, item.MetaFileName);
        }

        /// <summary>
        /// Location of SyncLibraryFeed XML file
        /// </summary>
        /// <param name="feed"></param>
        /// <returns></returns>
        public string MapMetaPath(SyncLibraryFeed feed)
        {
            return Path.Combine(MetaPath, feed.MetaFileName);
        }

        public string MapMediaPath(SyncLibraryItem item)
        {
            return MapMediaPath(item.FileName, item);
        }

        public string MapMediaPath(string fileName, SyncLibraryItem item)
        {
            string path = "";
            // Genre subfolders are used only when both the provider-wide setting and the item's
            // own flag are on; if either is off, the file sits directly in the media root.
            if(UseChannelStorage && item.UseChannelStorage)
            {
                // The genre is sanitised to serve as a folder name. For example, genre "Rock" and
                // file "a.mp3" give "Rock\a.mp3", which is then joined to the media root.
                path = Path.Combine(FileHelper.StripIllegalFileNameCharacters(item.Genre) + "\\", fileName);
            }
            else
            {
                path = fileName;                
            }
            path = Path.Combine(MediaPath, path);
            // Creates the target folder when needed so the returned path can be written at once;
            // as a result, merely mapping a path, even in MediaFileExists or DeleteItem, can
            // create a directory.
            FileHelper.VerifyOrCreateDirectory(Path.GetDirectoryName(path));
            return path;
        }

        public string MapImagePath(string filename)
        {            
            return Path.Combine(ImageCachePath, filename);
        }

        public string MapImagePath(Guid feedId)
        {
            // A Guid's default text is the hyphenated 32-digit form, so each feed maps to one
            // fixed image file name.
            return Path.Combine(ImageCachePath, feedId + ".jpg");
        }

        public string GetClientLogFilePath()
        {
            return Path.Combine(ApplicationDataPath, "SyrarelSyncClient.log");
        }

        public string GetPluginLogFilePath()
        {
            return Path.Combine(ApplicationDataPath, "SyrarelSyncClient.Plugins.log");
        }

        public string GetConfigFilePath()
        {
            return Path.Combine(ApplicationDataPath, "SyrarelSyncClient.config");
        }

        public void SavePlaylist(SyncService.Playlist newPlaylist)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(SyncService.Playlist));            
            string path = Path.Combine(ApplicationDataPath, "playlist.xml");
            // FileMode.Create truncates any existing playlist.xml, so each save fully replaces the
            // previous one, and FileShare.ReadWrite lets other readers keep the file open
            // meanwhile.
            using (Stream stream = File.Open(path, FileMode.Create, FileAccess.Write, FileShare.ReadWrite)) 
                serializer.Serialize(stream, newPlaylist);
        }

        public SyncService.Playlist LoadPlaylist()
        {
            // A missing file and any read or deserialisation error both give null; errors are
            // logged rather than thrown.
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(SyncService.Playlist));
                string path = Path.Combine(ApplicationDataPath, "playlist.xml");
                if (!File.Exists(path))
                    return null;
                using (Stream stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    return (SyncService.Playlist) serializer.Deserialize(stream);
            }
            catch(Exception e)
            {
                _log.Error("LoadPlaylist failed.", e);
                return null;
            }
        }

        public void SaveLibraryItem(SyncLibraryItem item)
        {
            item.Save(MapMetaPath(item));
        }

        public void SaveLibraryFeed(SyncLibraryFeed feed)
        {
            feed.Save(MapMetaPath(feed));
        }

        public SyncLibraryFeed LoadLibraryFeed(string filename)
        {
            // The path is used as given, without joining it to MetaPath; GetLibraryObjectPaths
            // returns full paths in that form.
            return SyncLibraryObject<SyncLibraryFeed>.Load(filename);
        }

        public SyncLibraryItem LoadLibraryItem(string filename)
        {
            return SyncLibraryObject<SyncLibraryItem>.Load(filename);
        }

        public IEnumerable<string> GetLibraryObjectPaths(string filter)
        {
            // filter is a search pattern such as "*.xml". Only files directly in MetaPath are
            // returned, as full paths, and subfolders are not searched.
            return Directory.GetFiles(MetaPath, filter);
        }

        public bool MediaFileExists(SyncLibraryItem item)
        {
            return File.Exists(MapMediaPath(item.FileName, item));
        }

        public bool MovePhysicalFile(string source, string destination)
        {
            try
            {
                //File.Copy executed to give a fake sense of atomic operation
                string temporaryName = destination + Environment.TickCount;
                // Copies to a sibling name with Environment.TickCount appended, so "song.mp3"
                // becomes something like "song.mp3123456". The destination is replaced only once a
                // full copy exists, and the source is deleted last.
                File.Copy(source, temporaryName);

                if (File.Exists(destination))
                    File.Delete(destination);

                File.Move(temporaryName, destination);
                File.Delete(source);
                return true;
            }
            catch(IOException e)
            {
                _log.Error("Failure when attempting to move " + source + " to " + destination, e);                
            }
            return false;
        }

        public void DeleteItem(SyncLibraryItem item)
        {
            // The media file is deleted before the meta file. File.Delete does not throw for a
            // missing file, but a failure here leaves the meta file in place.
            File.Delete(MapMediaPath(item.FileName, item));
            File.Delete(MapMetaPath(item));
        }

        public void DeleteFeed(SyncLibraryFeed feed)
        {
            File.Delete(MapMetaPath(feed));
        }

        public void DeleteEmptyStorageLocations()
        {
            // Only immediate subfolders of the media root are examined, and a folder is removed
            // only when it has no files and no subfolders, so a folder holding just an empty
            // subfolder is kept.
            string[] genreFolders = Directory.GetDirectories(MediaPath);
            if(genreFolders.Length > MAX_GENRE_FOLDERS)
            {
                _log.Error("Skipping DeleteEmptyStorageLocations because media folder exceeds MAX FOLDERS count");
                return;
            }

            foreach (string directory in genreFolders)
            {
                if(Directory.GetDirectories(directory).Length == 0 && Directory.GetFiles(directory).Length == 0)
                {                    
                    if(_log.IsInfoEnabled)
                    {
                        _log.Info("Deleting empty storge location: " + directory);
                    }
                    Directory.Delete(directory);                    
                }
            }
        }

        public void CreateItem(ISyncLibrary syncLibrary, SyncLibraryItem item, string extension, string tempFilename)
        {
            // Normalises the extension through FileHelper; a null or empty result throws before
            // any file work is done.
            extension = FileHelper.GetFileExtension(extension);
            if (string.IsNullOrEmpty(extension))
            {
                throw new ApplicationException("No extension provided for a media file");
            }

            // The title is sanitised and limited to MAX_MEDIA_FILENAME_LENGTH by FileHelper, then
            // "." and the extension are appended, so with extension "mp3" the name ends in ".mp3".
            string localFilename = FileHelper.LimitFileNameSize(FileHelper.StripIllegalFileNameCharacters(item.Title), MAX_MEDIA_FILENAME_LENGTH, true) + "." + extension;
            string newFilename = FileHelper.MakeFileNameUnique(MapMediaPath(localFilename, item), syncLibrary);           
           
            // The unique file name is stored on the item before the move, so the item holds the
            // new name even if MovePhysicalFile then fails and this method throws.
            item.FileName = FileHelper.GetFileName(newFilename);

            if (!MovePhysicalFile(tempFilename, newFilename))
                throw new IOException("Failed to store the downloaded file as " + newFilename);
        }
    }
}
