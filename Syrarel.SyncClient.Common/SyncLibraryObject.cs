using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Syrarel.SyncClient.Common
{
    /// <summary>
    /// Base of the library's items and feeds: each is kept as an XML meta file.
    /// </summary>
    [Serializable]
    public abstract class SyncLibraryObject<T> where T : SyncLibraryObject<T>
    {
        public static T Load(string path)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (Stream stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                return (T) serializer.Deserialize(stream);
        }

        public void Save(string path)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (Stream stream = File.Open(path, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
                serializer.Serialize(stream, this);
        }
    }

    /// <summary>
    /// One downloaded media file. FileName holds the file name only; the folder follows from Genre
    /// (see StorageProvider.MapMediaPath).
    /// </summary>
    [Serializable]
    public class SyncLibraryItem : SyncLibraryObject<SyncLibraryItem>
    {
        private List<string> _managedBy = new List<string>();

        public Guid ItemId { get; set; }
        public Guid FeedId { get; set; }
        public Guid SubscriptionId { get; set; }
        public string Title { get; set; }
        public string Genre { get; set; }
        public string Url { get; set; }
        public string SyrarelUrl { get; set; }
        public string FileName { get; set; }
        public bool UseChannelStorage { get; set; }
        public bool IsNew { get; set; }
        public bool IsUpdated { get; set; }
        public bool UserRemoved { get; set; }

        /// <summary>
        /// When the item went to the trash; DateTime.MinValue while it is live.
        /// </summary>
        public DateTime Deleted { get; set; }

        /// <summary>
        /// The media managers (e.g. "itunes") that hold this item.
        /// </summary>
        public List<string> ManagedBy
        {
            get { return _managedBy; }
            set { _managedBy = value; }
        }

        public bool IsDeleted
        {
            get { return Deleted != DateTime.MinValue; }
        }

        public string MetaFileName
        {
            get { return ItemId + ".scm"; }
        }

        public bool IsManagedByDevice(string deviceString)
        {
            return _managedBy.Contains(deviceString);
        }
    }

    [Serializable]
    public class SyncLibraryFeed : SyncLibraryObject<SyncLibraryFeed>
    {
        public Guid FeedId { get; set; }
        public string Title { get; set; }
        public string ImageUrl { get; set; }

        public string MetaFileName
        {
            get { return FeedId + ".sfm"; }
        }
    }
}
