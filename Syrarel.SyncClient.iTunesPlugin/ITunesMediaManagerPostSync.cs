/*
 * Files the items of a finished sync into the iTunes library over COM and keeps the playlists
 * named with the "Syrarel - " prefix in step with the sync library. UpdateMediaManager refreshes
 * the cached playlists, lookup table and tracks held by the iTunesAppManager singleton.
 * ManagePlaylist then adds or replaces each queued item, sets its metadata and files it into its
 * genre playlist and the All playlist, after which the same run purges stale tracks and playlists,
 * optionally rebuilds the changed playlists in the context's ItemOrder, and optionally drops empty
 * prefixed playlists. Progress goes out through the three handlers that Initialize stores, so
 * Initialize has to run before UpdateMediaManager. A second culling path compares tracks by
 * database id against a given list of current tracks, disables or deletes the extras, and removes
 * files that iTunes copied, but only inside its music folder, pruning emptied folders upward.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Lifetime;
using System.Threading;
using System.Windows.Forms;
using System.Xml.XPath;
using iTunesLib;
using Syrarel.SyncClient.Common;
using log4net;
using Timer=System.Threading.Timer;

namespace Syrarel.SyncClient.iTunesPlugin
{
    /// <summary>
    /// Post-sync worker that files synced items into the iTunes library and its "Syrarel - "
    /// playlists through the iTunes COM interface.
    /// </summary>
    [Serializable]
    public class ITunesMediaManagerPostSync : PluginWorker, IMediaManagerPostSync
    {
        /// <summary>
        /// Runs once per sync after the files are on disk. It sets DeviceUpdateNeeded on the shared
        /// iTunesAppManager, refreshes that manager's cached view of iTunes and hands off to
        /// ManagePlaylist. The list ManagePlaylist queued is returned unchanged, including items
        /// whose add failed.
        /// </summary>
        public IList<SyncLibraryItem> UpdateMediaManager(SyncContext context)
        {
            // Order matters: playlists, the lookup table and tracks are loaded before
            // ManagePlaylist, because GetItemsToUpdate and GetTrackBySyrarelID query that state.
            iTunesAppManager.Instance.DeviceUpdateNeeded = true;
            iTunesAppManager.Instance.FetchPlaylists();
            iTunesAppManager.Instance.CreateTrackLookupTable();
            iTunesAppManager.Instance.FetchTracks();
            // Cleared on every run so that ReorderPlaylists rebuilds only the genres touched in
            // this pass; ReorderPlaylists also appends All to this same list.
            _changedPlaylists.Clear();

            return ManagePlaylist(context);
        }

        /// <summary>
        /// Fires the started event, queues items, and adds each one inside its own try so that one
        /// failure does not stop the rest; then it purges, reorders and drops empty playlists. Only
        /// a lost iTunes process breaks out of the item loop, and the outer catch logs it while the
        /// finally block still fires the completed event.
        /// </summary>
        private IList<SyncLibraryItem> ManagePlaylist(SyncContext context)
        {
            FireManagerUpdateEvent();
            List<IITTrack> tracksToRelease = new List<IITTrack>();
            // Computed before the try block, so the completed event in the finally below is fired
            // only once queueing has succeeded.
            List<SyncLibraryItem> itemsToUpdate = GetItemsToUpdate(context);

            try
            {
                //add all of our stuff
                int id=1;
                foreach (SyncLibraryItem item in itemsToUpdate)
                {
                    FireManagerUpdateStatusEvent(item.Title, id, itemsToUpdate.Count);
                    id++;
                    // Stays true unless the metadata retries fail. The catch below deletes the new
                    // track only when this is false, so a failure in the playlist steps keeps the
                    // added track in the library.
                    bool itemUpdated = true;

                    IITFileOrCDTrack newTrack = null;
                    // -1 means there is no bookmark to carry over; setTrackInformation restores
                    // only values above zero.
                    int bookmarkTime = -1;

                    try
                    {
                        if (_log.IsInfoEnabled)
                        {
                            _log.Info("Attempting to process [" + item.FileName + "] into iTunes");
                        }

                        // Looks the item up in the table loaded by CreateTrackLookupTable. The
                        // explicit cast throws if the match is not a file track, and that
                        // exception lands in this item's catch.
                        newTrack = (IITFileOrCDTrack) iTunesAppManager.Instance.GetTrackBySyrarelID(item.ItemId);

                        if (newTrack != null)
                        {
                            // if it's an updated item and already exists in the library,
                            // remove it and add the updated version

                            if (item.IsUpdated)
                            {
                                // Read before Delete because the old track object is gone
                                // afterwards; the replacement track added below then resumes where
                                // the old one was left.
                                bookmarkTime = newTrack.BookmarkTime;
                                newTrack.Delete();
                                newTrack = null;
                            }
                        }

                        // Reached both for items never added and for updated items whose old track
                        // was just deleted.
                        if (newTrack == null)
                        {
                            IITOperationStatus addFileOperation =
                                iTunesAppManager.Instance.AddFileToLibrary(context.SyncLibrary.StorageProvider.MapMediaPath(item));

                            if (addFileOperation != null)
                            {
                                // Wait for operation to finish
                                while (addFileOperation.InProgress)
                                {
                                    // Polls every 100 ms until iTunes reports that the add has
                                    // finished, then pauses once more before reading the result.
                                    System.Threading.Thread.Sleep(100);
                                }
                                System.Threading.Thread.Sleep(100);

                                // An empty Tracks collection means iTunes returned a status but
                                // added no new track for this path. The collection is indexed from
                                // 1, so Tracks[1] below is the first added track.
                                if (addFileOperation.Tracks.Count > 0)
                                {
                                    // Get newly added track
                                    newTrack = addFileOperation.Tracks[1] as IITFileOrCDTrack;

                                    if (_log.IsInfoEnabled)
                                    {
                                        _log.Info("Successfully Added Track: " + item.FileName + " to iTunes as: " + newTrack.Location);
                                    }
                                    
                                    // Up to 5 attempts. The result lands in itemUpdated; on failure
                                    // the throw takes the half-configured track to the catch below,
                                    // which deletes it.
                                    itemUpdated = setTrackInformation(newTrack, context.SyncLibrary.GetFeed(item.FeedId), item, bookmarkTime, 5);
                                    if (!itemUpdated)
                                        throw new ApplicationException("Could not set the track information of " + item.FileName);
                                }
                                else
                                {
                                    setTrackInformation(newTrack, context.SyncLibrary.GetFeed(item.FeedId), item, bookmarkTime, 1);

                                    if (_log.IsInfoEnabled)
                                    {
                                        _log.Info("Track Already present: " + item.FileName + " in iTunes.");
                                    }
                                }

                                // Releases the status COM object explicitly once its tracks have
                                // been read, rather than waiting for garbage collection.
                                Marshal.ReleaseComObject(addFileOperation);
                            }
                            else
                            {
                                if (_log.IsInfoEnabled)
                                {
                                    _log.Info("Could Not Add Track: " + item.FileName + " to iTunes.  Status returned null.");
                                }
                            }
                        }
                        else
                        {
                            if (_log.IsInfoEnabled)
                            {
                                _log.Info("Track: " + item.FileName + " already in iTunes.  Skipped Add.");
                            }
                        }

                        // Non-null here means either an existing unchanged track or a freshly
                        // added one; both are filed into playlists.
                        if (newTrack != null)
                        {
                            tracksToRelease.Add(newTrack);

                            // add the new track to the genre and Syrarel - All playlists
                            IITUserPlaylist genrePlaylist = GetOrCreatePlaylists(item.Genre);
                            // Both lookups create the genre playlist and the All playlist on
                            // demand. Either result is null when iTunes has no library source, and
                            // the steps below skip a null playlist.
                            IITUserPlaylist allPlaylist = GetOrCreatePlaylists("All");

                            // Records the bare genre once per run, because many items can share a
                            // genre; ReorderPlaylists later rebuilds exactly these playlists.
                            if (!_changedPlaylists.Contains(item.Genre))
                            {
                                _changedPlaylists.Add(item.Genre);
                            }

                            if (genrePlaylist != null)
                            {
                                // Membership is checked by TrackDatabaseID, so the genre playlist
                                // never gets the same track twice. The item is marked as managed
                                // by itunes only at the moment it is added here.
                                if (!TrackListContains(genrePlaylist.Tracks, newTrack))
                                {
                                    AddTrackToPlaylist(newTrack, genrePlaylist);

                                    context.SyncLibrary.MarkItemManaged(item, "itunes");
                                }

                                // Each playlist wrapper is released inside the iteration, and the
                                // next item fetches fresh ones.
                                Marshal.ReleaseComObject(genrePlaylist);
                            }
                            
                            // exists in all playlist
                            if (allPlaylist != null)
                            {
                                // All receives the track only if the item reports itunes
                                // management. That check runs after the genre step above, which is
                                // where MarkItemManaged is called.
                                if (!TrackListContains(allPlaylist.Tracks, newTrack) &&
                                     item.IsManagedByDevice("itunes"))
                                {
                                    AddTrackToPlaylist(newTrack, allPlaylist);
                                }

                                Marshal.ReleaseComObject(allPlaylist);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        if (_log.IsErrorEnabled)
                        {
                            _log.Error(string.Concat("Error Adding Item To iTunes. ", item.Title, " [", item.FileName, "]."), ex);
                        }
                        // Cleanup has its own try, so a failed Delete is only logged and does not
                        // hide the original error.
                        try
                        {
                            // Only a track whose metadata could not be set is removed. For an
                            // updated item the old track was already deleted before the add, so in
                            // that case the item is left with no track at all.
                            if (!itemUpdated && newTrack != null)
                            {
                                if (_log.IsErrorEnabled)
                                {
                                    _log.Error(string.Concat("Attempting to remove unsuccessful track from itunes. ", item.Title, " [", item.FileName, "]."));
                                }
                                newTrack.Delete();
                            }
                        }
                        catch (Exception ex2)
                        {
                            if (_log.IsErrorEnabled)
                            {
                                _log.Error(string.Concat("Failed to remove unsuccessful Item from iTunes. ", item.Title, " [", item.FileName, "]."), ex2);
                            }
                        }

                        // this is a major issue
                        if (!iTunesAppManager.IsiTunesRunning())
                        {
                            // Losing iTunes is the one error that leaves the loop. The exception
                            // skips the remaining items, the purge, the reorder and the
                            // empty-playlist steps, and it is logged by the outer catch while the
                            // finally still fires the completed event.
                            throw new Exception("iTunes is not running");
                        }
                    }
                }

                // cull the old items from the library
                try
                {
                    // Runs after the add loop. A failure here is only logged, unlike a reorder
                    // failure, which is also recorded with AddPluginException.
                    PurgeOldManagedItemsFromITunesPlaylists(context);
                }
                catch (Exception ex)
                {
                    if (_log.IsErrorEnabled)
                    {
                        _log.Error("Failed to purge the items from iTunes", ex);
                    }
                }

                try
                {
                    // Reorders all changed playlists

                    if(iTunesPluginConfigManager.Instance.Config.OrderPlaylist && _changedPlaylists.Count > 0 )
                    {
                        // Rebuilding is skipped when the OrderPlaylist setting is off or when no
                        // genre playlist received a track in this run.
                        ReorderPlaylists(context);
                    }
                }
                catch (Exception ex)
                {
                    if(_log.IsErrorEnabled)
                    {
                        _log.Error("Failed to reorder playlist", ex);
                    }
                    AddPluginException(ex);
                }

                // Play list purge
                
                if (iTunesPluginConfigManager.Instance.Config.DeleteEmptyPlayLists)
                {
                    // Not wrapped in its own try, so a failure here reaches the outer catch and is
                    // only logged.
                    PurgeEmptyPlaylists();
                }
            }
            catch (Exception ex)
            {
                if (_log.IsErrorEnabled)
                {
                    _log.Error("Major Error During Sync.", ex);
                }
            }
            finally
            {
                // Forces a collection at the end of each run so that COM wrappers dropped during
                // it become eligible for finalization, which releases their references to iTunes
                // objects.
                GC.Collect();

                if (_log.IsInfoEnabled)
                {
                    _log.Info("Firing UpdateLibraryStarted");
                }

                // Fired from the finally block, so listeners get the completed notice after the
                // started one even when the item loop or a purge step failed.
                MediaManagerEventArgs libArgs = new MediaManagerEventArgs(iTunesAppManager.ITunesImageByteArray, "iTunes", "Finished updating iTunes");
                EventManager.FireEvent(_mediaManagerUpdateLibraryCompleted, libArgs, this);
            }

            // Returns the queued list as it was built, with no record of which items failed.
            return itemsToUpdate;
        }

        /// <summary>
        /// Rebuilds each changed playlist from scratch. It empties the playlist, selects the
        /// matching sync items managed by itunes, sorts them by context.ItemOrder and re-adds the
        /// library tracks found in the managed-track dictionary. Items with no track in that
        /// dictionary are left out.
        /// </summary>
        private void ReorderPlaylists(SyncContext context)
        {
            //Add the Entire Channel

            _changedPlaylists.Add("All");
            // Maps item id to library track; it is fetched once and shared by every playlist
            // rebuilt below.
            Dictionary<Guid, IITTrack> itemDictionary = iTunesAppManager.Instance.GetSyrarelManagedTracksFromLibrary();

            foreach (string channel in _changedPlaylists)
            {
                FireManagerUpdatePlaylistEvent(channel);
                IITUserPlaylist playlist = GetOrCreatePlaylists(channel);
                // The tracks are copied into an array first, reading the 1-based collection with i
                // + 1, so deleting them does not shift the collection while it is being read.
                IITTrack[] oldList = new IITTrack[playlist.Tracks.Count];

                for (int i = 0; i < oldList.Length; i++)
                {
                    oldList[i] = playlist.Tracks[i + 1];
                }

                // Clear entire playlist

                Array.ForEach(oldList, delegate(IITTrack track) { track.Delete(); });

                List<Guid> listItems = new List<Guid>();

                // All takes every item managed by itunes regardless of genre. Any other channel
                // takes only the items whose Genre equals the channel name exactly.
                if (channel != "All")
                {
                    Array.ForEach(context.SyncLibrary.Items, delegate(SyncLibraryItem item)
                                                                 {
                                                                     if (item.Genre == channel && item.IsManagedByDevice("itunes"))
                                                                     {
                                                                         listItems.Add(item.ItemId);
                                                                     }
                                                                 });
                }
                else
                {
                    Array.ForEach(context.SyncLibrary.Items, delegate(SyncLibraryItem item)
                    {
                        if (item.IsManagedByDevice("itunes"))
                            listItems.Add(item.ItemId);
                    });
                }

                // Attempt to sort the items in ItemOrder. If the items are not installed or in context then it
                // will put them at the bottom of the playlist

                listItems.Sort(delegate(Guid x, Guid y)             
                {
                                   // Positions come from ItemOrder, and an id not in it (IndexOf
                                   // gives -1) is ranked int.MaxValue and sinks to the bottom.
                                   // Example: ItemOrder [A, B, C] and items [C, X, A] give indices
                                   // 2, MaxValue and 0, which sort to A, C, X. List.Sort is not
                                   // stable, so the order among several ids missing from ItemOrder
                                   // is not fixed.
                                   int xIndex = context.ItemOrder.IndexOf(x);
                                   int yIndex = context.ItemOrder.IndexOf(y);
                                   return (xIndex < 0 ? int.MaxValue : xIndex).CompareTo(yIndex < 0 ? int.MaxValue : yIndex); 
                });

                // add Tracks back to the Playlist
                foreach (Guid guid in listItems)
                {
                    // Only items whose track is in the dictionary are re-added, so a playlist can
                    // come back shorter than it was before the clear.
                    if (itemDictionary.ContainsKey(guid))
                    {
                        IITTrack track = itemDictionary[guid];

                        if(track != null)
                            AddTrackToPlaylist(track as IITFileOrCDTrack, playlist);
                    }
                }
            }
        }

        /// <summary>
        /// Re-enables the track, which the purge steps may have disabled, and then passes it boxed
        /// as an object by reference, the form AddTrack takes.
        /// </summary>
        private static void AddTrackToPlaylist(IITFileOrCDTrack newTrack, IITUserPlaylist playlist)
        {
            newTrack.Enabled = true;
            object trackObject = newTrack;
            playlist.AddTrack(ref trackObject);
        }
 
        /// <summary>
        /// Start notice, sent once at the top of ManagePlaylist before any item is queued.
        /// </summary>
        private void FireManagerUpdateEvent()
        {
            if (_log.IsInfoEnabled)
            {
                _log.Info("Firing UpdateLibraryStarted");
            }

            MediaManagerEventArgs libArgs = new MediaManagerEventArgs(iTunesAppManager.ITunesImageByteArray, "iTunes", "Updating iTunes");
            EventManager.FireEvent(_mediaManagerUpdateLibraryStarted, libArgs, this);
        }

        /// <summary>
        /// Per-item progress. The status text puts the title on its own line under Updating iTunes,
        /// and ItemCount and ItemTotal carry the 1-based position and the queue length.
        /// </summary>
        private void FireManagerUpdateStatusEvent(string title, int index, int total)
        {
            MediaManagerEventArgs libArgs = new MediaManagerEventArgs(iTunesAppManager.ITunesImageByteArray, "iTunes", "");
            libArgs.Status = "Updating iTunes\r\n" + title;
            libArgs.ItemCount = index;
            libArgs.ItemTotal = total;
            EventManager.FireEvent(_mediaManagerUpdateLibraryStatus, libArgs, this);
        }

        /// <summary>
        /// Goes through the started handler, not a separate cleanup one, so listeners see the
        /// cleanup phase as a new started notice with its own message.
        /// </summary>
        private void FireManagerCleanupEvent()
        {
            MediaManagerEventArgs libArgs = new MediaManagerEventArgs(iTunesAppManager.ITunesImageByteArray, "iTunes", "Cleaning up playlists");
            EventManager.FireEvent(_mediaManagerUpdateLibraryStarted, libArgs, this);
        }

        /// <summary>
        /// Also sent through the started handler, once for each playlist as ReorderPlaylists
        /// reaches it, with the bare genre name in the message.
        /// </summary>
        private void FireManagerUpdatePlaylistEvent(string playlist)
        {
            MediaManagerEventArgs libArgs = new MediaManagerEventArgs(
                iTunesAppManager.ITunesImageByteArray,
                "iTunes",
                "Reordering playlist: " + playlist);
            EventManager.FireEvent(_mediaManagerUpdateLibraryStarted, libArgs, this);
        }

        /// <summary>
        /// An item is queued when it sits in no Syrarel playlist, when it is missing from All, or
        /// when it is flagged updated; an item present in both and unchanged is skipped.
        /// </summary>
        private List<SyncLibraryItem> GetItemsToUpdate(SyncContext context)
        {
            List<SyncLibraryItem> itemsToUpdate = new List<SyncLibraryItem>();

            foreach (SyncLibraryItem item in context.SyncLibrary.Items)
            {
                if(!iTunesAppManager.Instance.TrackExistsInChannels(item.ItemId))
                {
                    
                    // lets check to see if it's in the library at all, if not we need to reload it.
                    itemsToUpdate.Add(item);
                }
                else if(!iTunesAppManager.Instance.TrackExistsInAllChannel(item.ItemId))
                {
                    // if it's in iTunes, but not in the all channel we need to readd add it
                    itemsToUpdate.Add(item);
                }
                else if (item.IsUpdated)
                {
                    // if it's an updated item, we need to update it in iTunes
                    // something in the list changed
                    itemsToUpdate.Add(item);
                }
            }

            // The order follows context.SyncLibrary.Items, which is also the order of the progress
            // events in ManagePlaylist.
            return itemsToUpdate;
        }

        /// <summary>
        /// Wraps the four-argument overload in a retry loop. Only a COMException is retried, with a
        /// 500 ms pause after each failure including the last; any other exception escapes to the
        /// caller. With attempts set to 5, a track that keeps failing costs five tries and about
        /// 2.5 s of sleep before false is returned.
        /// </summary>
        private bool setTrackInformation(IITFileOrCDTrack track, SyncLibraryFeed feed, SyncLibraryItem item, int bookmarkTime, int attempts)
        {
            int retryCount = 0;
            Exception exception = null;

            while (retryCount < attempts)
            {
                try
                {
                    setTrackInformation(track, feed, item, bookmarkTime);

                    // The success message is logged only when at least one earlier attempt failed.
                    if (retryCount > 0)
                    {
                        if(_log.IsInfoEnabled)
                        {
                            _log.Info("Successfully modified track: " + item.Title + " after " + retryCount + " retries.");
                        }
                    }

                    return true;
                }
                catch (COMException ex)
                {
                    exception = ex;
                    retryCount++;
                    Thread.Sleep(500);
                    continue;
                }
            }

            // Only the last COM exception is kept, and it is logged at Info level.
            if (_log.IsInfoEnabled)
            {
                _log.Info("Could Not Add Track: " + item.FileName + " to iTunes.  RetryCount:" + retryCount, exception);
            }

            return false;
        }

        private void setTrackInformation(IITFileOrCDTrack newTrack, SyncLibraryFeed feed, SyncLibraryItem item, int bookmarkTime)
        {
            // Grouping carries the item id, which the purge later reads back with
            // ExtractSyrarelIDFromGrouping to match library tracks to sync items.
            newTrack.Grouping = iTunesAppManager.Instance.GetGroupingFromSyrarelID(item.ItemId);

            // RememberBookmark is set on every track so that iTunes keeps a playback position; a
            // preserved value is written back below.
            newTrack.RememberBookmark = true;
            newTrack.ExcludeFromShuffle = iTunesPluginConfigManager.Instance.Config.SkipWhenShuffling;
            // Show and Album both take the feed title, or an empty string when the item has no
            // feed.
            newTrack.Show = (feed == null) ? "" : feed.Title;

            newTrack.Genre = item.Genre;
            newTrack.Album = (feed == null) ? "" : feed.Title;

            // Only a positive bookmark is restored, so the -1 sentinel and a zero bookmark both
            // leave the value iTunes has.
            if (bookmarkTime > 0)
            {
                newTrack.BookmarkTime = bookmarkTime;
            }
            // An empty Title keeps the name iTunes assigned on import. Title must not be null,
            // because its Length is read.
            if (item.Title.Length > 0)
            {
                newTrack.Name = item.Title;
            }
            if(_log.IsDebugEnabled) 
                _log.DebugFormat("Track {0}: {1}", newTrack.Name, newTrack.VideoKind);
            // Any video kind other than none is forced to TV show; audio tracks are left alone.
            if (newTrack.VideoKind != ITVideoKind.ITVideoKindNone)
            {
                newTrack.VideoKind = ITVideoKind.ITVideoKindTVShow;
            }
        }

        /// <summary>
        /// Removes the first track in the playlist whose TrackDatabaseID matches and then returns.
        /// A failure is logged for that track and the walk goes on, unless iTunes has stopped,
        /// which ends the walk with an exception.
        /// </summary>
        private void DeleteTrackFromPlaylist(IITUserPlaylist playlist, IITTrack trackToRemoveMapping)
        {
            foreach (IITTrack playlistTrack in playlist.Tracks)
            {
                IITFileOrCDTrack track = playlistTrack as IITFileOrCDTrack;

                try
                {
                    if (track.TrackDatabaseID == trackToRemoveMapping.TrackDatabaseID)
                    {
                        track.Delete();
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // Reading track.Name and playlist.Name can itself fail over COM, so a nested
                    // try falls back to a plainer message.
                    try
                    {
                        _log.Error(string.Format("Unable to delete the track {0} from playlist {1}", track.Name, playlist.Name), ex);
                    }
                    catch (Exception ex2)
                    {
                        _log.Error("Unable to get track and playlist information", ex2);
                    }

                    if (!iTunesAppManager.IsiTunesRunning())
                    {
                        throw new Exception("iTunes is not running");
                    }
                }

            }
        }

        /// <summary>
        /// Three passes in order: remove stale tracks from each Syrarel playlist, then disable or
        /// delete orphaned library tracks, then drop empty playlists for channels no longer listed.
        /// Tracks go first so a playlist can be empty by the time its Count is checked.
        /// </summary>
        private void PurgeOldManagedItemsFromITunesPlaylists(SyncContext context)
        {
            FireManagerCleanupEvent();

            // go through the channels in the itunes library
            foreach (IITPlaylist pList in iTunesAppManager.Instance.SyrarelManagedPlaylists)
            {
                IITUserPlaylist playlist = (IITUserPlaylist) pList;

                // Recovers the bare genre by removing the prefix, so Syrarel - Science becomes
                // Science, for comparison with each item's Genre.
                string playlistGenre = playlist.Name.Replace("Syrarel - ", "");

                // Tracks to remove are gathered first and deleted after the walk, so the
                // playlist's track collection is not changed while it is being enumerated.
                List<IITFileOrCDTrack> itemsToRemove = new List<IITFileOrCDTrack>();

                // compare the playlist's tracks against the syrarel sync library
                foreach (IITFileOrCDTrack track in playlist.Tracks)
                {
                    // remove it from the playlist

                    if (TrackNeedsToBeDeleted(context, playlist, track, playlistGenre))
                    {
                        itemsToRemove.Add(track);
                    }
                }

                // remove any tracks that don't match
                DeleteTracks(itemsToRemove);
            }

            // now let's delete any orphans
            foreach (IITTrack libraryTrack in iTunesAppManager.Instance.SyrarelManagedTracks)
            {
                IITFileOrCDTrack track = (IITFileOrCDTrack)libraryTrack;

                // Runs every library track that the manager counts as managed through the keep,
                // disable or delete rules, whether or not the track sits in a playlist.
                DeleteLibraryTrackIfNeeded(context, track);
            }

            // Without a channel list there is nothing to compare playlist names with, so the
            // playlist pass is skipped and no playlist is deleted here.
            if(context.Channels == null || context.Channels.Count == 0)
            {
                return;
            }

            foreach (IITPlaylist pList in iTunesAppManager.Instance.SyrarelManagedPlaylists)
            {
                IITUserPlaylist playlist = (IITUserPlaylist)pList;

                DeletePlaylistIfNeeded(context, playlist);
            }
        }

        /// <summary>
        /// Deletes a prefixed playlist only when all three conditions hold: it is not All, its
        /// genre matches no channel, and it has no tracks left. The genre is lowercased but the
        /// channel entries are not, so a channel matches only if it is stored in lower case;
        /// Syrarel - News matches channel news but not News.
        /// </summary>
        private void DeletePlaylistIfNeeded(SyncContext context, IITUserPlaylist playlist)
        {
            try
            {
                string playlistGenre = playlist.Name.Replace("Syrarel - ", "");

                if (playlistGenre != "All")
                {
                    if(!context.Channels.Exists(delegate(string channel) { return playlistGenre.ToLower() == channel; }))
                    {
                        if (playlist.Tracks.Count == 0)
                        {
                            playlist.Delete();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("Failed to delete playlist.", ex);
                AddPluginException(ex);
            }
        }

        /// <summary>
        /// Checks in order and stops at the first that applies. A track whose Grouping yields
        /// Guid.Empty is left alone; a missing sync item or an empty Location deletes the track; an
        /// item that is neither deleted nor managed by itunes has its track disabled; a deleted
        /// item also has its track disabled. The track of a managed, live item is untouched. Errors
        /// are logged and recorded for each track, so the caller's loop continues.
        /// </summary>
        private void DeleteLibraryTrackIfNeeded(SyncContext context, IITFileOrCDTrack track)
        {
            try
            {
                Guid mediaID = iTunesAppManager.Instance.ExtractSyrarelIDFromGrouping(track.Grouping, false);

                if (mediaID != Guid.Empty)
                {
                    SyncLibraryItem mediaItem = context.SyncLibrary.GetItem(mediaID);

                    // the item doesn't exist in syrarel
                    if (mediaItem == null)
                    {
                        track.Delete();
                        return;
                    }

                    if (String.IsNullOrEmpty(track.Location))
                    {
                        track.Delete();
                        return;
                    }

                    if (!mediaItem.IsDeleted && !mediaItem.IsManagedByDevice("itunes"))
                    {
                        // we don't manage the track so we don't want to edit it
                        // but we do want to disable it
                        track.Enabled = false;

                        return;
                    }

                    if (mediaItem.IsDeleted)
                    {
                        // the item is marked as deleted, lets disable it

                        track.Enabled = false;
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("Failed to delete library track", ex);
                AddPluginException(ex);
            }
        }

        /// <summary>
        /// Uses the same id and item checks as DeleteLibraryTrackIfNeeded, but a deleted or
        /// unmanaged item means removal from the playlist rather than disabling, and a genre
        /// mismatch also counts except in All. Example: an item with Genre Tech found in Syrarel -
        /// News returns true, while in Syrarel - All it returns false. Any exception returns false,
        /// which keeps the track.
        /// </summary>
        private bool TrackNeedsToBeDeleted(SyncContext context, IITUserPlaylist playlist, IITFileOrCDTrack track, string playlistGenre)
        {
            try
            {
                Guid mediaID = iTunesAppManager.Instance.ExtractSyrarelIDFromGrouping(track.Grouping, false);

                if (mediaID != Guid.Empty)
                {
                    SyncLibraryItem mediaItem = context.SyncLibrary.GetItem(mediaID);

                    // the item doesn't exist in syrarel
                    if (mediaItem == null)
                    {
                        return true;
                    }

                    if (String.IsNullOrEmpty(track.Location))
                    {
                        return true;
                    }

                    if (mediaItem.IsDeleted)
                    {
                        return true;
                    }

                    // if the channel is not managed by itunes
                    if (!mediaItem.IsManagedByDevice("itunes"))
                    {
                        // remove the track if the channel is not managed by this device
                        return true;
                    }

                    // Genre is compared exactly, case included, against the playlist name with the
                    // prefix removed.
                    if (mediaItem.Genre != playlistGenre && playlistGenre != "All")
                    {
                        // remove the track if the genre doesn't match
                        return true;
                    }
                }
                
                return false;
            }
            catch (Exception ex)
            {
                _log.Error("Failed to delete playlist track", ex);

                return false;
            }
        }

        /// <summary>
        /// Culls by database id against a supplied list of current tracks. A playlist track that
        /// matches a current track may stay only in All or in its item's genre playlist; an
        /// unmatched one is removed from the playlist and its library track is queued. Managed
        /// library tracks missing from the list are queued too, and the queued tracks are then
        /// disabled, spared if their item is trashed, or deleted along with any file iTunes copied.
        /// </summary>
        private void PurgeOldManagedItemsFromITunesPlaylists(List<IITUserPlaylist> playlists, ArrayList currentItems, ISyncLibrary library, Hashtable trackToItemMapping)
        {

            // A track whose TrackDatabaseID is 0 is always treated as found, so these comparisons
            // never cull it.
            int invalidtrackDatabaseID = 0;

            ArrayList itemsToCull = new ArrayList();

            //Go through all playlists and find missing IITTracks.
            foreach (IITUserPlaylist playlist in playlists)
            {
                IITTrackCollection tracks = playlist.Tracks;

                List<IITTrack> culledFromPlaylist = new List<IITTrack>();

                foreach (IITTrack t in tracks)
                {
                    bool found = false;

                    foreach (IITTrack ct in currentItems)
                    {
                        // check to see if the item is in the current playlist list
                        if (t.TrackDatabaseID == ct.TrackDatabaseID || t.TrackDatabaseID == invalidtrackDatabaseID)
                        {
                            // if it's in the playlist already, but NOT in the right playlist, remove it from this playlist
                            SyncLibraryItem item = (SyncLibraryItem)trackToItemMapping[ct];
                            // The mapping is keyed by the current track object ct, and the item it
                            // returns decides the one genre playlist that may hold the track.
                            string itemPlaylistTitle = "Syrarel - " + item.Genre;
                            string allPlaylistTitle = "Syrarel - All";

                            if (playlist.Name != allPlaylistTitle && playlist.Name != itemPlaylistTitle)
                            {
                                // The current track object ct is what gets queued, and
                                // DeleteTrackFromPlaylist later matches it by database id.
                                culledFromPlaylist.Add(ct);
                            }

                            found = true;
                            break;
                        }
                    }

                    // the item is not in the current list, remove it from the itunes library
                    if (!found)
                    {
                        if (_log.IsInfoEnabled)
                        {
                            _log.Info("Adding Track:" + t.Name + " to culling list.");
                        }

                        // The playlist entry is resolved to its library track so that the culling
                        // below acts on the library entry. A null result skips the library cull,
                        // but the playlist entry is still removed.
                        IITTrack track = GetLibraryTrackReference(t.TrackDatabaseID);

                        if(track != null)
                            AddUniqueTrack(itemsToCull, track);

                        culledFromPlaylist.Add(t);
                    }
                }

                // Removals run after the walk over this playlist's tracks, so the collection is
                // not altered during enumeration.
                foreach(IITTrack track in culledFromPlaylist)
                    DeleteTrackFromPlaylist(playlist, track);
            }

            //We need to go  through all of our managed iTunes tracks to ensure tracks that are not in a specific playlist
            //are culled.
            
            foreach(IITTrack t in iTunesAppManager.Instance.SyrarelManagedTracks)
            {
                bool found = false;
                foreach(IITTrack ct in currentItems)
                {
                    if(t.TrackDatabaseID == ct.TrackDatabaseID || t.TrackDatabaseID == invalidtrackDatabaseID)
                    {
                        found = true;
                        break;
                    }
                }

                if(!found)
                {
                    if(_log.IsInfoEnabled)
                    {
                        _log.Info("Adding Track:" + t.Name + " to culling list.");
                    }

                    // AddUniqueTrack keeps out tracks that were already queued from a playlist,
                    // comparing them by database id.
                    AddUniqueTrack(itemsToCull, t);
                }
            }

            // now lets see if we have any culled files in the Trash, then we don't need to delete it, we need to
            // mark it as played

            foreach (IITTrack track in new ArrayList(itemsToCull))
            {
                // mark all tracks as played
                track.Enabled = false;
                
                // The outer loop walks a copy made with new ArrayList, because Remove alters
                // itemsToCull during the walk. Every queued track is disabled first, so a trashed
                // item's track ends up disabled but kept, while the rest are deleted below.
                foreach(SyncLibraryItem item in library.Trash)
                {
                    Guid itemID = iTunesAppManager.Instance.ExtractSyrarelIDFromGrouping(track.Grouping);
                    if (itemID == item.ItemId)
                    {
                        // yes, it's in the trash
                        itemsToCull.Remove(track);
                    }
                }
            }

            if (_log.IsInfoEnabled)
            {
                _log.Info("Attempting removal of " + itemsToCull.Count + " from iTunes.");
            }

            // Go through our list and delete all the tracks and associated files on disk.
            foreach (IITFileOrCDTrack libraryTrack in itemsToCull)
            {
                if (_log.IsInfoEnabled)
                {
                    _log.Info("Attempting removal of file: " + libraryTrack.Location);
                }

                Guid mediaID = iTunesAppManager.Instance.ExtractSyrarelIDFromGrouping(libraryTrack.Grouping);

                if (_log.IsInfoEnabled)
                {
                    _log.Info("Syrarel ID:" + mediaID);
                }

                // Don't try to delete files that are not inside the the iTunes Managed music area ot that do not exist
                String libraryLocation = libraryTrack.Location;

                if (library == null && _log.IsInfoEnabled)
                {
                    _log.Info("SyncLibrary is null.  Apply breaks. This is going to hurt.");
                }

                // GetFileName gives the sync library's mapped path, or an empty string when the id
                // has no item. A Location that differs from it marks the file as a copy made by
                // iTunes, so with no item any non-null Location counts as a copy.
                String originalLocation = GetFileName(library, mediaID);

                if (_log.IsInfoEnabled)
                {
                    _log.Info("File info - iTunes Location:" + libraryTrack.Location + " Syrarel Location:" + originalLocation + " Syrarel ID:" + mediaID);
                }
                

                // iTunes adds the file to the iTunes Music Folder so it path != original path
                bool itunesMadeACopy = (libraryLocation != originalLocation);

                // This will delete the iTunes file from disk so no need to attempt to delete it
                libraryTrack.Delete();

                // iTunes adds the file to the iTunes Music Folder.
                // Let's make sure that it exists before we try and delete it
                if (libraryLocation != null )
                {
                    // Only copies are removed from disk, and DeleteITunesManagedFile limits this
                    // further to paths inside the iTunes music folder, so a file at the sync
                    // library's own path is left in place.
                    if(itunesMadeACopy)
                    {
                        if (_log.IsInfoEnabled)
                        {
                            _log.Info("File is iTunes Managed.  Attempting to remove files from filesystem.");
                        }

                        DeleteITunesManagedFile(libraryLocation);
                    }
                }
            }
        }

        private string GetFileName(ISyncLibrary library, Guid itemId)
        {
            SyncLibraryItem item = library.GetItem(itemId);

            if (item == null)
                return "";

            return library.StorageProvider.MapMediaPath(item.FileName, item);
        }

        /// <summary>
        /// Linear scan by TrackDatabaseID. The track is appended only if no queued track has the
        /// same id, so the cost grows with the length of the list.
        /// </summary>
        private void AddUniqueTrack(ArrayList itemsToCull, IITTrack cullTrack)
        {
            bool exists = false;
            foreach(IITTrack track in itemsToCull)
            {
                if(track.TrackDatabaseID == cullTrack.TrackDatabaseID)
                {
                    exists = true;
                }
            }
            if(!exists)
            {
                itemsToCull.Add(cullTrack);
            }
        }

        /// <summary>
        /// When iTunes has stopped, a COM failure is turned into a plain iTunes is not running
        /// exception; otherwise the COM exception is thrown again to the caller.
        /// </summary>
        private IITTrack GetLibraryTrackReference(int trackDatabaseID)
        {
            try
            {
                return iTunesAppManager.Instance.GetTrackByDatabaseID(trackDatabaseID);
            }
            catch (COMException ex)
            {
                if (!iTunesAppManager.IsiTunesRunning())
                {
                    _log.Error("iTunes is not running");

                    throw new Exception("iTunes is not running");
                }
                
                throw ex;
            }
        }

        /// <summary>
        /// Shows the first-sync dialog modally, and only while the FirstSync setting is on. When
        /// the form reports InvokeRequired, ShowDialog is run through Invoke using the
        /// DialogInvokeHandler delegate, whose signature matches it.
        /// </summary>
        private void ShowFirstSync()
        {
            if (iTunesPluginConfigManager.Instance.Config.FirstSync)
            {
                // calling dialog.ShowDialog triggers this to be called twice

                FirstSyncComplete dialog = new FirstSyncComplete();

                if (dialog.InvokeRequired)
                {
                    dialog.Invoke(new DialogInvokeHandler(dialog.ShowDialog));
                }
                else
                {
                    dialog.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Takes the first source of kind library in app.Sources and returns its playlists whose
        /// names start with the prefix. An empty list comes back when no library source exists.
        /// </summary>
        private List<IITUserPlaylist> GetSyrarelPlayLists(IiTunes app)
        {
            IITSource lib = null;

            // find the library source
            foreach (IITSource source in app.Sources)
            {
                if (source.Kind == ITSourceKind.ITSourceKindLibrary)
                {
                    // this is the library source
                    lib = source;
                    break;
                }
            }

            List<IITUserPlaylist> playLists = new List<IITUserPlaylist>();

            if (lib != null)
            {
                foreach (IITPlaylist playlist in lib.Playlists)
                {
                    if (playlist.Name.StartsWith("Syrarel - "))
                    {
                        // great, we can cast it
                        IITUserPlaylist userPlaylist = playlist as IITUserPlaylist;
                        
                        playLists.Add(userPlaylist);
                    }
                }
            }
            
            return playLists;
        }

        /// <summary>
        /// Deletes every playlist that GetSyrarelPlayLists returns; the list is collected in full
        /// before any deletion starts.
        /// </summary>
        private void PurgeSyrarelPlaylists(IiTunes app)
        {
            List<IITUserPlaylist> playLists = GetSyrarelPlayLists(app);

            foreach (IITPlaylist playlist in playLists)
            {
                playlist.Delete();
            }
        }

        /// <summary>
        /// Exact, case-sensitive lookup of Syrarel - &lt;genre&gt; in the cached library source. It
        /// returns null when the source or the playlist is missing, or when the match is not a user
        /// playlist.
        /// </summary>
        private IITUserPlaylist GetPlaylists(string genre)
        {
            string playlistName = "Syrarel - " + genre;

            IITSource lib = iTunesAppManager.Instance.LibrarySource;

            IITPlaylist playlist = null;

            // find the library source
            if (lib != null)
            {
                foreach (IITPlaylist currPlaylist in lib.Playlists)
                {
                    if (currPlaylist.Name == playlistName)
                    {
                        playlist = currPlaylist;
                        break;
                    }
                }
            }

            return playlist as IITUserPlaylist;
        }

        /// <summary>
        /// Uses the same exact-name lookup as GetPlaylists and creates the playlist in the library
        /// source when none matches. Nothing is created when LibrarySource is null, and the result
        /// is then null; if two playlists share the name, the first one wins.
        /// </summary>
        private IITUserPlaylist GetOrCreatePlaylists(string genre)
        {
            string playlistName = "Syrarel - " + genre;

            IITSource lib = iTunesAppManager.Instance.LibrarySource;
            
            IITPlaylist playlist = null;

            // find the library source
            if (lib != null)
            {
                foreach (IITPlaylist currPlaylist in lib.Playlists)
                {
                    if (currPlaylist.Name == playlistName)
                    {
                        playlist = currPlaylist;
                        break;
                    }
                }

                if (playlist == null)
                {
                    // The source is boxed as an object and passed by reference, the form
                    // CreatePlaylistInSource takes.
                    object sourceObject = lib;

                    playlist = iTunesAppManager.Instance.CreatePlaylistInSource(playlistName, ref sourceObject);
                }
            }

            return playlist as IITUserPlaylist;
        }

        /// <summary>
        /// Each track is deleted inside its own try, so one COM failure is logged and the remaining
        /// tracks are still deleted.
        /// </summary>
        private void DeleteTracks(IEnumerable<IITFileOrCDTrack> tracks )
        {
            foreach (IITFileOrCDTrack track in tracks)
            {
                try
                {
                    track.Delete();
                }
                catch(Exception ex)
                {
                    _log.Error("Failed to delete track.", ex);
                }
            }
        }

        /// <summary>
        /// Library-only version of the culling in the overload above. Each managed track whose
        /// database id is absent from currentItems, and is not 0, is queued; tracks of trashed
        /// items are spared, and the rest are deleted along with any iTunes copy inside the music
        /// folder. Unlike that overload, it does not disable the spared tracks and touches no
        /// playlist.
        /// </summary>
        private void PurgeOldManagedItemsFromITunes(IITTrack[] managedItems, ArrayList currentItems, SyncLibrary library)
        {

            int invalidtrackDatabaseID = 0;

            ArrayList itemsToCull = new ArrayList();

            foreach (IITTrack t in managedItems)
            {
                bool found = false;
                foreach (IITTrack ct in currentItems)
                {
                    if (t.TrackDatabaseID == ct.TrackDatabaseID || t.TrackDatabaseID == invalidtrackDatabaseID)
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    if (_log.IsInfoEnabled)
                    {
                        _log.Info("Adding Track:" + t.Name + " to culling list.");
                    }

                    itemsToCull.Add(t);
                }
            }

            // now lets see if we have any culled files in the Trash, then we don't need to delete it, we need to
            // mark it as played

            foreach (IITTrack track in new ArrayList(itemsToCull))
            {
                // The outer loop walks a copy of itemsToCull, so matches can be removed from the
                // original during the walk.
                foreach (SyncLibraryItem item in library.Trash)
                {
                    Guid itemID = iTunesAppManager.Instance.ExtractSyrarelIDFromGrouping(track.Grouping);
                    if (itemID == item.ItemId)
                    {
                        // yes, it's in the trash
                        itemsToCull.Remove(track);
                    }
                }
            }

            if (_log.IsInfoEnabled)
            {
                _log.Info("Attempting removal of " + itemsToCull.Count + " from iTunes.");
            }

            // Go through our list and delete all the tracks and associated files on disk.
            foreach (IITFileOrCDTrack libraryTrack in itemsToCull)
            {
                if (_log.IsInfoEnabled)
                {
                    _log.Info("Attempting removal of file: " + libraryTrack.Location);
                }

                Guid mediaID = iTunesAppManager.Instance.ExtractSyrarelIDFromGrouping(libraryTrack.Grouping);

                if (_log.IsInfoEnabled)
                {
                    _log.Info("Syrarel ID:" + mediaID);
                }

                // Don't try to delete files that are not inside the the iTunes Managed music area ot that do not exist
                String libraryLocation = libraryTrack.Location;

                if (library == null && _log.IsInfoEnabled)
                {
                    _log.Info("SyncLibrary is null.  Apply breaks. This is going to hurt.");
                }

                // Same copy test as in the overload above: an empty string from GetFileName makes
                // any non-null Location count as a copy made by iTunes.
                String originalLocation = GetFileName(library, mediaID);

                if (_log.IsInfoEnabled)
                {
                    _log.Info("File info - iTunes Location:" + libraryTrack.Location + " Syrarel Location:" + originalLocation + " Syrarel ID:" + mediaID);
                }


                // iTunes adds the file to the iTunes Music Folder so it path != original path
                bool itunesMadeACopy = (libraryLocation != originalLocation);

                // This will delete the iTunes file from disk so no need to attempt to delete it
                libraryTrack.Delete();

                // iTunes adds the file to the iTunes Music Folder.
                // Let's make sure that it exists before we try and delete it
                if (libraryLocation != null)
                {
                    if (itunesMadeACopy)
                    {
                        if (_log.IsInfoEnabled)
                        {
                            _log.Info("File is iTunes Managed.  Attempting to remove files from filesystem.");
                        }

                        DeleteITunesManagedFile(libraryLocation);
                    }
                }
            }

        }

        /// <summary>
        /// Deletes one file and then prunes folders. The music folder path must be non-empty and
        /// must exist, and the file path must begin with that folder's full path; otherwise nothing
        /// is deleted. Example: with the folder C:\Music\iTunes Music, the file C:\Music\iTunes
        /// Music\Artist\Album\a.mp3 passes, while D:\Podcasts\a.mp3 is skipped.
        /// </summary>
        private void DeleteITunesManagedFile(String filename)
        {
            if (_log.IsInfoEnabled)
            {
                _log.Info("iTunes Music Folder: " + iTunesAppManager.Instance.ITunesMusicFolderFilePath);
            }

            // Protect the rest of the OS for safety.
            if (iTunesAppManager.Instance.ITunesMusicFolderFilePath.Length <= 0 || !Directory.Exists(iTunesAppManager.Instance.ITunesMusicFolderFilePath))
            {
                if (_log.IsInfoEnabled)
                {
                    _log.Info("Skipping delete of iTunes managed file. Could not determine iTunes Music Folder Path.");
                }

                return;
            }

            // FullName normalises the configured path, so the prefix test and the stop point of
            // the pruning use the same form.
            DirectoryInfo musicFolderInfo = new DirectoryInfo(iTunesAppManager.Instance.ITunesMusicFolderFilePath);

            if (!filename.StartsWith(musicFolderInfo.FullName))
            {
                if (_log.IsInfoEnabled)
                {
                    _log.Info("Skipping delete of iTunes managed file. File to delete is not contained in iTunes Music Folder Path");
                }

                return;
            }

            if (_log.IsInfoEnabled)
            {
                _log.Info("Attempting to delete iTunes managed file: " + filename);
            }

            // File.Delete does not throw when the file is already gone, but other IO errors
            // propagate to the caller.
            File.Delete(filename);

            if (_log.IsInfoEnabled)
            {
                _log.Info("Successfully deleted iTunes managed file: " + filename);
            }

            // Now check to see if directory is empty, if so remove it
           
            PurgeUnusedDirectoryTree(musicFolderInfo.FullName, Path.GetDirectoryName(filename));
        }

        /// <summary>
        /// Walks up from currentDirectory and deletes each folder that has no files and no
        /// subfolders. It stops at the top-level folder, at any path outside it, at the first
        /// non-empty folder, or at a failed delete. Example: after ...\iTunes
        /// Music\Artist\Album\a.mp3 is deleted, Album is removed if empty, then Artist, and the
        /// walk ends on reaching iTunes Music itself.
        /// </summary>
        private void PurgeUnusedDirectoryTree(string topLevelDirectory, string currentDirectory)
        {
            if (_log.IsInfoEnabled)
            {
                _log.Info("Attempting to remove iTunes managed folder: " + currentDirectory);
            }

            // Don't remove iTunes Managed Music folder
            if (topLevelDirectory == currentDirectory)
            {
                if (_log.IsInfoEnabled)
                {
                    _log.Info("Did not remove iTunes managed folder: " + currentDirectory + ". It is the top level iTunes managed music folder");
                }

                return;
            }

            // Don't remove any folders not in our managed collection.
            // Protect the rest of the OS, this is iTunes analog of SyncLibrary.StorageProvider.IsPathInRepository
            if (!currentDirectory.StartsWith(topLevelDirectory))
            {
                if (_log.IsInfoEnabled)
                {
                    _log.Info("Did not remove iTunes managed folder: " + currentDirectory + ". It is not a sub-folder of the iTunes managed music folder");
                }

                return;
            }

            DirectoryInfo currentDirectoryInfo = new DirectoryInfo(currentDirectory);
            FileInfo[] currentDirectoryChildFiles = currentDirectoryInfo.GetFiles();
            DirectoryInfo[] currentDirectoryChildDirectories = currentDirectoryInfo.GetDirectories();

            // If we have any files or folders then we shouldn't try to delete it
            if (currentDirectoryChildFiles.Length == 0 && currentDirectoryChildDirectories.Length == 0)
            {
                // The parent is captured before the delete, because it is the next folder to try.
                DirectoryInfo parentDirectoryInfo = currentDirectoryInfo.Parent;

                try
                {
                    Directory.Delete(currentDirectoryInfo.FullName);
                }
                catch (Exception ex)
                {
                    if (_log.IsErrorEnabled)
                    {
                        _log.Error("Error removing iTunes managed folder: " + currentDirectoryInfo.FullName, ex);
                    }

                    return;
                }

                if (_log.IsInfoEnabled)
                {
                    _log.Info("Successfully removed iTunes managed folder: " + currentDirectoryInfo.FullName 
                        + ". Attempting to delete parent folder:" + parentDirectoryInfo.FullName);
                }

                PurgeUnusedDirectoryTree(topLevelDirectory, parentDirectoryInfo.FullName);
            }
            else
            {
                if (_log.IsInfoEnabled)
                {
                    _log.Info("Did not remove iTunes managed folder: " + currentDirectory + ". It is not empty. Files:"
                        + currentDirectoryChildFiles.Length + " Sub-Directories:" + currentDirectoryChildDirectories.Length);
                }
            }

        }

        private void PurgeEmptyPlaylists()
        {
            // Covers every prefixed playlist, All included, unlike DeletePlaylistIfNeeded, which
            // spares All and checks the channel list.
            IITSource lib = iTunesAppManager.Instance.GetSource(ITSourceKind.ITSourceKindLibrary);

            if (lib != null)
            {
                // Empty playlists are collected first and deleted after the walk, so the live
                // playlist collection does not shift while it is enumerated.
                List<IITUserPlaylist> emptyPlaylists = new List<IITUserPlaylist>();
                foreach (IITPlaylist playlist in lib.Playlists)
                {
                    if (playlist.Name.StartsWith("Syrarel - "))
                    {
                        if (playlist.Tracks.Count == 0)
                        {
                            IITUserPlaylist userPlaylist = playlist as IITUserPlaylist;
                            emptyPlaylists.Add(userPlaylist);
                        }
                    }
                }
                emptyPlaylists.ForEach(delegate(IITUserPlaylist userPlaylist) { userPlaylist.Delete(); });
            }
        }

        private bool TrackListContains(IITTrack[] tracks, IITFileOrCDTrack trackToFind)
        {
            IITFileOrCDTrack track = GetTrackFromTrackList(tracks, trackToFind);

            if (track != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Copies the collection into an array of Count elements through its enumerator, then
        /// searches that array by TrackDatabaseID, as the array overload does.
        /// </summary>
        private bool TrackListContains(IITTrackCollection tracks, IITFileOrCDTrack trackToFind)
        {
            IITTrack[] tracksArray = new IITTrack[tracks.Count]; 

            {
                IEnumerator enumerator = tracks.GetEnumerator();

                for (int i = 0; i < tracksArray.Length; i++)
                {
                    enumerator.MoveNext();
                    tracksArray[i] = (IITTrack) enumerator.Current;
                }
            }
            IITFileOrCDTrack track = GetTrackFromTrackList(tracksArray, trackToFind);

            if (track != null)
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Linear searches. The three overloads match by database id, by file Location, or by
        /// another track's database id, and each returns the first match or null.
        /// </summary>
        private IITFileOrCDTrack GetTrackFromTrackList(IITTrack[] tracks, int iTunesID)
        {
            for (int i = 0; i < tracks.Length; i++)
            {
                IITFileOrCDTrack track = tracks[i] as IITFileOrCDTrack;

                if (track.TrackDatabaseID == iTunesID)
                {
                    return track;
                }
            }

            return null;
        }

        private IITFileOrCDTrack GetTrackFromTrackList(IITTrack[] tracks, string filename)
        {
            for (int i = 0; i < tracks.Length; i++)
            {
                IITFileOrCDTrack track = tracks[i] as IITFileOrCDTrack;

                if (track.Location == filename)
                {
                    return track;
                }
            }

            return null;
        }

        private IITFileOrCDTrack GetTrackFromTrackList(IITTrack[] tracks, IITFileOrCDTrack trackToFind)
        {
            for (int i = 0; i < tracks.Length; i++)
            {
                IITFileOrCDTrack track = tracks[i] as IITFileOrCDTrack;

                if (track.TrackDatabaseID == trackToFind.TrackDatabaseID)
                {
                    return track;
                }
            }

            return null;
        }

        private bool TrackListContains(IITTrack[] tracks, string filename)
        {
            IITFileOrCDTrack track = GetTrackFromTrackList(tracks, filename);

            if (track != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Must run before UpdateMediaManager, because every progress event is fired through the
        /// three handlers stored here. The target of the started handler is cast to
        /// MarshalByRefObject and its remoting lease is renewed for two hours, so that handler must
        /// be an instance method on such an object or the cast fails.
        /// </summary>
        public void Initialize(EventHandler<MediaManagerEventArgs> mediaManagerUpdateLibraryStarted,
            EventHandler<MediaManagerEventArgs> mediaManagerUpdateLibraryCompleted,
            EventHandler<MediaManagerEventArgs> mediaManagerUpdateLibraryStatus)
        {
            _mediaManagerUpdateLibraryStarted = mediaManagerUpdateLibraryStarted;
            _mediaManagerUpdateLibraryCompleted = mediaManagerUpdateLibraryCompleted;
            _mediaManagerUpdateLibraryStatus = mediaManagerUpdateLibraryStatus;

            // ensure we maintain our lease

            MarshalByRefObject marshalByRef = (MarshalByRefObject) _mediaManagerUpdateLibraryStarted.Target;
            ILease lease = (ILease)marshalByRef.GetLifetimeService();
            lease.Renew(TimeSpan.FromHours(2));
        }

        #region fields

        /// <summary>
        /// Set only by Initialize; the Fire methods pass them to EventManager.
        /// </summary>
        private EventHandler<MediaManagerEventArgs> _mediaManagerUpdateLibraryStarted;
        private EventHandler<MediaManagerEventArgs> _mediaManagerUpdateLibraryCompleted;
        private EventHandler<MediaManagerEventArgs> _mediaManagerUpdateLibraryStatus;
        /// <summary>
        /// Holds bare genre names; GetOrCreatePlaylists adds the "Syrarel - " prefix.
        /// </summary>
        private List<string> _changedPlaylists = new List<string>();

        /// <summary>
        /// Static logger shared by all instances. Most log calls check the level flag first, so
        /// messages are not built when that level is off.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(typeof(ITunesMediaManagerPostSync));
        /// <summary>
        /// Matches the parameterless ShowDialog that returns a DialogResult, so ShowFirstSync can
        /// pass it to Invoke.
        /// </summary>
        private delegate DialogResult DialogInvokeHandler();

        #endregion
    }
}
