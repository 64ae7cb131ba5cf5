/*
 * Post-sync worker contract for a media device: it takes started and completed handlers for device
 * updates, plus a post-sync action.
 */
using System;

namespace Syrarel.SyncClient.Common
{
    public interface IMediaDevicePostSync : IPluginWorker
    {
        void Initialize(EventHandler<UpdateMediaDeviceEventArgs> mediaDeviceUpdateStarted, EventHandler<UpdateMediaDeviceEventArgs> mediaDeviceUpdateCompleted);
        void DoPostSync();
    }
}
