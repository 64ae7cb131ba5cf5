/*
 * Declares the authentication calls: check a token, get a challenge for a user, submit a digest,
 * and read the token.
 */
namespace Syrarel.SyncClient.Common.Services
{
    using MT = Syrarel.SyncClient.Common.AuthenticationService;

    public interface IAuthenticationService : IService
    {
        bool IsAuthenticated(string clientId, string token, bool renewToken);
        MT.ChallengeResponse GetChallenge(string username, string clientToken);
        MT.AuthenticateResponse Authenticate(string clientId, string digest);
        string Token { get; }
    }
}
