/*
 * Keeps an in-memory index of downloaded feeds and items, backed by meta files that an
 * IStorageProvider reads and writes. Items sit either in the active list or in trash. A third list
 * holds references to items whose media file is gone. AllItems joins active and trash items for
 * item lookups. Load rebuilds every list from storage. AddItem, DeleteItem, Restore and UpdateItem
 * change items through the provider and then move them between lists. EmptyTrash purges expired
 * trash, drops meta records without media, and removes empty feeds and empty storage locations.
 * Lookups scan linearly with one match method per key.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Syrarel.SyncClient.Common.SyncService;
using Syrarel.Public.Collections.Generic;

#endregion

namespace Syrarel.SyncClient.Common
{
	[Serializable]
	public class SyncLibrary : ISyncLibrary
	{
		private static readonly ILog _log = LogManager.GetLogger(typeof (SyncLibrary));
		private readonly IStorageProvider _storageProvider;
		private readonly List<SyncLibraryFeed> _feeds = new List<SyncLibraryFeed>();
		private readonly List<SyncLibraryItem> _items = new List<SyncLibraryItem>();
		/// <summary>
		/// Deleted items stay here, still found by lookups and restorable, until
		/// DeleteExpiredTrashItems removes them.
		/// </summary>
		private readonly List<SyncLibraryItem> _trash = new List<SyncLibraryItem>();
		/// <summary>
		/// Holds references to items that are also in _items or _trash, not a separate set.
		/// </summary>
		private readonly List<SyncLibraryItem> _userRemoved = new List<SyncLibraryItem>();
		/// <summary>
		/// DeleteExpiredTrashItems compares each item's Deleted time plus this span with the
		/// current time.
		/// </summary>
		private readonly TimeSpan _trashExpiration;

		public SyncLibrary(IStorageProvider storageProvider, TimeSpan trashExpiration)
		{
			_storageProvider = storageProvider;
			_trashExpiration = trashExpiration;
		}

		public IStorageProvider StorageProvider
		{
			get { return _storageProvider; }
		}

		public TimeSpan TrashExpiration
		{
			get { return _trashExpiration; }
		}

		/// <summary>
		/// Each getter returns a new array, so callers can't change the lists, though the feed and
		/// item objects are shared.
		/// </summary>
		public SyncLibraryFeed[] Feeds
		{
			get { return _feeds.ToArray(); }
		}

		public SyncLibraryItem[] Items
		{
			get { return _items.ToArray(); }
		}

		public SyncLibraryItem[] Trash
		{
			get { return _trash.ToArray(); }
		}

		public SyncLibraryItem[] UserRemovedItems
		{
			get { return _userRemoved.ToArray(); }
		}

		public SyncLibraryItem[] AllItems
		{
			// Item lookups search this, so trashed items count as present. AddItem therefore
			// returns an existing trashed item instead of adding a new one.
			get { return Set.Union(new IEnumerable<SyncLibraryItem>[] {_items, _trash}).ToArray(); }
		}

		#region ISyncLibrary Members

		public void Load()
		{
			// Because the lists are cleared first, Load is a full rebuild and calling it twice
			// does not duplicate entries.
			ClearLists();
			// load in the feeds
			var feedPaths = _storageProvider.GetLibraryObjectPaths("*.sfm");
			foreach (var feedPath in feedPaths)
			{
				try
				{
					_feeds.Add(_storageProvider.LoadLibraryFeed(feedPath));
				}
				catch (Exception exc)
				{
					if (_log.IsErrorEnabled)
						_log.Error("failed to load feed meta data: " + feedPath, exc);
				}
			}
			// load in the items
			var itemPaths = _storageProvider.GetLibraryObjectPaths("*.scm");
			foreach (var itemPath in itemPaths)
			{
				try
				{
					var syncItem = _storageProvider.LoadLibraryItem(itemPath);
					// Deleted items go to trash whether or not their media exists. Non-deleted
					// items with media go to _items. Non-deleted items without media are flagged
					// UserRemoved and still go to _items.
					if (_storageProvider.MediaFileExists(syncItem))
					{
						if (syncItem.IsDeleted)
						{
							_trash.Add(syncItem);
						}
						else
						{
							_items.Add(syncItem);
						}
					}
					else
					{
						if (syncItem.IsDeleted)
						{
							_trash.Add(syncItem);
						}
						else
						{
							// if item has not been deleted and doesnt exist, then the user must
							// have deleted the file
							syncItem.UserRemoved = true;
							_items.Add(syncItem);
						}
					}

					// This also catches items whose stored UserRemoved flag was already set,
					// including trashed ones.
					if (syncItem.UserRemoved)
					{
						_userRemoved.Add(syncItem);
					}
				}
				catch (Exception exc)
				{
					if (_log.IsErrorEnabled)
						_log.Error("failed to load item meta data: " + itemPath, exc);
				}
			}
		}

		/// <summary>
		/// For a known feed id, only ImageUrl is refreshed, and nothing is saved here. A new feed
		/// is saved before it joins _feeds, so a failed save leaves the list unchanged. Any
		/// exception yields null.
		/// </summary>
		public SyncLibraryFeed AddFeed(PlaylistFeed playlistFeed)
		{
			try
			{
				var feed = GetFeed(playlistFeed.Id);
				if (feed != null)
				{
					// update any properties that may have changed
					feed.ImageUrl = playlistFeed.ImageUrl;
					return feed;
				}
				feed = new SyncLibraryFeed
				       	{
				       		FeedId = playlistFeed.Id,
				       		Title = playlistFeed.Title,
				       		ImageUrl = playlistFeed.ImageUrl
				       	};
				StorageProvider.SaveLibraryFeed(feed);
				_feeds.Add(feed);
				return feed;
			}
			catch (Exception exc)
			{
				if (_log.IsErrorEnabled)
					_log.Error("Add feed failed: " + playlistFeed.Id, exc);
				return null;
			}
		}

		public SyncLibraryItem AddItem(PlaylistItem playlistItem, string tempFileName)
		{
			try
			{
				// An item already present, active or trashed, is returned as is, and the temp file
				// is not handed to storage.
				if (ContainsItem(playlistItem.FeedItemId))
					return GetItem(playlistItem.FeedItemId);
				var syncItem = new SyncLibraryItem
				               	{
				               		UseChannelStorage = true,
				               		Genre = playlistItem.Genre,
				               		FeedId = playlistItem.FeedId,
				               		ItemId = playlistItem.FeedItemId,
				               		SubscriptionId = playlistItem.SubscriptionId,
				               		Title = playlistItem.Title,
				               		Url = playlistItem.Url,
				               		SyrarelUrl = playlistItem.SyrarelUrl,
				               		IsNew = true
				               	};
				StorageProvider.CreateItem(this, syncItem, playlistItem.Extension, tempFileName);
				// CreateItem must assign FileName. If it doesn't, this throw is caught below and
				// the method returns null, and nothing is added to _items.
				if (string.IsNullOrEmpty(syncItem.FileName))
					throw new ApplicationException("StorageProvider failed to assign a filename");
				StorageProvider.SaveLibraryItem(syncItem);
				_items.Add(syncItem);
				return syncItem;
			}
			catch (Exception exc)
			{
				if (_log.IsErrorEnabled)
					_log.Error("add item failed: " + playlistItem.Id, exc);
				return null;
			}
		}

		public void DeleteItem(Guid itemId)
		{
			try
			{
				// Only active items are searched, so an id that is trashed or unknown does
				// nothing.
				var syncItem = FindItem(_items, MatchItemId, itemId);
				if (syncItem != null)
				{
					// This timestamp is what DeleteExpiredTrashItems later measures the expiration
					// from.
					syncItem.Deleted = DateTime.Now;
					syncItem.IsNew = false;
					syncItem.IsUpdated = false;
					// force the item removal from all mediamanagers
					syncItem.ManagedBy.Clear();
					StorageProvider.SaveLibraryItem(syncItem);
					_items.Remove(syncItem);
					_trash.Add(syncItem);
				}
			}
			catch (Exception exc)
			{
				if (_log.IsErrorEnabled)
					_log.Error("delete from library failed: " + itemId, exc);
			}
		}

		/// <summary>
		/// Expired trash is taken off the list before DeleteEmptyFeeds scans AllItems, so a feed
		/// whose last item just expired is removed in the same pass. Each step logs and swallows
		/// its own failures.
		/// </summary>
		public void EmptyTrash()
		{
			// Delete any items that are older than our trash expiration policy
			DeleteExpiredTrashItems();

			// delete anything the user manually removed
			DeleteUserRemovedItems();

			// delete any feeds that have no items
			DeleteEmptyFeeds();

			// delete any storage locations that are empty
			DeleteEmptyStorageLocations();

			// delete any extra item files that don't have a corresponding index
			DeleteExtraFiles();
		}

		private void DeleteEmptyStorageLocations()
		{
			try
			{
				StorageProvider.DeleteEmptyStorageLocations();
			}
			catch (Exception exc)
			{
				if (_log.IsErrorEnabled)
					_log.Error("DeleteEmptyStorageLocations failed: " + exc);
			}
		}

		private void DeleteExtraFiles()
		{
		}

		/// <summary>
		/// A feed survives when any active or trashed item uses its id. For example, with feeds A
		/// and B and items only in A, B's storage entry is deleted and it leaves _feeds. The loop
		/// enumerates a copy because feeds are removed from _feeds inside it.
		/// </summary>
		private void DeleteEmptyFeeds()
		{
			var validFeeds = new List<Guid>();

			// iterate through all items building up a list of feeds that are still valid
			foreach (var item in AllItems)
				if (!validFeeds.Contains(item.FeedId))
					validFeeds.Add(item.FeedId);

			if (_log.IsDebugEnabled)
			{
				_log.Debug("Valid Feed Index contains: " + validFeeds.Count + " feeds.");
				_log.Debug("_feeds contains: " + _feeds.Count);
			}

			// iterate through all the feeds removing any that have no corresponding valid items
			foreach (var feed in new List<SyncLibraryFeed>(_feeds))
			{
				try
				{
					if (!validFeeds.Contains(feed.FeedId))
					{
						if (_log.IsDebugEnabled)
							_log.Debug("Removing empty feed: " + feed.Title);

						StorageProvider.DeleteFeed(feed);
						_feeds.Remove(feed);
					}
				}
				catch (Exception exc)
				{
					if (_log.IsErrorEnabled)
						_log.Error("delete feed failed: " + feed.FeedId, exc);
				}
			}
		}

		private void DeleteUserRemovedItems()
		{
			// Only the meta record is deleted, and only when the media file is missing. The item
			// stays in its in-memory list.
			Action<SyncLibraryItem> userRemove = delegate(SyncLibraryItem item)
			                                     	{
			                                     		try
			                                     		{
			                                     			if (!StorageProvider.MediaFileExists(item))
			                                     				StorageProvider.DeleteItem(item);
			                                     		}
			                                     		catch (Exception exc)
			                                     		{
			                                     			if (_log.IsErrorEnabled)
			                                     				_log.Error("failed to remove meta file for user removed file: " + item.FileName,
			                                     				           exc);
			                                     		}
			                                     	};

			// This runs over every active and trashed item, not only those listed in _userRemoved.
			_items.ForEach(userRemove);
			_trash.ForEach(userRemove);
		}

		private void DeleteExpiredTrashItems()
		{
			// The loop enumerates a copy because items are removed from _trash inside it.
			var trashCopy = new List<SyncLibraryItem>(_trash);
			foreach (var trashItem in trashCopy)
				try
				{
					// For example, an item deleted two days ago with a one-day expiration is
					// purged, while one with a three-day expiration stays.
					if (trashItem.Deleted.Add(_trashExpiration) < DateTime.Now)
					{
						StorageProvider.DeleteItem(trashItem);
						_trash.Remove(trashItem);
					}
				}
				catch (Exception exc)
				{
					if (_log.IsErrorEnabled)
						_log.Error("failed removing item from trash: " + trashItem.FileName, exc);
				}
		}

		public byte[] GetMD5Hash()
		{
			// Only active item ids, in _items order, feed the hash; trashed items don't
			// contribute.
			var itemIds = new List<Guid>();
			foreach (var item in _items)
				itemIds.Add(item.ItemId);
			return HashUtils.MD5Hash(itemIds);
		}

		/// <summary>
		/// Only trash is searched, and the method returns false otherwise. Save failures propagate
		/// to the caller, unlike in DeleteItem. A restored item goes to the end of _items, and
		/// IsNew marks it for completion handling.
		/// </summary>
		public bool Restore(Guid itemId)
		{
			var item = FindItem(_trash, MatchItemId, itemId);
			if (item != null)
			{
				item.Deleted = DateTime.MinValue;
				item.UserRemoved = false;
				// mark item as new so it will get PutItemComplete called
				item.IsNew = true;
				StorageProvider.SaveLibraryItem(item);
				_trash.Remove(item);
				_userRemoved.Remove(item);
				_items.Add(item);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Each Get scans linearly and returns the first match or null, and each Contains only
		/// tests that result.
		/// </summary>
		public SyncLibraryItem GetItem(Guid itemId)
		{
			return FindItem(AllItems, MatchItemId, itemId);
		}

		public bool ContainsItem(Guid itemId)
		{
			return GetItem(itemId) != null;
		}

		/// <summary>
		/// fileName is compared with the full path from MapMediaPath, not with the bare FileName.
		/// </summary>
		public SyncLibraryItem GetItem(string fileName)
		{
			return FindItem(AllItems, MatchItemFileName, fileName);
		}

		public bool ContainsItem(string fileName)
		{
			return GetItem(fileName) != null;
		}

		public SyncLibraryItem GetItemForMetaFileName(string fileName)
		{
			return FindItem(AllItems, MatchItemMetaFileName, fileName);
		}

		public bool ContainsItemForMetaFileName(string fileName)
		{
			return GetItemForMetaFileName(fileName) != null;
		}

		public SyncLibraryItem GetItemForUrl(string url)
		{
			return FindItem(AllItems, MatchItemUrl, url);
		}

		public bool ContainsItemForUrl(string url)
		{
			return GetItemForUrl(url) != null;
		}

		/// <summary>
		/// Feed lookups search _feeds only.
		/// </summary>
		public SyncLibraryFeed GetFeed(Guid feedId)
		{
			return FindFeed(_feeds, MatchFeedId, feedId);
		}

		public bool ContainsFeed(Guid feedId)
		{
			return GetFeed(feedId) != null;
		}

		public SyncLibraryFeed GetFeedForMetaFileName(string fileName)
		{
			return FindFeed(_feeds, MatchFeedMetaFileName, fileName);
		}

		public bool ContainsFeedForMetaFileName(string fileName)
		{
			return GetFeedForMetaFileName(fileName) != null;
		}

		/// <summary>
		/// The item is saved only when deviceString was not yet listed, so repeat marks cause no
		/// write.
		/// </summary>
		public void MarkItemManaged(SyncLibraryItem item, string deviceString)
		{
			if (!item.ManagedBy.Contains(deviceString))
			{
				item.ManagedBy.Add(deviceString);
				StorageProvider.SaveLibraryItem(item);
			}
		}

		public void UnmarkItemManaged(SyncLibraryItem item, string deviceString)
		{
			if (item.ManagedBy.Contains(deviceString))
			{
				item.ManagedBy.Remove(deviceString);
			}
			// A live item is flagged user-removed and sent to trash. DeleteItem clears every
			// remaining ManagedBy entry, not just this device. An already deleted item only loses
			// this device.
			if (!item.IsDeleted)
			{
				item.UserRemoved = true;
				_userRemoved.Add(item);
				DeleteItem(item.ItemId);
			}
			StorageProvider.SaveLibraryItem(item);
		}

		public void UpdateItem(SyncLibraryItem item, PlaylistItem playlistItem)
		{
			// move the item to the correct storage location for now we just store genres
			if (String.Compare(item.Genre, playlistItem.Genre) != 0)
			{
				// The path is mapped before and after the genre change, so the two paths differ by
				// the genre-derived location.
				var oldFileName = StorageProvider.MapMediaPath(item);
				var oldGenre = item.Genre;
				item.Genre = playlistItem.Genre;
				var newFileName = StorageProvider.MapMediaPath(item);
				if (!StorageProvider.MovePhysicalFile(oldFileName, newFileName))
				{
					// the file stayed where it was, so the item keeps its genre
					item.Genre = oldGenre;
					return;
				}
				// The item is saved only after the move succeeds, and IsUpdated is set after that
				// save call.
				StorageProvider.SaveLibraryItem(item);
				item.IsUpdated = true;
			}
		}

		/// <summary>
		/// Reloads the item from its meta file into the same position of _items or the trash,
		/// whichever holds it.
		/// </summary>
		public void Refresh(SyncLibraryItem item)
		{
			// The lookup is by id, so the passed instance may differ from the stored one. The
			// reloaded object replaces the stored one at the same index, and references to the old
			// instance are no longer in the list.
			var existingItem = GetItem(item.ItemId);
			if (existingItem != null)
			{
				// GetItem only finds items in _items or _trash, so falling back to _trash is
				// enough.
				var list = _items.Contains(existingItem) ? _items : _trash;
				var index = list.IndexOf(existingItem);
				list.Remove(existingItem);
				existingItem = _storageProvider.LoadLibraryItem(_storageProvider.MapMetaPath(existingItem));
				list.Insert(index, existingItem);
			}
			else
			{
				_log.Error("Refresh was called on item that was not found in the library. Item: " + item.ItemId);
			}
		}

		#endregion

		private void ClearLists()
		{
			_feeds.Clear();
			_items.Clear();
			_trash.Clear();
			_userRemoved.Clear();
		}

		/// <summary>
		/// Returns the first match in enumeration order, or null. The type parameter lets one
		/// helper serve Guid and string keys.
		/// </summary>
		private SyncLibraryItem FindItem<T>(IEnumerable<SyncLibraryItem> items, MatchItemDelegate<T> callback, T value)
		{
			foreach (var item in items)
			{
				if (callback(item, value))
					return item;
			}
			return null;
		}

		private SyncLibraryFeed FindFeed<T>(IEnumerable<SyncLibraryFeed> feeds, MatchFeedDelegate<T> callback, T value)
		{
			foreach (var feed in feeds)
			{
				if (callback(feed, value))
					return feed;
			}
			return null;
		}

		#region Nested type: MatchFeedDelegate

		private delegate bool MatchFeedDelegate<T>(SyncLibraryFeed feed, T value);

		#endregion

		#region Nested type: MatchItemDelegate

		private delegate bool MatchItemDelegate<T>(SyncLibraryItem item, T value);

		#endregion

		// Different match method for each call. In the future may be switched to 
		// something generic so a field name can be passed in and matching based 
		// on that field can be done.

		#region Different match methods

		private bool MatchItemId(SyncLibraryItem item, Guid itemId)
		{
			return item.ItemId == itemId;
		}

		private bool MatchItemFileName(SyncLibraryItem item, string fileName)
		{
			return StorageProvider.MapMediaPath(item.FileName, item) == fileName;
		}

		private bool MatchItemMetaFileName(SyncLibraryItem item, string fileName)
		{
			return StorageProvider.MapMetaPath(item) == fileName;
		}

		private bool MatchItemUrl(SyncLibraryItem item, string url)
		{
			return item.Url == url;
		}

		private bool MatchFeedId(SyncLibraryFeed feed, Guid feedId)
		{
			return feed.FeedId == feedId;
		}

		private bool MatchFeedMetaFileName(SyncLibraryFeed feed, string fileName)
		{
			return StorageProvider.MapMetaPath(feed) == fileName;
		}

		#endregion
	}
}
