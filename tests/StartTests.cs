/*
 * Runs the built client program under mono as a separate process and checks what it prints. It
 * also checks the media files, the device store and the metadata the program leaves behind. The
 * constructor starts a local test server on a free loopback port and copies the client's
 * assemblies into a temp folder. It also writes a device store for "player1" and a plug-in config
 * that enables the MTP plug-in and marks that device with the Sync preference. Each call to Sync
 * rewrites the program's config to point at the test server, the chosen user and the temp media
 * folder, then runs one sync.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;
using Syrarel.SyncClient.Common;
using Xunit;

namespace Syrarel.SyncClient.Tests
{
    /// <summary>
    /// The start's own sync, run as its program (a copy of the client with its settings pointing at
    /// a temp folder) against the services stand-in and a stand-in player known to the enabled MTP
    /// plug-in with the Sync preference.
    /// </summary>
    public class StartTests : IDisposable
    {
        private const string PlayedItem = "b0397b8a-2afb-45fd-b5fb-d70a8ed161b9"; // "Markets at Dawn", News
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "starttests-" + Guid.NewGuid());
        /// <summary>
        /// Not readonly, because the first test replaces it with a new server midway through.
        /// Dispose then stops that newer server.
        /// </summary>
        private SyrarelServices.Server _server;
        private readonly int _port;

        public StartTests()
        {
            // The free port is taken the same way as in ServiceTests.FreePort and kept, so a
            // restarted server can reuse it and the client config still points to it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            _port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            _server = new SyrarelServices.Server(_port, Path.Combine(_dir, "received"));
            _server.Start();

            Directory.CreateDirectory(Path.Combine(_dir, "client"));
            foreach (var file in new[] { "SyrarelSyncClient.exe", "Syrarel.SyncClient.Common.dll", "Syrarel.SyncClient.MTPPlugin.dll", "Syrarel.SyncClient.MTPConnector.dll",
                "Syrarel.Mobile.MTPFileManager.dll", "PortableDevice.dll", "Syrarel.SyncClient.iTunesPlugin.dll", "Interop.iTunesLib.dll", "log4net.dll" })
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(_dir, "client", file));
            Directory.CreateDirectory(Path.Combine(_dir, "devices", "player1"));
            // The store starts with the device attributes only and no object elements, so every
            // object in it later was written by the client.
            File.WriteAllText(Path.Combine(_dir, "devices", "player1", "store.xml"), "<device FriendlyName=\"Road Player\" Manufacturer=\"Acme\" Description=\"Acme MP3 Player\"/>");
            // The plug-in config goes into AppData, which sits under the folder that
            // XDG_CONFIG_HOME points to in Sync.
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(AppData).FullName, "MTPPlugin.config"),
                "<MTPPluginConfig><IsEnabled>true</IsEnabled><KnownDevices><item><key><string>player1</string></key><value><KnownMTPDeviceProfile>" +
                "<DeviceID>player1</DeviceID><FriendlyName>Road Player</FriendlyName><SyncPreference>Sync</SyncPreference></KnownMTPDeviceProfile></value></item></KnownDevices></MTPPluginConfig>");
        }

        public void Dispose()
        {
            _server.Stop();
            Directory.Delete(_dir, true);
        }

        private string AppData
        {
            get { return Path.Combine(_dir, "appdata", "Syrarel", "SyrarelSyncClient"); }
        }

        private XElement[] PlayerObjects
        {
            // The store is loaded again on each access, so it reflects what the last sync wrote.
            get { return XDocument.Load(Path.Combine(_dir, "devices", "player1", "store.xml")).Root.Elements("object").ToArray(); }
        }

        private static string Property(XElement deviceObject, string key)
        {
            // A missing element gives an empty string, so the StartsWith and EndsWith filters
            // never meet null.
            return (string)deviceObject.Element(key) ?? "";
        }

        /// <summary>
        /// Runs "SyrarelSyncClient.exe sync" with the user name given; returns what it printed.
        /// </summary>
        private string Sync(string userName)
        {
            string config = Path.Combine(_dir, "client", "SyrarelSyncClient.exe.config");
            var document = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SyrarelSyncClient.exe.config"));
            // Only the three named settings are changed, and every other setting keeps the value
            // from the built config.
            foreach (var setting in document.Root.Element("appSettings").Elements("add"))
            {
                switch ((string)setting.Attribute("key"))
                {
                    case "ServiceUrl": setting.SetAttributeValue("value", "http://127.0.0.1:" + _port); break;
                    case "UserName": setting.SetAttributeValue("value", userName); break;
                    case "MediaFolder": setting.SetAttributeValue("value", Path.Combine(_dir, "media")); break;
                }
            }
            document.Save(config);
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(_dir, "client", "SyrarelSyncClient.exe") + "\" sync")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true
                };
            // These variables point the program's config folder and its device folder into the
            // temp folder.
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(_dir, "appdata");
            start.EnvironmentVariables["WPD_STUB_DEVICES"] = Path.Combine(_dir, "devices");
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var process = Process.Start(start))
            {
                // Standard output is read to the end before waiting. Otherwise a full output pipe
                // could block the child process while this test waits for it to exit.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void SyncFillsLibraryAndPlayerThenDropsWhatWasPlayedOnThePlayerAndRestoresWhatIsSentAgain()
        {
            string first = Sync("listener@example.com");

            Assert.Contains("Sync finished: 4 items in the library, 0 in the trash", first);
            // Each file is listed as its folder name and file name, sorted. This shows one folder
            // per feed holding its items' files.
            Assert.Equal(new[] { "Hobbies/Planting Bulbs.mp3", "Hobbies/Pruning Roses.mp3", "News/Markets at Dawn.mp3", "News/Weather Roundup.mp3" },
                Directory.GetFiles(Path.Combine(_dir, "media"), "*", SearchOption.AllDirectories)
                    .Select(f => Path.GetFileName(Path.GetDirectoryName(f)) + "/" + Path.GetFileName(f)).OrderBy(f => f).ToArray());
            var tracks = PlayerObjects.Where(o => Property(o, "WPD_OBJECT_ORIGINAL_FILE_NAME").EndsWith(".mp3")).ToArray();
            Assert.Equal(4, tracks.Length);
            var playlists = PlayerObjects.Where(o => Property(o, "WPD_OBJECT_NAME").StartsWith("Syrarel - ")).ToArray();
            Assert.Equal(new[] { "Syrarel - All", "Syrarel - Hobbies", "Syrarel - News" }, playlists.Select(o => Property(o, "WPD_OBJECT_NAME")).ToArray());
            // playlists[0] is "Syrarel - All", the first name in the sorted list above. It refers
            // to all 4 tracks.
            Assert.Equal(4, playlists[0].Descendants("ref").Count());

            // playing the track on the player raises its use count
            var played = tracks.Single(o => Property(o, "WPD_OBJECT_ORIGINAL_FILE_NAME") == PlayedItem + ".mp3");
            var store = XDocument.Load(Path.Combine(_dir, "devices", "player1", "store.xml"));
            // The use count is edited on the store object that has the same id attribute, as if
            // the track had been played on the player.
            store.Root.Elements("object").Single(o => (string)o.Attribute("id") == (string)played.Attribute("id")).Element("WPD_MEDIA_USE_COUNT").Value = "1";
            store.Save(Path.Combine(_dir, "devices", "player1", "store.xml"));

            string second = Sync("listener@example.com");

            Assert.Contains("Experienced items sent: 1", second);
            Assert.DoesNotContain(PlayedItem, XDocument.Load(Path.Combine(AppData, "playlist.xml")).Descendants().Where(e => e.Name.LocalName == "FeedItemId").Select(e => e.Value));
            // The played item moves to the trash: its .scm metadata is marked deleted, its track
            // leaves the player and the All playlist drops to 3 references.
            Assert.Contains("Sync finished: 3 items in the library, 1 in the trash", second);
            Assert.True(SyncLibraryObject<SyncLibraryItem>.Load(Path.Combine(AppData, "Meta", PlayedItem + ".scm")).IsDeleted);
            Assert.DoesNotContain(PlayerObjects, o => Property(o, "WPD_OBJECT_ORIGINAL_FILE_NAME") == PlayedItem + ".mp3");
            Assert.Equal(3, PlayerObjects.Single(o => Property(o, "WPD_OBJECT_NAME") == "Syrarel - All").Descendants("ref").Count());

            // a restarted service forgets what was played and sends the item again: it comes back from the trash
            _server.Stop();
            _server = new SyrarelServices.Server(_port, Path.Combine(_dir, "received"));
            _server.Start();
            string third = Sync("listener@example.com");

            Assert.Contains("Markets at Dawn (restored)", third);
            Assert.Contains("Sync finished: 4 items in the library, 0 in the trash", third);
            Assert.Contains(PlayerObjects, o => Property(o, "WPD_OBJECT_ORIGINAL_FILE_NAME") == PlayedItem + ".mp3");
        }

        [Fact]
        public void EmptyUserNameStopsTheSyncAtSignInWithNothingChanged()
        {
            string output = Sync("");

            Assert.Contains("Sign-in failed: InvalidUser", output);
            Assert.DoesNotContain("Sync finished", output);
            // The media folder must either not exist or hold no files.
            Assert.False(Directory.Exists(Path.Combine(_dir, "media")) && Directory.GetFiles(Path.Combine(_dir, "media"), "*", SearchOption.AllDirectories).Any());
            // No metadata files were written under AppData.
            Assert.Empty(Directory.GetFiles(AppData, "*.s?m", SearchOption.AllDirectories));
            Assert.Empty(PlayerObjects);
        }
    }
}
