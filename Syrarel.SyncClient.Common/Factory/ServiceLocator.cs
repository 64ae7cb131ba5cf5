namespace Syrarel.SyncClient.Common.Factory
{
    /// <summary>
    /// Holds the one storage provider of the application domain.
    /// </summary>
    public class ServiceLocator
    {
        private static readonly IStorageProvider _storageProvider = new StorageProvider();

        public static IStorageProvider GetStorageProvider()
        {
            return _storageProvider;
        }
    }
}
