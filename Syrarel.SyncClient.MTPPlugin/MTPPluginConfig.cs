/*
 * Keeps the plugin's settings and per-device profiles in an XML file read and written with
 * XmlSerializer. Load never returns null: a missing or unreadable file yields a fresh instance
 * with the defaults set in the field initializers. Save writes the current instance back to the
 * same kind of file.
 */
using System;
using System.IO;
using log4net;
using System.Xml.Serialization;
using Syrarel.Public;

namespace Syrarel.SyncClient.MTPPlugin
{
    [Serializable]
    public class MTPPluginConfig
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof (MTPPluginConfig));

        /// <summary>
        /// Off until the user turns it on in the options page. InitializeMediaManager returns early
        /// while this is false.
        /// </summary>
        private bool _isEnabled = false;
        /// <summary>
        /// These initializers are the defaults whenever the file is missing, unreadable or lacks an
        /// element, because XmlSerializer builds the object through the parameterless constructor
        /// and then sets only the elements it finds.
        /// </summary>
        private bool _showHelp = true;
        private bool _firstSync = true;
        private bool _runtimeInstalled = false;
        private SerializableDictionary<string, KnownMTPDeviceProfile> _knownDevices = new SerializableDictionary<string, KnownMTPDeviceProfile>();

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { _isEnabled = value; }
        }

        public bool ShowHelp
        {
            get { return _showHelp; }
            set { _showHelp = value; }
        }

        public bool FirstSync
        {
            get { return _firstSync; }
            set { _firstSync = value; }
        }

        public bool RuntimeInstalled
        {
            get { return _runtimeInstalled; }
            set { _runtimeInstalled = value; }
        }

        /// <summary>
        /// Profiles keyed by device ID.
        /// </summary>
        public SerializableDictionary<string, KnownMTPDeviceProfile> KnownDevices
        {
            get { return _knownDevices; }
            set { _knownDevices = value; }
        }

        public static MTPPluginConfig Load(string filename)
        {
            MTPPluginConfig config = null;
            try
            {
                // A missing file is not an error: config stays null and the defaults are returned
                // below.
                if (File.Exists(filename))
                {
                    // FileShare.ReadWrite lets the file be opened even while another handle has it
                    // open for writing.
                    using (var stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        var serializer = new XmlSerializer(typeof(MTPPluginConfig));
                        config = (MTPPluginConfig) serializer.Deserialize(stream);
                    }
                }
            }
            catch (Exception ex)
            {
                // Malformed XML or a type mismatch ends up here, is logged only when debug logging
                // is on, and the caller gets defaults; if Save is then called, those defaults
                // replace the file.
                if (_log.IsDebugEnabled)
                {
                    _log.Debug("Exception Attempting To Load Config File: " + filename, ex);
                }
            }
            return config ?? (new MTPPluginConfig());
        }

        /// <summary>
        /// Failures are swallowed and logged only at debug level.
        /// </summary>
        public void Save(string filename)
        {
            try
            {
                // FileMode.Create replaces any existing content, so if serialization throws
                // partway the file keeps only what was written so far, which Load then treats as
                // unreadable.
                using (var fileStream = new FileStream(filename, FileMode.Create, FileAccess.Write))
                {
                    var serializer = new XmlSerializer(typeof(MTPPluginConfig));
                    serializer.Serialize(fileStream, this);
                }
            }
            catch (Exception ex)
            {
                if (_log.IsDebugEnabled)
                {
                    _log.Debug("Exception Attempting To Save Config File: " + filename, ex);
                }
            }
        }
    }
}
