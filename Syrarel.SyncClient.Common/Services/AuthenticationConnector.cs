/*
 * Wraps a generated authentication web-service proxy behind IAuthenticationService, sharing the
 * session cookie container. The constructor stores the SSL flag before it builds the proxy,
 * because the proxy URL is derived from that flag. GetChallenge and Authenticate turn raw service
 * results into response objects. A successful Authenticate copies the token from the service's
 * header into Token. IsAuthenticated sends the given client id and token as that header before it
 * asks the service.
 */
using System;
using log4net;
using Syrarel.SyncClient.Common.AuthenticationService;
using System.Net;

namespace Syrarel.SyncClient.Common.Services
{
	public class AuthenticationConnector : Service, IAuthenticationService
	{
		private static readonly ILog _log = LogManager.GetLogger(typeof (AuthenticationConnector));
		private readonly AuthenticationService_v1_0 authService;
		private bool _useSsl;
		private string _token;

		public bool UseSsl
		{
			get { return _useSsl; }
			set { _useSsl = value; }
		}

		public AuthenticationConnector(string webserviceUrl, string servicePath, bool useSSL) : base(webserviceUrl, servicePath)
		{
			// This must come before GetAuthenticationService, which reads UseSsl to choose scheme
			// and port. Changing UseSsl later does not change the URL already assigned.
			_useSsl = useSSL;
			authService = GetAuthenticationService();
			authService.CookieContainer = SessionManager.CookieContainer;
		}

		#region IAuthenticationService Members

		public string Token
		{
			get { return _token; }
		}

		public ChallengeResponse GetChallenge(string username, string clientToken)
		{
			var response = new ChallengeResponse();
			// Status is set to OK whenever this call returns. Exceptions from the service are not
			// caught here.
			var challenge = authService.GetChallenge(username, clientToken);
			response.Challenge = challenge;
			response.Status = ChallengeResponseStatus.OK;
			return response;
		}

		public AuthenticateResponse Authenticate(string clientId, string digest)
		{
			var response = new AuthenticateResponse();
			var result = authService.Authenticate(clientId, digest);
			// On failure, _token keeps whatever value it held before.
			if (result)
				_token = authService.AuthenticationHeaderValue.AuthenticationToken;

			response.Status = result ? AuthenticateResponseStatus.OK : AuthenticateResponseStatus.AuthenticationError;
			return response;
		}

		public bool IsAuthenticated(string clientId, string token, bool renewToken)
		{
			// The header is replaced on each call, so the service checks the token passed in, not
			// the stored Token.
			authService.AuthenticationHeaderValue = new AuthenticationHeader {ClientId = clientId, AuthenticationToken = token};
			return authService.IsAuthenticated(renewToken);
		}

		#endregion

		private AuthenticationService_v1_0 GetAuthenticationService()
		{
			var authService = new AuthenticationService_v1_0();
			authService.CookieContainer = SessionManager.CookieContainer;
			// The host, port and path are taken from the configured URL, but the scheme comes from
			// UseSsl.
			var wsUrl = this._webserviceUrl + this._servicePath;
			var uri = new Uri(wsUrl);
			var url = "";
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
			url += uri.PathAndQuery;

			authService.Url = url;
			return authService;
		}
	}
}
