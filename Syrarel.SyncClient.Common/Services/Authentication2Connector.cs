/*
 * Talks to the authentication service through one SOAP proxy whose URL is rebuilt at construction
 * from the base URL, service path and SSL flag. GetChallenge and Authenticate return status
 * objects instead of throwing WebException. Authenticate keeps the token the service returns in
 * its header and exposes it through Token, and IsAuthenticated checks a given client id and token.
 * The proxy stores its cookies in SessionManager.CookieContainer, and exceptions other than
 * WebException reach the caller.
 */
using System;
using log4net;
using Syrarel.SyncClient.Common.AuthenticationService;
using System.Net;

namespace Syrarel.SyncClient.Common.Services
{
    /// <summary>
    /// Uses the enhanced service calls and turns WebExceptions into statuses: NetworkError for
    /// connect, closed or timeout failures, ServerError for everything else.
    /// </summary>
    public class Authentication2Connector : Service, IAuthenticationService
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(Authentication2Connector));
        private readonly AuthenticationService_v1_0 _authService;
        /// <summary>
        /// Read only while the proxy is built, so setting UseSsl after construction leaves the
        /// proxy URL unchanged.
        /// </summary>
        private bool _useSsl;
        /// <summary>
        /// Null until Authenticate completes; a call that ends in WebException keeps the earlier
        /// value.
        /// </summary>
        private string _token;

        public bool UseSsl
        {
            get { return _useSsl; }
            set { _useSsl = value; }
        }

        public Authentication2Connector(string webserviceUrl, string servicePath, bool useSSL)
            : base(webserviceUrl, servicePath)
        {
            // Must be set before GetAuthenticationService, which reads UseSsl to choose the
            // scheme.
            _useSsl = useSSL;
            _authService = GetAuthenticationService();
            _authService.CookieContainer = SessionManager.CookieContainer;
        }

        #region IAuthenticationService Members

        public string Token
        {
            get { return _token; }
        }

        public ChallengeResponse GetChallenge(string username, string clientToken)
        {
            try
            {
                return _authService.GetChallengeEnhanced(username, clientToken);
            }
            catch (WebException e)
            {
                var challengeResponse = new ChallengeResponse();
                // Only these three statuses count as network failures; any other, such as
                // ProtocolError, is reported as a server error, and Challenge stays null.
                if (e.Status == WebExceptionStatus.ConnectFailure
                    || e.Status == WebExceptionStatus.ConnectionClosed
                    || e.Status == WebExceptionStatus.Timeout)
                {
                    _log.Error("Authenticate connection error with status of: " + e.Status, e);
                    challengeResponse.Status = ChallengeResponseStatus.NetworkError;
                }
                else
                {
                    _log.Error("Authenticate error with status of: " + e.Status, e);
                    challengeResponse.Status = ChallengeResponseStatus.ServerError;
                }
                return challengeResponse;
            }
        }

        public AuthenticateResponse Authenticate(string clientId, string digest)
        {
            try
            {
                // The header is InOut, so the response header replaces AuthenticationHeaderValue,
                // which the next line reads.
                var authenticateResponse = _authService.AuthenticateEnhanced(clientId, digest);
                // The token is taken from the header whatever status the service returned.
                _token = _authService.AuthenticationHeaderValue.AuthenticationToken;
                return authenticateResponse;
            }
            catch (WebException e)
            {
                var authenticateResponse = new AuthenticateResponse();
                if (e.Status == WebExceptionStatus.ConnectFailure
                    || e.Status == WebExceptionStatus.ConnectionClosed
                    || e.Status == WebExceptionStatus.Timeout)
                {
                    _log.Error("Authenticate connection error with status of: " + e.Status, e);
                    authenticateResponse.Status = AuthenticateResponseStatus.NetworkError;
                }
                else
                {
                    _log.Error("Authenticate error with status of: " + e.Status, e);
                    authenticateResponse.Status = AuthenticateResponseStatus.ServerError;
                }
                return authenticateResponse;
            }
        }

        public bool IsAuthenticated(string clientId, string token, bool renewToken)
        {
            try
            {
                // The header stays on the proxy, so later calls that carry it, such as
                // Authenticate, also send this client id and token.
                _authService.AuthenticationHeaderValue = new AuthenticationHeader
                                                            {
                                                                ClientId = clientId,
                                                                AuthenticationToken = token
                                                            };
                return _authService.IsAuthenticated(renewToken);
            }
            catch (WebException e)
            {
                // A network failure returns false, just like a rejected token.
                _log.Error("IsAuthenticated error, forcing to reauthenticate", e);
                return false;
            }
        }

        #endregion

        /// <summary>
        /// Same URL rules as AuthenticationConnector, where an explicit 8080 port becomes 8443 when
        /// SSL is on.
        /// </summary>
        private AuthenticationService_v1_0 GetAuthenticationService()
        {
            var authService = new AuthenticationService_v1_0();
            authService.CookieContainer = SessionManager.CookieContainer;
            var wsUrl = this._webserviceUrl + this._servicePath;
            var uri = new Uri(wsUrl);
            var url = "";
            // The scheme comes from UseSsl alone; an https base URL with SSL off is rewritten to
            // http.
            if (UseSsl)
            {
                url = "https://";
            }
            else
            {
                url = "http://";
            }
            url += uri.Host;
            if (!uri.IsDefaultPort)
            {
                if (uri.Port == 8080 && UseSsl)
                {
                    url += ":8443";
                }
                else
                {
                    url += ":" + uri.Port;
                }
            }
            // PathAndQuery keeps the query string but drops any fragment and user info.
            url += uri.PathAndQuery;

            authService.Url = url;
            return authService;
        }
    }
}
