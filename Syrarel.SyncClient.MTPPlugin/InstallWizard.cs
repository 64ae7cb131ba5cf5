/*
 * A fixed-size modal dialog that explains USB player integration and offers a help checkbox,
 * ticked by default. OK and Cancel close it with their result, so the caller reads the result of
 * ShowDialog and then reads DisplayHelp.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Syrarel.SyncClient.MTPPlugin
{
    /// <summary>
    /// Shown when USB player integration is switched on. OK accepts it; DisplayHelp tells whether
    /// the user asked to see the help afterwards.
    /// </summary>
    public class InstallWizard : Form
    {
        private readonly CheckBox _displayHelp = new CheckBox();

        public InstallWizard()
        {
            Text = "USB Player Integration";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ClientSize = new Size(340, 130);
            var info = new Label();
            info.Location = new Point(12, 12);
            info.Size = new Size(316, 50);
            info.Text = "Your podcasts will be transferred to your USB player whenever it is connected, and organized into playlists.";
            _displayHelp.Location = new Point(12, 65);
            _displayHelp.Size = new Size(316, 20);
            _displayHelp.Text = "Show me how to use my USB player with Syrarel";
            _displayHelp.Checked = true;
            var okButton = new Button();
            okButton.Text = "OK";
            // Setting DialogResult on the button makes a click close the modal form with that
            // result, so the button needs no click handler.
            okButton.DialogResult = DialogResult.OK;
            okButton.Location = new Point(172, 95);
            var cancelButton = new Button();
            cancelButton.Text = "Cancel";
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.Location = new Point(253, 95);
            Controls.AddRange(new Control[] { info, _displayHelp, okButton, cancelButton });
            // These two settings map the Enter key to OK and the Escape key to Cancel.
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }

        public bool DisplayHelp
        {
            // This reads the checkbox directly, so it reports whatever state the box was in when
            // the dialog closed.
            get { return _displayHelp.Checked; }
        }
    }
}
