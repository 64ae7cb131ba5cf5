/*
 * Tear-down step for iTunes whose Initialize and TearDown both do nothing, so ending a sync leaves
 * iTunes as it is.
 */
using System;
using log4net;
using Syrarel.SyncClient.Common;

namespace Syrarel.SyncClient.iTunesPlugin
{
    [Serializable]
    public class ITunesMediaManagerTearDown : PluginWorker, IMediaManagerTearDown
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof (ITunesMediaManagerTearDown));

        public void TearDown()
        {
        }

        public void Initialize()
        {
        }
    }
}
