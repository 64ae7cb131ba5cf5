/*
 * Declares integration progress states and a per-device sync choice whose default value, zero, is
 * Unknow.
 */
using Syrarel.SyncClient.Common;
using Syrarel.SyncClient.Common.SyncService;

namespace Syrarel.SyncClient.MTPPlugin
{
    public enum IntegrationState
    {
        Started,
        Connected,
        Reading,
        Complete,
        Error
    }

    public enum KnownMTPDeviceSyncPreference
    {
        Unknow,
        DoNotSync,
        Sync
    }
}
