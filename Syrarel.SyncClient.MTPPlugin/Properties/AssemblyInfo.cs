using Syrarel.SyncClient.Common;

[assembly: SyrarelSyncClientPlugin]
