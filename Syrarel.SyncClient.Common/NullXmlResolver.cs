/*
 * XML resolver that resolves nothing: it discards credentials, and every GetEntity call returns
 * null.
 */
using System;
using System.Net;
using System.Xml;

namespace Syrarel.SyncClient.Common
{
    public class NullXmlResolver : XmlResolver
    {
        public override ICredentials Credentials
        {
            set { }
        }

        public override object GetEntity(Uri absoluteUri, string role, Type ofObjectToReturn)
        {
            return null;
        }
    }
}
