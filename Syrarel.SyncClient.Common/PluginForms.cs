using System.Drawing;
using System.Windows.Forms;

namespace Syrarel.SyncClient.Common
{
    /// <summary>
    /// A plug-in's page in the host's options window. The host calls LoadProperties when the
    /// window opens and SaveProperties on OK; a false result keeps the window open.
    /// </summary>
    public abstract class PluginPropertyPage : UserControl
    {
        private bool _isEnabled;

        public abstract string PluginName { get; }

        public virtual bool IsEnabled
        {
            get { return _isEnabled; }
            set { _isEnabled = value; }
        }

        public abstract bool SaveProperties();

        public abstract void LoadProperties();

        /// <summary>
        /// Asks the host for the plug-in's help through HelpRequested, which goes up to the parent
        /// window when the page has no handler.
        /// </summary>
        protected void OnDisplayHelp()
        {
            OnHelpRequested(new HelpEventArgs(MousePosition));
        }
    }

    /// <summary>
    /// Tells the user that the first sync has put the media into the media manager.
    /// </summary>
    public class FirstSyncComplete : Form
    {
        public FirstSyncComplete()
        {
            Button okButton = new Button();
            okButton.Text = "OK";
            okButton.DialogResult = DialogResult.OK;
            okButton.Location = new Point(200, 70);
            Label message = new Label();
            message.Text = "Your first sync is complete. Your Syrarel media is now in your media manager.";
            message.Location = new Point(12, 12);
            message.Size = new Size(270, 50);
            Controls.Add(message);
            Controls.Add(okButton);
            AcceptButton = okButton;
            Text = "Syrarel SyncClient";
            ClientSize = new Size(290, 105);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
        }
    }
}
