/*
 * Abstract base for target monitors that run subclass work on a BackgroundWorker. StartMonitor
 * creates and starts one worker. PauseMonitor and ResumeMonitor only flip a protected flag that
 * the subclass's DoWork can poll. StopMonitor requests cancellation and drops the worker, so a
 * later start makes a new one. FireNotify raises NotifySync with a Sync request.
 */
using System;
using System.ComponentModel;

namespace Syrarel.SyncClient.Common
{
    public abstract class PluginTargetMonitor : MarshalByRefObject, IPluginTargetMonitor
    {
        private BackgroundWorker _worker;
        /// <summary>
        /// Pause and resume only change this flag, so the worker keeps running, and DoWork must
        /// check the flag to honour a pause.
        /// </summary>
        protected bool _paused;

        protected abstract void worker_DoWork(object sender, DoWorkEventArgs e);

        public virtual void StartMonitor()
        {
            // While a worker exists, repeat calls do nothing; only StopMonitor clears it.
            if (_worker == null)
            {
                _paused = false;
                _worker = new BackgroundWorker();
                _worker.WorkerSupportsCancellation = true;
                _worker.DoWork += worker_DoWork;
                _worker.RunWorkerAsync();
            }
        }

        public virtual void PauseMonitor()
        {
            _paused = true;
        }

        public virtual void ResumeMonitor()
        {
            _paused = false;
        }

        public virtual void StopMonitor()
        {
            if (_worker != null)
            {
                // CancelAsync only sets CancellationPending, so DoWork has to check that flag to
                // actually end.
                _worker.CancelAsync();
                // Unsubscribing and clearing the field lets StartMonitor build a fresh worker even
                // while the old one is still finishing.
                _worker.DoWork -= worker_DoWork;
                _worker = null;
            }
        }

        public virtual void FireNotify()
        {
            // The null check skips raising the event when no handler is subscribed.
            if (NotifySync != null)
                NotifySync(this, new TargetMonitorEventArgs(PerformSyncType.Sync));
        }

        public event TargetMonitorEventHandler NotifySync;
    }
}
