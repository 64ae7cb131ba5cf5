/*
 * Hosts the plug-ins. It finds the plug-in assemblies in the domain's base folder and creates
 * their workers, descriptors, monitors and property pages by reflection. It also re-raises the
 * workers' progress callbacks as its own events. The expected order of calls is Initialize,
 * InitializeMediaManager, GetExperiencedItems, UpdateMediaManager, DoPostSync and finally Dispose.
 * Initialize fills the worker list, InitializeMediaManager records which plug-in assemblies are
 * running, and every later step reaches only workers from those assemblies. StartMonitors and
 * ShowOptions create their own objects and need none of this. Every plug-in call goes through Run,
 * so one plug-in's failure is recorded and does not stop the others.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using log4net;
using log4net.Config;
using Syrarel.SyncClient.Common;
using Syrarel.SyncClient.Common.Factory;
using Syrarel.SyncClient.Common.SyncService;

namespace Syrarel.SyncClient
{
    /// <summary>
    /// The plug-ins' side of the host, living in the plug-in application domain. Its methods are the
    /// workers' event handlers, and the workers renew the lease of that target, so this object is
    /// created in its domain and used from the client's domain by reference.
    /// </summary>
    public class PluginScope : MarshalByRefObject, IPluginScope
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(PluginScope));
        /// <summary>
        /// Initialize fills this list with every created worker, whether or not its plug-in is
        /// running, so PluginErrors also asks workers that never took part.
        /// </summary>
        private readonly List<IPluginWorker> _workers = new List<IPluginWorker>();
        /// <summary>
        /// Plug-ins whose media manager reported itself running; only their workers take part.
        /// </summary>
        private readonly List<Assembly> _runningPlugins = new List<Assembly>();
        /// <summary>
        /// Holds the monitors started by StartMonitors so that Dispose can stop them.
        /// </summary>
        private readonly List<IPluginTargetMonitor> _monitors = new List<IPluginTargetMonitor>();
        /// <summary>
        /// Every failure caught by Run is added here and is never removed.
        /// </summary>
        private readonly List<Exception> _errors = new List<Exception>();
        private Exception _exception;

        public PluginScope()
        {
            // The log file path is set before XmlConfigurator reads the configuration, so that the
            // configuration can use the LogFile property. This domain configures its own logging
            // apart from the client's domain.
            GlobalContext.Properties["LogFile"] = ServiceLocator.GetStorageProvider().GetPluginLogFilePath();
            XmlConfigurator.Configure();
        }

        public event EventHandler<UpdateMediaDeviceEventArgs> MediaDeviceUpdateCompleted;
        public event EventHandler<UpdateMediaDeviceEventArgs> MediaDeviceUpdateStarted;
        public event EventHandler<MediaManagerEventArgs> MediaManagerInterfaceStarted;
        public event EventHandler<MediaManagerEventArgs> MediaManagerProcessLibraryCompleted;
        public event EventHandler<MediaManagerEventArgs> MediaManagerProcessLibraryStarted;
        public event EventHandler<MediaManagerEventArgs> MediaManagerUpdateLibraryCompleted;
        public event EventHandler<MediaManagerEventArgs> MediaManagerUpdateLibraryStarted;
        public event EventHandler<MediaManagerEventArgs> MediaManagerUpdateLibraryStatus;
        /// <summary>
        /// A plug-in's target monitor asks for a sync.
        /// </summary>
        public event EventHandler NotifySync;

        public Exception Exception
        {
            get { return _exception; }
        }

        /// <summary>
        /// The failures of plug-in calls and the errors the workers gathered themselves.
        /// </summary>
        public List<Exception> PluginErrors
        {
            get
            {
                // The list starts as a copy so callers cannot change _errors. It is rebuilt on
                // each read: for example, two caught failures plus one exception reported by a
                // worker give three entries.
                var errors = new List<Exception>(_errors);
                foreach (var worker in _workers)
                    errors.AddRange(worker.GetPluginExceptions());
                return errors;
            }
        }

        public void Initialize()
        {
            // A worker can implement several interfaces and is wired once for each of them. The
            // same two device relays serve both pre-sync and post-sync device updates. Every
            // created worker is kept, whatever it implements.
            foreach (var worker in CreatePluginObjects<IPluginWorker>())
            {
                if (worker is IMediaManagerInitialize initialize)
                    initialize.Initialize(OnMediaManagerInterfaceStarted);
                if (worker is IMediaManagerPreSync preSync)
                    preSync.Initialize(OnMediaManagerProcessLibraryStarted, OnMediaManagerProcessLibraryCompleted);
                if (worker is IMediaManagerPostSync postSync)
                    postSync.Initialize(OnMediaManagerUpdateLibraryStarted, OnMediaManagerUpdateLibraryCompleted, OnMediaManagerUpdateLibraryStatus);
                if (worker is IMediaDevicePreSync devicePreSync)
                    devicePreSync.Initialize(OnMediaDeviceUpdateStarted, OnMediaDeviceUpdateCompleted);
                if (worker is IMediaDevicePostSync devicePostSync)
                    devicePostSync.Initialize(OnMediaDeviceUpdateStarted, OnMediaDeviceUpdateCompleted);
                // Tear-down workers are initialized here without any callbacks.
                if (worker is IMediaManagerTearDown tearDown)
                    tearDown.Initialize();
                _workers.Add(worker);
            }
        }

        public void InitializeMediaManager()
        {
            // Only IMediaManagerInitialize workers can mark their assembly as running. Other
            // workers in the same assembly are reached through that mark. A manager that throws or
            // reports not running leaves its assembly unmarked, so none of that plug-in's workers
            // take part later. An assembly may be added twice, which Running tolerates because it
            // only tests Contains.
            foreach (var worker in _workers.OfType<IMediaManagerInitialize>())
            {
                Run(delegate
                    {
                        if (worker.InitializeMediaManager().IsMediaManagerRunning)
                            _runningPlugins.Add(worker.GetType().Assembly);
                    });
            }
        }

        public PlaylistItem[] GetExperiencedItems(ISyncLibrary library)
        {
            var items = new List<PlaylistItem>();
            // Every running device pre-sync call finishes before any manager is asked for
            // experienced items.
            foreach (var worker in Running<IMediaDevicePreSync>())
                Run(worker.DoPreSync);
            foreach (var worker in Running<IMediaManagerPreSync>())
                Run(() => items.AddRange(worker.GetExperiencedItems(library)));
            return items.ToArray();
        }

        public void UpdateMediaManager(SyncContext context)
        {
            foreach (var worker in Running<IMediaManagerPostSync>())
                Run(() => worker.UpdateMediaManager(context));
        }

        public void DoPostSync()
        {
            foreach (var worker in Running<IMediaDevicePostSync>())
                Run(worker.DoPostSync);
        }

        /// <summary>
        /// Starts the target monitors of the enabled plug-ins.
        /// </summary>
        public void StartMonitors()
        {
            // A monitor starts only if an enabled descriptor came from the same assembly. This
            // test does not use _runningPlugins, so monitoring needs neither Initialize nor
            // InitializeMediaManager.
            var enabled = CreatePluginObjects<IPluginDescriptor>().Where(d => d.IsEnabled).Select(d => d.GetType().Assembly).ToList();
            foreach (var monitor in CreatePluginObjects<IPluginTargetMonitor>().Where(m => enabled.Contains(m.GetType().Assembly)))
            {
                // The handler is attached before StartMonitor, so a sync request raised as soon as
                // the monitor starts is not lost.
                monitor.NotifySync += OnNotifySync;
                monitor.StartMonitor();
                _monitors.Add(monitor);
            }
        }

        /// <summary>
        /// The options window: one tab per plug-in property page, loaded on open and saved on OK.
        /// A page that fails to save keeps the window open.
        /// </summary>
        public void ShowOptions()
        {
            // The pages are created fresh on every call, with one tab per page in the order they
            // were created.
            var pages = CreatePluginObjects<PluginPropertyPage>();
            var tabs = new TabControl { Dock = DockStyle.Fill };
            foreach (var page in pages)
            {
                var tab = new TabPage(page.PluginName);
                page.Dock = DockStyle.Fill;
                tab.Controls.Add(page);
                tabs.TabPages.Add(tab);
            }
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 35 };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            // With right-to-left flow the first control added sits at the right edge, so Cancel
            // appears to the right of OK.
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            using (var form = new Form { Text = "Syrarel SyncClient Options", ClientSize = new Size(520, 380), AcceptButton = ok, CancelButton = cancel })
            {
                form.Controls.Add(tabs);
                form.Controls.Add(buttons);
                // Every page loads its values just before the window first appears.
                form.Load += delegate { pages.ForEach(p => p.LoadProperties()); };
                form.FormClosing += delegate(object sender, FormClosingEventArgs e)
                    {
                        if (form.DialogResult == DialogResult.OK)
                            e.Cancel = pages.Count(p => !p.SaveProperties()) > 0;
                    };
                form.ShowDialog();
            }
        }

        public void Dispose()
        {
            // Monitors are stopped first. Tear-down then reaches only running plug-ins, so a scope
            // used just for monitors or options never tears anything down.
            foreach (var monitor in _monitors)
                monitor.StopMonitor();
            foreach (var worker in Running<IMediaManagerTearDown>())
                Run(worker.TearDown);
        }

        private IEnumerable<T> Running<T>()
        {
            // A worker is included only if a media manager in its assembly reported running during
            // InitializeMediaManager. Before that call this yields nothing.
            return _workers.OfType<T>().Where(w => _runningPlugins.Contains(w.GetType().Assembly));
        }

        /// <summary>
        /// A plug-in call that throws is logged and kept with the plug-in errors; the sync goes on.
        /// </summary>
        private void Run(Action call)
        {
            try
            {
                call();
            }
            catch (Exception ex)
            {
                _log.Error("Plug-in call failed", ex);
                // This is overwritten on each failure, so the Exception property shows only the
                // latest one.
                _exception = ex;
                _errors.Add(ex);
            }
        }

        /// <summary>
        /// One instance of every class of type T in the assemblies of this domain's folder that
        /// are marked as sync client plug-ins.
        /// </summary>
        private static List<T> CreatePluginObjects<T>()
        {
            var created = new List<T>();
            foreach (var file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
            {
                var assembly = Assembly.Load(AssemblyName.GetAssemblyName(file));
                // Passing false for inherit means the plug-in attribute must be declared on the
                // assembly itself, as the plug-in AssemblyInfo files do.
                if (!assembly.IsDefined(typeof(SyrarelSyncClientPlugin), false))
                    continue;
                foreach (var type in assembly.GetTypes())
                {
                    // Every concrete class that matches T gets one instance from its parameterless
                    // constructor. Each call creates new instances, so Initialize, StartMonitors
                    // and ShowOptions never share objects.
                    if (typeof(T).IsAssignableFrom(type) && type.IsClass && !type.IsAbstract)
                        created.Add((T)Activator.CreateInstance(type));
                }
            }
            return created;
        }

        #region Worker event handlers

        private void OnMediaDeviceUpdateStarted(object sender, UpdateMediaDeviceEventArgs e)
        {
            // Each relay forwards a worker callback to the scope event of the same name through
            // EventManager, passing this scope rather than the worker's sender.
            EventManager.FireEvent(MediaDeviceUpdateStarted, e, this);
        }

        private void OnMediaDeviceUpdateCompleted(object sender, UpdateMediaDeviceEventArgs e)
        {
            EventManager.FireEvent(MediaDeviceUpdateCompleted, e, this);
        }

        private void OnMediaManagerInterfaceStarted(object sender, MediaManagerEventArgs e)
        {
            EventManager.FireEvent(MediaManagerInterfaceStarted, e, this);
        }

        private void OnMediaManagerProcessLibraryStarted(object sender, MediaManagerEventArgs e)
        {
            EventManager.FireEvent(MediaManagerProcessLibraryStarted, e, this);
        }

        private void OnMediaManagerProcessLibraryCompleted(object sender, MediaManagerEventArgs e)
        {
            EventManager.FireEvent(MediaManagerProcessLibraryCompleted, e, this);
        }

        private void OnMediaManagerUpdateLibraryStarted(object sender, MediaManagerEventArgs e)
        {
            EventManager.FireEvent(MediaManagerUpdateLibraryStarted, e, this);
        }

        private void OnMediaManagerUpdateLibraryCompleted(object sender, MediaManagerEventArgs e)
        {
            EventManager.FireEvent(MediaManagerUpdateLibraryCompleted, e, this);
        }

        private void OnMediaManagerUpdateLibraryStatus(object sender, MediaManagerEventArgs e)
        {
            EventManager.FireEvent(MediaManagerUpdateLibraryStatus, e, this);
        }

        private void OnNotifySync(object sender, TargetMonitorEventArgs e)
        {
            // The monitor's TargetMonitorEventArgs are dropped, so NotifySync subscribers only
            // learn that a sync was requested.
            EventManager.FireEvent(NotifySync, this);
        }

        #endregion
    }
}
