/*
 * Adds the index and count of one content item, and the playlist item itself, to the feed-level
 * position and feed data. All values are fixed at construction and exposed read-only.
 */
using System;
using Syrarel.SyncClient.Common.SyncService;

namespace Syrarel.SyncClient.Common
{
    [Serializable]
    public class SyncFeedContentItemEventArgs : SyncFeedEventArgs
    {
        /// <summary>
        /// Index and count are stored exactly as given; nothing checks that the index is
        /// non-negative or below the count.
        /// </summary>
        private readonly int _contentIndex;
        private readonly int _contentCount;
        private readonly PlaylistItem _playlistItem;

        public SyncFeedContentItemEventArgs(int feedIndex, int feedCount, int contentIndex, 
                                            int contentCount, PlaylistFeed playlistFeed, PlaylistItem playlistItem)
            :base(feedIndex, feedCount, playlistFeed)
        {
            _contentIndex = contentIndex;
            _contentCount = contentCount;
            _playlistItem = playlistItem;
        }

        public int ContentIndex
        {
            get { return _contentIndex; }
        }

        public int ContentCount
        {
            get { return _contentCount; }
        }
        public PlaylistItem PlaylistItem
        {
            get { return _playlistItem; }
        }
    }
}
