using System;

namespace Syrarel.SyncClient.Common
{
    /// <summary>
    /// Raised when a whole feed fails to sync. Continue starts false, so the failure is not ignored
    /// unless a handler opts in; all handlers share this instance, so the last value set counts.
    /// </summary>
    [Serializable]
    public class SyncFeedFailedEventArgs : SyncFeedEventArgs
    {
        private readonly Exception _exception;
        private bool _continue;

        public SyncFeedFailedEventArgs(int feedIndex, int feedCount, Exception exception, SyncService.PlaylistFeed playlistFeed)
            :base(feedIndex, feedCount, playlistFeed)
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
        /// will ignore exception and continue with next syncing step.
        /// </summary>
        public bool Continue
        {
            get { return _continue; }
            set { _continue = value; }
        }
    }
}
