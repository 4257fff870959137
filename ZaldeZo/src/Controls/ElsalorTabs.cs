using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ZaldeZo.Controls
{
	/// <summary>
	/// ElsalorTabs provides a tab control that resembles the userfriendly elsalor tabs
	/// </summary>
	public class ElsalorTabs : ScrollableControl
    {
        private SolidBrush bottomBlockBrush;
        private Pen topLine;
        private TabsAlignments alignment = TabsAlignments.Far;

		/// <summary>
		/// The event raised when the selected tab changes
		/// </summary>
		public event EventHandler TabChanged;

		/// <summary>
		/// Initializes a new instance of the <see cref="ElsalorTabs"/> class.
		/// </summary>
		public ElsalorTabs()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Indicated the stacking order of the tabs. Setting TabsAlignment to Far will make the tab controls
        /// appear to be docked to the right edge of this control and the tabs will stack right to left.
        /// Set TabsAlignment to Near to make the tab controls appear to be docked to the left edge of the control
        /// </summary>
        /// <value>
        /// The tabs alignment.
        /// </value>
        [DefaultValue(TabsAlignments.Far)]
        public TabsAlignments TabsAlignment
        {
            // Changing alignment only redocks the existing tab controls; it does not rebuild them.
            get { return alignment; } 
            set
            {
                alignment = value;
                PositionTabControls();
            }
        }

        private Font tabsFont;

		/// <summary>
		/// The current font used by the tab controls
		/// </summary>
		public Font TabsFont
		{
			get { return tabsFont; }
			set
			{
				tabsFont = value;
				UpdateTabControlFont();
			}
		}

        TabDefinition[] tabsList = new TabDefinition[] {};

        /// <summary>
        /// An array containing the tab definitions to display
        /// </summary>
        /// <value>
        /// The tabs.
        /// </value>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public TabDefinition[] Tabs
        {
            get
            {
                return tabsList;
            }
            set
            {
                // Bad design-time support when none is present
                if (value.Length == 0)
                    return;

                tabsList = value;
                // Keeps the selected index in range when the new array is shorter, before the
                // controls are rebuilt with that selection.
                if (selectedTabIndex >= tabsList.Length)
                    selectedTabIndex = tabsList.Length - 1;
                CreateTabControls();
            }
        }

        int selectedTabIndex = 0;

        /// <summary>
        /// Gets or sets the index of the selected tab.
        /// </summary>
        /// <value>
        /// The index of the selected tab.
        /// </value>
        [DefaultValue(0)]
        public int SelectedTabIndex
        {
            get { return selectedTabIndex; }
            set
            {
                // TabChanged fires only on a real change; out of range values are dropped silently
                // rather than throwing.
                if (value == selectedTabIndex)
                    return;

                if (value < 0 || value >= tabsList.Length)
                    return;

                // Both lookups assume tabControls holds one control per definition in the same
                // order, which CreateTabControls keeps.
                tabControls[selectedTabIndex].Selected = false;
                tabControls[value].Selected = true;

                selectedTabIndex = value;
                OnTabChanged(this, EventArgs.Empty);
            }
        }
       
        List<ElsalorSingleTab> tabControls;

        private void InitializeComponent()
        {
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);

            // Use the color at the very bottom left corner to create the top line
            Color lineColor = ImageResources.GetTabNormalMiddle().GetPixel(0, ImageResources.GetTabNormalMiddle().Height - 1);
            topLine = new Pen(lineColor, 1);

            // Use the color two pixels above the bottom left corner to create the rest of the bottom block's filling
            Color blockColor = ImageResources.GetTabSelectedMiddle().GetPixel(0, ImageResources.GetTabSelectedMiddle().Height - 2);
            bottomBlockBrush = new SolidBrush(blockColor);
            tabsFont = this.Font;
            tabControls = new List<ElsalorSingleTab>();
            this.CreateTabControls();
        }

		/// <summary>
		/// Creates the tab controls.
		/// </summary>
		private void CreateTabControls()
        {
            foreach (var tabControl in tabControls)
            {
                this.Controls.Remove(tabControl);
                tabControl.Dispose();
            }
            tabControls.Clear();
            for (int i = 0; i < tabsList.Length; i++)
            {
                var tab = tabsList[i];
                var tabControl = new ElsalorSingleTab();
                tabControl.Text = tab.Text;

                // Color.Empty means no color was chosen, so the tab keeps the inherited fore
                // color.
                if (tab.TextColor != Color.Empty)
                {
                    tabControl.ForeColor = tab.TextColor;
                }

                if (tab.Icon != null)
                {
                    tabControl.Icon = tab.Icon;
                }

                tabControl.Font = tabsFont;
                tabControl.Selected = (i == selectedTabIndex);
                tabControl.Click += tabClickedHandler;

                tabControls.Add(tabControl);
                // With docking, controls added later sit farther from the docked edge, so Far
                // stacks tabs right to left and Near left to right.
                this.Controls.Add(tabControl);
            }

            PositionTabControls();
		}

        #region Paint methods
		/// <summary>
		/// OnPaintBackground override allows is to draw the top line and bottom block.
		/// </summary>
		/// <param name="e">The <see cref="PaintEventArgs"/> instance containing the event data.</param>
		protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);

            // The line sits on the last row of the normal middle image, shifted down by the top
            // padding.
            e.Graphics.DrawLine(topLine, new Point(0, ImageResources.GetTabNormalMiddle().Height - 1 + this.Padding.Top), new Point(this.Width, ImageResources.GetTabNormalMiddle().Height - 1 + this.Padding.Top));
            // The block starts just below that line and its height subtracts the selected image's
            // height, so both images must share one height for the block to meet the line.
            e.Graphics.FillRectangle(bottomBlockBrush, new Rectangle(new Point(0, ImageResources.GetTabNormalMiddle().Height + this.Padding.Top), new Size(this.Width, this.Height - ImageResources.GetTabSelectedMiddle().Height - this.Padding.Top)));
        }
        #endregion

        #region Control logic
        private void tabClickedHandler(object sender, EventArgs e)
        {
            var tabControl = sender as ElsalorSingleTab;
            // IndexOf relies on the same ordering as tabsList, so the clicked control's position
            // is the definition index.
            int index = tabControls.IndexOf(tabControl);
            this.SelectedTabIndex = index;
        }

		/// <summary>
		/// Raise the TabChanged event
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		protected void OnTabChanged(object sender, EventArgs e)
        {
            if (this.TabChanged != null)
            {
                this.TabChanged(sender, e);
            }
        }

		/// <summary>
		/// Positions the tab controls.
		/// </summary>
		private void PositionTabControls()
        {
            // Any alignment value other than Near or Far leaves the dock style unchanged.
            foreach (ElsalorSingleTab tabControl in tabControls)
            {
                switch (alignment)
                {
                    case TabsAlignments.Near:
                        tabControl.Dock = DockStyle.Left;
                        break;
                    case TabsAlignments.Far:
                        tabControl.Dock = DockStyle.Right;
                        break;
                }
            }
        }

		/// <summary>
		/// Updates the tab control font.
		/// </summary>
		private void UpdateTabControlFont()
        {
            foreach (var tabControl in tabControls)
            {
                tabControl.Font = tabsFont;
            }
        }
        #endregion

        #region TabDefinition class
		/// <summary>
		/// Describes the tabs to display.
		/// </summary>
		public class TabDefinition
        {
            private string itemText;
            private Color foreColor;
            private Bitmap iconImage;

			/// <summary>
			/// The text for displaying in the tab
			/// </summary>
			[DefaultValue("Tab")]
            public string Text
            {
                get { return itemText; }
                set { itemText = value; }
            }

			/// <summary>
			/// The explicit text color for displaying in the tab, so that you don't need to change the base ForeColor of the ElsalorTabs
			/// </summary>
			[DefaultValue(typeof(Color), "")]
            public Color TextColor
            {
                get { return foreColor; }
                set { foreColor = value; }
            }

			/// <summary>
			/// The optional image for displaying to the left of the text
			/// </summary>
			[DefaultValue(null)]
            public Bitmap Icon
            {
                get { return iconImage; }
                set { iconImage = value; }
            }
        }
        #endregion

        /// <summary>
        /// Specifies identifiers to indicate the alignment and stacking direction of the Tabs
        /// </summary>
        /// <example>
        /// TabsAlignments.Near could be use for tabs that seem to be docked to the left
        /// TabsAlignments.Far could be use for tabs that seem to be docked to the right (so tabs will be stacked right to left)
        /// </example>
        public enum TabsAlignments
        {
			/// <summary>
			/// Tabs will appear to be docked to the left edge of this control and stack from left to right.
			/// </summary>
			Near,

			/// <summary>
			/// Tabs will appear to be docked to the right edge of this control and stack from right to left.
			/// </summary>
			Far
        };
    }
}
