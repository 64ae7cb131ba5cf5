/*
 * Serializable event data for media manager progress: an icon, a name, status text, item and
 * progress counters, and a display style. The three constructors chain, each adding more fields.
 * The three-argument one sets only icon, name and status. The five-argument one adds item counts,
 * and the seven-argument one adds progress counts. Counters left out stay 0. Every property is
 * writable, so handlers can change the data after construction.
 */
using System;

namespace Syrarel.SyncClient.Common
{
    [Serializable]
    public class MediaManagerEventArgs : EventArgs
    {
        /// <summary>
        /// These start as empty strings, but every constructor overwrites both with the passed
        /// values, null included.
        /// </summary>
        private string _mediaManagerName = "";
        private string _status = "";
        /// <summary>
        /// The array reference is stored as given, so later changes to the caller's array show
        /// through MediaManagerIcon.
        /// </summary>
        private byte[] _mediaManagerIcon;

        private int _itemCount;
        private int _itemTotal;
        private int _progressPosition;
        private int _progressTotal;
        /// <summary>
        /// StatusStyle stays X_OF_Y unless a caller sets the property, because no constructor takes
        /// a style.
        /// </summary>
        private StatusStyle _statusStyle = StatusStyle.X_OF_Y;

        public MediaManagerEventArgs(byte[] mediaManagerIcon, string mediaManagerName, string status)
        {
            _mediaManagerIcon = mediaManagerIcon;
            _mediaManagerName = mediaManagerName;
            _status = status;
        }

        /// <summary>
        /// Chains to the three-argument constructor, so ProgressPosition and ProgressTotal stay 0.
        /// </summary>
        public MediaManagerEventArgs(byte[] mediaManagerIcon, string mediaManagerName, string status, int itemCount, int itemTotal)
            : this(mediaManagerIcon, mediaManagerName, status)
        {
            _itemCount = itemCount;
            _itemTotal = itemTotal;
        }

        /// <summary>
        /// For example, (icon, name, status, 3, 10, 40, 100) gives ItemCount 3, ItemTotal 10,
        /// ProgressPosition 40 and ProgressTotal 100.
        /// </summary>
        public MediaManagerEventArgs(byte[] mediaManagerIcon, string mediaManagerName, string status, int itemCount, int itemTotal, int progressPosition, int progressTotal)
            : this(mediaManagerIcon, mediaManagerName, status, itemCount, itemTotal)
        {
            _progressPosition = progressPosition;
            _progressTotal = progressTotal;
        }

        public byte[] MediaManagerIcon
        {
            get { return _mediaManagerIcon; }
            set { _mediaManagerIcon = value; }
        }

        public string MediaManagerName
        {
            get { return _mediaManagerName; }
            set { _mediaManagerName = value; }
        }

        public string Status
        {
            get { return _status; }
            set { _status = value; }
        }

        public int ItemCount
        {
            get { return _itemCount; }
            set { _itemCount = value; }
        }

        public int ItemTotal
        {
            get { return _itemTotal; }
            set { _itemTotal = value; }
        }

        public int ProgressPosition
        {
            get { return _progressPosition; }
            set { _progressPosition = value; }
        }

        public int ProgressTotal
        {
            get { return _progressTotal; }
            set { _progressTotal = value; }
        }

        public StatusStyle StatusStyle
        {
            get { return _statusStyle; }
            set { _statusStyle = value; }
        }
    }
}
