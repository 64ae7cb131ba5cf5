/*
 * Carries the exception that made a sync fail to event subscribers; it is serializable and cannot
 * be changed after construction.
 */
using System;

namespace Syrarel.SyncClient.Common
{
    [Serializable]
    public class SyncFailedEventArgs : EventArgs
    {
        private readonly Exception _exception;

        public SyncFailedEventArgs(Exception exception)
        {
            _exception = exception;
        }

        public Exception Exception
        {
            get { return _exception; }
        }
    }
}
