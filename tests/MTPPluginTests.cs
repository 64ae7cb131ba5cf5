using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Syrarel.SyncClient.Common;
using Syrarel.SyncClient.Common.Factory;
using Syrarel.SyncClient.Common.SyncService;
using Syrarel.SyncClient.MTPPlugin;
using Xunit;
using Connector = Syrarel.SyncClient.MTPConnector.MTPConnector;

namespace Syrarel.SyncClient.Tests
{
    /// <summary>The host's side of the workers' events: a MarshalByRefObject, marshaled as the plug-in scope is.</summary>
    public class MTPEventSink : MarshalByRefObject
    {
        /// <summary>
        /// Filled by On. A test reads it after the plug-in call it is checking has returned.
        /// </summary>
        public readonly List<MediaManagerEventArgs> Events = new List<MediaManagerEventArgs>();

        public void On(object sender, MediaManagerEventArgs e)
        {
            // Adds are locked on the list itself because handlers may be called from more than one
            // thread.
            lock (Events) Events.Add(e);
        }
    }

    /// <summary>
    /// The MTP plug-in on stand-in players (folders of a temp WPD_STUB_DEVICES), a library on a temp media root
    /// and a temp application-data folder holding MTPPlugin.config. MTPPluginConfigManager fixes its file path
    /// on first use, so that folder is the same for every test.
    /// </summary>
    [Collection("Process-wide state")]
    public class MTPPluginTests : IDisposable
    {
        /// <summary>
        /// Static, so every test in this process points the storage provider at the same folder.
        /// Dispose deletes it after each test, and the constructor creates it again.
        /// </summary>
        private static readonly string AppData = Path.Combine(Path.GetTempPath(), "mtpplugintests-app-" + Guid.NewGuid());
        /// <summary>
        /// Per-test folder holding the devices, the media root and the temporary item files.
        /// Dispose deletes all of it.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "mtpplugintests-" + Guid.NewGuid());
        private readonly string _devices;
        private readonly SyncLibrary _library;
        private readonly MTPEventSink _sink = new MTPEventSink();

        public MTPPluginTests()
        {
            // Each subfolder of this directory is one plugged player, named by its device id.
            _devices = Directory.CreateDirectory(Path.Combine(_root, "devices")).FullName;
            // Environment variables are shared by the whole process. That is why the class sits in
            // the "Process-wide state" xUnit collection, whose tests do not run in parallel with
            // each other.
            Environment.SetEnvironmentVariable("WPD_STUB_DEVICES", _devices);
            IStorageProvider storage = ServiceLocator.GetStorageProvider();
            storage.OverrideApplicationDataPath(AppData);
            Directory.CreateDirectory(storage.ApplicationDataPath);
            storage.Configure(Path.Combine(_root, "media"), true);
            _library = new SyncLibrary(storage, TimeSpan.FromDays(7));
            // Publishes the sink so the plug-in can reach it through a proxy. Dispose disconnects
            // it again.
            RemotingServices.Marshal(_sink);
            // Runs after the application-data override, so the config manager's first use sees the
            // temporary folder.
            ResetPlugin();
        }

        /// <summary>
        /// Kept out of the constructor: Mono may build MTPPluginConfigManager, which fixes its path then, as soon
        /// as a method naming it is compiled.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ResetPlugin()
        {
            // A fresh connector for each test, so no players from an earlier test carry over.
            MTPDeviceManager.Instance.MtpConnector = new Connector();
            // Only replaces the in-memory config. Tests that need the file on disk call SaveConfig
            // themselves.
            MTPPluginConfigManager.Instance.Config = new MTPPluginConfig { IsEnabled = true };
        }

        public void Dispose()
        {
            RemotingServices.Disconnect(_sink);
            Environment.SetEnvironmentVariable("WPD_STUB_DEVICES", null);
            Directory.Delete(_root, true);
            Directory.Delete(AppData, true);
        }

