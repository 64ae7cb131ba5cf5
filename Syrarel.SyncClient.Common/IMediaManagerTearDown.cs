/*
 * Worker contract with a parameterless Initialize and a TearDown method.
 */
namespace Syrarel.SyncClient.Common
{
    public interface IMediaManagerTearDown : IPluginWorker
    {
        void Initialize();
        void TearDown();
    }
}
