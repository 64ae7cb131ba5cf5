using System;
using Syrarel.SyncClient.Common.SyncService;

namespace Syrarel.SyncClient.Common
{
    /// <summary>
    /// Raised when one content item fails. Continue defaults to false. Handlers share this
    /// instance, so the value left after the last handler runs is the one the sender sees.
    /// </summary>
    [Serializable]
    public class SyncFeedContentItemFailedEventArgs : SyncFeedContentItemEventArgs
    {
        private readonly Exception _exception;
        private bool _continue;

        public SyncFeedContentItemFailedEventArgs(int feedIndex, int feedCount, int contentIndex, 
                                                  int contentCount, Exception exception,
                                                  PlaylistFeed playlistFeed, PlaylistItem playlistItem)
            :base(feedIndex, feedCount, contentIndex, contentCount, playlistFeed, playlistItem)
        {
            _exception = exception;
        }

        /// <summary>
        /// Read-only property: throwable exception
        /// </summary>
        public Exception Exception
        {
            get { return _exception; }
        }

        /// <summary>
        /// Read-write property: If subscribers set this property to true, SyncLibrary
        /// will ignore exception and continue playlist processing.
        /// </summary>
        public bool Continue
        {
            get { return _continue; }
            set { _continue = value; }
        }
    }
}
