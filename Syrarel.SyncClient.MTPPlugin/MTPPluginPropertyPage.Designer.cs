using System;

namespace Syrarel.SyncClient.MTPPlugin
{
    partial class MTPPluginPropertyPage
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.integrateWithMTP = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.deviceList = new System.Windows.Forms.ListView();
            this.deviceCol = new System.Windows.Forms.ColumnHeader();
            this.syncDateCol = new System.Windows.Forms.ColumnHeader();
            this.syncCol = new System.Windows.Forms.ColumnHeader();
            this.onCol = new System.Windows.Forms.ColumnHeader();
            this.removeButton = new System.Windows.Forms.Button();
            this.refreshDevices = new System.Windows.Forms.LinkLabel();
            this.SuspendLayout();
            // 
            // integrateWithMTP
            // 
            this.integrateWithMTP.AutoSize = true;
            this.integrateWithMTP.Location = new System.Drawing.Point(16, 12);
            this.integrateWithMTP.Name = "integrateWithMTP";
            this.integrateWithMTP.Size = new System.Drawing.Size(242, 17);
            this.integrateWithMTP.TabIndex = 8;
            this.integrateWithMTP.Text = "Integrate with your USB Player (MTP devices)";
            this.integrateWithMTP.UseVisualStyleBackColor = true;
            this.integrateWithMTP.CheckedChanged += new System.EventHandler(this.integrateWithMTP_CheckedChanged);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(13, 35);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(308, 65);
            this.label1.TabIndex = 9;
            this.label1.Text = "Your podcasts will be downloaded and transferred to your player (whenever it is c" +
                "onnected) and organized into Playlists.";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(13, 100);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(115, 13);
            this.label2.TabIndex = 11;
            this.label2.Text = "Your Syncing Devices:";
            // 
            // deviceList
            // 
            this.deviceList.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.deviceList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.deviceCol,
            this.syncDateCol,
            this.syncCol,
            this.onCol});
            this.deviceList.Location = new System.Drawing.Point(16, 119);
            this.deviceList.Name = "deviceList";
            this.deviceList.Size = new System.Drawing.Size(305, 162);
            this.deviceList.TabIndex = 12;
            this.deviceList.UseCompatibleStateImageBehavior = false;
            this.deviceList.View = System.Windows.Forms.View.Details;
            this.deviceList.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.deviceList_ItemSelectionChanged);
            // 
            // deviceCol
            // 
            this.deviceCol.Text = "Device Name";
            this.deviceCol.Width = 139;
            // 
            // syncDateCol
            // 
            this.syncDateCol.Text = "Last Sync";
            this.syncDateCol.Width = 70;
            // 
            // syncCol
            // 
            this.syncCol.Text = "Sync";
            this.syncCol.Width = 50;
            // 
            // onCol
            // 
            this.onCol.Tag = "";
            this.onCol.Text = "On";
            this.onCol.Width = 32;
            // 
            // removeButton
            // 
            this.removeButton.Enabled = false;
            this.removeButton.Location = new System.Drawing.Point(16, 287);
            this.removeButton.Name = "removeButton";
            this.removeButton.Size = new System.Drawing.Size(85, 23);
            this.removeButton.TabIndex = 13;
            this.removeButton.Text = "&Remove";
            this.removeButton.UseVisualStyleBackColor = true;
            this.removeButton.Click += new System.EventHandler(this.removeButton_Click);
            // 
            // refreshDevices
            // 
            this.refreshDevices.AutoSize = true;
            this.refreshDevices.Location = new System.Drawing.Point(277, 100);
            this.refreshDevices.Name = "refreshDevices";
            this.refreshDevices.Size = new System.Drawing.Size(44, 13);
            this.refreshDevices.TabIndex = 14;
            this.refreshDevices.TabStop = true;
            this.refreshDevices.Text = "Refresh";
            this.refreshDevices.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.refreshDevices.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.refreshDevices_LinkClicked);
            // 
            // MTPPluginPropertyPage
            // 
            this.Controls.Add(this.refreshDevices);
            this.Controls.Add(this.removeButton);
            this.Controls.Add(this.deviceList);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.integrateWithMTP);
            this.Name = "MTPPluginPropertyPage";
            this.Size = new System.Drawing.Size(340, 326);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.CheckBox integrateWithMTP;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ListView deviceList;
        private System.Windows.Forms.ColumnHeader deviceCol;
        private System.Windows.Forms.ColumnHeader syncDateCol;
        private System.Windows.Forms.Button removeButton;
        private System.Windows.Forms.ColumnHeader syncCol;
        private System.Windows.Forms.ColumnHeader onCol;
        private System.Windows.Forms.LinkLabel refreshDevices;
    }
}
