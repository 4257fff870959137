using System.Windows.Forms;
using System.Drawing;

namespace ZaldeZo.Controls
{
	public partial class FoldersListControl
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.LinkLabel folderAddLink;
        private System.Windows.Forms.Panel folderDisplayPanel;
        private System.Windows.Forms.Panel linkPanel;

		private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FoldersListControl));
            this.folderAddLink = new System.Windows.Forms.LinkLabel();
            this.folderDisplayPanel = new System.Windows.Forms.Panel();
            this.linkPanel = new System.Windows.Forms.Panel();
            this.linkPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // folderAddLink
            // 
            resources.ApplyResources(this.folderAddLink, "folderAddLink");
            this.folderAddLink.BackColor = System.Drawing.Color.White;
            this.folderAddLink.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(136)))), ((int)(((byte)(204)))));
            this.folderAddLink.Name = "folderAddLink";
            this.folderAddLink.TabStop = true;
            this.folderAddLink.VisitedLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(136)))), ((int)(((byte)(204)))));
            this.folderAddLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.folderAddLink_LinkClicked);
            // 
            // folderDisplayPanel
            // 
            resources.ApplyResources(this.folderDisplayPanel, "folderDisplayPanel");
            this.folderDisplayPanel.Name = "folderDisplayPanel";
            // 
            // linkPanel
            // 
            resources.ApplyResources(this.linkPanel, "linkPanel");
            this.linkPanel.Controls.Add(this.folderAddLink);
            this.linkPanel.Name = "linkPanel";
            // 
            // FoldersListControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.linkPanel);
            this.Controls.Add(this.folderDisplayPanel);
            this.Name = "FoldersListControl";
            this.linkPanel.ResumeLayout(false);
            this.linkPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
