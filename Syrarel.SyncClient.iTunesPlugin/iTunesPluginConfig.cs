/*
 * Holds the iTunes plugin's boolean settings and persists them as XML through XmlSerializer, which
 * writes and reads each public read/write property. Load returns a usable object in every case: a
 * missing file, an unreadable file and bad XML all yield a new instance with the field defaults.
 * Load errors are only logged at debug level. Save overwrites the file, and its failures are
 * likewise logged and swallowed, so callers get no sign that a save failed.
 */
using System;
using System.IO;
using log4net;
using System.Xml.Serialization;

namespace Syrarel.SyncClient.iTunesPlugin
{
    [Serializable]
    public class iTunesPluginConfig
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof (iTunesPluginConfig));

        /// <summary>
        /// These initializers are the defaults both for a new config and for properties absent from
        /// a loaded file, because XmlSerializer constructs the object first and then sets only the
        /// elements it finds.
        /// </summary>
        private bool _isEnabled = false;
        private bool _autoSyncIpod = true;
        private bool _startupITunes = true;
        private bool _launchITunesPermission = false;
        private bool _firstSync = true;
        private bool _skipWhenShuffling = true;
        private bool _deleteEmptyPlaylists = false;
        private bool _rebuildPlaylist = false;
        private bool _showHelp = true;
        private bool _orderPlaylist = true;

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { _isEnabled = value; }
        }

        public bool AutoSyncIpod
        {
            get { return _autoSyncIpod; }
            set { _autoSyncIpod = value; }
        }

        public bool StartupITunes
        {
            get { return _startupITunes; }
            set { _startupITunes = value; }
        }

        public bool LaunchITunesPermission
        {
            get { return _launchITunesPermission; }
            set { _launchITunesPermission = value; }
        }

        public bool FirstSync
        {
            get { return _firstSync; }
            set { _firstSync = value; }
        }

        public bool SkipWhenShuffling
        {
            get { return _skipWhenShuffling; }
            set { _skipWhenShuffling = value; }
        }

        public bool DeleteEmptyPlayLists
        {
            get { return _deleteEmptyPlaylists; }
            set { _deleteEmptyPlaylists = value; }
        }

        public bool RebuildPlaylist
        {
            get { return _rebuildPlaylist; }
            set { _rebuildPlaylist = value; }
        }

        public bool ShowHelp
        {
            get { return _showHelp; }
            set { _showHelp = value; }
        }

        public bool OrderPlaylist
        {
            get { return _orderPlaylist; }
            set { _orderPlaylist = value; }
        }

        public static iTunesPluginConfig Load(string filename)
        {
            iTunesPluginConfig config = null;
            try
            {
                if (File.Exists(filename))
                {
                    // FileShare.ReadWrite lets the file be opened even while another handle has it
                    // open for writing.
                    using (var stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        var serializer = new XmlSerializer(typeof(iTunesPluginConfig));
                        config = (iTunesPluginConfig) serializer.Deserialize(stream);
                    }
                }
            }
            catch (Exception ex)
            {
                if (_log.IsDebugEnabled)
                {
                    _log.Debug("Exception Attempting To Load Config File: " + filename, ex);
                }
            }
            // The ?? covers both a missing file and a failed read, so callers never receive null.
            return config ?? (new iTunesPluginConfig());
        }
        public void Save(string filename)
        {
            FileStream fileStream = null;
            try
            {
                // FileMode.Create replaces any existing file. If Serialize throws partway, a later
                // Load fails on the partial XML and returns defaults.
                fileStream = new FileStream(filename, FileMode.Create, FileAccess.Write);
                var serializer = new XmlSerializer(typeof(iTunesPluginConfig));
                serializer.Serialize(fileStream, this);
            }
            catch (Exception ex)
            {
                if (_log.IsDebugEnabled)
                {
                    _log.Debug("Exception Attempting To Save Config File: " + filename, ex);
                }
            }
            finally
            {
                // Closing in finally releases the handle even when Serialize throws.
                if (fileStream != null)
                    fileStream.Close();
            }

        }
    }
}
