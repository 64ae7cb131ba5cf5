/*
 * Has no state or behaviour beyond an empty public constructor.
 */
namespace Syrarel.SyncClient.Common
{
    public class SyncLibraryManager
    {
        public SyncLibraryManager()
        {
        }
    }
}
