/*
 * Declares the client's local library of feeds and items, with views of current items, all items,
 * trash and user-removed items. Entries are added and updated from sync service playlist objects
 * and looked up by id, file name, meta file name or URL. Items can be deleted, restored,
 * refreshed, and marked or unmarked as managed for a device string, and GetMD5Hash returns a byte
 * array.
 */
namespace Syrarel.SyncClient.Common
{
    using System;
    using System.IO.Compression;
    using System.Security.Cryptography;
	using System.Xml.Serialization;
    using log4net;
	using P = Syrarel.SyncClient.Common.SyncService;

	public interface ISyncLibrary
	{
		SyncLibraryFeed[] Feeds { get; }
		SyncLibraryItem[] Items { get; }
		SyncLibraryItem[] AllItems { get; }
		SyncLibraryItem[] Trash { get; }
		SyncLibraryItem[] UserRemovedItems { get; }

		IStorageProvider StorageProvider { get; }
		TimeSpan TrashExpiration { get; }

		SyncLibraryFeed AddFeed(P.PlaylistFeed playlistFeed);
		SyncLibraryItem AddItem(P.PlaylistItem playlistItem, string tempFileName);
		/// <summary>
		/// Each Contains method has a Get method with the same key, so a caller can test before
		/// fetching.
		/// </summary>
		bool ContainsFeed(Guid feedId);
		bool ContainsFeedForMetaFileName(string fileName);
		bool ContainsItem(Guid itemId);
		bool ContainsItem(string fileName);
		bool ContainsItemForMetaFileName(string fileName);
		bool ContainsItemForUrl(string url);
		SyncLibraryFeed GetFeed(Guid feedId);
		SyncLibraryFeed GetFeedForMetaFileName(string fileName);
		SyncLibraryItem GetItem(string fileName);
		SyncLibraryItem GetItem(Guid itemId);
		SyncLibraryItem GetItemForMetaFileName(string fileName);
		SyncLibraryItem GetItemForUrl(string url);
		bool Restore(Guid itemId);
		void UpdateItem(SyncLibraryItem item, P.PlaylistItem playlistItem);
		void DeleteItem(Guid itemId);
		void Refresh(SyncLibraryItem item);
		void EmptyTrash();
		void MarkItemManaged(SyncLibraryItem item, string deviceString);
		void UnmarkItemManaged(SyncLibraryItem item, string deviceString);
		byte[] GetMD5Hash();
	}
}
