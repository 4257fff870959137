using System;
using System.Windows.Forms;

namespace ZaldeZo.Controls
{
	/// <summary>
	/// Represents a single folder container
	/// </summary>
	public partial class FolderItemControl : UserControl
    {
        private EventHandler deleteItemHandler;

		/// <summary>
		/// Initializes a new instance of the <see cref="FolderItemControl"/> class.
		/// </summary>
		public FolderItemControl()
        {
            InitializeComponent();
        }

		/// <summary>
		/// The event raised when the delete link is clicked
		/// </summary>
		public event EventHandler Delete
        {
            add
            {
                // Handlers are kept in a private delegate so the click handler below can raise it
                // with this control as sender.
                deleteItemHandler += value;
            }
            remove
            {
                deleteItemHandler -= value;
            }
        }

		/// <summary>
		/// Gets or sets the name of the folder.
		/// </summary>
		public string FolderName
        {
            get
            {
                return this.lblFolderName.Text;
            }
            set
            {
                this.lblFolderName.Text = value;
            }
        }

		/// <summary>
		/// Gets or sets the full name of the folder.
		/// </summary>
		public string FolderFullName
        {
            get
            {
                return this.lblFullFolderName.Text;
            }
            set
            {
                this.lblFullFolderName.Text = value;
                tooltip.SetToolTip(lblFolderName, value);
                tooltip.SetToolTip(lblFullFolderName, value);
            }
        }

		/// <summary>
		/// Raises the Delete event when the delete link is clicked.
		/// </summary>
		/// <param name="sender">The <see cref="System.Object"/> instance containing the event data.</param>
		/// <param name="e">The <see cref="LinkLabelLinkClickedEventArgs"/> instance containing the event data.</param>
		private void folderDeleteLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (deleteItemHandler != null)
            {
                // The sender is this item, not the link, so subscribers can find which folder item
                // to remove.
                deleteItemHandler(this, EventArgs.Empty);
            }
        }

		/// <summary>
		/// Shows the delete link only while the mouse is over the control.
		/// </summary>
		/// <param name="sender">The <see cref="System.Object"/> instance containing the event data.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void folderMouseHover(object sender, EventArgs e)
        {
            // Mouse leave also fires when the pointer moves onto a child label, so the cursor
            // position decides visibility instead of the event type.
            if (!this.ClientRectangle.Contains(this.PointToClient(Cursor.Position)))
            {
                folderDeleteLink.Visible = false;
                return;
            }
            folderDeleteLink.Visible = true;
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
