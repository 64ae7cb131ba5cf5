/*
 * Describes the MTP plugin to its host: fixed names, a config location and enabled state taken
 * from the shared config, a one-time help flag, and access to resources embedded under one name
 * prefix.
 */
using System;
using System.IO;
using System.Reflection;
using log4net;
using Syrarel.SyncClient.Common;

namespace Syrarel.SyncClient.MTPPlugin
{
    /// <summary>
    /// Deriving from MarshalByRefObject means callers in another AppDomain reach this object
    /// through a proxy rather than a copy.
    /// </summary>
    public class MTPPluginDescriptor : MarshalByRefObject, IPluginDescriptor
    {
        /// <summary>
        /// Resource names get this prefix, so "Help.htm" is read as
        /// "Syrarel.SyncClient.MTPPlugin.Resources.Help.htm".
        /// </summary>
        private readonly string _resourcePrefix = "Syrarel.SyncClient.MTPPlugin.Resources.";

        #region IPlugin Members

        public string Name
        {
            get { return "USB Player Integration"; }
        }

        public string ShortName
        {
            get { return "MTP"; }
        }

        public string Description
        {
            get { return "Syrarel SyncClient MTP Plugin"; }
        }

        public string ConfigFilePath
        {
            get { return MTPPluginConfigManager.GetConfigFilePath(); }
        }

        public bool IsEnabled
        {
            get { return MTPPluginConfigManager.Instance.Config.IsEnabled; }
        }

        public bool ShowHelp(SyncModel model)
        {
            //return true if help should only be shown once
            if (MTPPluginConfigManager.Instance.Config.IsEnabled && MTPPluginConfigManager.Instance.Config.ShowHelp)
            {
                // The flag is cleared and saved to the config file before returning true, so help
                // is shown once across runs.
                MTPPluginConfigManager.Instance.Config.ShowHelp = false;
                MTPPluginConfigManager.Instance.Config.Save(MTPPluginConfigManager.GetConfigFilePath());
                return true;
            }

            return false;
        }

        public string CreateFileFromResource(string resourceName)
        {
            // GetTempFileName creates an empty file with a unique name. The resource is written
            // into it and the path is returned, leaving deletion to the caller.
            string targetPath = Path.GetTempFileName();

            using (Stream outStream = File.OpenWrite(targetPath))
            {
                using (Stream inStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(_resourcePrefix + resourceName))
                {
                    byte[] buffer = new byte[inStream.Length];
                    inStream.Read(buffer, 0, buffer.Length);
                    outStream.Write(buffer, 0, buffer.Length);
                }
            }

            return targetPath;
        }

        public object GetObjectFromResource(string resourceName, Type type)
        {
            return XmlObjectFetcher.GetObjectFromResource(Assembly.GetExecutingAssembly(), 
                _resourcePrefix + resourceName, type);
        }


        #endregion
    }
}
