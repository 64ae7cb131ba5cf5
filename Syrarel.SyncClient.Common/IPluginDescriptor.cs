/*
 * Describes a plugin through its names, description, config path and enabled flag. It also offers
 * help display and helpers that turn named resources into objects or files.
 */
using System;

namespace Syrarel.SyncClient.Common
{
    public interface IPluginDescriptor
    {
        string Name { get; }
        string ShortName { get; }
        string Description { get; }
        string ConfigFilePath { get; }
        bool IsEnabled { get; }

        bool ShowHelp( SyncModel model );
        object GetObjectFromResource(string resourceName, Type type);
        string CreateFileFromResource(string resourceName);
    }
}