        /// <summary>
        /// Returns the manager's live config, so changes made through it are seen by the plug-in at
        /// once.
        /// </summary>
        private static MTPPluginConfig Config
        {
            get { return MTPPluginConfigManager.Instance.Config; }
        }

        private void Plug(string id)
        {
            Directory.CreateDirectory(Path.Combine(_devices, id));
            // A store with no objects. Its name "Player id" matches the FriendlyName that Know
            // records.
            File.WriteAllText(Path.Combine(_devices, id, "store.xml"), "<device FriendlyName='Player " + id + "' />");
        }

        private static void Know(string id, KnownMTPDeviceSyncPreference preference)
        {
            // The indexer replaces any existing profile. Calling Know again therefore changes a
            // player's preference, and it also clears any LastSynced set on the old profile.
            Config.KnownDevices[id] = new KnownMTPDeviceProfile { DeviceID = id, FriendlyName = "Player " + id, SyncPreference = preference };
        }

        private SyncLibraryItem AddItem(string genre, string title)
        {
            // Each item gets a feed of its own, titled after the genre.
            var feedId = Guid.NewGuid();
            _library.AddFeed(new PlaylistFeed { Id = feedId, Title = "Feed " + genre });
            string temp = Path.Combine(_root, Guid.NewGuid() + ".tmp");
            // The item's file content is its title, which lets a test recognise the copy made on
            // the player.
            File.WriteAllText(temp, title);
            var id = Guid.NewGuid();
            // The player later names the copy ItemId plus ".mp3", which is what Play and the
            // itemOf lookup match on.
            return _library.AddItem(new PlaylistItem { Id = id, FeedItemId = id, FeedId = feedId, Title = title, Genre = genre, Extension = "mp3" }, temp);
        }

        private List<PlaylistItem> PreSync()
        {
            var preSync = new MTPMediaManagerPreSync();
            // The sink's On handles both event kinds the step accepts.
            preSync.Initialize(_sink.On, _sink.On);
            return preSync.GetExperiencedItems(_library);
        }

        private IList<SyncLibraryItem> PostSync(params SyncLibraryItem[] order)
        {
            var postSync = new MTPMediaManagerPostSync();
            postSync.Initialize(_sink.On, _sink.On, _sink.On);
            // ItemOrder lists item ids in the order passed in, e.g. (rock2, news, rock1), and the
            // "All" playlist is expected to follow it.
            return postSync.UpdateMediaManager(new SyncContext { SyncLibrary = _library, ItemOrder = order.Select(i => i.ItemId).ToList() });
        }

        /// <summary>The player's objects as the stand-in keeps them on disk.</summary>
        private List<XElement> Store(string id)
        {
            string file = Path.Combine(_devices, id, "store.xml");
            return XDocument.Load(file).Root.Elements("object").ToList();
        }

        private void Play(string id, SyncLibraryItem item, int count)
        {
            string file = Path.Combine(_devices, id, "store.xml");
            XDocument store = XDocument.Load(file);
            // Single throws unless exactly one object on the player has this item's file name. The
            // use count is added as a uint-typed element.
            store.Root.Elements("object").Single(o => (string)o.Element("WPD_OBJECT_ORIGINAL_FILE_NAME") == item.ItemId + ".mp3")
                 .Add(new XElement("WPD_MEDIA_USE_COUNT", new XAttribute("type", "uint"), count));
            // Saved back to disk so the next pre-sync reads the new play count.
            store.Save(file);
        }

        [Fact]
        public void Initialize_FiresStartedOnlyWhenEnabled()
        {
            Config.IsEnabled = false;
            var disabled = new MTPMediaManagerInitialize();
            disabled.Initialize(_sink.On);
            Assert.False(disabled.InitializeMediaManager().IsMediaManagerRunning);
            Assert.Empty(_sink.Events);

            Config.IsEnabled = true;
            var enabled = new MTPMediaManagerInitialize();
            enabled.Initialize(_sink.On);
            Assert.True(enabled.InitializeMediaManager().IsMediaManagerRunning);
            MediaManagerEventArgs started = Assert.Single(_sink.Events);
            Assert.Equal("MTP", started.MediaManagerName);
            Assert.Equal("Scanning for USB Players", started.Status);
            // 0x89 followed by "PNG" is the start of the PNG file signature.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, started.MediaManagerIcon.Take(4));
        }

