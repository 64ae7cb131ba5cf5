// Stand-in for Apple's iTunes COM type library (iTunesLib, Interop.iTunesLib.dll): the interfaces
// and enums the iTunes plug-in calls, with only the members it uses. iTunesApp.cs implements them
// in memory.
using System;
using System.Collections;

namespace iTunesLib
{
    /// <summary>
    /// iTunes also defines 0 as the unknown kind and values above 2 for other sources such as audio
    /// CDs and devices. Those values have no name here.
    /// </summary>
    public enum ITSourceKind
    {
        ITSourceKindLibrary = 1,
        ITSourceKindIPod = 2
    }

    public enum ITPlaylistKind
    {
        ITPlaylistKindLibrary = 1,
        ITPlaylistKindUser = 2
    }

    public enum ITVideoKind
    {
        ITVideoKindNone = 0,
        ITVideoKindMovie = 1,
        /// <summary>
        /// The value 2 is left out, which iTunes defines as ITVideoKindMusicVideo.
        /// </summary>
        ITVideoKindTVShow = 3
    }

    public interface IiTunes
    {
        string Version { get; }
        string LibraryXMLPath { get; }
        IITSourceCollection Sources { get; }
        IITLibraryPlaylist LibraryPlaylist { get; }
        IITTrack CurrentTrack { get; }
        IITWindowCollection Windows { get; }
        IITPlaylist CreatePlaylistInSource(string playlistName, ref object iSource);
        bool CheckVersion(int majorVersion, int minorVersion);
    }

    public interface IITSourceCollection : IEnumerable
    {
    }

    public interface IITSource
    {
        string Name { get; }
        ITSourceKind Kind { get; }
        IITPlaylistCollection Playlists { get; }
    }

    public interface IITIPodSource : IITSource
    {
        int TrackDatabaseID { get; }
        void UpdateIPod();
    }

    public interface IITPlaylistCollection : IEnumerable
    {
        int Count { get; }
    }

    public interface IITPlaylist
    {
        string Name { get; }
        ITPlaylistKind Kind { get; }
        IITTrackCollection Tracks { get; }
        void Delete();
    }

    public interface IITLibraryPlaylist : IITPlaylist
    {
        IITOperationStatus AddFile(string filePath);
    }

    public interface IITUserPlaylist : IITPlaylist
    {
        IITTrack AddTrack(ref object iTrackToAdd);
    }

    /// <summary>
    /// Indexed from 1 to Count, as in iTunes.
    /// </summary>
    public interface IITTrackCollection : IEnumerable
    {
        int Count { get; }
        IITTrack this[int index] { get; }
    }

    public interface IITTrack
    {
        string Name { get; set; }
        int TrackDatabaseID { get; }
        string Grouping { get; set; }
        string Genre { get; set; }
        string Album { get; set; }
        bool Enabled { get; set; }
        int PlayedCount { get; }
        DateTime PlayedDate { get; }
        DateTime ModificationDate { get; }
        string Time { get; }
        void Delete();
    }

    public interface IITFileOrCDTrack : IITTrack
    {
        string Location { get; }
        int BookmarkTime { get; set; }
        bool RememberBookmark { get; set; }
        bool ExcludeFromShuffle { get; set; }
        string Show { get; set; }
        ITVideoKind VideoKind { get; set; }
    }

    public interface IITOperationStatus
    {
        bool InProgress { get; }
        IITTrackCollection Tracks { get; }
    }

    public interface IITWindowCollection : IEnumerable
    {
    }

    public interface IITWindow
    {
    }

    public interface IITBrowserWindow : IITWindow
    {
        bool Minimized { get; set; }
    }
}
