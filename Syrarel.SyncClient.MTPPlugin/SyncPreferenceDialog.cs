using System.Drawing;
using System.Windows.Forms;

namespace Syrarel.SyncClient.MTPPlugin
{
    /// <summary>
    /// Asks whether a newly connected player should be synced. On close the answer is stored as
    /// the player's known profile (Sync on OK, DoNotSync otherwise) and the config is saved.
    /// </summary>
    public class SyncPreferenceDialog : Form
    {
        private readonly KnownMTPDeviceProfile _profile = new KnownMTPDeviceProfile();

        public SyncPreferenceDialog(MTPConnector.MTPConnector connector, string deviceID)
        {
            // The monitor's connector has only enumerated the ids, so the names are read here.
            connector.GetConnectedDevices();
            _profile.DeviceID = deviceID;
            _profile.FriendlyName = connector.Devices[deviceID].FriendlyName;

            Text = "Syrarel SyncClient";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(340, 110);
            var question = new Label();
            question.Location = new Point(12, 12);
            question.Size = new Size(316, 50);
            question.Text = "A new USB player was connected: " + _profile.FriendlyName +
                "\r\nDo you want your podcasts transferred to it whenever it is connected?";
            var syncButton = new Button();
            syncButton.Text = "&Sync";
            syncButton.DialogResult = DialogResult.OK;
            syncButton.Location = new Point(172, 75);
            var doNotSyncButton = new Button();
            doNotSyncButton.Text = "&Don't Sync";
            doNotSyncButton.DialogResult = DialogResult.Cancel;
            doNotSyncButton.Location = new Point(253, 75);
            Controls.AddRange(new Control[] { question, syncButton, doNotSyncButton });
            AcceptButton = syncButton;
            CancelButton = doNotSyncButton;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            _profile.SyncPreference = DialogResult == DialogResult.OK ? KnownMTPDeviceSyncPreference.Sync : KnownMTPDeviceSyncPreference.DoNotSync;
            MTPPluginConfigManager.Instance.Config.KnownDevices[_profile.DeviceID] = _profile;
            MTPPluginConfigManager.Instance.SaveConfig();
            base.OnFormClosed(e);
        }
    }
}
