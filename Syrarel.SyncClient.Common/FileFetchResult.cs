/*
 * Two-valued result of a file fetch: continue, or cancelled.
 */
namespace Syrarel.SyncClient.Common
{
    public enum FileFetchResult
	{
		Continue,
		Cancelled,
	}
}