        [Fact]
        public void PreSync_ReportsPlayCountsOnlyFromKnownPlayersSetToSync()
        {
            SyncLibraryItem first = AddItem("Rock", "First"), second = AddItem("News", "Second");
            foreach (string id in new[] { "a", "b" })
            {
                Plug(id);
                Know(id, KnownMTPDeviceSyncPreference.Sync);
            }
            // The first sync copies both items onto players a and b. Only after that are b
            // switched to DoNotSync and an unknown player c plugged.
            PreSync();
            PostSync(first, second);
            Know("b", KnownMTPDeviceSyncPreference.DoNotSync);
            Plug("c");
            Play("a", first, 2);
            Play("b", second, 1);

            // Second's play on b is dropped because b no longer syncs, and c has nothing to
            // report. That leaves first with a count of 2.
            PlaylistItem played = Assert.Single(PreSync());
            Assert.Equal(first.ItemId, played.Id);
            Assert.Equal(2, played.CompletePlayCount);
            // The unknown player is left alone: no Syrarel folder is made on it.
            Assert.DoesNotContain(Store("c"), o => (string)o.Element("WPD_OBJECT_NAME") == "Syrarel");
        }

        [Fact]
        public void PostSync_CopiesAndDeletes_RebuildsPlaylistsInItemOrder_AndRecordsThePlayer()
        {
            Plug("p");
            Know("p", KnownMTPDeviceSyncPreference.Sync);
            SyncLibraryItem rock1 = AddItem("Rock", "Rock 1"), news = AddItem("News", "News 1"), gone = AddItem("News", "Gone");
            PreSync();
            // The first sync copies all three items. Gone is then deleted from the library and
            // rock2 is added.
            PostSync(rock1, news, gone);
            _library.DeleteItem(gone.ItemId);
            SyncLibraryItem rock2 = AddItem("Rock", "Rock 2");
            DateTime before = DateTime.Now;

            IList<SyncLibraryItem> added = PostSync(rock2, news, rock1);

            // Only newly copied items come back. News and rock1 are already on the player, and
            // gone is removed.
            Assert.Equal(new[] { rock2 }, added);
            List<XElement> store = Store("p");
            // idOf finds an object by its name and throws unless exactly one object has that name.
            // itemOf turns an object id back into an item id through the object's original file
            // name.
            Func<string, string> idOf = name => (string)store.Single(o => (string)o.Element("WPD_OBJECT_NAME") == name).Attribute("id");
            Func<string, string> itemOf = objectID => Path.GetFileNameWithoutExtension(
                (string)store.Single(o => (string)o.Attribute("id") == objectID).Element("WPD_OBJECT_ORIGINAL_FILE_NAME"));
            List<XElement> media = store.Where(o => (string)o.Element("WPD_OBJECT_PARENT_ID") == idOf("Media")).ToList();
            // Compared after sorting, because the order of objects in the Media folder is not
            // checked.
            Assert.Equal(new[] { news, rock1, rock2 }.Select(i => i.ItemId.ToString()).OrderBy(s => s),
                         media.Select(o => itemOf((string)o.Attribute("id"))).OrderBy(s => s));
            Assert.Equal("Rock 2", File.ReadAllText(Path.Combine(_devices, "p", "data", idOf("Rock 2"))));
            var playlists = store.Where(o => (string)o.Element("WPD_OBJECT_PARENT_ID") == idOf("Playlists"))
                                 .ToDictionary(o => (string)o.Element("WPD_OBJECT_NAME"),
                                               o => o.Element("WPD_OBJECT_REFERENCES").Elements("ref").Select(r => itemOf(r.Value)).ToArray());
            Func<SyncLibraryItem[], string[]> ids = items => items.Select(i => i.ItemId.ToString()).ToArray();
            Assert.Equal(new[] { "Syrarel - All", "Syrarel - News", "Syrarel - Rock" }, playlists.Keys.OrderBy(k => k));
            // Each genre playlist keeps the ItemOrder sequence filtered to its genre: Rock gives
            // rock2 then rock1.
            Assert.Equal(ids(new[] { rock2, news, rock1 }), playlists["Syrarel - All"]);
            Assert.Equal(ids(new[] { news }), playlists["Syrarel - News"]);
            Assert.Equal(ids(new[] { rock2, rock1 }), playlists["Syrarel - Rock"]);
            Assert.Contains("mtpp", rock2.ManagedBy);
            // Reloaded from the file, so this checks that LastSynced was saved and not only set in
            // memory.
            Assert.True(MTPPluginConfig.Load(MTPPluginConfigManager.GetConfigFilePath()).KnownDevices["p"].LastSynced >= before);
        }

