/*
 * Declares a single call that sends an experienced playlist and returns a playlist.
 */
namespace Syrarel.SyncClient.Common.Services
{
	using P = Syrarel.SyncClient.Common.SyncService;

	public interface ISyncService : IService
	{
		P.Playlist SyncByEmail(string username, P.Playlist experiencedPlaylist, string tokenId, string clientId);
	}
}
