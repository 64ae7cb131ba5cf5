/*
 * Abstract builder whose Build method produces an IPluginScope.
 */
namespace Syrarel.SyncClient.Common.Factory
{
    public abstract class PluginScopeBuilder
    {
        public abstract IPluginScope Build();
    }
}
