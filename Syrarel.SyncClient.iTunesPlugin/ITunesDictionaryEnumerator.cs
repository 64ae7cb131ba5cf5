using System.Collections.Generic;
using System.Xml;

namespace Syrarel.SyncClient.iTunesPlugin
{
    /// <summary>
    /// Yields the key/value pairs of one plist dict. The reader must already be inside the dict,
    /// past its start tag. Enumeration stops on the dict's end tag and leaves the reader there, so
    /// the caller has to move past it.
    /// </summary>
    public class ITunesDictionaryEnumerator : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly XmlReader _reader;

        public ITunesDictionaryEnumerator(XmlReader reader)
        {
            _reader = reader;
        }

        public XmlReader Reader
        {
            get { return _reader; }
        }

        #region IEnumerable<KeyValuePair<string,string>> Members

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            while (!_reader.EOF)
            {
                if (_reader.NodeType == XmlNodeType.Element
                    && _reader.LocalName == "key")
                {
                    string keyName = _reader.ReadString();
                    _reader.Skip();

                    //The above will put us on an end of node or
                    //node of a different type. Check		
                    if (_reader.NodeType != XmlNodeType.Element)
                    {
                        //If it isn't an element, we had a whitespace (now consumed) between the key and value,
                        //move to that element so we don't run out of it
                        if (!Reader.MoveToElement())
                        {
                            //If it didn't move, we ran out of elements, No more valid data
                            break;
                        }
                    }

                    // The value is read as element text, so every value comes back as a string
                    // whatever its plist type.
                    string value = _reader.ReadString();
                    _reader.Skip();

                    yield return new KeyValuePair<string, string>(keyName, value);
                }
                else if (_reader.NodeType == XmlNodeType.EndElement)
                {
                    break;
                }
                else
                {
                    // Anything that is neither a key nor the closing tag is skipped whole, subtree
                    // included.
                    _reader.Skip();
                }
            }
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
