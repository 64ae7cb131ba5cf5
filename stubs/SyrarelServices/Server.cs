// Stands in for the Syrarel web services: answers the SOAP 1.1 (document/literal) calls of the generated
// clients at /AuthenticationService_v1_0.asmx, /AuthenticatedSyncService_v1_0.asmx and
// /ErrorService_v1_0.asmx, and serves the catalogue's media files under /media/.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace SyrarelServices
{
    public class Server
    {
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace Ns = "http://www.syrarel.com/";

        readonly HttpListener _listener = new HttpListener();
        readonly string _baseUrl;
        readonly string _dataDir;
        readonly string _catalogueDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "catalogue");
        readonly HashSet<string> _tokens = new HashSet<string>();
        readonly Dictionary<string, HashSet<Guid>> _experienced = new Dictionary<string, HashSet<Guid>>();
        int _received;

        class Fault : Exception
        {
            public Fault(string message) : base(message) { }
        }

        public Server(int port, string dataDir)
        {
            _baseUrl = "http://127.0.0.1:" + port + "/";
            _dataDir = Directory.CreateDirectory(dataDir).FullName;
            _listener.Prefixes.Add(_baseUrl);
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Close();
        }

        void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; } // stopped
                try
                {
                    if (context.Request.Url.AbsolutePath.StartsWith("/media/"))
                        ServeMedia(context);
                    else
                        Answer(context.Response, 200, Call(context.Request));
                }
                catch (Exception e)
                {
                    Console.WriteLine("fault: " + e.Message);
                    Answer(context.Response, 500, new XElement(Soap + "Body", new XElement(Soap + "Fault",
                        new XElement("faultcode", e is Fault ? "soap:Client" : "soap:Server"),
                        new XElement("faultstring", e.Message))));
                }
                context.Response.Close();
            }
        }

        void ServeMedia(HttpListenerContext context)
        {
            string file = Path.Combine(_catalogueDir, "media", Path.GetFileName(context.Request.Url.AbsolutePath));
            if (!File.Exists(file))
            {
                context.Response.StatusCode = 404;
                return;
            }
            byte[] data = File.ReadAllBytes(file);
            context.Response.ContentType = "audio/mpeg";
            context.Response.ContentLength64 = data.Length;
            context.Response.OutputStream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Runs one SOAP call; returns the body's content, and the response header if there is one.
        /// </summary>
        object[] Call(HttpListenerRequest request)
        {
            XElement envelope = XDocument.Load(request.InputStream).Root;
            XElement call = envelope.Element(Soap + "Body").Elements().First();
            XElement header = envelope.Elements(Soap + "Header").Elements(Ns + "AuthenticationHeader").FirstOrDefault();
            string token = header == null ? null : (string)header.Element(Ns + "AuthenticationToken");
            string method = call.Name.LocalName;
            Console.WriteLine(request.Url.AbsolutePath + " " + method);
            Func<string, string> arg = name => (string)call.Element(Ns + name);
            object result;
            XElement outHeader = null;
            switch (request.Url.AbsolutePath + " " + method)
            {
                case "/AuthenticationService_v1_0.asmx GetChallenge":
                    if (string.IsNullOrEmpty(arg("username")))
                        throw new Fault("Unknown user");
                    result = Guid.NewGuid().ToString("N");
                    break;
                case "/AuthenticationService_v1_0.asmx GetChallengeEnhanced":
                    result = string.IsNullOrEmpty(arg("username"))
                        ? new XElement(Ns + "Status", "InvalidUser")
                        : (object)new[] { new XElement(Ns + "Challenge", Guid.NewGuid().ToString("N")), new XElement(Ns + "Status", "OK") };
                    break;
                case "/AuthenticationService_v1_0.asmx Authenticate":
                case "/AuthenticationService_v1_0.asmx AuthenticateEnhanced":
                    string newToken = null;
                    if (!string.IsNullOrEmpty(arg("digest")))
                        _tokens.Add(newToken = Guid.NewGuid().ToString("N"));
                    outHeader = new XElement(Ns + "AuthenticationHeader",
                        new XElement(Ns + "ClientId", arg("clientId")), new XElement(Ns + "AuthenticationToken", newToken));
                    if (method == "Authenticate")
                        result = newToken != null;
                    else
                        result = new XElement(Ns + "Status", newToken != null ? "OK" : "InvalidPassword");
                    break;
                case "/AuthenticationService_v1_0.asmx IsAuthenticated":
                    result = token != null && _tokens.Contains(token);
                    break;
                case "/AuthenticatedSyncService_v1_0.asmx SyncByEMail":
                    if (token == null || !_tokens.Contains(token))
                        throw new Fault("Not authenticated");
                    result = SyncByEMail(arg("username"), call);
                    break;
                case "/ErrorService_v1_0.asmx SubmitLogFile":
                    var unzipped = new MemoryStream();
                    using (var gzip = new GZipStream(new MemoryStream(Convert.FromBase64String(arg("gzipCompressedData"))), CompressionMode.Decompress))
                        gzip.CopyTo(unzipped);
                    Keep(arg("userName"), arg("fileName"), unzipped.ToArray());
                    result = true;
                    break;
                case "/ErrorService_v1_0.asmx SubmitException":
                    Keep(arg("userName"), arg("fileName"), Convert.FromBase64String(arg("exception")));
                    result = true;
                    break;
                case "/ErrorService_v1_0.asmx SubmitExceptionWithAttachment":
                    Keep(arg("username"), "exception", Convert.FromBase64String(arg("exceptionData")));
                    Keep(arg("username"), "attachment", Convert.FromBase64String(arg("attachmentData") ?? ""));
                    result = true;
                    break;
                default:
                    throw new Fault("No operation " + method + " at " + request.Url.AbsolutePath);
            }
            return new object[] { outHeader == null ? null : new XElement(Soap + "Header", outHeader),
                new XElement(Soap + "Body", new XElement(Ns + (method + "Response"), new XElement(Ns + (method + "Result"), result))) };
        }

        /// <summary>
        /// Records the items the user played through or removed, and answers with the catalogue's
        /// feeds and items less all those the user has experienced so far.
        /// </summary>
        object SyncByEMail(string user, XElement call)
        {
            HashSet<Guid> experienced;
            if (!_experienced.TryGetValue(user, out experienced))
                _experienced[user] = experienced = new HashSet<Guid>();
            foreach (XElement item in call.Descendants(Ns + "PlaylistItem"))
                if (((int?)item.Element(Ns + "CompletePlayCount") ?? 0) > 0 || (bool?)item.Element(Ns + "UserRemoved") == true)
                    experienced.Add((Guid)item.Element(Ns + "FeedItemId"));

            var feeds = new XElement(Ns + "Feeds");
            var items = new XElement(Ns + "Items");
            foreach (XElement feed in XDocument.Load(Path.Combine(_catalogueDir, "catalogue.xml")).Root.Elements("feed"))
            {
                var left = feed.Elements("item").Where(i => !experienced.Contains((Guid)i.Attribute("id"))).ToList();
                if (left.Count == 0)
                    continue;
                feeds.Add(new XElement(Ns + "PlaylistFeed",
                    new XElement(Ns + "Id", (string)feed.Attribute("id")),
                    new XElement(Ns + "Title", (string)feed.Attribute("title"))));
                foreach (XElement item in left)
                    items.Add(new XElement(Ns + "PlaylistItem",
                        new XElement(Ns + "Id", (string)item.Attribute("id")),
                        new XElement(Ns + "FeedItemId", (string)item.Attribute("id")),
                        new XElement(Ns + "FeedId", (string)feed.Attribute("id")),
                        new XElement(Ns + "SubscriptionId", (string)feed.Attribute("subscription")),
                        new XElement(Ns + "Title", (string)item.Attribute("title")),
                        new XElement(Ns + "Genre", (string)item.Attribute("genre")),
                        new XElement(Ns + "Url", _baseUrl + "media/" + (string)item.Attribute("file")),
                        new XElement(Ns + "Extension", Path.GetExtension((string)item.Attribute("file")))));
            }
            return new[] { feeds, items };
        }

        void Keep(string user, string fileName, byte[] data)
        {
            string name = string.Format("{0:yyyyMMdd-HHmmss}-{1}-{2}-{3}", DateTime.Now, ++_received, user,
                fileName.Split('\\', '/').Last());
            File.WriteAllBytes(Path.Combine(_dataDir, name), data);
        }

        static void Answer(HttpListenerResponse response, int status, object content)
        {
            var envelope = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap), content);
            byte[] data = new UTF8Encoding(false).GetBytes(envelope.ToString(SaveOptions.DisableFormatting));
            response.StatusCode = status;
            response.ContentType = "text/xml; charset=utf-8";
            response.ContentLength64 = data.Length;
            response.OutputStream.Write(data, 0, data.Length);
        }
    }
}
