using System;
using Syrarel.SyncClient.Common.SyncService;

namespace Syrarel.SyncClient.Common
{
    /// <summary>
    /// Progress of one feed of a sync: its position among the playlist's feeds.
    /// </summary>
    [Serializable]
    public class SyncFeedEventArgs : EventArgs
    {
        private readonly int _feedIndex;
        private readonly int _feedCount;
        private readonly PlaylistFeed _playlistFeed;

        public SyncFeedEventArgs(int feedIndex, int feedCount, PlaylistFeed playlistFeed)
        {
            _feedIndex = feedIndex;
            _feedCount = feedCount;
            _playlistFeed = playlistFeed;
        }

        public int FeedIndex
        {
            get { return _feedIndex; }
        }

        public int FeedCount
        {
            get { return _feedCount; }
        }

        public PlaylistFeed PlaylistFeed
        {
            get { return _playlistFeed; }
        }
    }

    /// <summary>
    /// A device (e.g. an iPod) being updated; Image is the plug-in's icon as PNG bytes.
    /// </summary>
    [Serializable]
    public class UpdateMediaDeviceEventArgs : EventArgs
    {
        private readonly string _deviceType;
        private readonly string _deviceName;
        private readonly byte[] _image;

        public UpdateMediaDeviceEventArgs(string deviceType, string deviceName, byte[] image)
        {
            _deviceType = deviceType;
            _deviceName = deviceName;
            _image = image;
        }

        public string DeviceType
        {
            get { return _deviceType; }
        }

        public string DeviceName
        {
            get { return _deviceName; }
        }

        public byte[] Image
        {
            get { return _image; }
        }
    }

    /// <summary>
    /// Raised by a target monitor to ask for a sync of the given kind.
    /// </summary>
    [Serializable]
    public class TargetMonitorEventArgs : EventArgs
    {
        private readonly PerformSyncType _performSyncType;

        public TargetMonitorEventArgs(PerformSyncType performSyncType)
        {
            _performSyncType = performSyncType;
        }

        public PerformSyncType PerformSyncType
        {
            get { return _performSyncType; }
        }
    }
}
