/*
 * Post-sync worker contract for a media manager. Initialize supplies three handlers:
 * process-started, process-completed and status. UpdateMediaManager takes the sync context and
 * returns library items.
 */
using System;
using System.Collections.Generic;

namespace Syrarel.SyncClient.Common
{
    public interface IMediaManagerPostSync : IPluginWorker
    {
        void Initialize(EventHandler<MediaManagerEventArgs> mediaManagerProcessLibraryStarted, EventHandler<MediaManagerEventArgs> mediaManagerProcessLibraryCompleted, EventHandler<MediaManagerEventArgs> mediaManagerUpdateLibraryStatus);
        IList<SyncLibraryItem> UpdateMediaManager(SyncContext context);
    }
}
