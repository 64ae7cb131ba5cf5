// Stand-in for the iTunes application behind the COM class iTunesApp. One library is held in
// memory for the life of the process, and every iTunesApp talks to it, as every COM client talks
// to the one running iTunes: a library source with its library playlist and user playlists,
// tracks added by AddFile, and an iPod source. The library file iTunes keeps
// ("iTunes Music Library.xml" with Music Folder and Tracks) is written whenever tracks come or go,
// in the folder named by the environment variable ITUNES_STUB_FOLDER (default My Music/iTunes);
// LibraryXMLPath names it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace iTunesLib
{
    public class iTunesApp : IiTunes
    {
        private const int MajorVersion = 1;
        private const int MinorVersion = 8;

        private static Library _library;

        public iTunesApp()
        {
            if (_library == null)
            {
                _library = new Library();
            }
        }

        public string Version { get { return MajorVersion + "." + MinorVersion; } }

        public string LibraryXMLPath { get { return _library.XmlPath; } }

        public IITSourceCollection Sources { get { return new ObjectCollection(_library.Sources); } }

        public IITLibraryPlaylist LibraryPlaylist { get { return _library.Main.LibraryPlaylist; } }

        /// <summary>
        /// The stand-in plays nothing.
        /// </summary>
        public IITTrack CurrentTrack { get { return null; } }

        public IITWindowCollection Windows { get { return new ObjectCollection(_library.Windows); } }

        public IITPlaylist CreatePlaylistInSource(string playlistName, ref object iSource)
        {
            Source source = (Source)iSource;
            UserPlaylist playlist = new UserPlaylist(source, playlistName);
            source.PlaylistList.Add(playlist);
            return playlist;
        }

        public bool CheckVersion(int majorVersion, int minorVersion)
        {
            return MajorVersion > majorVersion || (MajorVersion == majorVersion && MinorVersion >= minorVersion);
        }
    }

    internal class Library
    {
        public readonly string XmlPath;
        public readonly string MusicFolder;
        public readonly Source Main;
        public readonly List<object> Sources;
        public readonly List<object> Windows = new List<object> { new BrowserWindow() };
        public int NextTrackID = 1;

        public Library()
        {
            string folder = Environment.GetEnvironmentVariable("ITUNES_STUB_FOLDER");
            if (String.IsNullOrEmpty(folder))
            {
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic), "iTunes");
            }
            MusicFolder = Directory.CreateDirectory(Path.Combine(folder, "iTunes Music")).FullName + Path.DirectorySeparatorChar;
            XmlPath = Path.Combine(folder, "iTunes Music Library.xml");
            Main = new Source(this, ITSourceKind.ITSourceKindLibrary, "Library");
            Sources = new List<object> { Main, new IPodSource(this, "iPod") };
            Save();
        }

        /// <summary>
        /// Locations are written as iTunes writes them: "file://localhost/" and the escaped full
        /// path, so that stripping the prefix and unescaping gives the path back.
        /// </summary>
        private static string ToUrl(string path)
        {
            return "file://localhost/" + Uri.EscapeDataString(path).Replace("%2F", "/");
        }

        public void Save()
        {
            XmlWriterSettings settings = new XmlWriterSettings { Indent = true, IndentChars = "\t" };
            using (XmlWriter writer = XmlWriter.Create(XmlPath, settings))
            {
                writer.WriteStartElement("plist");
                writer.WriteAttributeString("version", "1.0");
                writer.WriteStartElement("dict");
                writer.WriteElementString("key", "Music Folder");
                writer.WriteElementString("string", ToUrl(MusicFolder));
                writer.WriteElementString("key", "Tracks");
                writer.WriteStartElement("dict");
                foreach (TrackData track in Main.LibraryPlaylist.TrackList)
                {
                    writer.WriteElementString("key", track.ID.ToString());
                    writer.WriteStartElement("dict");
                    writer.WriteElementString("key", "Track ID");
                    writer.WriteElementString("integer", track.ID.ToString());
                    writer.WriteElementString("key", "Name");
                    writer.WriteElementString("string", track.Name);
                    writer.WriteElementString("key", "Persistent ID");
                    writer.WriteElementString("string", track.PersistentID);
                    writer.WriteElementString("key", "Location");
                    writer.WriteElementString("string", ToUrl(track.Location));
                    writer.WriteEndElement();
                }
                writer.WriteEndDocument();
            }
        }
    }

    /// <summary>
    /// A live list, enumerated over a copy so that items can be deleted while walking it.
    /// </summary>
    internal class ObjectCollection : IITSourceCollection, IITPlaylistCollection, IITWindowCollection
    {
        private readonly IList _items;

        public ObjectCollection(IList items)
        {
            _items = items;
        }

        public int Count { get { return _items.Count; } }

        public IEnumerator GetEnumerator()
        {
            return new ArrayList(_items).GetEnumerator();
        }
    }

    internal class Source : IITSource
    {
        public readonly Library Library;
        public readonly LibraryPlaylist LibraryPlaylist;
        public readonly List<object> PlaylistList = new List<object>();
        private readonly ITSourceKind _kind;
        private readonly string _name;

        public Source(Library library, ITSourceKind kind, string name)
        {
            Library = library;
            _kind = kind;
            _name = name;
            LibraryPlaylist = new LibraryPlaylist(this, name);
            PlaylistList.Add(LibraryPlaylist);
        }

        public string Name { get { return _name; } }

        public ITSourceKind Kind { get { return _kind; } }

        public IITPlaylistCollection Playlists { get { return new ObjectCollection(PlaylistList); } }
    }

    internal class IPodSource : Source, IITIPodSource
    {
        public IPodSource(Library library, string name)
            : base(library, ITSourceKind.ITSourceKindIPod, name)
        {
        }

        /// <summary>
        /// A source is not a track, so it has none.
        /// </summary>
        public int TrackDatabaseID { get { return 0; } }

        /// <summary>
        /// The iPod gets the library as it is now: every library track and a copy of each user
        /// playlist.
        /// </summary>
        public void UpdateIPod()
        {
            Source main = Library.Main;
            PlaylistList.RemoveRange(1, PlaylistList.Count - 1);
            LibraryPlaylist.TrackList.Clear();
            LibraryPlaylist.TrackList.AddRange(main.LibraryPlaylist.TrackList);
            foreach (Playlist playlist in main.PlaylistList)
            {
                if (playlist is UserPlaylist)
                {
                    UserPlaylist copy = new UserPlaylist(this, playlist.Name);
                    copy.TrackList.AddRange(playlist.TrackList);
                    PlaylistList.Add(copy);
                }
            }
        }
    }

    internal abstract class Playlist : IITPlaylist
    {
        public readonly Source Source;
        public readonly List<TrackData> TrackList = new List<TrackData>();
        private readonly string _name;

        protected Playlist(Source source, string name)
        {
            Source = source;
            _name = name;
        }

        public string Name { get { return _name; } }

        public abstract ITPlaylistKind Kind { get; }

        public IITTrackCollection Tracks { get { return new TrackCollection(TrackList, this); } }

        public void Delete()
        {
            Source.PlaylistList.Remove(this);
        }

        /// <summary>
        /// Deleting a playlist's track takes it out of that playlist only.
        /// </summary>
        public virtual void Remove(TrackData track)
        {
            TrackList.Remove(track);
        }
    }

    internal class LibraryPlaylist : Playlist, IITLibraryPlaylist
    {
        public LibraryPlaylist(Source source, string name)
            : base(source, name)
        {
        }

        public override ITPlaylistKind Kind { get { return ITPlaylistKind.ITPlaylistKindLibrary; } }

        /// <summary>
        /// Adds at once, so the status is never in progress. A missing file gives no status; a
        /// file already in the library gives a status without tracks.
        /// </summary>
        public IITOperationStatus AddFile(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return null;
            }
            List<TrackData> added = new List<TrackData>();
            if (!TrackList.Exists(delegate(TrackData t) { return t.Location == filePath; }))
            {
                TrackData track = new TrackData(Source.Library.NextTrackID++, filePath);
                TrackList.Add(track);
                added.Add(track);
                Source.Library.Save();
            }
            return new OperationStatus(new TrackCollection(added, this));
        }

        /// <summary>
        /// A track deleted from the library leaves every playlist of its source.
        /// </summary>
        public override void Remove(TrackData track)
        {
            foreach (Playlist playlist in Source.PlaylistList)
            {
                playlist.TrackList.RemoveAll(delegate(TrackData t) { return t == track; });
            }
            Source.Library.Save();
        }
    }

    internal class UserPlaylist : Playlist, IITUserPlaylist
    {
        public UserPlaylist(Source source, string name)
            : base(source, name)
        {
        }

        public override ITPlaylistKind Kind { get { return ITPlaylistKind.ITPlaylistKindUser; } }

        public IITTrack AddTrack(ref object iTrackToAdd)
        {
            TrackData track = ((Track)iTrackToAdd).Data;
            TrackList.Add(track);
            return new Track(track, this);
        }
    }

    internal class OperationStatus : IITOperationStatus
    {
        private readonly IITTrackCollection _tracks;

        public OperationStatus(IITTrackCollection tracks)
        {
            _tracks = tracks;
        }

        public bool InProgress { get { return false; } }

        public IITTrackCollection Tracks { get { return _tracks; } }
    }

    internal class TrackCollection : IITTrackCollection
    {
        private readonly List<TrackData> _tracks;
        private readonly Playlist _playlist;

        public TrackCollection(List<TrackData> tracks, Playlist playlist)
        {
            _tracks = tracks;
            _playlist = playlist;
        }

        public int Count { get { return _tracks.Count; } }

        public IITTrack this[int index]
        {
            get { return new Track(_tracks[index - 1], _playlist); }
        }

        public IEnumerator GetEnumerator()
        {
            foreach (TrackData track in _tracks.ToArray())
            {
                yield return new Track(track, _playlist);
            }
        }
    }

    /// <summary>
    /// One file in the library; playlists hold these, and hand out Track objects for them.
    /// </summary>
    internal class TrackData
    {
        public readonly int ID;
        public readonly string PersistentID = Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant();
        public readonly string Location;
        public readonly DateTime ModificationDate;
        public string Name;
        public string Grouping;
        public string Genre;
        public string Album;
        public string Show;
        public bool Enabled = true;
        public bool RememberBookmark;
        public bool ExcludeFromShuffle;
        public int BookmarkTime;
        public ITVideoKind VideoKind;

        public TrackData(int id, string location)
        {
            ID = id;
            Location = location;
            ModificationDate = File.GetLastWriteTime(location);
            Name = Path.GetFileNameWithoutExtension(location);
            string extension = Path.GetExtension(location).ToLowerInvariant();
            VideoKind = (extension == ".m4v" || extension == ".mp4" || extension == ".mov")
                            ? ITVideoKind.ITVideoKindMovie
                            : ITVideoKind.ITVideoKindNone;
        }
    }

    /// <summary>
    /// A track as seen through one playlist: Delete takes it out of that playlist, and out of the
    /// whole library when the playlist is the library playlist.
    /// </summary>
    internal class Track : IITFileOrCDTrack
    {
        public readonly TrackData Data;
        private readonly Playlist _playlist;

        public Track(TrackData data, Playlist playlist)
        {
            Data = data;
            _playlist = playlist;
        }

        public int TrackDatabaseID { get { return Data.ID; } }
        public string Location { get { return Data.Location; } }
        public DateTime ModificationDate { get { return Data.ModificationDate; } }
        public string Name { get { return Data.Name; } set { Data.Name = value; } }
        public string Grouping { get { return Data.Grouping; } set { Data.Grouping = value; } }
        public string Genre { get { return Data.Genre; } set { Data.Genre = value; } }
        public string Album { get { return Data.Album; } set { Data.Album = value; } }
        public string Show { get { return Data.Show; } set { Data.Show = value; } }
        public bool Enabled { get { return Data.Enabled; } set { Data.Enabled = value; } }
        public bool RememberBookmark { get { return Data.RememberBookmark; } set { Data.RememberBookmark = value; } }
        public bool ExcludeFromShuffle { get { return Data.ExcludeFromShuffle; } set { Data.ExcludeFromShuffle = value; } }
        public int BookmarkTime { get { return Data.BookmarkTime; } set { Data.BookmarkTime = value; } }
        public ITVideoKind VideoKind { get { return Data.VideoKind; } set { Data.VideoKind = value; } }

        // The stand-in plays nothing and reads no media, so a track is never played and its
        // length is unknown.
        public int PlayedCount { get { return 0; } }
        public DateTime PlayedDate { get { return DateTime.MinValue; } }
        public string Time { get { return null; } }

        public void Delete()
        {
            _playlist.Remove(Data);
        }
    }

    internal class BrowserWindow : IITBrowserWindow
    {
        public bool Minimized { get; set; }
    }
}
