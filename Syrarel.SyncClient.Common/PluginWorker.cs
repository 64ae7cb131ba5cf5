using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Syrarel.SyncClient.Common
{
    /// <summary>
    /// Base of the plug-in workers: errors a worker meets but does not throw are kept here for the
    /// host to collect after the step.
    /// </summary>
    [Serializable]
    public abstract class PluginWorker : IPluginWorker
    {
        private readonly List<Exception> _pluginExceptions = new List<Exception>();

        public void AddPluginException(Exception ex)
        {
            _pluginExceptions.Add(ex);
        }

        public List<Exception> GetPluginExceptions()
        {
            return _pluginExceptions;
        }
    }

    /// <summary>
    /// What the media managers get after a sync: the library, the order of its items as the
    /// service sent them, and the channels (genres) in use.
    /// </summary>
    [Serializable]
    public class SyncContext
    {
        public ISyncLibrary SyncLibrary { get; set; }
        public List<Guid> ItemOrder { get; set; }
        public List<string> Channels { get; set; }
    }

    /// <summary>
    /// A plug-in cannot start because a program it depends on is missing or too old.
    /// </summary>
    [Serializable]
    public class PluginDependecyException : Exception
    {
        private PluginDependecyException(string message) : base(message)
        {}

        protected PluginDependecyException(SerializationInfo info, StreamingContext context) : base(info, context)
        {}

        public static PluginDependecyException BuildUnknownCOMFailureException(string message)
        {
            return new PluginDependecyException(message);
        }

        public static PluginDependecyException BuildWrongCOMVersionException(string message)
        {
            return new PluginDependecyException(message);
        }
    }
}
