/*
 * Wraps the authenticated sync SOAP proxy behind ISyncService. The constructor fixes the proxy's
 * address and its shared cookie store. SyncByEmail attaches the caller's token and client id
 * before sending the played playlist and returning the playlist the server sends back.
 */
using System.Net;
using System.Web.Services;
using Syrarel.SyncClient.Common.SyncService;
using Syrarel.SyncClient.Common.Properties;

namespace Syrarel.SyncClient.Common.Services
{
    public class SyncServiceConnector : Service, ISyncService, IService
    {
        /// <summary>
        /// Service that runs the "Sync By Email" algorithm
        /// </summary>
        AuthenticatedSyncService_v1_0 _syncService;

        public SyncServiceConnector(string webserviceUrl, string servicePath) : base(webserviceUrl, servicePath)
        {
            _syncService = new AuthenticatedSyncService_v1_0();
            _syncService.CookieContainer = SessionManager.CookieContainer;
            _syncService.Url = _webserviceUrl + _servicePath;
        }

        #region ISyncService Members

        public Playlist SyncByEmail(string username, Playlist experiencedPlaylist, 
                                    string token, string clientId)
        {
            // A new header object is built on every call, so the request carries exactly this
            // call's token and client id and nothing left from an earlier call.
            _syncService.AuthenticationHeaderValue = new AuthenticationHeader();
            _syncService.AuthenticationHeaderValue.AuthenticationToken = token;
            _syncService.AuthenticationHeaderValue.ClientId = clientId;
            return _syncService.SyncByEMail(username, experiencedPlaylist);
        }

        #endregion
    }

    class SessionManager
    {
        /// <summary>
        /// One static, readonly container is shared by every proxy built in this process, so
        /// session cookies persist across connectors and calls.
        /// </summary>
        public static readonly CookieContainer CookieContainer = new CookieContainer();
    }
}
