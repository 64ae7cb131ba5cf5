/*
 * Tests for the sync client's common library, run against real folders on disk. Most of them drive
 * a SyncLibrary that stores downloaded items in per-genre media folders, writes metadata files for
 * items and feeds, and keeps deleted items in a trash. They also cover the storage provider's
 * playlist, the gzip compress utility, the plugin scope factory, the SyncModel sync flags and the
 * FeedItemComparer. The storage provider and the plugin scope factory are shared by the whole
 * process, so the constructor re-points the provider at new folders before each test. The test
 * that registers a scope builder unregisters it again in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Text;
using Syrarel.SyncClient.Common;
using Syrarel.SyncClient.Common.Factory;
using Syrarel.SyncClient.Common.SyncService;
using Xunit;

namespace Syrarel.SyncClient.Tests
{
    /// <summary>
    /// The library on the one StorageProvider of ServiceLocator, pointed at a fresh temp media root
    /// and application-data path per test (Configure, OverrideApplicationDataPath).
    /// </summary>
    [Collection("Process-wide state")]
    public class CommonTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for every fact, so each test gets its own empty folder under
        /// the temp path, and Dispose removes it.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "commontests-" + Guid.NewGuid());
        /// <summary>
        /// The same provider object is reused across tests. Its paths are set again in the
        /// constructor, and the collection attribute keeps these tests from running in parallel
        /// with the others in that collection.
        /// </summary>
        private readonly IStorageProvider _storage = ServiceLocator.GetStorageProvider();
        private readonly SyncLibrary _library;

        public CommonTests()
        {
            Directory.CreateDirectory(_root);
            _storage.OverrideApplicationDataPath(Path.Combine(_root, "app"));
            _storage.Configure(Path.Combine(_root, "media"), true);
            // The seven days are the span EmptyTrash goes by: an item deleted eight days ago is
            // past it and gets removed, while one deleted just now is kept.
            _library = new SyncLibrary(_storage, TimeSpan.FromDays(7));
        }

        public void Dispose()
        {
            // The recursive delete also takes the media folders, the metadata and the temporary
            // download files, which all live under the root.
            Directory.Delete(_root, true);
        }

        private string Media(params string[] parts)
        {
            // For example, Media("News", "A.mp3") gives <root>/media/News/A.mp3.
            return Path.Combine(new[] {_root, "media"}.Concat(parts).ToArray());
        }

        private string Meta(string name)
        {
            // Item metadata is stored here as <ItemId>.scm and feed metadata as <FeedId>.sfm,
            // which are the names the tests check.
            return Path.Combine(_root, "app", "Syrarel", "SyrarelSyncClient", "Meta", name);
        }

        /// <summary>
        /// Builds a second library over the same storage and loads it from disk. An assertion on
        /// the result therefore checks what was stored, not what one library holds in memory.
        /// </summary>
        private SyncLibrary Reloaded()
        {
            var library = new SyncLibrary(_storage, TimeSpan.FromDays(7));
            library.Load();
            return library;
        }

        /// <summary>
        /// AddFeed is called on every use, even for a feed that already exists. The temp file holds
        /// the title as its text, so a test can tell which download ended up in which media file.
        /// </summary>
        private SyncLibraryItem Add(SyncLibrary library, Guid feedId, string genre, string title, string extension = "mp3")
        {
            library.AddFeed(new PlaylistFeed {Id = feedId, Title = "Feed " + genre, ImageUrl = "http://127.0.0.1/i.jpg"});
            var temp = Path.Combine(_root, Guid.NewGuid() + ".tmp");
            File.WriteAllText(temp, title);
            var id = Guid.NewGuid();
            return library.AddItem(new PlaylistItem
                                   {
                                       Id = id, FeedItemId = id, FeedId = feedId, SubscriptionId = Guid.NewGuid(),
                                       Title = title, Genre = genre, Url = "http://127.0.0.1/" + id, Extension = extension
                                   }, temp);
        }

        [Fact]
        public void AddedFeedAndItemLandInGenreFolderWithMetaFilesAndLoadBack()
        {
            var feedId = Guid.NewGuid();
            // The colon is dropped from the title, and the extension is appended with one dot.
            var item = Add(_library, feedId, "News", "My: Show");

            Assert.Equal("My Show.mp3", item.FileName);
            Assert.Equal("My: Show", File.ReadAllText(Media("News", "My Show.mp3")));
            Assert.True(File.Exists(Meta(item.ItemId + ".scm")));
            Assert.True(File.Exists(Meta(feedId + ".sfm")));
            // the same title again gets a unique name; no extension is refused
            Assert.Equal("My Show (1).mp3", Add(_library, feedId, "News", "My: Show", ".mp3").FileName);
            Assert.Null(Add(_library, feedId, "News", "Other", ""));
            // a download that can't be stored is not added
            var locked = Path.Combine(_root, "locked.tmp");
            using (new FileStream(locked, FileMode.Create, FileAccess.Write, FileShare.None))
                Assert.Null(_library.AddItem(new PlaylistItem {FeedItemId = Guid.NewGuid(), FeedId = feedId, Title = "Locked", Genre = "News", Extension = "mp3"}, locked));

            var loaded = Reloaded();
            Assert.Equal(feedId, Assert.Single(loaded.Feeds).FeedId);
            var loadedItem = loaded.GetItem(item.ItemId);
            // A freshly added item loads back as new and not deleted.
            Assert.Equal(new object[] {"My Show.mp3", "News", item.SubscriptionId, item.Url, true, false},
                         new object[] {loadedItem.FileName, loadedItem.Genre, loadedItem.SubscriptionId, loadedItem.Url, loadedItem.IsNew, loadedItem.IsDeleted});
            // Only the first item and its "(1)" twin are stored. The item with no extension and
            // the locked download never were.
            Assert.Equal(2, loaded.Items.Length);
        }

        [Fact]
        public void DeletedItemGoesToTrashAcrossLoadsAndRestoreBringsItBack()
        {
            var item = Add(_library, Guid.NewGuid(), "News", "A");
            _library.DeleteItem(item.ItemId);
            // The item is refreshed before Items is checked. Its media file stays on disk while it
            // sits in the trash.
            _library.Refresh(item);
            Assert.Empty(_library.Items);
            Assert.True(Assert.Single(_library.Trash).IsDeleted);
            Assert.True(File.Exists(Media("News", "A.mp3")));

            var loaded = Reloaded();
            Assert.True(Assert.Single(loaded.Trash).IsDeleted);
            Assert.Empty(loaded.Items);

            Assert.True(loaded.Restore(item.ItemId));
            // A second restore returns false because the item has already left the trash.
            Assert.False(loaded.Restore(item.ItemId));
            var restored = Assert.Single(Reloaded().Items);
            Assert.False(restored.IsDeleted);
            // A restored item counts as new again.
            Assert.True(restored.IsNew);
        }

        [Fact]
        public void EmptyTrashRemovesExpiredItemsThenEmptyFeedsAndFolders()
        {
            var expiredFeed = Guid.NewGuid();
            var keptFeed = Guid.NewGuid();
            var expired = Add(_library, expiredFeed, "News", "Old");
            var kept = Add(_library, keptFeed, "Sports", "New");
            _library.DeleteItem(expired.ItemId);
            _library.DeleteItem(kept.ItemId);
            // Backdating only this item puts it past the seven-day span. The kept item was deleted
            // just now.
            expired.Deleted = DateTime.Now.AddDays(-8);

            // The expected order is: expired items go first, then any feed left with no items,
            // then any genre folder left empty. The kept item's file and feed stay.
            _library.EmptyTrash();

            Assert.Equal(kept, Assert.Single(_library.Trash));
            Assert.Equal(keptFeed, Assert.Single(_library.Feeds).FeedId);
            Assert.False(File.Exists(Meta(expired.ItemId + ".scm")));
            Assert.False(File.Exists(Meta(expiredFeed + ".sfm")));
            Assert.False(Directory.Exists(Media("News")));
            Assert.True(File.Exists(Media("Sports", "New.mp3")));
        }

        [Fact]
        public void UpdateItemWithNewGenreMovesTheFile()
        {
            var item = Add(_library, Guid.NewGuid(), "News", "A");
            // Updating with the same genre changes nothing, so the item is not flagged as updated.
            _library.UpdateItem(item, new PlaylistItem {Genre = "News"});
            Assert.False(item.IsUpdated);

            _library.UpdateItem(item, new PlaylistItem {Genre = "Sports"});

            Assert.True(item.IsUpdated);
            Assert.False(File.Exists(Media("News", "A.mp3")));
            Assert.Equal("A", File.ReadAllText(Media("Sports", "A.mp3")));
            Assert.Equal("Sports", Assert.Single(Reloaded().Items).Genre);
            // a file that can't be moved keeps the item in its genre
            using (new FileStream(Media("Sports", "A.mp3"), FileMode.Open, FileAccess.Read, FileShare.None))
                _library.UpdateItem(item, new PlaylistItem {Genre = "Music"});
            Assert.Equal("Sports", item.Genre);
            Assert.Equal("Sports", Assert.Single(Reloaded().Items).Genre);
        }

        [Fact]
        public void MissingMediaFileMarksItemUserRemovedOnLoadAndEmptyTrashDropsItsMeta()
        {
            var item = Add(_library, Guid.NewGuid(), "News", "A");
            // The media file is removed outside the library, as a user would do.
            File.Delete(Media("News", "A.mp3"));

            var loaded = Reloaded();

            // On load, the item is flagged as user-removed but still counts among Items.
            Assert.True(Assert.Single(loaded.UserRemovedItems).UserRemoved);
            Assert.Single(loaded.Items);
            // EmptyTrash drops the metadata of the user-removed item, even though that item was
            // never deleted through the library.
            loaded.EmptyTrash();
            Assert.False(File.Exists(Meta(item.ItemId + ".scm")));
        }

        [Fact]
        public void MarkManagedIsStoredAndUnmarkTrashesTheItemAsUserRemoved()
        {
            var item = Add(_library, Guid.NewGuid(), "News", "A");
            // The device is named by a plain string key, and the same key has to be passed to
            // unmark.
            _library.MarkItemManaged(item, "itunes");
            Assert.True(Reloaded().Items[0].IsManagedByDevice("itunes"));

            // Unmarking clears the item's ManagedBy list, sets UserRemoved and moves the item to
            // the trash.
            _library.UnmarkItemManaged(item, "itunes");

            var loaded = Reloaded();
            var trashed = Assert.Single(loaded.Trash);
            Assert.True(trashed.UserRemoved);
            Assert.Empty(trashed.ManagedBy);
            Assert.Empty(loaded.Items);
        }

        [Fact]
        public void HashFollowsTheLiveItems()
        {
            var a = Add(_library, Guid.NewGuid(), "News", "A");
            Add(_library, Guid.NewGuid(), "News", "B");
            // The hash covers live items only. Deleting an item changes it, and restoring the same
            // item gives back the exact same value.
            var both = _library.GetMD5Hash();

            _library.DeleteItem(a.ItemId);
            Assert.NotEqual(both, _library.GetMD5Hash());
            _library.Restore(a.ItemId);
            Assert.Equal(both, _library.GetMD5Hash());
        }

        [Fact]
        public void PlaylistIsSavedAndLoadedBack()
        {
            // Before any save, the provider has no playlist and returns null.
            Assert.Null(_storage.LoadPlaylist());
            var id = Guid.NewGuid();
            _storage.SavePlaylist(new Playlist
                                  {
                                      Feeds = new[] {new PlaylistFeed {Id = id, Title = "F"}},
                                      Items = new[] {new PlaylistItem {FeedItemId = id, Title = "T", Genre = "News", Extension = "mp3"}}
                                  });

            var playlist = _storage.LoadPlaylist();

            Assert.Equal(id, Assert.Single(playlist.Feeds).Id);
            var item = Assert.Single(playlist.Items);
            Assert.Equal(new object[] {id, "T", "News", "mp3"}, new object[] {item.FeedItemId, item.Title, item.Genre, item.Extension});
        }

        [Fact]
        public void CompressUtilityRoundTripsGzip()
        {
            // Five hundred copies of one line are highly repetitive, so the compressed output has
            // to be shorter.
            var data = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("log line\r\n", 500)));
            var utility = new CompressUtility();

            var compressed = utility.CompressData(data);

            // The first two bytes of the output are the gzip signature.
            Assert.Equal(new byte[] {0x1f, 0x8b}, compressed.Take(2));
            Assert.True(compressed.Length < data.Length);
            Assert.Equal(data, utility.DecompressData(compressed));
        }

        private class ScopeBuilder : PluginScopeBuilder
        {
            /// <summary>
            /// The scope is a transparent proxy over IPluginScope that throws on any member call.
            /// The test only compares references and never calls into it.
            /// </summary>
            public readonly IPluginScope Scope = (IPluginScope) new ScopeProxy().GetTransparentProxy();

            public override IPluginScope Build()
            {
                return Scope;
            }
        }

        private class ScopeProxy : RealProxy
        {
            public ScopeProxy() : base(typeof(IPluginScope))
            {
            }

            public override IMessage Invoke(IMessage msg)
            {
                throw new NotSupportedException();
            }
        }

        [Fact]
        public void PluginScopeFactoryNeedsARegisteredBuilder()
        {
            // The factory is static, so any builder left from elsewhere is removed first. With no
            // builder registered, GetPluginScope throws an ApplicationException.
            PluginScopeFactory.UnregisterBuilder();
            Assert.Throws<ApplicationException>(() => PluginScopeFactory.GetPluginScope());

            var builder = new ScopeBuilder();
            PluginScopeFactory.RegisterBuilder(builder);
            try
            {
                Assert.Same(builder.Scope, PluginScopeFactory.GetPluginScope());
            }
            finally
            {
                // The builder is unregistered in finally so that later tests see no builder, even
                // when the assertion fails.
                PluginScopeFactory.UnregisterBuilder();
            }
        }

        [Fact]
        public void SyncModelRefusesASecondSyncUntilOffAndFinishesACancelledSync()
        {
            var model = new SyncModel(new VersionInfo("1.0"));
            Assert.True(model.SetSyncOn());
            // A second SetSyncOn returns false while a sync is on, and SetSyncOff allows the next
            // one.
            Assert.False(model.SetSyncOn());
            model.SetSyncOff();
            Assert.True(model.SetSyncOn());

            model.IsAutoSync = true;
            model.SetSyncStartProperties();
            model.LastSyncCancelled = true;
            // After a cancelled sync, SyncEnded stays at MinValue. FirstSyncCompleted is still
            // set, and IsAutoSync and IsSyncing are cleared.
            model.SetSyncFinishProperties();

            Assert.Equal(DateTime.MinValue, model.SyncEnded);
            Assert.True(model.FirstSyncCompleted);
            Assert.False(model.IsAutoSync);
            Assert.False(model.IsSyncing);

            // The test never clears LastSyncCancelled, yet it expects this run to set SyncEnded,
            // so the earlier cancel must not carry over to the next sync.
            model.SetSyncStartProperties();
            model.SetSyncFinishProperties();
            Assert.NotEqual(DateTime.MinValue, model.SyncEnded);
        }

        [Fact]
        public void FeedItemComparerSortsByTitleWithNullsLast()
        {
            // The nulls are placed between the items so the sort has to move them. Titles sort
            // ascending, and nulls end up last.
            var items = new List<PlaylistItem> {null, new PlaylistItem {Title = "b"}, null, new PlaylistItem {Title = "a"}};

            items.Sort(new FeedItemComparer());

            Assert.Equal(new[] {"a", "b", null, null}, items.Select(i => i == null ? null : i.Title));
        }
    }
}
