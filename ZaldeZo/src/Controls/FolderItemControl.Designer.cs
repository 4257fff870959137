using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace ZaldeZo.Controls
{
	public partial class FolderItemControl
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.LinkLabel folderDeleteLink;
        private System.Windows.Forms.Label lblFullFolderName;
        private System.Windows.Forms.Label lblFolderName;
        private System.Windows.Forms.ToolTip tooltip;

		private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FolderItemControl));
			this.folderDeleteLink = new System.Windows.Forms.LinkLabel();
            this.lblFullFolderName = new System.Windows.Forms.Label();
            this.lblFolderName = new System.Windows.Forms.Label();
            this.tooltip = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // folderDeleteLink
            // 
            resources.ApplyResources(this.folderDeleteLink, "folderDeleteLink");
            this.folderDeleteLink.BackColor = System.Drawing.Color.White;
            this.folderDeleteLink.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(136)))), ((int)(((byte)(204)))));
            this.folderDeleteLink.Name = "folderDeleteLink";
            this.folderDeleteLink.TabStop = true;
            this.folderDeleteLink.VisitedLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(136)))), ((int)(((byte)(204)))));
            this.folderDeleteLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.folderDeleteLink_LinkClicked);
            this.folderDeleteLink.MouseEnter += new System.EventHandler(this.folderMouseHover);
            this.folderDeleteLink.MouseLeave += new System.EventHandler(this.folderMouseHover);
            // 
            // lblFullFolderName
            // 
            resources.ApplyResources(this.lblFullFolderName, "lblFullFolderName");
            this.lblFullFolderName.ForeColor = System.Drawing.Color.Gray;
            this.lblFullFolderName.Name = "lblFullFolderName";
            this.lblFullFolderName.MouseEnter += new System.EventHandler(this.folderMouseHover);
            this.lblFullFolderName.MouseLeave += new System.EventHandler(this.folderMouseHover);
            // 
            // lblFolderName
            // 
            resources.ApplyResources(this.lblFolderName, "lblFolderName");
            this.lblFolderName.Name = "lblFolderName";
            this.lblFolderName.MouseEnter += new System.EventHandler(this.folderMouseHover);
            this.lblFolderName.MouseLeave += new System.EventHandler(this.folderMouseHover);
            // 
            // tooltip
            // 
            this.tooltip.AutoPopDelay = 5000;
            this.tooltip.InitialDelay = 1000;
            this.tooltip.ReshowDelay = 100;
            // 
            // FolderItemControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.folderDeleteLink);
            this.Controls.Add(this.lblFullFolderName);
            this.Controls.Add(this.lblFolderName);
            resources.ApplyResources(this, "$this");
            this.Name = "FolderItemControl";
            this.MouseEnter += new System.EventHandler(this.folderMouseHover);
            this.MouseLeave += new System.EventHandler(this.folderMouseHover);
            this.MouseMove += (sender, e) => this.folderMouseHover(sender, e);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
