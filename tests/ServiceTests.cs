/*
 * Tests the client's authentication, sync and error-report connectors against a local test server.
 * Each test gets a new server on a loopback port and its own temp folder for what the error
 * service saves. The constructor starts the server and Dispose stops it and deletes that folder.
 * The tests sign in first wherever a token is needed: sync calls pass the token taken from the
 * authentication connector.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Web.Services.Protocols;
using Syrarel.SyncClient.Common;
using Syrarel.SyncClient.Common.AuthenticationService;
using Syrarel.SyncClient.Common.Services;
using Syrarel.SyncClient.Common.SyncService;
using Xunit;

namespace Syrarel.SyncClient.Tests
{
    /// <summary>
    /// The service connectors against the Syrarel web services stand-in, started per test on a free
    /// loopback port with a temp folder for what the error service receives.
    /// </summary>
    public class ServiceTests : IDisposable
    {
        /// <summary>
        /// The authentication tests and SignIn all use this service path for both connector kinds.
        /// </summary>
        private const string AuthPath = "/AuthenticationService_v1_0.asmx";
        /// <summary>
        /// A new GUID per test instance keeps the file checks in the error-service test from
        /// matching files left by other tests.
        /// </summary>
        private readonly string _received = Path.Combine(Path.GetTempPath(), "servicetests-" + Guid.NewGuid());
        private readonly string _baseUrl;
        /// <summary>
        /// The server writes what the error service receives into _received, which is the folder
        /// the error-service test searches.
        /// </summary>
        private readonly SyrarelServices.Server _server;

        public ServiceTests()
        {
            // The port comes from FreePort, so the server listens on a port that was free a moment
            // earlier rather than a fixed one.
            int port = FreePort();
            _baseUrl = "http://127.0.0.1:" + port;
            _server = new SyrarelServices.Server(port, _received);
            _server.Start();
        }

        public void Dispose()
        {
            _server.Stop();
            // The delete is recursive, so it also removes every file the server saved there.
            Directory.Delete(_received, true);
        }

        /// <summary>
        /// Port 0 asks the OS for any free loopback port. The listener is stopped at once, so the
        /// port is free again but nothing listens on it.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private string SignIn()
        {
            var auth = new Authentication2Connector(_baseUrl, AuthPath, false);
            // The answer to the challenge is the challenge text followed by ":digest". These tests
            // treat that as an answer the server accepts. The returned status is not checked here,
            // because the callers only need the token.
            auth.Authenticate("client-1", auth.GetChallenge("ann@example.com", "client-1").Challenge + ":digest");
            return auth.Token;
        }

        [Fact]
        public void EnhancedSignInTakesTheTokenFromTheResponseHeader()
        {
            var auth = new Authentication2Connector(_baseUrl, AuthPath, false);
            ChallengeResponse challenge = auth.GetChallenge("ann@example.com", "client-1");
            Assert.Equal(ChallengeResponseStatus.OK, challenge.Status);

            Assert.Equal(AuthenticateResponseStatus.OK, auth.Authenticate("client-1", challenge.Challenge + ":digest").Status);
            Assert.False(string.IsNullOrEmpty(auth.Token));
            // A token that was never issued is refused, so IsAuthenticated checks the token value
            // and not only the client id.
            Assert.True(auth.IsAuthenticated("client-1", auth.Token, false));
            Assert.False(auth.IsAuthenticated("client-1", Guid.NewGuid().ToString("N"), false));
            // With an empty user name the enhanced connector reports InvalidUser as a status. The
            // plain connector throws a SoapException for the same call.
            Assert.Equal(ChallengeResponseStatus.InvalidUser, auth.GetChallenge("", "client-1").Status);
        }

        [Fact]
        public void PlainSignInKeepsTheTokenOnlyOnSuccess()
        {
            var auth = new AuthenticationConnector(_baseUrl, AuthPath, false);
            ChallengeResponse challenge = auth.GetChallenge("ann@example.com", "client-1");
            Assert.Equal(ChallengeResponseStatus.OK, challenge.Status);

            // An empty answer fails, and Token stays null afterwards, so a failed attempt never
            // leaves a token set.
            Assert.Equal(AuthenticateResponseStatus.AuthenticationError, auth.Authenticate("client-1", "").Status);
            Assert.Null(auth.Token);
            Assert.Equal(AuthenticateResponseStatus.OK, auth.Authenticate("client-1", challenge.Challenge + ":digest").Status);
            Assert.True(auth.IsAuthenticated("client-1", auth.Token, true));
            Assert.ThrowsAny<SoapException>(() => auth.GetChallenge("", "client-1"));
        }

        [Fact]
        public void EnhancedSignInTurnsARefusedConnectionIntoNetworkError()
        {
            // Nothing listens on a port just handed out by FreePort, so the connection is refused.
            // Both calls report NetworkError instead of throwing.
            var auth = new Authentication2Connector("http://127.0.0.1:" + FreePort(), AuthPath, false);
            Assert.Equal(ChallengeResponseStatus.NetworkError, auth.GetChallenge("ann@example.com", "client-1").Status);
            Assert.Equal(AuthenticateResponseStatus.NetworkError, auth.Authenticate("client-1", "digest").Status);
        }

        [Fact]
        public void SyncByEmailLeavesOutWhatWasPlayedThrough()
        {
            string token = SignIn();
            var sync = new SyncServiceConnector(_baseUrl, "/AuthenticatedSyncService_v1_0.asmx");

            // An empty playlist asks the server for everything, and it returns 2 feeds with 4
            // items in all.
            Playlist first = sync.SyncByEmail("ann@example.com", new Playlist(), token, "client-1");
            Assert.Equal(2, first.Feeds.Length);
            Assert.Equal(4, first.Items.Length);
            PlaylistItem played = first.Items[0];
            // The item URL points back to the server and returns a non-empty download.
            Assert.NotEmpty(new WebClient().DownloadData(played.Url));

            played.CompletePlayCount = 1;
            // The played item goes back with CompletePlayCount 1. The next playlist is then the
            // first one without that item, with the other 3 in the same order.
            Playlist next = sync.SyncByEmail("ann@example.com", new Playlist { Items = new[] { played } }, token, "client-1");
            Assert.Equal(first.Items.Skip(1).Select(i => i.FeedItemId), next.Items.Select(i => i.FeedItemId));

            // A token the server never issued makes the sync call throw rather than return an
            // empty playlist.
            Assert.ThrowsAny<SoapException>(() => sync.SyncByEmail("ann@example.com", new Playlist(), "not-a-token", "client-1"));
        }

        [Fact]
        public void ErrorServiceReceivesLogFileAndExceptions()
        {
            var errors = new ErrorServiceConnector(_baseUrl, "/ErrorService_v1_0.asmx");
            byte[] log = Encoding.UTF8.GetBytes("2024-01-01 sync started\n");
            byte[] exception = Encoding.UTF8.GetBytes("System.Exception: sync failed");

            // The log is sent compressed, yet the file the server saves equals the uncompressed
            // bytes.
            Assert.True(errors.SubmitLogFile("ann@example.com", "client.log", new CompressUtility().CompressData(log), "1.0", false));
            Assert.True(errors.SubmitException("ann@example.com", "exception.txt", exception, "1.0"));
            // The overload with an attachment goes to SubmitExceptionWithAttachment.
            Assert.True(errors.SubmitException("ann@example.com", exception, log, "1.0"));

            // Single() fails unless exactly one saved file matches each pattern, so a repeated
            // submission would also fail the test.
            Assert.Equal(log, File.ReadAllBytes(Directory.GetFiles(_received, "*client.log").Single()));
            Assert.Equal(exception, File.ReadAllBytes(Directory.GetFiles(_received, "*exception.txt").Single()));
            Assert.Equal(exception, File.ReadAllBytes(Directory.GetFiles(_received, "*-exception").Single()));
            Assert.Equal(log, File.ReadAllBytes(Directory.GetFiles(_received, "*-attachment").Single()));
        }
    }
}
