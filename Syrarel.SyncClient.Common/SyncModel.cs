/*
 * Holds the sync process state that other code reads and updates: start, end and next-sync times,
 * sync type, auto-sync flag and the current item. Only the syncing flag is guarded, by _modelLock,
 * through SetSyncOn and SetSyncOff, and every other property is plain unsynchronised field access.
 * A run claims the flag with SetSyncOn and stamps its start with SetSyncStartProperties.
 * SetSyncFinishProperties records the end and releases the flag. Deriving from MarshalByRefObject
 * lets other application domains use one instance by reference.
 */
using System;
using log4net;
using Syrarel.SyncClient.Common.Services;
using Syrarel.SyncClient.Common.Properties;

namespace Syrarel.SyncClient.Common
{
    public class SyncModel : MarshalByRefObject
    {
        #region Declarations

        private readonly ILog _log = LogManager.GetLogger(typeof(SyncModel));
        /// <summary>
        /// The lock object is private to this instance, so outside code cannot lock on it.
        /// </summary>
        private readonly object _modelLock = new object();
        private bool _firstSyncCompleted;
        private SyncType _syncType;
        private DateTime _syncStarted;
        private DateTime _syncEnded;
        private DateTime _mediaManagerUpdated;
        private DateTime _nextAutoSync;
        private bool _isSyncing;
        private bool _lastSyncCancelled;
        private VersionInfo _versionInfo;
        private bool _isAutoSync;
        /// <summary>
        /// Starts as an empty SyncModelItem rather than null, so readers of CurrentSyncItem get an
        /// object before any sync has set one.
        /// </summary>
        private SyncModelItem _currentSyncItem = new SyncModelItem();
        #endregion
        public SyncModel(VersionInfo versionInfo)
        {
            this.VersionInfo = versionInfo;
        }

        #region Property Accessors
        public bool FirstSyncCompleted
        {
            get { return _firstSyncCompleted; }
            set { _firstSyncCompleted = value; }
        }

        public SyncType SyncType
        {
            get { return _syncType; }
            set { _syncType = value; }
        }
        public DateTime SyncStarted
        {
            get { return _syncStarted; }
            set { _syncStarted = value; }
        }

        public DateTime SyncEnded
        {
            get { return _syncEnded; }
            set { _syncEnded = value; }
        }

        public DateTime MediaManagerUpdated
        {
            get { return _mediaManagerUpdated; }
            set { _mediaManagerUpdated = value; }
        }

        public DateTime NextAutoSync
        {
            get { return _nextAutoSync; }
            set { _nextAutoSync = value; }
        }

        public bool IsSyncing
        {
            get { return _isSyncing; }
        }

        //Threadsafe method
        public bool SetSyncOn()
        {
            // Test and set happen under one lock, so when several callers race, only one gets
            // true. The others see a sync already running and get false.
            lock(_modelLock)
            {
                if(IsSyncing)
                {
                    return false;
                }
                _isSyncing = true;
                return true;
            }            
        }

        //Threadsafe method
        public void SetSyncOff()
        {
            lock(_modelLock)
            {
                _isSyncing = false;
            }
        }

        public bool LastSyncCancelled
        {
            get { return _lastSyncCancelled; }
            set { _lastSyncCancelled = value;}
        }

        public SyncModelItem CurrentSyncItem
        {
            get { return _currentSyncItem; }
            set { _currentSyncItem = value; }
        }

        public VersionInfo VersionInfo
        {
            get { return _versionInfo; }
            set { _versionInfo = value; }
        }

        public bool IsAutoSync
        {
            get { return _isAutoSync; }
            set { _isAutoSync = value; }
        }
        #endregion

        #region Utility Methods
        public void SetSyncStartProperties()
        {
            SyncStarted = DateTime.Now;
            // MinValue marks the run as not yet ended.
            SyncEnded = DateTime.MinValue;
            LastSyncCancelled = false;
        }

        public void SetSyncFinishProperties()
        {
            IsAutoSync = false; //This syncing completed, reset flag so next sync won't be inherited as a manual sync.
            FirstSyncCompleted = true;
            // A cancelled run also stores MinValue, so SyncEnded holds a real time only after an
            // uncancelled finish.
            if(!LastSyncCancelled)
            {
                SyncEnded = DateTime.Now;
            }
            else
            {
                SyncEnded = DateTime.MinValue;
            }
            // Releasing the flag comes last, so the timestamps are already updated by the time a
            // new SetSyncOn can succeed.
            SetSyncOff();
        }

        public int GetNextSyncTimeInMinutes()
        {
            // Only the Hours and Minutes components are used, so days and seconds are dropped. For
            // example, 1 day 2 hours 30 minutes 45 seconds gives 150, and a time already past
            // gives a negative count.
            TimeSpan time = NextAutoSync.Subtract(DateTime.Now);
            return time.Hours * 60 + time.Minutes;
        }

        public TimeSpan GetLastSyncTimeSpan(DateTime lastSync)
        {
            // This is the time elapsed since lastSync, negative if lastSync is in the future;
            // passing DateTime.MinValue gives the whole span since year 1.
            return DateTime.Now.Subtract(lastSync);
        }

        public TimeSpan GetLastDownloadTimeSpan(DateTime lastDownload)
        {
            return DateTime.Now.Subtract(lastDownload);
        }

        public int GetNextSyncTimeInSeconds()
        {
            TimeSpan time = NextAutoSync.Subtract(DateTime.Now);
            // Returns only the seconds component, from 0 to 59 or negative once past, not the
            // total seconds; 2 minutes 15 seconds ahead gives 15.
            return time.Seconds;
        }
        #endregion
    }
}
