/*
 * Static holder for a single PluginScopeBuilder. Registering replaces any earlier builder, and
 * GetPluginScope asks the current builder for a scope on every call.
 */
using System;

namespace Syrarel.SyncClient.Common.Factory
{
    public class PluginScopeFactory
    {
        private static PluginScopeBuilder _builder;

        public static IPluginScope GetPluginScope()
        {
            // Throws until RegisterBuilder is called, and throws again after UnregisterBuilder.
            if (_builder == null)
                throw new ApplicationException( "No PluginScopeBuilder registered with PluginScopeFactory" );

            return _builder.Build();
        }

        public static void RegisterBuilder(PluginScopeBuilder builder)
        {
            _builder = builder;
        }

        public static void UnregisterBuilder()
        {
            _builder = null;
        }
    }
}
