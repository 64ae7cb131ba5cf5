using System.Drawing;
using System.Windows.Forms;

namespace Syrarel.SyncClient.iTunesPlugin
{
    /// <summary>
    /// Asks once how the client may use iTunes: OK lets it use iTunes and launch it, No lets it use
    /// iTunes only when iTunes is already running, Cancel keeps it away from iTunes.
    /// </summary>
    public class iTunesFirstTimePermissionForm : Form
    {
        public iTunesFirstTimePermissionForm()
        {
            Text = "iTunes Integration";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ClientSize = new Size(380, 110);
            var info = new Label();
            info.Location = new Point(12, 12);
            info.Size = new Size(356, 50);
            info.Text = "Syrarel can put your podcasts into iTunes playlists. May it use iTunes, and launch iTunes when it is not running?";
            var okButton = new Button();
            okButton.Text = "Yes";
            okButton.DialogResult = DialogResult.OK;
            okButton.Location = new Point(12, 75);
            okButton.Size = new Size(80, 23);
            var noButton = new Button();
            noButton.Text = "Only when running";
            noButton.DialogResult = DialogResult.No;
            noButton.Location = new Point(98, 75);
            noButton.Size = new Size(184, 23);
            var cancelButton = new Button();
            cancelButton.Text = "Cancel";
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.Location = new Point(288, 75);
            cancelButton.Size = new Size(80, 23);
            Controls.AddRange(new Control[] { info, okButton, noButton, cancelButton });
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }
    }
}
