using System;

namespace Syrarel.SyncClient.Common
{
    [Serializable]
    public class SyncStartedEventArgs : EventArgs
    {
        /// <summary>
        /// Left writable, unlike _showStatusWindow. Handlers share one instance, so the last one to
        /// set it decides the operation.
        /// </summary>
        private SyncType _syncType;
        /// <summary>
        /// The true initializer is always replaced by the constructor argument.
        /// </summary>
        private readonly bool _showStatusWindow = true;

        public SyncStartedEventArgs(bool showStatusWindow, SyncType syncType)
        {
            _showStatusWindow = showStatusWindow;
            _syncType = syncType;
        }

        /// <summary>
        /// Read-only property for indicating if the status window should show or not.
        /// </summary>
        public bool ShowStatusWindow
        {
            get { return _showStatusWindow; }
        }

        /// <summary>
        /// Property for changing the sync operation.
        /// Setting this in your eventhandler code will cause SyncLibrary to do the specified operation.
        /// </summary>
        public SyncType SyncType
        {
            get { return _syncType; }
            set { _syncType = value; }
        }
    }
}
