/*
 * Worker contract that takes a started handler and then initializes a media manager, returning its
 * info.
 */
using System;

namespace Syrarel.SyncClient.Common
{
    public interface IMediaManagerInitialize : IPluginWorker
    {
        void Initialize(EventHandler<MediaManagerEventArgs> mediaManagerInterfaceStarted);
        MediaManagerInfo InitializeMediaManager();
    }
}
