using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ZaldeZo.Properties;

namespace ZaldeZo.Controls
{
    /// <summary>
    /// The wallpaper tab of the configuration dialog: the photo folders, and the collage's style
    /// and piece size.
    /// </summary>
    public partial class WallpaperPanel
    {
        private FoldersListControl foldersList;
        private ComboBox comboBoxStyle;
        private ComboBox comboBoxSize;

        public WallpaperPanel()
        {
            InitializeComponent();
            foldersList = AddFoldersList(this, groupPhotoSource);
            comboBoxStyle = AddComboBox(groupCollageOptions, "comboBoxStyle", 0, LanguageUtils.GetTranslationsForArray<StillMosaicStylers>(Strings.ResourceManager, typeof(ScreenSaverConfigurationDialog).Name, StillMosaicStylersManager.Stylers));
            comboBoxSize = AddComboBox(groupCollageOptions, "comboBoxSize", 1, LanguageUtils.GetTranslationsForEnum<StillMosaicPieceSizeType>(Strings.ResourceManager, typeof(ScreenSaverConfigurationDialog).Name));
        }

        /// <summary>
        /// Shows the configuration's style and piece size, and the folders list both panels share.
        /// </summary>
        public void LoadConfiguration(Configuration configuration, List<string> folders)
        {
            foldersList.Folders = folders;
            Select(comboBoxStyle, configuration.StillMosaicStyle);
            Select(comboBoxSize, configuration.MosaicSize);
        }

        /// <summary>
        /// Writes the chosen style and piece size into the configuration.
        /// </summary>
        public void SaveConfiguration(Configuration configuration)
        {
            configuration.StillMosaicStyle = LanguageUtils.GetEnumFromTranslation<StillMosaicStylers>((TranslatedValue)comboBoxStyle.SelectedItem);
            configuration.MosaicSize = LanguageUtils.GetEnumFromTranslation<StillMosaicPieceSizeType>((TranslatedValue)comboBoxSize.SelectedItem);
        }

        /// <summary>
        /// Fills the group below its title with a folders list, redrawn each time the panel is
        /// shown so that folders changed on the other tab appear.
        /// </summary>
        internal static FoldersListControl AddFoldersList(Control panel, Control group)
        {
            FoldersListControl list = new FoldersListControl();
            list.Name = "foldersList";
            list.Bounds = new Rectangle(10, 50, group.Width - 20, group.Height - 60);
            list.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            group.Controls.Add(list);
            panel.VisibleChanged += delegate { list.Folders = list.Folders; };
            return list;
        }

        /// <summary>
        /// Adds a drop down list of translated values in the given row of the group.
        /// </summary>
        internal static ComboBox AddComboBox(Control group, string name, int row, TranslatedValue[] values)
        {
            ComboBox comboBox = new ComboBox();
            comboBox.Name = name;
            comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBox.Bounds = new Rectangle(15, 60 + row * 40, group.Width - 30, 25);
            comboBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            foreach (TranslatedValue value in values)
            {
                comboBox.Items.Add(value);
            }
            group.Controls.Add(comboBox);
            return comboBox;
        }

        /// <summary>
        /// Selects the item translating the given enum value.
        /// </summary>
        internal static void Select(ComboBox comboBox, object value)
        {
            foreach (TranslatedValue item in comboBox.Items)
            {
                if (item.Name == value.ToString())
                {
                    comboBox.SelectedItem = item;
                }
            }
        }
    }
}
