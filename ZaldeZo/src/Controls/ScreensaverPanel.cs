using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ZaldeZo.Properties;

namespace ZaldeZo.Controls
{
    /// <summary>
    /// The screensaver tab of the configuration dialog: the photo folders, and the screensaver's
    /// quality and speed.
    /// </summary>
    public partial class ScreensaverPanel
    {
        private FoldersListControl foldersList;
        private ComboBox comboBoxQuality;
        private ComboBox comboBoxSpeed;

        public ScreensaverPanel()
        {
            InitializeComponent();
            foldersList = WallpaperPanel.AddFoldersList(this, groupPhotoSource);
            comboBoxQuality = WallpaperPanel.AddComboBox(groupDuration, "comboBoxQuality", 0, LanguageUtils.GetTranslationsForEnum<ScreensaverQualities>(Strings.ResourceManager, typeof(ScreenSaverConfigurationDialog).Name));
            comboBoxSpeed = WallpaperPanel.AddComboBox(groupDuration, "comboBoxSpeed", 1, LanguageUtils.GetTranslationsForEnum<ScreensaverSpeeds>(Strings.ResourceManager, typeof(ScreenSaverConfigurationDialog).Name));
        }

        /// <summary>
        /// Shows the configuration's quality and speed, and the folders list both panels share.
        /// </summary>
        public void LoadConfiguration(Configuration configuration, List<string> folders)
        {
            foldersList.Folders = folders;
            WallpaperPanel.Select(comboBoxQuality, configuration.ScreensaverQuality);
            WallpaperPanel.Select(comboBoxSpeed, configuration.ScreensaverSpeed);
        }

        /// <summary>
        /// Writes the chosen quality and speed into the configuration.
        /// </summary>
        public void SaveConfiguration(Configuration configuration)
        {
            configuration.ScreensaverQuality = LanguageUtils.GetEnumFromTranslation<ScreensaverQualities>((TranslatedValue)comboBoxQuality.SelectedItem);
            configuration.ScreensaverSpeed = LanguageUtils.GetEnumFromTranslation<ScreensaverSpeeds>((TranslatedValue)comboBoxSpeed.SelectedItem);
        }
    }
}
