/*
 * Wraps a single iTunes COM application object and keeps an in-memory view of the tracks and
 * playlists this client manages inside iTunes. Managed tracks are recognised by a Grouping value
 * of "syrarel__" followed by a Guid, and managed playlists by the "Syrarel - " name prefix.
 * Initialize must run first: it creates the COM object when needed, reads the library XML path and
 * music folder, and builds Guid-to-track lookup tables from the managed playlists. FetchTracks and
 * FetchPlaylists then refresh the cached arrays that the lookup, shuffle and played-track methods
 * read. The remaining members mostly pass straight through to the COM object or scan its library
 * playlist.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Web;
using System.Xml;
using log4net;
using Syrarel.SyncClient.Common;
using iTunesLib;

namespace Syrarel.SyncClient.iTunesPlugin
{
    public class iTunesAppManager
    {
        /// <summary>
        /// Process-wide singleton; the constructor is private, so every caller shares this instance
        /// and its cached COM state.
        /// </summary>
        public static iTunesAppManager Instance = new iTunesAppManager();

        /// <summary>
        /// Name prefix that marks a playlist as managed; GetSyrarelManagedPlaylists selects
        /// playlists by this prefix.
        /// </summary>
        public const string PlaylistToken = "Syrarel - ";
        /// <summary>
        /// Resolves to "Syrarel - All"; CreateTrackLookupTable indexes this playlist's tracks apart
        /// from the channel playlists.
        /// </summary>
        private const string AllPlaylistName = PlaylistToken + "All";

        private static readonly Bitmap ITunesImage = Images.itunes;
        /// <summary>
        /// PNG bytes of ITunesImage, filled on first read of ITunesImageByteArray and reused after
        /// that.
        /// </summary>
        private static byte[] _iTunesImageByteArray = null;
        public static readonly Bitmap IPodUpdateImage = Images.ipodupdate;

        /// <summary>
        /// Only stored and returned here; nothing in this class reads it.
        /// </summary>
        private bool _deviceUpdateNeeded;
        public bool DeviceUpdateNeeded
        {
            get { return _deviceUpdateNeeded; }
            set { _deviceUpdateNeeded = value; }
        }


        /// <summary>
        /// Stays true until the first Initialize call completes, and Initialize only creates a
        /// missing COM object while it is true.
        /// </summary>
        public bool isFirstTime = true;

        /// <summary>
        /// Set from the COM object's LibraryXMLPath in CreateAppInstance; empty until then.
        /// </summary>
        private string _iTunesXMLFilePath = "";
        /// <summary>
        /// Parsed out of the library XML in CreateAppInstance, as a local path with the URL prefix
        /// removed and escapes decoded.
        /// </summary>
        private string _iTunesMusicFolderFilePath = "";

        //Instances of library access objects
        private IiTunes _app;
        /// <summary>
        /// Cached by LibrarySource on first use and never reset, so it stays null if the library
        /// had no library-kind source at that time.
        /// </summary>
        private IITSource _librarySource;

        //Track index by SyrarelID lookup table
        Dictionary<Guid, IITTrack> _channelTracksLookupTable;
        /// <summary>
        /// Index of tracks in the "Syrarel - All" playlist only, kept apart so channel lookups
        /// don't match tracks that appear only there.
        /// </summary>
        Dictionary<Guid, IITTrack> _channelAllTracksLookupTable;
        /// <summary>
        /// The prefix is also the boundary for parsing: everything after its length is read as the
        /// Guid text.
        /// </summary>
        public static string SyrarelGroupingToken = "syrarel__";

        //Application level collections
        private IITTrack[] _syrarelManagedTracks;
        /// <summary>
        /// Null means not fetched yet, and CreateTrackLookupTable fetches it in that case;
        /// Initialize sets it back to null when the COM object has to be recreated.
        /// </summary>
        private IITPlaylist[] _syrarelManagedPlaylists;
        /// <summary>
        /// Subset of _syrarelManagedTracks that has been played or bookmarked, filled by
        /// FetchTracks.
        /// </summary>
        private IITTrack[] _syrarelExperiencedTracks;


        private iTunesAppManager()
        {
        }

        /// <summary>
        /// Connects to iTunes, or reconnects, and throws when no COM object is available
        /// afterwards; call it before any member that uses _app.
        /// </summary>
        public void Initialize()
        {
            if (_app == null)
            {
                if (_log.IsInfoEnabled)
                {
                    _log.Info("No existing iTunes COM interface Found.  Creating a new one.");
                }

                if (isFirstTime)
                {
                    CreateAppInstance();
                }
            }
            else
            {
                if (_log.IsInfoEnabled)
                {
                    _log.Info("Existing iTunes COM interface Found.  Trying to use existing interface.");
                }
            }

            // Reading Version is a cheap probe: a COMException here means the existing COM object
            // no longer works, for example after iTunes was closed.
            try
            {
                string iTunesVersion = _app.Version;
            }
            catch (COMException)
            {
                if (_log.IsInfoEnabled)
                {
                    _log.Info("iTunes COM Interface Went Away.  Creating a new one.");
                }
                // the playlists went away with the old interface
                _syrarelManagedPlaylists = null;
                // Recreating also reloads the library paths and rebuilds both lookup tables;
                // playlists are cleared first so they are fetched again from the new object.
                CreateAppInstance();
            }

            if (_log.IsInfoEnabled)
            {
                _log.Info("iTunes XML Library File Located At: " + _iTunesXMLFilePath);
                _log.Info("iTunes Music Folder Located At: " + _iTunesMusicFolderFilePath);
            }


            if (_app == null)
            {
                if (_log.IsErrorEnabled)
                {
                    _log.Error("iTunes was closed by user.");
                }
                throw new Exception("iTunes was closed by user.");
            }

            if (isFirstTime)
            {
                isFirstTime = false;
            }
        }


        /// <summary>
        /// Encodes ITunesImage as PNG once and caches the bytes; later reads return the same array.
        /// </summary>
        public static byte[] ITunesImageByteArray
        {
            get
            {
                if (_iTunesImageByteArray == null)
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        ITunesImage.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                        _iTunesImageByteArray = ms.ToArray();
                    }
                }

                return _iTunesImageByteArray;
            }
        }

        /// <summary>
        /// For every iPod source, fires the started event, asks iTunes to update the device, then
        /// fires the completed event with the same args; it does nothing when no COM object exists.
        /// </summary>
        public void SyncIPod(EventHandler<UpdateMediaDeviceEventArgs> mediaDeviceUpdateStarted,
                             EventHandler<UpdateMediaDeviceEventArgs> mediaDeviceUpdateCompleted, object sender)
        {
            if (_app != null)
            {
                foreach (IITSource source in _app.Sources)
                {
                    IITIPodSource ipod = source as IITIPodSource;
                    if (ipod != null)
                    {
                        // The per-playlist and per-track logging only runs at Info level and walks
                        // every track on the device, so it can be slow on a full iPod.
                        if (_log.IsInfoEnabled)
                        {
                            _log.Info("Firing UpdateiPodStarted");

                            _log.Info("ipodTrackDatabaseID:" + ipod.TrackDatabaseID.ToString() + " Playlist count:" +
                                      ipod.Playlists.Count.ToString());
                            foreach (IITPlaylist list in ipod.Playlists)
                            {
                                _log.Info("iPod Playlist:" + list.Name + " " + list.Kind.ToString());
                                foreach (IITTrack track in list.Tracks)
                                {
                                    _log.Info("iPod Track:" + track.Name + " " + track.ModificationDate.ToString() + " " +
                                              track.PlayedDate.ToString());
                                }
                            }
                        }


                        UpdateMediaDeviceEventArgs args = new UpdateMediaDeviceEventArgs("iPod", ipod.Name,
                                                                                         ITunesImageByteArray);
                        EventManager.FireEvent(mediaDeviceUpdateStarted, args, sender);
                        // The completed event fires only after UpdateIPod returns; an exception
                        // from the update skips that event and the release calls below.
                        ipod.UpdateIPod();

                        if (_log.IsInfoEnabled)
                        {
                            _log.Info("Firing UpdateiPodCompleted");
                        }

                        EventManager.FireEvent(mediaDeviceUpdateCompleted, args, sender);
                        Marshal.ReleaseComObject(ipod);
                    }

                    Marshal.ReleaseComObject(source);
                }
            }
        }

        public string ITunesXMLFilePath
        {
            get { return this._iTunesXMLFilePath; }
        }

        public string ITunesMusicFolderFilePath
        {
            get { return this._iTunesMusicFolderFilePath; }
        }

        /// <summary>
        /// Gets the library-based Source from the iTunes collection
        /// </summary>
        public IITSource LibrarySource
        {
            // Lazily scans the sources for the first library-kind source and returns null if there
            // is none.
            get
            {
                if (_librarySource == null)
                {
                    foreach (IITSource source in _app.Sources)
                    {
                        if (source.Kind == ITSourceKind.ITSourceKindLibrary)
                        {
                            _librarySource = source;
                            break;
                        }
                    }
                }
                return _librarySource;
            }
        }

        /// <summary>
        /// Linear scan over the whole library playlist; it returns the first track whose database
        /// ID matches, or null.
        /// </summary>
        public IITTrack GetTrackByDatabaseID(int iTunesID)
        {
            foreach (IITTrack track in _app.LibraryPlaylist.Tracks)
            {
                if (track.TrackDatabaseID == iTunesID)
                {
                    return track;
                }
            }
            return null;
        }

        /// <summary>
        /// Key method to get the Logical Music Folder Path from the iTunes XML file
        /// </summary>
        /// <returns></returns>
        private string GetMusicFolderFromiTunesMusicLibraryXml()
        {
            // Expects the plist layout of the iTunes library file: a root element whose first
            // child is a dict of alternating key and value elements.
            XmlDocument xmlDocument;
            XmlNode documentNode, dictionaryNode;

            if (_log.IsInfoEnabled)
            {
                _log.Info("Loading iTunes XML Library File");
            }

            xmlDocument = new XmlDocument();
            // With no resolver, external resources such as the plist DTD are not fetched while
            // loading.
            xmlDocument.XmlResolver = null;
            xmlDocument.Load(_iTunesXMLFilePath);

            if (_log.IsInfoEnabled)
            {
                _log.Info("iTunes XML File Loaded");
            }

            documentNode = xmlDocument.DocumentElement;
            dictionaryNode = documentNode.FirstChild;

            for (int i = 0; i < dictionaryNode.ChildNodes.Count; i++)
            {
                XmlNode node = dictionaryNode.ChildNodes[i];
                if (node.Name == "key" && node.InnerText == "Music Folder")
                {
                    if (_log.IsInfoEnabled)
                    {
                        _log.Info("Found Node 'Music Folder' in iTunes XML File");
                    }
                    // In a plist dict the value element directly follows its key element, so the
                    // sibling holds the folder URL.
                    XmlNode valueNode = node.NextSibling;
                    if (valueNode.Name == "string")
                    {
                        string iTunesMusicFolder = Uri.UnescapeDataString(valueNode.InnerText.Replace("file://localhost/", ""));
                        if (_log.IsInfoEnabled)
                        {
                            _log.Info("iTunes 'Music Folder' path found: " + iTunesMusicFolder);
                        }

                        return iTunesMusicFolder;
                    }
                }
            }
            // Reached when no "Music Folder" key with a string value exists; CreateAppInstance,
            // and therefore Initialize, fail with this exception.
            throw new Exception("Could Not Parse iTunes Library XML File");

        }

        /* Pre Syrarel track index for existing Syrarel tracks in iTunes
         * To take into account total library size this functaion checks for existence only in the 
         * tracks that are currently associated to a channel and not the entire library.
         * 
        */
        public bool TrackExistsInChannels(Guid syrarelID)
        {
            // Only tracks indexed from non-"All" managed playlists when the table was last built
            // are seen here; later library changes need CreateTrackLookupTable again.
            return _channelTracksLookupTable.ContainsKey(syrarelID);
        }

        public bool TrackExistsInAllChannel(Guid syrarelID)
        {
            return _channelAllTracksLookupTable.ContainsKey(syrarelID);
        }

        //Fast Lookup for Syrarel IDs to iTunes Track that are in Channels
        public IITTrack GetTrackBySyrarelID(Guid syrarelID)
        {
            if (_channelTracksLookupTable.ContainsKey(syrarelID))
            {
                return _channelTracksLookupTable[syrarelID];
            }
            return GetTrackBySyrarelIDFromLibrary(syrarelID);
        }

        //Lookup for Syrarel IDs to iTunes Track about entire library 
        public IITTrack GetTrackBySyrarelIDFromLibrary(Guid syrarelID)
        {
            // Walks every library track, skipping null tracks and those without a grouping, and
            // returns the first whose parsed Guid matches, or null.
            foreach (IITTrack track in _app.LibraryPlaylist.Tracks)
            {
                if (track == null)
                {
                    if (_log.IsDebugEnabled)
                    {
                        _log.Debug("Skipping Null Track");
                    }
                    continue;
                }

                if (track.Grouping == null)
                {
                    if (_log.IsDebugEnabled)
                    {
                        string trackName = "";
                        if (track.Name != null)
                        {
                            trackName = track.Name;
                        }

                        _log.Debug("Skipping Track Name:" + trackName + ". Grouping null.");
                    }
                    continue;
                }

                // Tracks whose grouping lacks the prefix are skipped, so the throwing overload
                // below is only called on prefixed groupings.
                if (track.Grouping.StartsWith(SyrarelGroupingToken))
                {
                    Guid id = ExtractSyrarelIDFromGrouping(track.Grouping);
                    if (id == syrarelID)
                    {
                        return track;
                    }
                }
            }
            return null;
        }

        public Guid ExtractSyrarelIDFromGrouping(string grouping)
        {
            return ExtractSyrarelIDFromGrouping(grouping, true);
        }

        /// <summary>
        /// throwOnError covers only a missing prefix; if the text after the prefix is not a valid
        /// Guid, the Guid constructor still throws a FormatException.
        /// </summary>
        public Guid ExtractSyrarelIDFromGrouping(string grouping, bool throwOnError)
        {
            if (!grouping.StartsWith(SyrarelGroupingToken))
            {
                if (throwOnError)
                {
                    throw new Exception("Could not extract Syrarel ID from track with grouping: " + grouping);
                }
                return Guid.Empty;
            }

            return new Guid(grouping.Substring(SyrarelGroupingToken.Length));
        }

        public string GetGroupingFromSyrarelID(Guid id)
        {
            // Guid's default format is the hyphenated 36-character form, so this gives "syrarel__"
            // plus, for example, "0f8fad5b-d9cb-469f-a165-70867728950e".
            // ExtractSyrarelIDFromGrouping reads that back to the same Guid.
            return SyrarelGroupingToken + id;
        }

        /// <summary>
        /// Order matters: the XML path must come from the new COM object before the music folder
        /// can be parsed, and the lookup table needs the object to list playlists.
        /// </summary>
        private void CreateAppInstance()
        {
            _log.Info("Creating iTunes App Instance in AppDomain:" + AppDomain.CurrentDomain.FriendlyName);
            _app = new iTunesApp();
            _iTunesXMLFilePath = _app.LibraryXMLPath;
            _iTunesMusicFolderFilePath = GetMusicFolderFromiTunesMusicLibraryXml();
            _log.Info("App ready, creating track lookup table");
            CreateTrackLookupTable();
        }

        /// <summary>
        /// Rebuilds both tables from scratch, fetching managed playlists only when none are cached.
        /// </summary>
        internal void CreateTrackLookupTable()
        {
            _channelTracksLookupTable = new Dictionary<Guid, IITTrack>();
            _channelAllTracksLookupTable = new Dictionary<Guid, IITTrack>();
            if (_syrarelManagedPlaylists == null)
            {
                FetchPlaylists();
            }

            foreach (IITPlaylist list in SyrarelManagedPlaylists)
            {
                // The "All" playlist goes into its own table, so TrackExistsInChannels and
                // GetTrackBySyrarelID ignore tracks that appear only there.
                if (list.Name == AllPlaylistName)
                {
                    CreatePlaylistTrackIndex(_channelAllTracksLookupTable, list);
                }
                else
                {
                    CreatePlaylistTrackIndex(_channelTracksLookupTable, list);
                }
            }
        }

        /// <summary>
        /// Adds each prefixed track's Guid once; when the same Guid appears on several tracks, the
        /// first one seen stays in the table.
        /// </summary>
        private void CreatePlaylistTrackIndex(Dictionary<Guid, IITTrack> lookupTable, IITPlaylist list)
        {
            foreach (IITTrack track in list.Tracks)
            {
                //HACK: There are some instances when track is null.  Unfortunately we have never figured out how to reliably reproduce
                //so we just put in a check to mitigate the issue.
                if (track == null)
                {
                    continue;
                }


                if (track.Grouping != null && track.Grouping.StartsWith(SyrarelGroupingToken))
                {
                    Guid id = ExtractSyrarelIDFromGrouping(track.Grouping);
                    if (!lookupTable.ContainsKey(id))
                    {
                        lookupTable.Add(id, track);
                    }
                }
            }
        }

        /// <summary>
        /// FetchTracks must run before reading SyrarelManagedTracks or SyrarelExperiencedTracks,
        /// which stay null until then.
        /// </summary>
        public void FetchTracks()
        {
            _syrarelManagedTracks = GetSyrarelManagedTracks();
            _syrarelExperiencedTracks = GetExperiencedTracks(_syrarelManagedTracks);
        }

        public void FetchPlaylists()
        {
            _syrarelManagedPlaylists = GetSyrarelManagedPlaylists();
        }

        /// <summary>
        /// Drops the COM object and the cached track arrays when iTunes reports it is quitting.
        /// </summary>
        private void _app_OnQuittingEvent()
        {
            if (_log.IsInfoEnabled)
            {
                _log.Info("iTunes Quitting");
            }
            DestroyAppInstance();
        }

        private void DestroyTracks()
        {
            if (_log.IsInfoEnabled)
            {
                _log.Info("Disposing Syrarel Managed Tracks");
            }
            if (_syrarelManagedTracks != null)
            {
                foreach (IITTrack track in _syrarelManagedTracks)
                {
                }
            }

            if (_log.IsInfoEnabled)
            {
                _log.Info("Disposing Syrarel Experienced Tracks");
            }
            if (_syrarelExperiencedTracks != null)
            {
                foreach (IITTrack expTrack in _syrarelExperiencedTracks)
                {
                }
            }
            _syrarelManagedTracks = null;
            _syrarelExperiencedTracks = null;

            // Forcing a collection right after dropping the references lets the runtime reclaim
            // the unreferenced COM wrappers sooner.
            GC.Collect();
        }

        private void DestroyAppInstance()
        {
            _app = null;

            DestroyTracks();

            GC.Collect();
        }

        public IITTrack[] SyrarelManagedTracks
        {
            get { return _syrarelManagedTracks; }
        }

        public IITPlaylist[] SyrarelManagedPlaylists
        {
            get { return _syrarelManagedPlaylists; }
        }

        public IITTrack[] SyrarelExperiencedTracks
        {
            get { return _syrarelExperiencedTracks; }
        }

        /// <summary>
        /// Returns 0 when nothing is current.
        /// </summary>
        public int CurrentTrackDatabaseID
        {
            get
            {
                if (_app.CurrentTrack != null)
                {
                    return _app.CurrentTrack.TrackDatabaseID;
                }
                return 0;
            }
        }

        /// <summary>
        /// Keeps file or CD tracks that were played at least once or have a bookmark position,
        /// leaving out the one now playing.
        /// </summary>
        private IITTrack[] GetExperiencedTracks(IITTrack[] managedTracks)
        {
            ArrayList lst = new ArrayList();
            int trackDBIDOfCurrentTrack = 0;

            // When no track is current the ID stays 0, so no track is excluded on that ground.
            if (_app.CurrentTrack != null)
            {
                trackDBIDOfCurrentTrack = _app.CurrentTrack.TrackDatabaseID;
            }

            //Look through tracks to find ones that have been played and possibly skipped
            for (int i = 0; i < managedTracks.Length; i++)
            {
                // Tracks that are not file or CD tracks come out null here and are left out.
                IITFileOrCDTrack track = managedTracks[i] as IITFileOrCDTrack;
                //Ignore tracks that haven't been played yet (PlayedCount == 0) and the current track
                if (track != null )
                {
                  if( track.TrackDatabaseID != trackDBIDOfCurrentTrack )
                  {
                    if( track.PlayedCount > 0 || track.BookmarkTime > 0 )
                    {
                        lst.Add(track);
                    }
                  }
                }
            }
            return (IITTrack[])lst.ToArray(typeof(IITTrack));
        }

        /// <summary>
        /// Returns every prefixed file or CD track in the library; the COM collection is indexed
        /// from 1 to Count.
        /// </summary>
        private IITTrack[] GetSyrarelManagedTracks()
        {
          IITTrackCollection col = _app.LibraryPlaylist.Tracks;
          List<int> indexLst = new List<int>();
          // Walks from Count down to 1, so the indexes, and the returned array, are in reverse
          // library order; with Count 5 and matches at 2 and 4 the result is tracks 4 then 2.
          for (int i = col.Count; i > 0; i--)
          {
              IITFileOrCDTrack track = col[i] as IITFileOrCDTrack;
                if (track != null)
                {
                    if(track.Grouping != null)
					{
					    if (track.Grouping.StartsWith(SyrarelGroupingToken))
					    {
					        indexLst.Add(i);
					    }
					}
                }
            }
            IITTrack[] trks = new IITTrack[indexLst.Count];

            for (int i=0; i < indexLst.Count; i++)
            {
                // Each matching track is fetched from the collection again by its saved index.
                trks[i] = col[indexLst[i]];
            }
			
			
			// The collection is released only after all tracks have been read out of it.
			Marshal.ReleaseComObject(col);
            return trks;
        }

        /// <summary>
        /// Collects playlists from the first library-kind source whose names begin with the
        /// playlist prefix; an empty array comes back when no such source exists.
        /// </summary>
        private IITPlaylist[] GetSyrarelManagedPlaylists()
        {
            //Find Library Source
            IITSource source = null;
            foreach (IITSource s in _app.Sources)
            {
                if (s.Kind == ITSourceKind.ITSourceKindLibrary)
                {
                    source = s;
                    break;
                }
            }

            List<IITUserPlaylist> lst = new List<IITUserPlaylist>();
            if (source != null)
            {
                foreach (IITPlaylist playlist in source.Playlists)
                {
                    if (playlist.Name.StartsWith(PlaylistToken))
                    {
                        // The as-cast yields null for a matching playlist that is not a user
                        // playlist, and that null is added as it is.
                        IITUserPlaylist uList = playlist as IITUserPlaylist;
                        lst.Add(uList);
                    }
                }
            }

            return lst.ToArray();
        }

        /// <summary>
        /// Event-handler signature so it can be attached to a UI or config event; it sets
        /// ExcludeFromShuffle on each managed track from the SkipWhenShuffling setting.
        /// </summary>
        public void ToggleTracksShuffle(object sender, EventArgs e)
        {
            //Check to see we have a valid tracks list
            IITTrack[] tracks = SyrarelManagedTracks;
            if (_app != null && tracks == null)
            {
                // This fresh list is used for this call only; it is not stored in
                // _syrarelManagedTracks.
                tracks = GetSyrarelManagedTracks();
            }

            if (tracks == null)
            {
                _log.Info("No Syrarel tracks to update shuffle status");
                return;
            }

            IITFileOrCDTrack track;
            foreach (IITTrack currentTrack in tracks)
            {
                try
                {
                    if (currentTrack is IITFileOrCDTrack)
                    {
                        track = (IITFileOrCDTrack)currentTrack;
                        track.ExcludeFromShuffle = iTunesPluginConfigManager.Instance.Config.SkipWhenShuffling;                  
                    }
                    else
                    {
                        _log.Info("Syrarel Track of different type found" + currentTrack);                        
                    }
                }
                catch (Exception ex)
                {
                    // Each track is handled in its own try block, so one failing COM call is
                    // logged and the loop continues with the next track.
                    _log.Error("Unable to update the shuffle status for track" + currentTrack, ex);
                }
            }
        }

        /// <summary>
        /// Returns true if iTunes process exists
        /// </summary>
        public static bool IsiTunesRunning()
        {
            // Matches by process name, which has no ".exe" extension; any match counts as running.
            Process[] pList = Process.GetProcessesByName("itunes");
            if (pList.Length > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public IITOperationStatus AddFileToLibrary(string path)
        {
            // The returned status object lets the caller follow the asynchronous add started by
            // iTunes.
            return _app.LibraryPlaylist.AddFile(path);
        }

        public IITPlaylist CreatePlaylistInSource(string playlistName, ref object librarySourceObject)
        {
            // The source is passed by ref as object because the COM method takes a variant.
            return _app.CreatePlaylistInSource(playlistName, ref librarySourceObject);
        }

        public IITSource GetSource(ITSourceKind iTSourceKind)
        {
            // Returns the first source of the given kind, or null when none exists.
            foreach (IITSource source in _app.Sources)
            {
                if (source.Kind == iTSourceKind)
                {
                    return source;
                }
            }
            return null;
        }

        public bool CheckVersion(int major, int minor)
        {
            return _app.CheckVersion(major, minor);
        }

        public void MinimizeITunes()
        {
            // Minimizes every browser window; other window kinds are left alone.
            foreach (IITWindow window in _app.Windows)
            {
                IITBrowserWindow browserWindow = window as IITBrowserWindow;
                if (browserWindow != null)
                {
                    if (_log.IsInfoEnabled)
                    {
                        _log.Info("Calling iTunes Minimize");
                    }
                    browserWindow.Minimized = true;
                }
            }
        }

        static readonly ILog _log = LogManager.GetLogger(typeof(iTunesAppManager));

        /// <summary>
        /// Full-library scan that maps each prefixed track's Guid to a track; for a duplicated Guid
        /// the last track seen wins, unlike CreatePlaylistTrackIndex, where the first one wins.
        /// </summary>
        internal Dictionary<Guid, IITTrack> GetSyrarelManagedTracksFromLibrary()
        {
            Dictionary<Guid, IITTrack> map = new Dictionary<Guid, IITTrack>();
            foreach (IITTrack track in _app.LibraryPlaylist.Tracks)
            {
                //HACK: There are some instances when track is null.  Unfortunately we have never figured out how to reliably reproduce
                //so we just put in a check to mitigate the issue.
                if (track == null)
                {
                    continue;
                }

                // The null check comes first so StartsWith is never called on a missing grouping.
                if (track.Grouping != null && track.Grouping.StartsWith(SyrarelGroupingToken))
                {
                    Guid id = ExtractSyrarelIDFromGrouping(track.Grouping);
                    map[id] = track;
                }
            }
            return map;
        }
    }
}
