/*
 * A settings form that loads the shared configuration into the wallpaper and screensaver panels,
 * the startup check box and a language list built at run time. Both panels get the same working
 * copy of the picture folders. The OK button has each panel write its settings back, stores that
 * folder copy, and saves the configuration. Changing tabs decides which panel is visible; the
 * constructor runs that step once before the form is shown.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

using ZaldeZo.Properties;

namespace ZaldeZo {
	/// <summary>
	/// The dialog that appears when Settings is clicked from the context menu
	/// </summary>
	public class ScreenSaverConfigurationDialog : Form {
		private System.ComponentModel.IContainer components;
		private ComboBox comboBoxAutoUpdate;
		private Label labelAutoUpdate;
		private Panel panelMain;
		private CheckBox checkBoxAutoStart;
		private ZaldeZo.Controls.WallpaperPanel wallpaperPanel;
		private Button buttonCancel;
		private Button buttonOK;
		private ZaldeZo.Controls.ScreensaverPanel screensaverPanel;
		private PictureBox pictureBoxLogo;
		private ZaldeZo.Controls.ElsalorTabs controlTabs;
		private ComboBox comboBoxLanguage;
		/// <summary>
		/// The same object as Configuration.Instance, also returned by the Configuration property.
		/// </summary>
		private Configuration configuration;
		/// <summary>
		/// One working list shared by both panels, so a folder edit made in either panel is seen by
		/// the other.
		/// </summary>
		private List<string> folders;

		public ScreenSaverConfigurationDialog() {
			InitializeComponent();
			// The controls show the live configuration, which is only written on OK, so the
			// next wallpaper uses what was confirmed and Cancel changes nothing.
			configuration = Configuration.Instance;
			// A copy, so the stored folder array is replaced only when OK is pressed.
			folders = new List<string>(configuration.PicturesFolders.Folders);
			wallpaperPanel.LoadConfiguration(configuration, folders);
			screensaverPanel.LoadConfiguration(configuration, folders);
			checkBoxAutoStart.Checked = configuration.LoadOnStartup;

			comboBoxLanguage = new ComboBox();
			comboBoxLanguage.Name = "comboBoxLanguage";
			comboBoxLanguage.DropDownStyle = ComboBoxStyle.DropDownList;
			// Placed 10 px to the right of the auto-update box, at the same top and size; for
			// example, a box with Right 200 gives a Left of 210.
			comboBoxLanguage.Bounds = new Rectangle(comboBoxAutoUpdate.Right + 10, comboBoxAutoUpdate.Top, comboBoxAutoUpdate.Width, comboBoxAutoUpdate.Height);
			foreach (string language in Configuration.SupportedLanguages) {
				CultureOption option = new CultureOption(language);
				comboBoxLanguage.Items.Add(option);
				if (option.GetCultureName() == configuration.Language)
					comboBoxLanguage.SelectedItem = option;
			}
			this.Controls.Add(comboBoxLanguage);
			// Shows the panel for the tab selected at start, using the same rule as a later tab
			// change.
			controlTabs_TabChanged(controlTabs, EventArgs.Empty);
		}

		/// <summary>
		/// The configuration as edited in the dialog; callers read it after OK.
		/// </summary>
		public Configuration Configuration {
			get { return configuration; }
		}

		public bool CanShowDialog() {
			return true;
		}

		/// <summary>
		/// Disposes the form, which also runs the Dispose override below.
		/// </summary>
		public void Release() {
			this.Dispose();
		}

		private void buttonOK_Click(object sender, EventArgs e) {
			wallpaperPanel.SaveConfiguration(configuration);
			screensaverPanel.SaveConfiguration(configuration);
			// Runs after both panels save, so the shared list is the folder set that gets stored.
			configuration.PicturesFolders.Folders = folders.ToArray();
			configuration.LoadOnStartup = checkBoxAutoStart.Checked;
			configuration.Language = ((CultureOption)comboBoxLanguage.SelectedItem).GetCultureName();
			configuration.ConfigDialogShown = true;
			configuration.Save();
			// Close also ends the dialog when it runs as the screensaver's settings window
			// rather than modally.
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		private void pictureBoxLogo_Click(object sender, EventArgs e) {
			// Shown modally with this form as owner, and disposed when it closes.
			using (ZaldeZo.Dialogs.AboutDialog about = new ZaldeZo.Dialogs.AboutDialog())
				about.ShowDialog(this);
		}

		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

        // handle top buttons (Desktop and Screensaver)
        private void controlTabs_TabChanged(object sender, EventArgs e) {
            // hide both panels
            controlTabs.SuspendLayout();
            // Every child of panelMain is hidden, so any panel added there also needs a branch
            // below to make it visible.
            foreach (Control control in panelMain.Controls)
                control.Visible = false;

            // show correct control panel
            if (controlTabs.SelectedTabIndex == 1)
                screensaverPanel.Visible = true;
            else
                wallpaperPanel.Visible = true;

            // This pairs with the SuspendLayout above, so the visibility changes are laid out in
            // one pass.
            controlTabs.ResumeLayout();
        }

		#region Form Setup
		/// <summary>
		/// Three tabs are defined; the tab handler shows the screensaver panel for index 1 and the
		/// wallpaper panel for every other index.
		/// </summary>
		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScreenSaverConfigurationDialog));
			this.comboBoxAutoUpdate = new System.Windows.Forms.ComboBox();
			this.labelAutoUpdate = new System.Windows.Forms.Label();
			this.checkBoxAutoStart = new System.Windows.Forms.CheckBox();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonOK = new System.Windows.Forms.Button();
			this.pictureBoxLogo = new System.Windows.Forms.PictureBox();
			this.controlTabs = new ZaldeZo.Controls.ElsalorTabs();
			this.panelMain = new System.Windows.Forms.Panel();
			this.wallpaperPanel = new ZaldeZo.Controls.WallpaperPanel();
			this.screensaverPanel = new ZaldeZo.Controls.ScreensaverPanel();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxLogo)).BeginInit();
			this.controlTabs.SuspendLayout();
			this.panelMain.SuspendLayout();
			this.SuspendLayout();
			// 
			// comboBoxAutoUpdate
			// 
			this.comboBoxAutoUpdate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this.comboBoxAutoUpdate, "comboBoxAutoUpdate");
			this.comboBoxAutoUpdate.ForeColor = System.Drawing.Color.Gray;
			this.comboBoxAutoUpdate.FormattingEnabled = true;
			this.comboBoxAutoUpdate.Name = "comboBoxAutoUpdate";
			// 
			// labelAutoUpdate
			// 
			resources.ApplyResources(this.labelAutoUpdate, "labelAutoUpdate");
			this.labelAutoUpdate.BackColor = System.Drawing.Color.Transparent;
			this.labelAutoUpdate.ForeColor = System.Drawing.Color.Gray;
			this.labelAutoUpdate.Name = "labelAutoUpdate";
			// 
			// checkBoxAutoStart
			// 
			resources.ApplyResources(this.checkBoxAutoStart, "checkBoxAutoStart");
			this.checkBoxAutoStart.BackColor = System.Drawing.SystemColors.Control;
			this.checkBoxAutoStart.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
			this.checkBoxAutoStart.Name = "checkBoxAutoStart";
			this.checkBoxAutoStart.UseVisualStyleBackColor = false;
			// 
			// buttonCancel
			// 
			resources.ApplyResources(this.buttonCancel, "buttonCancel");
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			// 
			// buttonOK
			// 
			resources.ApplyResources(this.buttonOK, "buttonOK");
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.UseVisualStyleBackColor = true;
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// pictureBoxLogo
			// 
			this.pictureBoxLogo.BackColor = System.Drawing.Color.Transparent;
			this.pictureBoxLogo.Cursor = System.Windows.Forms.Cursors.Hand;
			resources.ApplyResources(this.pictureBoxLogo, "pictureBoxLogo");
			this.pictureBoxLogo.Name = "pictureBoxLogo";
			this.pictureBoxLogo.TabStop = false;
			this.pictureBoxLogo.Click += new System.EventHandler(this.pictureBoxLogo_Click);
			// 
			// controlTabs
			// 
			this.controlTabs.BackColor = System.Drawing.Color.Transparent;
			this.controlTabs.Controls.Add(this.panelMain);
			resources.ApplyResources(this.controlTabs, "controlTabs");
			this.controlTabs.Name = "controlTabs";
			this.controlTabs.Tabs = new ZaldeZo.Controls.ElsalorTabs.TabDefinition[] {
        new ZaldeZo.Controls.ElsalorTabs.TabDefinition { Icon = ImageResources.GetTabIcon(), Text = Strings.ConfigurationDialog_Menu_Wallpaper },
        new ZaldeZo.Controls.ElsalorTabs.TabDefinition { Icon = ImageResources.GetTabIcon(), Text = Strings.ConfigurationDialog_Menu_Screensaver },
        new ZaldeZo.Controls.ElsalorTabs.TabDefinition { Icon = ImageResources.GetTabIcon(), Text = Strings.ConfigurationDialog_Menu_Settings }};
			this.controlTabs.TabsFont = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.controlTabs.TabChanged += new System.EventHandler(this.controlTabs_TabChanged);
			// 
			// panelMain
			// 
			this.panelMain.Controls.Add(this.screensaverPanel);
			this.panelMain.Controls.Add(this.wallpaperPanel);
			resources.ApplyResources(this.panelMain, "panelMain");
			this.panelMain.Name = "panelMain";
			// 
			// wallpaperPanel
			// 
			resources.ApplyResources(this.wallpaperPanel, "wallpaperPanel");
			this.wallpaperPanel.Name = "wallpaperPanel";
			// 
			// screensaverPanel
			// 
			resources.ApplyResources(this.screensaverPanel, "screensaverPanel");
			this.screensaverPanel.Name = "screensaverPanel";
			// 
			// ScreenSaverConfigurationDialog
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.BackgroundImage = ImageResources.GetConfigurationDialogBackground();
			this.CancelButton = this.buttonCancel;
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.pictureBoxLogo);
			this.Controls.Add(this.controlTabs);
			this.Controls.Add(this.comboBoxAutoUpdate);
			this.Controls.Add(this.labelAutoUpdate);
			this.Controls.Add(this.checkBoxAutoStart);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ScreenSaverConfigurationDialog";
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxLogo)).EndInit();
			this.controlTabs.ResumeLayout(false);
			this.panelMain.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
