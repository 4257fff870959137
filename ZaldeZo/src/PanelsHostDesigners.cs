/*
 * Provides design-time support for hosted panels. HostedPanelDesigner keeps a panel from being
 * moved or resized, outlines it faintly, hides several properties and lets the user jump to the
 * parent host. Its smart tag, HostedPanelDesignerActionList, exposes SelectedPanel, which is
 * edited through HostedPanelsEditor, a drop-down of the host's HostedPanel children. The smart tag
 * also offers a Select parent action, which calls back into the designer found through the site's
 * IDesignerHost.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace ZaldeZo
{
	public sealed class HostedPanelDesigner : ScrollableControlDesigner
	{
		/// <summary>
		/// Resolved lazily from the designer's service provider on first use, then cached.
		/// </summary>
		private ISelectionService _SelectionService;
		private DesignerVerbCollection _DesignerVerbs = new DesignerVerbCollection();

		private HostedPanel HostedPanel
		{
			get { return (HostedPanel)this.Control; }
		}

		public HostedPanelDesigner()
		{
			DesignerVerb designerVerb = new DesignerVerb("Select parent", new EventHandler(OnSelectHost));
			_DesignerVerbs.Add(designerVerb);
		}

		public ISelectionService SelectionService
		{
			get
			{
				if (_SelectionService == null)
					_SelectionService = (ISelectionService)GetService(typeof(ISelectionService));
				return (_SelectionService);
			}
		}

		/// <summary>
		/// Visible alone means the panel shows as selected but gets no move or resize handles.
		/// </summary>
		public override SelectionRules SelectionRules
		{
			get { return SelectionRules.Visible; }
		}

		public override DesignerActionListCollection ActionLists
		{
			get
			{
				DesignerActionListCollection actionListCollection = new DesignerActionListCollection();
				// A new collection is built on every read.
				actionListCollection.Add(new HostedPanelDesignerActionList(this.Component));
				return actionListCollection;
			}
		}

		protected override void OnPaintAdornments(PaintEventArgs pe)
		{
			base.OnPaintAdornments(pe);

			Rectangle bounds = new Rectangle();

			// One pixel is subtracted because DrawRectangle with a 1-pixel pen covers width + 1
			// pixels. A 200 by 100 client area gives a 199 by 99 rectangle whose outline ends on
			// column 199 and row 99.
			Size size = new Size(HostedPanel.ClientRectangle.Width - 1, HostedPanel.ClientRectangle.Height - 1);
			bounds.Size = size;

			// An alpha of 50 out of 255 makes the outline a faint, translucent black.
			using (SolidBrush gridBrush = new SolidBrush(Color.FromArgb(50, Color.Black)))
			using (Pen gridPen = new Pen(gridBrush, 1))
				pe.Graphics.DrawRectangle(gridPen, bounds);
		}

		public void OnSelectHostedPanel(object sender, EventArgs e)
		{
			// Uses the verb's Text as the name of the panel to select, and casts the parent to
			// PanelsHost, so any other kind of parent fails the cast.
			String panelName = ((DesignerVerb)sender).Text;
			PanelsHost host = (PanelsHost)this.HostedPanel.Parent;
			host.SelectPanel(panelName);
		}

		public void OnSelectHost(object sender, EventArgs e)
		{
			Component[] components;
			// A panel with no parent leaves the current selection unchanged.
			if (this.HostedPanel.Parent != null)
			{
				components = new Component[1];
				components[0] = this.HostedPanel.Parent;
				SelectionService.SetSelectedComponents(components);
			}
		}

		protected override void PostFilterProperties(System.Collections.IDictionary properties)
		{
			// The removed names no longer appear in the Properties window for hosted panels.
			properties.Remove("BackgroundImage");
			properties.Remove("Padding");
			properties.Remove("Text");
			properties.Remove("Font");

			base.PostFilterProperties(properties);
		}
	}

	public sealed partial class HostedPanelDesignerActionList : DesignerActionList
	{
		public HostedPanelDesignerActionList(IComponent component) : base(component)
		{
		}

		public override DesignerActionItemCollection GetSortedActionItems()
		{
			DesignerActionItemCollection designerActionCollectionList = new DesignerActionItemCollection();

			designerActionCollectionList.Add(new DesignerActionHeaderItem("Visual studio goodies"));
			// Binds to this list's SelectedPanel property, whose Editor attribute supplies the
			// drop-down.
			designerActionCollectionList.Add(new DesignerActionPropertyItem("SelectedPanel", "Hosted panel"));
			designerActionCollectionList.Add(new DesignerActionMethodItem(this, "SelectHost", "Select parent", true));

			return designerActionCollectionList;
		}

		public HostedPanel HostedPanel
		{
			get { return (HostedPanel)this.Component; }
		}

		public HostedPanelDesigner Designer
		{
			// Requires the panel to be sited in a container that is also an IDesignerHost, and
			// returns the designer that host created for this panel.
			get { return (HostedPanelDesigner)((IDesignerHost)(this.HostedPanel).Site.Container).GetDesigner(this.HostedPanel); }
		}

		[Editor(typeof(HostedPanelsEditor), typeof(UITypeEditor))]
		public HostedPanel SelectedPanel
		{
			get { return this.HostedPanel.SelectedPanel; }
			// Sets the value through the component's PropertyDescriptor rather than assigning it
			// directly, so the design environment is notified of the change.
			set { SetProperty("SelectedPanel", value); }
		}

		public void SelectHost()
		{
			Designer.OnSelectHost(this, System.EventArgs.Empty);
		}

		private void SetProperty(string propertyName, object value)
		{
			PropertyDescriptor propertyDesc = TypeDescriptor.GetProperties(this.HostedPanel)[propertyName];
			propertyDesc.SetValue(this.HostedPanel, value);
		}

		private string GetCategory(object component, string propName)
		{
			// Looks only at attributes declared directly on the property (inherit is false) and
			// takes the first one.
			PropertyInfo propInfo = component.GetType().GetProperty(propName);
			CategoryAttribute categoryAttr =
				(CategoryAttribute)propInfo.GetCustomAttributes(typeof(CategoryAttribute), false)[0];

			if (null == categoryAttr)
				return null;

			return (categoryAttr.Category);
		}

		private string GetDescription(object component, string propName)
		{
			PropertyInfo propInfo = component.GetType().GetProperty(propName);
			DescriptionAttribute descriptionAttr =
				(DescriptionAttribute)propInfo.GetCustomAttributes(typeof(DescriptionAttribute), false)[0];

			if (null == descriptionAttr)
				return null;

			return (descriptionAttr.Description);
		}
	}

	public sealed class HostedPanelsEditor : UITypeEditor
	{
		/// <summary>
		/// A single ListBox is reused for every edit and cleared each time; Sorted orders the
		/// panels by their ToString text.
		/// </summary>
		private ListBox _ListBox = new ListBox();
		private IWindowsFormsEditorService _EditorService;

		public HostedPanelsEditor()
		{
			_ListBox.SelectedValueChanged += OnListBoxSelectedValueChanged;
			_ListBox.HorizontalScrollbar = true;
			_ListBox.Sorted = true;
			_ListBox.Width = 250;
		}

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			// The drop-down style applies only when a context is supplied; otherwise the base
			// style is used.
			if (context != null)
				return UITypeEditorEditStyle.DropDown;

			return base.GetEditStyle(context);
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			if (context != null && provider != null)
			{
				_EditorService = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));

				_ListBox.Items.Clear();

				PanelsHost host;

				// Finds the host from whatever object is being edited: a panel, the smart-tag
				// list, or otherwise the host itself.
				if (context.Instance is HostedPanel)
				{
					HostedPanel panel = (HostedPanel)context.Instance;
					host = panel.Host;
				}
				else if (context.Instance is HostedPanelDesignerActionList)
				{
					HostedPanelDesignerActionList panelsActions = (HostedPanelDesignerActionList)context.Instance;
					host = panelsActions.HostedPanel.Host;
				}
				else
				{
					host = (PanelsHost)context.Instance;
				}

				foreach (Control control in host.Controls)
				{
					if (control is HostedPanel)
					{
						HostedPanel panel = control as HostedPanel;
						_ListBox.Items.Add(panel);
					}
				}

				_ListBox.SelectedItem = host.SelectedPanel;

				// DropDownControl blocks until the drop-down closes, which the
				// SelectedValueChanged handler triggers after a single pick.
				_EditorService.DropDownControl(_ListBox);

				// If nothing ended up selected, the host's current panel is returned, so the value
				// stays the same.
				if (null == _ListBox.SelectedItem)
					return host.SelectedPanel;
				else
					return _ListBox.SelectedItem;
			}

			return base.EditValue(context, provider, value);
		}

		private void OnListBoxSelectedValueChanged(object sender, EventArgs e)
		{
			// Closing the drop-down on any selection change means one click commits the choice.
			_EditorService.CloseDropDown();
		}
	}

	/// <summary>
	/// Design-time designer for a PanelsHost; the hosted panels are handled by HostedPanelDesigner.
	/// </summary>
	public sealed class PanelsHostDesigner : ParentControlDesigner
	{
	}
}
