/*
 * Reads an iTunes library plist XML file in one forward pass and returns one ITunesTrackRecord per
 * track entry, holding its track ID, persistent ID and location. Read descends into plist and then
 * the top-level dict, finds the key whose text is Tracks, and walks the nested dict of per-track
 * dicts. The key/value pairs of each inner dict come from ITunesDictionaryEnumerator, which shares
 * the same reader. Both FindElement overloads advance that shared reader, so every call moves the
 * position that the next call starts from.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Syrarel.SyncClient.iTunesPlugin
{
    public class ITunesDictionaryReader
    {
        public ITunesTrackRecord[] Read(string fileName)
        {
            var records = new List<ITunesTrackRecord>();

            using (var reader = new XmlTextReader(fileName))
            {
                // With whitespace nodes dropped, a Skip past one element lands on the next element
                // or end tag instead of on whitespace between them.
                reader.WhitespaceHandling = WhitespaceHandling.None;
                // A null resolver stops the reader from resolving external resources such as a
                // DTD.
                reader.XmlResolver = null;

                reader.ReadStartElement("plist");

                reader.ReadStartElement("dict");

                // If no Tracks key is found, the reader runs to the end of input and an empty
                // array is returned.
                if (FindElement(reader, "key", "Tracks"))
                {
                    reader.ReadStartElement("dict");
                    while (FindElement(reader, "key"))
                    {
                        // Skip moves past the per-track key element onto the value element that
                        // follows it.
                        reader.Skip();
                        reader.MoveToElement();
                        // Only dict values are parsed. Any other value element is skipped, so the
                        // loop resumes at the next key.
                        if (reader.LocalName == "dict")
                        {
                            reader.ReadStartElement("dict");

                            // These defaults remain when a key is absent: trackID -1 and empty
                            // strings. A record is still added in that case.
                            int trackID = -1;
                            string persistentID = "";
                            string location = "";
                            foreach (var pair in new ITunesDictionaryEnumerator(reader))
                            {
                                switch (pair.Key)
                                {
                                    case "Track ID":
                                        // Convert.ToInt32 throws on non-numeric text, and that
                                        // exception ends Read.
                                        trackID = Convert.ToInt32(pair.Value);
                                        break;
                                    case "Persistent ID":
                                        persistentID = pair.Value;
                                        break;
                                    case "Location":
                                        location = pair.Value;
                                        break;
                                }
                            }
                            records.Add(new ITunesTrackRecord(trackID, persistentID, location));
                        }
                        else
                        {
                            reader.Skip();
                        }
                    }
                }
            }

            return records.ToArray();
        }

        /// <summary>
        /// Advances until the reader sits on an element named localName, then returns true and
        /// leaves the reader positioned on it. Other elements are skipped whole, together with
        /// their children. Non-element nodes, such as end tags, advance one step with Read, so the
        /// search can climb out to shallower levels. Returns false at the end of input.
        /// </summary>
        private bool FindElement(XmlReader reader, string localName)
        {
            while (!reader.EOF)
            {
                if (reader.NodeType == XmlNodeType.Element
                    && reader.LocalName == localName)
                {
                    return true;
                }
                if (reader.NodeType == XmlNodeType.Element)
                {
                    reader.Skip();
                }
                else if (!reader.Read())
                {
                    break;
                }
            }
            return false;
        }

        /// <summary>
        /// Finds the next localName element whose text equals value. On a match it skips past that
        /// element, so the reader sits on what follows it, for example the dict after the Tracks
        /// key. ReadString consumes the candidate's text, and Skip then moves on whether or not the
        /// text matched.
        /// </summary>
        private bool FindElement(XmlReader reader, string localName, string value)
        {
            while (FindElement(reader, localName))
            {
                if (reader.ReadString() == value)
                {
                    reader.Skip();
                    return true;
                }
                reader.Skip();
            }
            return false;
        }
    }
}
