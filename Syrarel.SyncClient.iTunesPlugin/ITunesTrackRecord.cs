/*
 * An immutable record of one track: its numeric ID, its persistent ID and its file location. The
 * constructor sets each value once, and the properties expose them read-only.
 */
namespace Syrarel.SyncClient.iTunesPlugin
{
    /// <summary>
    /// One track of the iTunes library file, as ITunesDictionaryReader reads it.
    /// </summary>
    public class ITunesTrackRecord
    {
        private readonly int _trackID;
        private readonly string _persistentID;
        private readonly string _location;

        /// <summary>
        /// No argument is checked, so null or empty strings are stored as given.
        /// </summary>
        public ITunesTrackRecord(int trackID, string persistentID, string location)
        {
            _trackID = trackID;
            _persistentID = persistentID;
            _location = location;
        }

        public int TrackID
        {
            get { return _trackID; }
        }

        public string PersistentID
        {
            get { return _persistentID; }
        }

        public string Location
        {
            get { return _location; }
        }
    }
}
