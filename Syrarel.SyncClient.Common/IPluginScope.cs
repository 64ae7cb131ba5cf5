/*
 * Declares what a plugin host object must offer: eight events that report media device updates and
 * media manager progress, two ways to read errors, and calls to initialize, read experienced items
 * from a library, update the media manager from a sync context and run post-sync work. It extends
 * IDisposable, so whoever creates it must dispose it.
 */
namespace Syrarel.SyncClient.Common
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.Remoting;
	using System.Windows.Forms;
	using System.Runtime.Remoting.Messaging;
	using Syrarel.SyncClient.Common.SyncService;

    public interface IPluginScope : IDisposable
	{
		event EventHandler<UpdateMediaDeviceEventArgs> MediaDeviceUpdateCompleted;
		event EventHandler<UpdateMediaDeviceEventArgs> MediaDeviceUpdateStarted;
		event EventHandler<MediaManagerEventArgs> MediaManagerInterfaceStarted;
		event EventHandler<MediaManagerEventArgs> MediaManagerProcessLibraryCompleted;
		event EventHandler<MediaManagerEventArgs> MediaManagerProcessLibraryStarted;
		event EventHandler<MediaManagerEventArgs> MediaManagerUpdateLibraryCompleted;
		event EventHandler<MediaManagerEventArgs> MediaManagerUpdateLibraryStarted;
		event EventHandler<MediaManagerEventArgs> MediaManagerUpdateLibraryStatus;

		Exception Exception { get; }
		List<Exception> PluginErrors { get; }

		void Initialize();
		void InitializeMediaManager();
		/// <summary>
		/// Takes the library through its interface, so any ISyncLibrary implementation can be
		/// passed in.
		/// </summary>
		PlaylistItem[] GetExperiencedItems(ISyncLibrary library);
		void UpdateMediaManager(SyncContext context);
		void DoPostSync();
	}
}
