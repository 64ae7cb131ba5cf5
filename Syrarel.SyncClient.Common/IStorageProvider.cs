/*
 * Declares the storage contract for synced media. It maps library items, feeds and images to file
 * paths and exposes the root folders plus the log and config file paths. It saves and loads
 * playlists, feeds and items, and moves or deletes stored files. Configure takes a media root path
 * and a channel storage flag, and UseChannelStorage is a separate settable flag.
 */
namespace Syrarel.SyncClient.Common
{
    using System;
    using System.Collections.Generic;
    using System.IO.Compression;
    using System.Security.Cryptography;
	using System.Xml.Serialization;
    using P = Syrarel.SyncClient.Common.SyncService;

	public interface IStorageProvider
	{
		void Configure(string mediaStoragePath, bool useChannelStorage);

		/// <summary>
		/// The two MapMediaPath overloads differ only in that the second also takes an explicit
		/// file name along with the item.
		/// </summary>
		string MapMediaPath(SyncLibraryItem item);
		string MapMediaPath(string filename, SyncLibraryItem item);
		string MapMetaPath(SyncLibraryItem item);
		string MapMetaPath(SyncLibraryFeed feed);
		string MapImagePath(Guid feedId);
		string MapImagePath(string filename);
        string ApplicationDataPath{ get; }
        string MetaPath{ get; }
        string ImageCachePath { get; }
        string MediaStorageRootPath { get; }
        string GetClientLogFilePath();
        string GetPluginLogFilePath();
        string GetConfigFilePath();
        bool UseChannelStorage { get; set; }

		void SavePlaylist(P.Playlist playlist);
		void SaveLibraryItem(SyncLibraryItem item);
		void SaveLibraryFeed(SyncLibraryFeed feed);
		
		
		P.Playlist LoadPlaylist();
		SyncLibraryFeed LoadLibraryFeed(string filename);
		SyncLibraryItem LoadLibraryItem(string filename);
		
		IEnumerable<string> GetLibraryObjectPaths(string filter);
		bool MediaFileExists(SyncLibraryItem item);
		bool MovePhysicalFile(string sourcePath, string destinationPath);
		void DeleteItem(SyncLibraryItem item);
		void DeleteFeed(SyncLibraryFeed feed);
		void DeleteEmptyStorageLocations();
		void OverrideApplicationDataPath(string newPath);
		void CreateItem(ISyncLibrary syncLibrary, SyncLibraryItem item, string extension, string tempFilename);
	}
}
