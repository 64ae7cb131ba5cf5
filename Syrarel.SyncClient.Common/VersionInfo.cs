using System;

namespace Syrarel.SyncClient.Common
{
    /// <summary>
    /// The client's version, as sent with error reports.
    /// </summary>
    [Serializable]
    public class VersionInfo
    {
        private readonly string _version;

        public VersionInfo(string version)
        {
            _version = version;
        }

        public string Version
        {
            get { return _version; }
        }
    }

    /// <summary>
    /// The item a sync is working on; SyncModel starts with an empty one.
    /// </summary>
    [Serializable]
    public class SyncModelItem
    {
    }
}
