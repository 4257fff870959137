using System;
using System.Windows.Forms;
using System.IO;
using System.Collections.Generic;

namespace ZaldeZo.Controls
{
	/// <summary>
	/// FoldersListControl provides a list of folders that the user can browse,
	/// add, or remove
	/// </summary>
	public partial class FoldersListControl : UserControl
    {
        private EventHandler foldersDeletedEventHandler;
        private EventHandler foldersAddedEventHandler;
        private List<string> foldersList;

		/// <summary>
		/// Initializes a new instance of the <see cref="FoldersListControl"/> class.
		/// </summary>
		public FoldersListControl()
        {
            InitializeComponent();
        }

		/// <summary>
		/// The event raised when a folder is deleted.
		/// </summary>
		public event EventHandler FolderDeleted
        {
            add
            {
                foldersDeletedEventHandler += value;
            }
            remove
            {
                foldersDeletedEventHandler -= value;
            }
        }

		/// <summary>
		/// The event raised when a folder is added.
		/// </summary>
		public event EventHandler FolderAdded
        {
            add
            {
                foldersAddedEventHandler += value;
            }
            remove
            {
                foldersAddedEventHandler -= value;
            }
        }

		/// <summary>
		/// Gets or sets the list of folders to display
		/// </summary>
		public List<string> Folders
        {
            get
            {
                return foldersList;
            }
            set
            {
                // The list is kept by reference, so adds and deletes made here change the caller's
                // list too.
                foldersList = value;
                ResetFolders();
            }
        }

		/// <summary>
		/// resets the folders.
		/// </summary>
		private void ResetFolders()
        {
			// Clear the folders list
            this.folderDisplayPanel.Controls.Clear();
			// If there's no folders, don't do anything
            if (Folders == null)
            {
                return;
            }
			// Loop through all the folders for add them to the control
            foreach (string folder in Folders)
            {
                AddFolder(folder);
            }
        }

		/// <summary>
		/// Adds a folder to the control.
		/// </summary>
		/// <param name="folder">The folder.</param>
		private void AddFolder(string folder)
        {
			try
			{
				// Any failure building the item is swallowed, so a path that cannot be parsed
				// simply does not appear.
				DirectoryInfo directoryInfo = new DirectoryInfo(folder);
				// Craete the folder item control with this folder's info
				FolderItemControl folderInfoControl = new FolderItemControl();
				folderInfoControl.FolderName = directoryInfo.Name;
				// The full path is shown wrapped in parentheses.
				folderInfoControl.FolderFullName = "(" + directoryInfo.FullName + ")";
				// Set the height appropriately
				folderInfoControl.Height = 20;
				// Make it dock at the top
				folderInfoControl.Dock = DockStyle.Top;
				// Add an event link for deleting the control
				folderInfoControl.Delete += (sender, e) =>
				{
					var folderItem = sender as FolderItemControl;
					Folders.Remove(folder);
					// Docking to the top places each new item above earlier ones, so the list
					// shows the newest first.
					this.folderDisplayPanel.Controls.Remove(folderItem);
					if (foldersDeletedEventHandler != null)
					{
						foldersDeletedEventHandler(this, EventArgs.Empty);
					}
				};
				// Add the control to the display panel
				this.folderDisplayPanel.Controls.Add(folderInfoControl);
			}
			catch { }
		}

		/// <summary>
		/// Shows the add folder dialog when the add link is clicked.
		/// </summary>
		/// <param name="sender">The <see cref="System.Object"/> instance containing the event data.</param>
		/// <param name="e">The <see cref="LinkLabelLinkClickedEventArgs"/> instance containing the event data.</param>
		private void folderAddLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            this.ShowAddFolderDialog();
        }

		/// <summary>
		/// Shows the add folder dialog.
		/// </summary>
		public void ShowAddFolderDialog()
        {
            FolderBrowserDialog displayDialog = new FolderBrowserDialog();
            if (displayDialog.ShowDialog(this) == DialogResult.OK)
            {
                // Comparison is exact and case sensitive, so the same folder with different casing
                // can be added twice.
                if (!Folders.Contains(displayDialog.SelectedPath))
                {
                    Folders.Add(displayDialog.SelectedPath);
                    AddFolder(displayDialog.SelectedPath);
                }
                // FolderAdded is raised after OK even when the folder was already present and
                // nothing changed.
                if (foldersAddedEventHandler != null)
                {
                    foldersAddedEventHandler(this, EventArgs.Empty);
                }
            }
        }

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources
		/// </summary>
		/// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
	}
}
