/*
 * Gathers play data from iTunes before a sync. GetMD5Hash fingerprints the set of item IDs read
 * from the groupings of tracks in the managed playlists. GetExperiencedItems turns experienced
 * tracks into PlaylistItem records with play count, length and resume position, matching each
 * track to the sync library by the ID in its grouping. Unless RebuildPlaylist is on, library items
 * marked as managed by itunes that no longer appear in any channel are reported as user-removed
 * and unmarked. Initialize must supply the started and completed handlers fired around that
 * collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Syrarel.SyncClient.Common;
using iTunesLib;
using log4net;

namespace Syrarel.SyncClient.iTunesPlugin
{
    [Serializable]
    public class ITunesMediaManagerPreSync : PluginWorker, IMediaManagerPreSync
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(ITunesMediaManagerPreSync));
        private EventHandler<MediaManagerEventArgs> _mediaManagerProcessLibraryStarted;
        private EventHandler<MediaManagerEventArgs> _mediaManagerProcessLibraryCompleted;
        /// <summary>
        /// Matches optional hours and minutes before seconds, each one or two digits. "3:05" gives
        /// M=3 and S=05, "1:02:03" gives H=1, M=2 and S=3, and "45" gives S only. The pattern is
        /// unanchored, so it takes the first match anywhere in the string.
        /// </summary>
        private static Regex _timeParseRegex = new Regex(@"(((?<H>\d{1,2})\:)?(?<M>\d{1,2})\:)?(?<S>\d{1,2})",
                                                             RegexOptions.Compiled);

        public byte[] GetMD5Hash()
        {
            // A list with a Contains check keeps IDs unique in first-seen order, so the hash input
            // follows playlist and track order.
            List<Guid> syrarelManagedTracks = new List<Guid>();

            iTunesAppManager.Instance.FetchPlaylists();

            foreach (IITPlaylist playlist in iTunesAppManager.Instance.SyrarelManagedPlaylists)
            {
                foreach (IITTrack track in playlist.Tracks)
                {
                    // Tracks without a grouping carry no ID and are left out of the hash.
                    if (track.Grouping == null)
                    {
                        if (_log.IsInfoEnabled)
                            _log.Info("Skipping iTunes track with no grouping");
                        continue;
                    }

                    // Tracks whose grouping yields Guid.Empty are excluded as well.
                    Guid id = iTunesAppManager.Instance.ExtractSyrarelIDFromGrouping(track.Grouping, false);
                    if (id != Guid.Empty && !syrarelManagedTracks.Contains(id))
                    {
                        syrarelManagedTracks.Add(id);
                    }
                }
            }
            return HashUtils.MD5Hash(syrarelManagedTracks);
        }

        public List<Syrarel.SyncClient.Common.SyncService.PlaylistItem> GetExperiencedItems(ISyncLibrary library)
        {
            iTunesAppManager.Instance.FetchTracks();
            IITTrack[] syrarelManagedTracks = null;
            IITTrack[] syrarelExperiencedTracks = null;

            if (_log.IsInfoEnabled)
                _log.Info("Firing ProcessLibraryStarted");

            MediaManagerEventArgs libraryStartedEventArgs = new MediaManagerEventArgs(
                iTunesAppManager.ITunesImageByteArray,
                "iTunes",
                "Collecting play data\nfrom iTunes");

            // Fired before any track is read. The matching completed event fires only if nothing
            // between the two events throws.
            EventManager.FireEvent(_mediaManagerProcessLibraryStarted, libraryStartedEventArgs, this);

            if (_log.IsInfoEnabled)
                _log.Info("Collecting Syrarel Managed Track Information");

            syrarelManagedTracks = iTunesAppManager.Instance.SyrarelManagedTracks;
            // DebugPrintTracks casts every track to IITFileOrCDTrack, so a track of another kind
            // throws here and the completed event is not fired.
            DebugPrintTracks(syrarelManagedTracks);

            if (_log.IsInfoEnabled)
                _log.Info("Collecting Experienced Track Information");

            syrarelExperiencedTracks = iTunesAppManager.Instance.SyrarelExperiencedTracks;
            DebugPrintTracks(syrarelExperiencedTracks);

            if (_log.IsInfoEnabled)
                _log.Info("Generating Playlist for Experienced tracks");

            // Only the experienced tracks become playlist items. The managed track list is read
            // here just for logging.
            List<Syrarel.SyncClient.Common.SyncService.PlaylistItem> items = GeneratePlaylistForExperiencedItems(
                syrarelExperiencedTracks, library);

            if (_log.IsInfoEnabled)
                _log.Info("Firing ProcessLibraryCompleted");

            MediaManagerEventArgs libraryCompletedEventArgs = new MediaManagerEventArgs(
                iTunesAppManager.ITunesImageByteArray,
                "iTunes",
                "Finished collecting play\ndata from iTunes");

            EventManager.FireEvent(_mediaManagerProcessLibraryCompleted, libraryCompletedEventArgs, this);

            return items;
        }

        private void DebugPrintTracks(IITTrack[] tracks)
        {
            foreach (IITTrack track in tracks)
            {
                IITFileOrCDTrack fileTrack = (IITFileOrCDTrack)track;
                if (_log.IsInfoEnabled)
                    _log.Info("Track: " + fileTrack.Name + " Location:" + fileTrack.Location + " Played:" + fileTrack.PlayedCount + " Partial:" + fileTrack.BookmarkTime);
            }
        }

        /// <summary>
        /// Normalizes a track time string to hh:mm:ss and returns its length in whole seconds. For
        /// example, "3:05" becomes "00:03:05", which is 185. A missing hour or minute counts as 0.
        /// If the regex does not match, or TimeSpan.Parse rejects the result (as with "75:00",
        /// which becomes "00:75:00"), the method logs and returns 0.
        /// </summary>
        private int ParseTime(string time)
        {
            Match match = _timeParseRegex.Match(time);
            string matchText = "";
            if (match.Success)
            {
                matchText = String.Format("{0:00}:{1:00}:{2:00}",
                                           (match.Groups["H"].Success ? Convert.ToInt32(match.Groups["H"].Value) : 0),
                                           (match.Groups["M"].Success ? Convert.ToInt32(match.Groups["M"].Value) : 0),
                                           (match.Groups["S"].Success ? Convert.ToInt32(match.Groups["S"].Value) : 0));
            }
            else
            {
                if (_log.IsErrorEnabled)
                    _log.Error("Unable to parse Time of track.");
                return 0;
            }
            int value;
            try
            {
                value = (int)TimeSpan.Parse(matchText).TotalSeconds;
            }
            catch (Exception ex)
            {
                if (_log.IsErrorEnabled)
                    _log.Error("Unable to parse Time of track.", ex);
                value = 0;
            }

            return value;
        }

        /// <summary>
        /// Builds one item per experienced track that the library knows, then appends the
        /// user-removed items. Any exception is logged and ends the work, and the items gathered up
        /// to that point are returned.
        /// </summary>
        private List<Syrarel.SyncClient.Common.SyncService.PlaylistItem> GeneratePlaylistForExperiencedItems(
            IList<IITTrack> tracks, ISyncLibrary library)
        {
            List<Syrarel.SyncClient.Common.SyncService.PlaylistItem> items = null;
            try
            {
                items = new List<Syrarel.SyncClient.Common.SyncService.PlaylistItem>();


                Syrarel.SyncClient.Common.SyncService.PlaylistItem item;
                // The foreach casts each track to IITFileOrCDTrack. A failed cast is caught by the
                // handler below, like any other exception.
                foreach (IITFileOrCDTrack track in tracks)
                {
                    item = BuildExperiencedPlaylistItem(library, track);

                    if (item != null)
                        items.Add(item);
                }
                // When RebuildPlaylist is on, no user-removed items are reported and no library
                // items are unmarked.
                if (!iTunesPluginConfigManager.Instance.Config.RebuildPlaylist)
                {
                    foreach (SyncLibraryItem libraryItem in library.Items)
                    {
                        Syrarel.SyncClient.Common.SyncService.PlaylistItem foundUserRemovedItem;
                        if (libraryItem.IsManagedByDevice("itunes") && !iTunesAppManager.Instance.TrackExistsInChannels(libraryItem.ItemId))
                        {
                            foundUserRemovedItem = BuildUserRemovedPlaylistItem(libraryItem);

                            if (foundUserRemovedItem != null)
                            {
                                items.Add(foundUserRemovedItem);
                                library.UnmarkItemManaged(libraryItem, "itunes");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (_log.IsErrorEnabled)
                    _log.Error("Exception Generating Playlist For Experienced Tracks", ex);
            }
            return items;
        }

        private Syrarel.SyncClient.Common.SyncService.PlaylistItem BuildUserRemovedPlaylistItem(SyncLibraryItem item)
        {
            return new Syrarel.SyncClient.Common.SyncService.PlaylistItem()
            {
                Id = item.ItemId,
                FeedItemId = item.ItemId,
                FeedId = item.FeedId,
                SubscriptionId = item.SubscriptionId,
                UserRemoved = true
            };
        }

        /// <summary>
        /// Matches the track to a library item by the ID in its grouping, and returns null when no
        /// library item has that ID, so the track is dropped. Identity fields and UserRemoved come
        /// from the library item, while play count, length and resume position come from iTunes.
        /// </summary>
        private Syrarel.SyncClient.Common.SyncService.PlaylistItem BuildExperiencedPlaylistItem(ISyncLibrary library, IITFileOrCDTrack track)
        {
            Syrarel.SyncClient.Common.SyncService.PlaylistItem item = null;

            Guid itemId = iTunesAppManager.Instance.ExtractSyrarelIDFromGrouping(track.Grouping);

            SyncLibraryItem foundItem = library.GetItem(itemId);

            if (foundItem != null)
            {
                item = new Syrarel.SyncClient.Common.SyncService.PlaylistItem();
                item.Id = foundItem.ItemId;
                item.FeedItemId = foundItem.ItemId;
                item.FeedId = foundItem.FeedId;
                item.SubscriptionId = foundItem.SubscriptionId;
                item.UserRemoved = foundItem.UserRemoved;
            }

            if(item!=null)
            {
                item.CompletePlayCount = track.PlayedCount;
                // TotalTime keeps its default when iTunes gives no time string.
                if(track.Time!=null)
                    item.TotalTime = ParseTime(track.Time);

                // A bookmark above zero counts as one partial play and becomes the resume
                // position. At zero, PartialPlayCount and ResumeAt keep their defaults.
                if (track.BookmarkTime > 0)
                {
                    item.PartialPlayCount = 1;
                    item.ResumeAt = track.BookmarkTime;
                }
                if (_log.IsInfoEnabled)
                {
                    _log.InfoFormat("Track: {0} Played:{1} Partial:{2} ResumeAt:{3} Length:{4})", track.Name,
                                    item.CompletePlayCount, item.PartialPlayCount, item.ResumeAt, item.TotalTime);
                }
            }
            return item;
        }

        #region IMediaManagerPreSync Members

        /// <summary>
        /// Must run before GetExperiencedItems, which fires these two handlers around the
        /// collection.
        /// </summary>
        public void Initialize(
            EventHandler<MediaManagerEventArgs> mediaManagerProcessLibraryStarted,
            EventHandler<MediaManagerEventArgs> mediaManagerProcessLibraryCompleted)
        {
            _mediaManagerProcessLibraryStarted = mediaManagerProcessLibraryStarted;
            _mediaManagerProcessLibraryCompleted = mediaManagerProcessLibraryCompleted;
        }

        #endregion
    }
}
