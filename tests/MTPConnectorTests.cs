using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using PortableDeviceApiLib;
using PortableDeviceConstants;
using Syrarel.Mobile.MTPFileManager;
using Syrarel.SyncClient.Common;
using Syrarel.SyncClient.Common.Factory;
using Syrarel.SyncClient.Common.SyncService;
using Syrarel.SyncClient.MTPConnector;
using Xunit;

namespace Syrarel.SyncClient.Tests
{
    /// <summary>
    /// The MTP connector on a stand-in player: the folder "player1" in a temp WPD_STUB_DEVICES, and a
    /// library on ServiceLocator's StorageProvider pointed at a temp media root.
    /// </summary>
    [Collection("Process-wide state")]
    public class MTPConnectorTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "mtptests-" + Guid.NewGuid());
        private readonly SyncLibrary _library;
        private readonly SyncClientToMTPConnector _connector = new SyncClientToMTPConnector();

        public MTPConnectorTests()
        {
            Directory.CreateDirectory(Path.Combine(_root, "devices", "player1"));
            File.WriteAllText(Path.Combine(_root, "devices", "player1", "store.xml"),
                              "<device FriendlyName='Road Player' Manufacturer='Acme' Description='Acme MP3 Player' />");
            Environment.SetEnvironmentVariable("WPD_STUB_DEVICES", Path.Combine(_root, "devices"));
            IStorageProvider storage = ServiceLocator.GetStorageProvider();
            storage.OverrideApplicationDataPath(Path.Combine(_root, "app"));
            storage.Configure(Path.Combine(_root, "media"), true);
            _library = new SyncLibrary(storage, TimeSpan.FromDays(7));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("WPD_STUB_DEVICES", null);
            Directory.Delete(_root, true);
        }

        private SyncLibraryItem AddItem(string genre, int size, string extension = "mp3")
        {
            var feedId = Guid.NewGuid();
            _library.AddFeed(new PlaylistFeed {Id = feedId, Title = "Feed " + genre});
            var temp = Path.Combine(_root, Guid.NewGuid() + ".tmp");
            File.WriteAllBytes(temp, Enumerable.Range(0, size).Select(i => (byte)i).ToArray());
            var id = Guid.NewGuid();
            return _library.AddItem(new PlaylistItem
                                    {
                                        Id = id, FeedItemId = id, FeedId = feedId, SubscriptionId = Guid.NewGuid(),
                                        Title = "Show " + genre, Genre = genre, Url = "http://127.0.0.1/" + id, Extension = extension
                                    }, temp);
        }

        private MTPDevice Player()
        {
            _connector.GetDevices();
            return _connector.GetDevice("player1");
        }

        private string MediaFolder(MTPDevice device)
        {
            return _connector.CreateOrGetSyrarelMediaFolder(device, _connector.CreateOrGetSyrarelFolder(device));
        }

        private static string Text(MTPDevice device, string objectID, _tagpropertykey key)
        {
            string value;
            device.GetPropertiesForObject(objectID).GetStringValue(ref key, out value);
            return value;
        }

        /// <summary>Plays a track on the stand-in player: its use count in the store is raised.</summary>
        private void Play(string objectID, int count)
        {
            var file = Path.Combine(_root, "devices", "player1", "store.xml");
            var store = XDocument.Load(file);
            store.Root.Elements("object").Single(o => (string)o.Attribute("id") == objectID).Element("WPD_MEDIA_USE_COUNT").Value = count.ToString();
            store.Save(file);
        }

        [Fact]
        public void GetConnectedDevicesReadsIdAndNamesOfEachPlayerFolder()
        {
            Directory.CreateDirectory(Path.Combine(_root, "devices", "player2"));
            var connector = new MTPConnector.MTPConnector();

            connector.GetConnectedDevices();

            Assert.Equal(new[] {"player1", "player2"}, connector.EnumerateConnectedDevices());
            var device = connector.Devices["player1"];
            Assert.Equal(new[] {"player1", "Road Player", "Acme", "Acme MP3 Player"},
                         new[] {device.DeviceID, device.FriendlyName, device.Manufacturer, device.Description});
            Assert.NotEqual("", device.PrimaryStorageID);
            Assert.True(connector.Devices.ContainsKey("player2"));
        }

        [Fact]
        public void SyrarelFoldersAreCreatedOnceAndFoundAfterwards()
        {
            var device = Player();
            var syrarel = _connector.CreateOrGetSyrarelFolder(device);
            var ids = new[] {syrarel, _connector.CreateOrGetSyrarelMediaFolder(device, syrarel), _connector.CreateOrGetSyrarelPlaylistFolder(device, syrarel)};

            var again = new SyncClientToMTPConnector();
            again.GetDevices();
            var sameDevice = again.GetDevice("player1");
            var syrarelAgain = again.CreateOrGetSyrarelFolder(sameDevice);

            Assert.Equal(3, ids.Distinct().Count());
            Assert.Equal(ids, new[] {syrarelAgain, again.CreateOrGetSyrarelMediaFolder(sameDevice, syrarelAgain), again.CreateOrGetSyrarelPlaylistFolder(sameDevice, syrarelAgain)});
            Assert.Equal(new[] {syrarel}, sameDevice.GetChildObjects(sameDevice.PrimaryStorageID));
            Assert.Equal(new[] {"Media", "Playlists"}, sameDevice.GetChildObjects(syrarel).Select(id => Text(sameDevice, id, PortableDevicePKeys.WPD_OBJECT_NAME)));
        }

        [Fact]
        public void CopyFilePutsTheItemOnThePlayerWithProgressAndSyrarelTags()
        {
            var item = AddItem("News", 150000);
            var device = Player();
            var media = MediaFolder(device);
            var progress = new List<int[]>();

            var objectID = _connector.CopyFile(device, _library, item, media, (s, e) =>
                progress.Add(new[] {(int)((MTPCopyStatusEventArgs)e).Transfered, (int)((MTPCopyStatusEventArgs)e).Total}));

            Assert.Equal(new[] {objectID}, device.GetChildObjects(media));
            Assert.True(progress.Count > 1);
            Assert.Equal(new[] {150000, 150000}, progress.Last());
            Assert.All(progress, p => Assert.Equal(150000, p[1]));
            Assert.Equal(new[] {item.ItemId + ".mp3", "Show News", "Syrarel", "syrarel:News", "syrarel:Feed News", "syrarel:Feed News", "SYRAREL+" + item.ItemId},
                         new[]
                         {
                             PortableDevicePKeys.WPD_OBJECT_ORIGINAL_FILE_NAME, PortableDevicePKeys.WPD_OBJECT_NAME, PortableDevicePKeys.WPD_MUSIC_ALBUM,
                             PortableDevicePKeys.WPD_MEDIA_GENRE, PortableDevicePKeys.WPD_MEDIA_ARTIST, PortableDevicePKeys.WPD_MEDIA_ALBUM_ARTIST,
                             PortableDevicePKeys.WPD_MEDIA_SUBSCRIPTION_CONTENT_ID
                         }.Select(key => Text(device, objectID, key)));
            var onPlayer = new MemoryStream();
            device.CopyFileFromDeviceToStream(onPlayer, objectID);
            Assert.Equal(File.ReadAllBytes(_library.StorageProvider.MapMediaPath(item)), onPlayer.ToArray());

            // an m4a file goes on as audio
            var audio = _connector.CopyFile(device, _library, AddItem("Books", 10, "m4a"), media, delegate { });
            Guid contentType;
            device.GetPropertiesForObject(audio).GetGuidValue(ref PortableDevicePKeys.WPD_OBJECT_CONTENT_TYPE, out contentType);
            Assert.Equal(PortableDeviceGuids.WPD_CONTENT_TYPE_AUDIO, contentType);
            // tags that can't be written are not reported as written
            var tags = device.GetPropertiesForObject(audio);
            device.DeleteObject(audio);
            Assert.Throws<COMException>(() => device.SetPropertiesForObject(audio, tags));
        }

        [Fact]
        public void ManagedFilesMapItemIdsAndOnlyPlayedItemsAreExperienced()
        {
            var played = AddItem("News", 10);
            var unplayed = AddItem("Music", 10);
            var device = Player();
            var media = MediaFolder(device);
            var playedObject = _connector.CopyFile(device, _library, played, media, delegate { });
            var unplayedObject = _connector.CopyFile(device, _library, unplayed, media, delegate { });
            Play(playedObject, 2);

            var managed = _connector.GetSyrarelManagedMediaFiles(device, media);
            var experienced = _connector.GeneratePlaylistForExperiencedItems(device, managed, _library);

            Assert.Equal(new Dictionary<string, string> {{played.ItemId.ToString(), playedObject}, {unplayed.ItemId.ToString(), unplayedObject}}, managed);
            var report = Assert.Single(experienced);
            Assert.Equal(new object[] {played.ItemId, played.FeedId, played.SubscriptionId, 2},
                         new object[] {report.Id, report.FeedId, report.SubscriptionId, report.CompletePlayCount});
        }

        [Fact]
        public void CreatePlaylistKeepsItsReferencesAndRemoveEmptyPlaylistsDeletesOnlyEmptyOnes()
        {
            var item = AddItem("News", 10);
            var connector = new MTPConnector.MTPConnector();
            connector.GetConnectedDevices();
            var device = connector.Devices["player1"];
            var syrarel = _connector.CreateOrGetSyrarelFolder(device);
            var playlists = _connector.CreateOrGetSyrarelPlaylistFolder(device, syrarel);
            var track = device.CopyFileToDevice(_library.StorageProvider.MapMediaPath(item), "a.mp3", "A", syrarel,
                                                PortableDeviceGuids.WPD_CONTENT_TYPE_AUDIO, PortableDeviceGuids.WPD_OBJECT_FORMAT_MP3, delegate { });
            var references = new List<string> {track, syrarel};

            var full = connector.CreatePlaylist(device.Device, playlists, "Syrarel - News", references);
            connector.CreatePlaylist(device.Device, playlists, "Syrarel - Empty", new List<string>());
            connector.RemoveEmptyPlaylists(device, playlists);

            Assert.Equal(new[] {full}, connector.GetPlaylists(device, playlists));
            Assert.Equal("Syrarel - News.pla", Text(device, full, PortableDevicePKeys.WPD_OBJECT_ORIGINAL_FILE_NAME));
            IPortableDevicePropVariantCollection stored;
            device.GetPropertiesForObject(full).GetIPortableDevicePropVariantCollectionValue(ref PortableDevicePKeys.WPD_OBJECT_REFERENCES, out stored);
            uint count = 0;
            stored.GetCount(ref count);
            var read = new List<string>();
            for (uint i = 0; i < count; i++)
            {
                var variant = new tag_inner_PROPVARIANT();
                stored.GetAt(i, ref variant);
                read.Add(PropVariant.FromWPDPropVariant(variant).ToUniString());
            }
            Assert.Equal(references, read);
        }
    }
}
