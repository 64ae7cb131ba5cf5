/*
 * Runs the plug-ins in a separate application domain. The factory calls PluginDomainBuilder, and
 * each Build creates a new PluginDomain. That PluginDomain creates a domain, constructs a
 * PluginScope inside it and keeps the proxy it gets back. Every member of PluginDomain forwards to
 * that proxy, so calls, property reads and event subscriptions all cross the domain boundary. The
 * domain exists from construction until Dispose, and the handle cannot be used afterwards because
 * the proxy's domain is gone.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Remoting.Lifetime;
using Syrarel.SyncClient.Common;
using Syrarel.SyncClient.Common.Factory;
using Syrarel.SyncClient.Common.SyncService;

namespace Syrarel.SyncClient
{
    /// <summary>
    /// Builds each plug-in scope in an application domain of its own.
    /// </summary>
    public class PluginDomainBuilder : PluginScopeBuilder
    {
        /// <summary>
        /// Each call makes a new domain, so two scopes never share plug-in objects or state.
        /// </summary>
        public override IPluginScope Build()
        {
            return new PluginDomain();
        }
    }

    /// <summary>
    /// The client's handle on a PluginScope in its own application domain: calls and event
    /// subscriptions go through to the scope, and Dispose unloads the domain after the scope's
    /// tear-down. The scope is kept alive by a sponsor while the handle is open.
    /// </summary>
    public class PluginDomain : IPluginScope
    {
        private readonly AppDomain _domain;
        private readonly PluginScope _scope;
        private readonly ClientSponsor _sponsor = new ClientSponsor();

        public PluginDomain()
        {
            // The new domain copies the current domain's setup, so it gets the same base directory
            // and configuration file. PluginScope depends on that base directory when it scans for
            // plug-in DLLs.
            _domain = AppDomain.CreateDomain("Syrarel SyncClient Plugins", null, AppDomain.CurrentDomain.SetupInformation);
            // This constructs PluginScope inside the new domain, and PluginScope's constructor
            // runs there too. Because PluginScope derives from MarshalByRefObject, the returned
            // object is a proxy to the remote instance.
            _scope = (PluginScope)_domain.CreateInstanceAndUnwrap(typeof(PluginScope).Assembly.FullName, typeof(PluginScope).FullName);
            // The sponsor renews the remote object's lease, so the proxy stays valid during long
            // waits such as a monitor session.
            _sponsor.Register(_scope);
        }

        public event EventHandler<UpdateMediaDeviceEventArgs> MediaDeviceUpdateCompleted
        {
            // The handler delegate is passed across the boundary. Its target must therefore be
            // reachable by reference from the plug-in domain, which is why Program derives from
            // MarshalByRefObject.
            add { _scope.MediaDeviceUpdateCompleted += value; }
            remove { _scope.MediaDeviceUpdateCompleted -= value; }
        }

        public event EventHandler<UpdateMediaDeviceEventArgs> MediaDeviceUpdateStarted
        {
            add { _scope.MediaDeviceUpdateStarted += value; }
            remove { _scope.MediaDeviceUpdateStarted -= value; }
        }

        public event EventHandler<MediaManagerEventArgs> MediaManagerInterfaceStarted
        {
            add { _scope.MediaManagerInterfaceStarted += value; }
            remove { _scope.MediaManagerInterfaceStarted -= value; }
        }

        public event EventHandler<MediaManagerEventArgs> MediaManagerProcessLibraryCompleted
        {
            add { _scope.MediaManagerProcessLibraryCompleted += value; }
            remove { _scope.MediaManagerProcessLibraryCompleted -= value; }
        }

        public event EventHandler<MediaManagerEventArgs> MediaManagerProcessLibraryStarted
        {
            add { _scope.MediaManagerProcessLibraryStarted += value; }
            remove { _scope.MediaManagerProcessLibraryStarted -= value; }
        }

        public event EventHandler<MediaManagerEventArgs> MediaManagerUpdateLibraryCompleted
        {
            add { _scope.MediaManagerUpdateLibraryCompleted += value; }
            remove { _scope.MediaManagerUpdateLibraryCompleted -= value; }
        }

        public event EventHandler<MediaManagerEventArgs> MediaManagerUpdateLibraryStarted
        {
            add { _scope.MediaManagerUpdateLibraryStarted += value; }
            remove { _scope.MediaManagerUpdateLibraryStarted -= value; }
        }

        public event EventHandler<MediaManagerEventArgs> MediaManagerUpdateLibraryStatus
        {
            add { _scope.MediaManagerUpdateLibraryStatus += value; }
            remove { _scope.MediaManagerUpdateLibraryStatus -= value; }
        }

        public event EventHandler NotifySync
        {
            add { _scope.NotifySync += value; }
            remove { _scope.NotifySync -= value; }
        }

        public Exception Exception
        {
            get { return _scope.Exception; }
        }

        /// <summary>
        /// The list comes back across the domain boundary as a copy, so changing it has no effect
        /// on the scope.
        /// </summary>
        public List<Exception> PluginErrors
        {
            get { return _scope.PluginErrors; }
        }

        public void Initialize()
        {
            _scope.Initialize();
        }

        public void InitializeMediaManager()
        {
            _scope.InitializeMediaManager();
        }

        public PlaylistItem[] GetExperiencedItems(ISyncLibrary library)
        {
            return _scope.GetExperiencedItems(library);
        }

        public void UpdateMediaManager(SyncContext context)
        {
            _scope.UpdateMediaManager(context);
        }

        public void DoPostSync()
        {
            _scope.DoPostSync();
        }

        public void StartMonitors()
        {
            _scope.StartMonitors();
        }

        public void ShowOptions()
        {
            _scope.ShowOptions();
        }

        /// <summary>
        /// The order matters. The scope's own Dispose first stops the monitors and tears down
        /// plug-ins inside the domain. The sponsorship is then dropped, and the domain is unloaded
        /// last, after which the proxy is unusable.
        /// </summary>
        public void Dispose()
        {
            _scope.Dispose();
            _sponsor.Unregister(_scope);
            AppDomain.Unload(_domain);
        }
    }
}
