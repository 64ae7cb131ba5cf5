using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.Serialization;

namespace Syrarel.SyncClient.Common
{
    /// <summary>
    /// File and folder name helpers for the media storage. Names follow the Windows rules whatever
    /// the platform.
    /// </summary>
    public static class FileHelper
    {
        private const string ILLEGAL_FILENAME_CHARACTERS = "\\/:*?\"<>|";

        /// <summary>
        /// Creates the folder when it is missing and returns the same path.
        /// </summary>
        public static string VerifyOrCreateDirectory(string path)
        {
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
            return path;
        }

        public static string StripIllegalFileNameCharacters(string name)
        {
            return new string(name.Where(c => c >= ' ' && ILLEGAL_FILENAME_CHARACTERS.IndexOf(c) < 0).ToArray());
        }

        /// <summary>
        /// "mp3" and ".mp3" both give "mp3"; a missing extension gives "".
        /// </summary>
        public static string GetFileExtension(string extension)
        {
            return (extension ?? "").TrimStart('.');
        }

        /// <summary>
        /// Cuts the name to maxLength characters; trim also drops leading and trailing blanks.
        /// </summary>
        public static string LimitFileNameSize(string name, int maxLength, bool trim)
        {
            if (name.Length > maxLength)
                name = name.Substring(0, maxLength);
            return trim ? name.Trim() : name;
        }

        /// <summary>
        /// Returns the path itself, or "name (n).ext" beside it, so that no file on disk and no
        /// library item holds the result.
        /// </summary>
        public static string MakeFileNameUnique(string path, ISyncLibrary syncLibrary)
        {
            string candidate = path;
            for (int n = 1; File.Exists(candidate) || syncLibrary.ContainsItem(candidate); n++)
            {
                candidate = Path.Combine(Path.GetDirectoryName(path),
                    Path.GetFileNameWithoutExtension(path) + " (" + n + ")" + Path.GetExtension(path));
            }
            return candidate;
        }

        /// <summary>
        /// The part after the last separator, '\' or '/'.
        /// </summary>
        public static string GetFileName(string path)
        {
            return path.Substring(path.LastIndexOfAny(new[] {'\\', '/'}) + 1);
        }
    }

    public static class HashUtils
    {
        /// <summary>
        /// MD5 over the sorted ids, so the same set of ids gives the same hash in any order.
        /// </summary>
        public static byte[] MD5Hash(List<Guid> ids)
        {
            List<Guid> sorted = new List<Guid>(ids);
            sorted.Sort();
            using (MD5 md5 = MD5.Create())
                return md5.ComputeHash(sorted.SelectMany(id => id.ToByteArray()).ToArray());
        }
    }

    public static class XmlObjectFetcher
    {
        /// <summary>
        /// Deserialises an XML manifest resource of the assembly. External entities are never
        /// fetched; an IXMLDeserialization object is told when it is complete.
        /// </summary>
        public static object GetObjectFromResource(Assembly assembly, string resourceName, Type type)
        {
            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            using (XmlTextReader reader = new XmlTextReader(stream))
            {
                reader.XmlResolver = new NullXmlResolver();
                object result = new XmlSerializer(type).Deserialize(reader);
                IXMLDeserialization notify = result as IXMLDeserialization;
                if (notify != null)
                    notify.OnDeserializationComplete();
                return result;
            }
        }
    }
}
