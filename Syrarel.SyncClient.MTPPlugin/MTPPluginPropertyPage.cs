/*
 * Shows the settings page for the USB player (MTP) plugin: a checkbox that turns the integration
 * on or off, and a list of the devices stored in the plugin configuration. LoadProperties and
 * SaveProperties each load the shared MTPPluginConfigManager config, work on it, and then set it
 * to null, so later steps must reload it before using it. Saving when integration has just been
 * switched on opens an install wizard before the enabled flag is stored. The device list shows
 * each known profile's last sync time, its sync preference and whether it is connected now, and
 * rows can be removed or refreshed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using log4net;
using Syrarel.Public;
using Syrarel.SyncClient.Common;
using Syrarel.SyncClient.MTPConnector;

namespace Syrarel.SyncClient.MTPPlugin
{
    public partial class MTPPluginPropertyPage : PluginPropertyPage
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(MTPPluginPropertyPage));

        public MTPPluginPropertyPage()
        {
            if (_log.IsInfoEnabled)
            {
                _log.Info(
                    "Creating instance of MTPPluginPropertyPage in AppDomain:" +
                    AppDomain.CurrentDomain.FriendlyName);
            }

            InitializeComponent();
        }

        public override string PluginName
        {
            get { return "USB Players"; }
        }

        public override bool IsEnabled
        {
            // The checkbox state is what SaveProperties reads as the page's enabled value.
            get { return integrateWithMTP.Checked; }
            set
            {
                // Setting Checked raises CheckedChanged only when the value actually changes.
                base.IsEnabled = value;
                integrateWithMTP.Checked = value;
                
                ToggleEnabled(value);
            }
        }

        public override bool SaveProperties()
        {
            bool success = true;

            bool isUsingTTS = false;
            bool isWizardRequired = false;
            
            MTPPluginConfigManager.Instance.LoadConfig();

            // The wizard is needed only when the stored config is disabled and the box is checked.
            // For example, stored false and checked gives the wizard; stored true and checked
            // saves directly.
            if (!MTPPluginConfigManager.Instance.Config.IsEnabled &&
                IsEnabled)
            {
                isWizardRequired = true;
            }

            //Only saved if we're not opening the wizard, wizard needs to save on its own.
            if (!isWizardRequired)
            {
                MTPPluginConfigManager.Instance.Config.IsEnabled = IsEnabled;
            }
            
            // This also runs when the wizard is pending; the stored IsEnabled flag then stays
            // unchanged until the wizard ends.
            MTPPluginConfigManager.Instance.SaveConfig();

            if (isUsingTTS)
            {
                EventManager.FireEvent(ToggleTracksShuffleHandler, this);
            }

            if (isWizardRequired)
            {
                InstallWizard wizard = new InstallWizard();
                wizard.StartPosition = FormStartPosition.CenterScreen;
                DialogResult result = wizard.ShowDialog();
                if (result == DialogResult.OK)
                {
                    // A wizard result of OK marks the runtime as installed and stores the enabled
                    // flag in one save.
                    MTPPluginConfigManager.Instance.Config.RuntimeInstalled = true;
                    MTPPluginConfigManager.Instance.Config.IsEnabled = IsEnabled;
                    MTPPluginConfigManager.Instance.SaveConfig();

                    if (wizard.DisplayHelp)
                    {
                        OnDisplayHelp();
                    }

                }
                else
                {
                    //Came back cancel, don't allow the integration...
                    integrateWithMTP.Checked = false;
                    MTPPluginConfigManager.Instance.Config.IsEnabled = false;
                    MTPPluginConfigManager.Instance.SaveConfig();
                    // Returning false tells the caller that the settings were not fully applied.
                    success = false;
                }
            }

            // release the plugin config instance from this property form
            MTPPluginConfigManager.Instance.Config = null;

            return success;
        }

        public override void LoadProperties()
        {
            MTPPluginConfigManager.Instance.LoadConfig();

            // This assignment goes through the setter, so the checkbox matches the stored value.
            IsEnabled = MTPPluginConfigManager.Instance.Config.IsEnabled;

            if (IsEnabled)
            {
                // When integration is off, the device list is not filled.
                LoadDevices();
            }


            // release the plugin config instance from this property form
            MTPPluginConfigManager.Instance.Config = null;
        }

        private void LoadDevices()
        {
            deviceList.Items.Clear();
            // This needs a loaded Config; both callers call LoadConfig just before this.
            SerializableDictionary<String, KnownMTPDeviceProfile> deviceProfiles = MTPPluginConfigManager.Instance.Config.KnownDevices;
            MTPConnector.MTPConnector connector = new MTPConnector.MTPConnector();
            // Connected device identifiers are compared with the KnownDevices keys to fill the On
            // column.
            String[] devices = connector.EnumerateConnectedDevices();
            
            foreach (String key in deviceProfiles.Keys)
            {
                KnownMTPDeviceProfile profile = deviceProfiles[key];
                ListViewItem item = new ListViewItem();
                item.Text = profile.FriendlyName;
                ListViewItem.ListViewSubItem subItem = new ListViewItem.ListViewSubItem();
                // DateTime.MinValue marks a profile that has no recorded sync time, which is shown
                // as "(unknown)".
                if (profile.LastSynced != DateTime.MinValue)
                {
                    subItem.Text = profile.LastSynced.ToString();
                }
                else
                {
                    subItem.Text = "(unknown)";
                }
                item.SubItems.Add(subItem);
                item.SubItems.Add(GetSyncPreferenceString(profile.SyncPreference));
                // A profile shows "Yes" only when its key exactly equals one of the connected
                // device strings.
                item.SubItems.Add(Array.Exists(devices, s => s == key) ? "Yes" : "No");
                // The dictionary key is kept in Tag so that removeButton_Click can find the
                // profile again.
                item.Tag = key;
                deviceList.Items.Add(item);
            }
        }

        /// <summary>
        /// Turns a sync preference into the short text for the Sync column. Values not listed here
        /// show as blank.
        /// </summary>
        private string GetSyncPreferenceString(KnownMTPDeviceSyncPreference knownMTPDeviceSyncPreference)
        {
            switch (knownMTPDeviceSyncPreference)
            {
                case KnownMTPDeviceSyncPreference.DoNotSync:
                    return "No";
                case KnownMTPDeviceSyncPreference.Sync:
                    return "Yes";
                case KnownMTPDeviceSyncPreference.Unknow:
                    return "?";
                default:
                    return "";
            }
        }

        private void ToggleEnabled(bool value)
        {
            
        }

        private void integrateWithMTP_CheckedChanged(object sender, EventArgs e)
        {
            ToggleEnabled(integrateWithMTP.Checked);
        }

        public event EventHandler ToggleTracksShuffleHandler;

        private void removeButton_Click(object sender, EventArgs e)
        {
            if (deviceList.SelectedItems.Count == 0)
                return;

            // Button2 makes Cancel the default, so pressing Enter does not remove the device.
            DialogResult result = MessageBox.Show(
                "Are you sure you want to remove this device?",
                "Syrarel SyncClient",
                MessageBoxButtons.OKCancel,
                MessageBoxIcon.Question,
                MessageBoxDefaultButton.Button2);
            if (result == DialogResult.OK)
            {
                string deviceKey = deviceList.SelectedItems[0].Tag as string;
                // The config is changed and saved, and the row is removed, only when the key is
                // still present.
                if (MTPPluginConfigManager.Instance.Config.KnownDevices.ContainsKey(deviceKey))
                {
                    MTPPluginConfigManager.Instance.Config.KnownDevices.Remove(deviceKey);
                    MTPPluginConfigManager.Instance.SaveConfig();
                    deviceList.Items.Remove(deviceList.SelectedItems[0]);
                }
            }
        }

        private void deviceList_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            // The Remove button is enabled only while an item is selected.
            if (e.IsSelected)
            {
                DeviceListItemSelected();
            }
            else
            {
                DeviceListItemUnselected();
            }
        }

        private void DeviceListItemUnselected()
        {
            removeButton.Enabled = false;
        }

        private void DeviceListItemSelected()
        {
            removeButton.Enabled = true;
        }

        private void refreshDevices_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The config is reloaded first so that LoadDevices reads the saved device profiles and
            // not a released Config.
            MTPPluginConfigManager.Instance.LoadConfig();
            LoadDevices();
        }
    }
}