        [Fact]
        public void Descriptor_ShowHelp_AnswersTrueOnceAndOnlyWhenEnabled()
        {
            var descriptor = new MTPPluginDescriptor();
            Config.IsEnabled = false;
            Assert.False(descriptor.ShowHelp(null));
            Config.IsEnabled = true;
            // ShowHelp answers true only the first time while the plug-in is enabled, and that
            // answer is saved as false.
            Assert.True(descriptor.ShowHelp(null));
            Assert.False(descriptor.ShowHelp(null));
            Assert.False(MTPPluginConfig.Load(MTPPluginConfigManager.GetConfigFilePath()).ShowHelp);
        }

        [Fact]
        public void PropertyPage_ListsKnownPlayersWithSyncPreferenceAndConnectedState()
        {
            Plug("on");
            Know("on", KnownMTPDeviceSyncPreference.Sync);
            Know("off", KnownMTPDeviceSyncPreference.DoNotSync);
            var synced = new DateTime(2020, 5, 1, 12, 0, 0);
            Config.KnownDevices["on"].LastSynced = synced;
            // Written to MTPPlugin.config before the page loads its properties.
            MTPPluginConfigManager.Instance.SaveConfig();

            using (var page = new MTPPluginPropertyPage())
            {
                page.LoadProperties();
                Assert.True(page.IsEnabled);
                var rows = ((ListView)page.Controls["deviceList"]).Items.Cast<ListViewItem>()
                           .Select(r => string.Join("|", r.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text)));
                Assert.Equal(new[] { "Player on|" + synced + "|Yes|Yes", "Player off|(unknown)|No|No" }, rows);
            }
        }

        [Fact]
        public void Monitor_NotifiesWhenAKnownSyncPlayerAppears_AndStopsAfterStopMonitor()
        {
            Know("p1", KnownMTPDeviceSyncPreference.Sync);
            Know("p2", KnownMTPDeviceSyncPreference.Sync);
            // Both players are saved as known Sync players, but only p1 is plugged before
            // monitoring starts.
            MTPPluginConfigManager.Instance.SaveConfig();
            Plug("p1");
            int notified = 0;
            var monitor = new MTPTargetMonitor();
            // Interlocked, because the monitor may raise NotifySync on another thread.
            monitor.NotifySync += (sender, e) => Interlocked.Increment(ref notified);

            monitor.StartMonitor();
            // Waits up to three seconds for the notice about p1.
            Assert.True(SpinWait.SpinUntil(() => notified == 1, 3000));
            monitor.StopMonitor();
            Plug("p2");
            // Allows time for a monitor that was still running to notice p2. The count must stay
            // at 1.
            Thread.Sleep(7000);
            Assert.Equal(1, notified);
        }
    }
}
