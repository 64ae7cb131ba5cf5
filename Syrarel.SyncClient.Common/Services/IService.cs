namespace Syrarel.SyncClient.Common.Services
{
    /// <summary>
    /// Marks the service interfaces and their connectors.
    /// </summary>
    public interface IService
    {
    }
}
