/*
 * A panel that treats its parent as a PanelsHost and carries an image plus tab settings for width,
 * visibility and font color. Index and SelectedPanel keep no state of their own: they read and
 * write through the host, so they give -1 or null while the panel has no parent.
 */
using System.ComponentModel;
using WF = System.Windows.Forms;
using SD = System.Drawing;

namespace ZaldeZo
{
	[ToolboxItem(false)]
	[Designer(typeof(HostedPanelDesigner))]
	public class HostedPanel : WF.Panel
	{
		private SD.Bitmap _Image;
		private bool _TabVisible = true;
		private int _TabWidth = 100;
		private SD.Color _TabFontColor = SD.Color.Empty;

		public HostedPanel() { }

		[Browsable(false)]
		public PanelsHost Host {
			// The explicit cast throws InvalidCastException if the parent is any control other
			// than a PanelsHost.
			get { return Parent == null ? null : (PanelsHost)Parent; }
		}
		public SD.Bitmap Image {
			get { return _Image; }
			set {
				_Image = value;
				// Invalidate queues a repaint, so a new image appears without any other change to
				// the panel.
				Invalidate();
			}
		}
		[DefaultValue(100)]
		public int TabWidth {
			get { return _TabWidth; }
			set { _TabWidth = value; }
		}
		[DefaultValue(true)]
		public bool TabVisible {
			get { return _TabVisible; }
			set { _TabVisible = value; }
		}
		[DefaultValue(typeof(SD.Color), "Empty")]
		public SD.Color TabFontColor {
			get { return _TabFontColor; }
			set {
				if (_TabFontColor != value) {
					_TabFontColor = value;
				}
			}
		}
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public int Index {
			// The index is recomputed from the host's panel list on each read; the setter discards
			// values and serialization is hidden, so no value is persisted.
			get { return Host != null ? Host.HostedPanels.IndexOf(this) : -1; }
			set { }
		}

		[Bindable(true), Browsable(true), EditorBrowsable(EditorBrowsableState.Always), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public override string Text {
			get { return base.Text; }
			set {
				base.Text = value;
			}
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Editor(typeof(HostedPanelsEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public HostedPanel SelectedPanel {
			get {
				return null != Host ? Host.SelectedPanel : null;
			}
			set {
				if (null != Host) Host.SelectedPanel = value;
			}
		}
		public override string ToString() {
			string desc = this.Name;
			if (!string.IsNullOrEmpty(Text))
				desc = string.Format("{0} ({1})", Text, this.Name);

			// For example, Text "Photos" and Name "panel1" at host position 2 give "[2] Photos
			// (panel1)".
			if (Host != null) {
				// Returns the name of this component.
				return string.Format("[{0}] {1}", Host.HostedPanels.IndexOf(this), desc);
			} else
				return base.ToString();
		}
	}
}
