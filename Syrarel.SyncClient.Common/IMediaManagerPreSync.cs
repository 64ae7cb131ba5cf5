/*
 * Pre-sync worker contract for a media manager. Initialize takes started and completed handlers,
 * GetExperiencedItems returns playlist items for a library, and GetMD5Hash returns a byte hash.
 */
using System;
using System.Collections.Generic;
using Syrarel.SyncClient.Common.SyncService;

namespace Syrarel.SyncClient.Common
{
    public interface IMediaManagerPreSync : IPluginWorker
    {
        void Initialize(EventHandler<MediaManagerEventArgs> mediaManagerProcessLibraryStarted, EventHandler<MediaManagerEventArgs> mediaManagerProcessLibraryCompleted);
        List<PlaylistItem> GetExperiencedItems(ISyncLibrary library);
        byte[] GetMD5Hash();
    }
}
