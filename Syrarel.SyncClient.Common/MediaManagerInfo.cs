/*
 * Result of media manager initialization: whether the manager is running, plus its worker info. It
 * derives from MarshalByRefObject, so other application domains reach it by reference.
 */
using System;

namespace Syrarel.SyncClient.Common
{
    public class MediaManagerInfo : MarshalByRefObject
    {
        private bool _isMediaManagerRunning;
        private WorkerInfo _worker;

        public bool IsMediaManagerRunning
        {
            get { return _isMediaManagerRunning; }
            set { _isMediaManagerRunning = value; }
        }

        public WorkerInfo Worker
        {
            get { return _worker; }
            set { _worker = value; }
        }
    }
}
