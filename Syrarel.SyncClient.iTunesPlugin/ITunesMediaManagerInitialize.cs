/*
 * Starts the iTunes side of a sync. InitializeMediaManager returns a MediaManagerInfo with
 * IsMediaManagerRunning set only when all of these hold: iTunes was already running, the plugin is
 * enabled, the COM interface initializes, and CheckVersion(1,8) passes. Initialize must be called
 * first to supply the handler fired when initialization begins. A COM setup failure or a failed
 * version check raises a PluginDependecyException, while a failure to minimize iTunes is only
 * logged. AskPermission shows a first-time permission dialog and stores the choice in the shared
 * config.
 */
using System;
using System.Windows.Forms;

using Syrarel.SyncClient.Common;
using log4net;

namespace Syrarel.SyncClient.iTunesPlugin
{
    [Serializable]
    public class ITunesMediaManagerInitialize : PluginWorker, IMediaManagerInitialize
    {
        private delegate void PermissionFormInvokeDelegate(iTunesFirstTimePermissionForm permissionForm);

        private static readonly ILog _log = LogManager.GetLogger(typeof(ITunesMediaManagerInitialize));

        private iTunesPluginConfig _config;

        private EventHandler<MediaManagerEventArgs> _mediaManagerInterfaceStarted;

        public ITunesMediaManagerInitialize()
        {
            _config = iTunesPluginConfigManager.Instance.Config;
        }

        private void AskPermission(iTunesFirstTimePermissionForm permissionForm)
        {
            // ShowDialog blocks until the dialog closes. OK turns on both startup and launch
            // permission. No keeps startup on but turns permission off. Cancel turns both off. Any
            // other result leaves the values unchanged, but the config is still saved.
            DialogResult res = permissionForm.ShowDialog();

            switch (res)
            {
                case DialogResult.OK:
                    _config.StartupITunes = true;
                    _config.LaunchITunesPermission = true;
                    break;
                case DialogResult.No:
                    _config.StartupITunes = true;
                    _config.LaunchITunesPermission = false;
                    break;
                case DialogResult.Cancel:
                    _config.StartupITunes = false;
                    _config.LaunchITunesPermission = false;
                    break;
            }

            iTunesPluginConfigManager.Instance.SaveConfig();
        }

        #region IMediaManagerInitialize Members

        public MediaManagerInfo InitializeMediaManager()
        {
            MediaManagerInfo info = new MediaManagerInfo();

            if (_log.IsInfoEnabled)
                _log.Info("iTunes InitializeMediaManager running in AppDomain:" + AppDomain.CurrentDomain.FriendlyName);

            // Sampled before the COM interface is touched. When iTunes is not running or the
            // plugin is disabled, a default info is returned and no event fires.
            bool iTunesWasRunning = iTunesAppManager.IsiTunesRunning();

            if (!iTunesWasRunning || (!_config.IsEnabled))
            {
                return info;
            }

            MediaManagerEventArgs initializeEventArgs = new MediaManagerEventArgs(
                iTunesAppManager.ITunesImageByteArray,
                "iTunes",
                "Initializing iTunes");

            // Raised before the COM setup, so listeners see the start even when the setup then
            // throws.
            EventManager.FireEvent(_mediaManagerInterfaceStarted, initializeEventArgs, this);

            bool is78Present = false;

            try
            {
                iTunesAppManager.Instance.Initialize();
                is78Present = iTunesAppManager.Instance.CheckVersion(1,8);
            }
            catch (Exception ex)
            {
                if (_log.IsErrorEnabled)
                    _log.Error("Could not init iTunes COM interface. Throwing PluginDendancyException.", ex);

                // Any exception from Initialize or CheckVersion is replaced by this one, and the
                // original exception appears only in the log.
                throw PluginDependecyException.BuildUnknownCOMFailureException(
                    "iTunes Plugin Failed to initialize.  iTunes COM interface not found.");
            }

            // Reached only when CheckVersion returned false without throwing.
            if (!is78Present)
            {
                if (_log.IsErrorEnabled)
                    _log.Error(
                        "iTunes COM interface version lower than required. Throwing PluginDendancyException.");
                throw PluginDependecyException.BuildWrongCOMVersionException(
                    "iTunes Plugin Failed to initialize.  The installed version of iTunes does not support the required library.");
            }

            if (!iTunesWasRunning)
            {
                if (_log.IsInfoEnabled)
                    _log.Info("iTunes Wasnt Running Before We Started.  Minimizing iTunes.");
                try
                {
                    iTunesAppManager.Instance.MinimizeITunes();
                }
                catch (Exception ex)
                {
                    if (_log.IsDebugEnabled)
                        _log.Debug("Exception trying to minimize iTunes", ex);
                }
            }

            info.IsMediaManagerRunning = true;
            // Resets the shared flag that IPodMediaDevicePostSync checks, so a device sync follows
            // only if the flag is set again before post-sync.
            iTunesAppManager.Instance.DeviceUpdateNeeded = false;

            return info;
        }

        /// <summary>
        /// Must run before InitializeMediaManager, so that the start event has a handler to fire.
        /// </summary>
        public void Initialize(EventHandler<MediaManagerEventArgs> mediaManagerInterfaceStarted)
        {
            _mediaManagerInterfaceStarted = mediaManagerInterfaceStarted;
        }

        #endregion
    }
}
