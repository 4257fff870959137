/*
 * Drives the screensaver configuration dialog by finding its controls by name and setting them as
 * a user would, then checks what is kept. Each test starts from the configuration that SaveFolders
 * writes. The OK test reloads the configuration from disk and compares every changed setting. The
 * Cancel test compares the file's bytes before and after, and checks the in-memory Instance as
 * well.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using ZaldeZo;
using ZaldeZo.Controls;

public class ConfigurationDialogTests
{
    /// <summary>
    /// Searches child controls recursively. An empty result throws IndexOutOfRangeException and a
    /// control of another type throws InvalidCastException, so a renamed control fails here.
    /// </summary>
    static T Find<T>(Form dialog, string name) where T : Control
    {
        return (T)dialog.Controls.Find(name, true)[0];
    }

    static void Choose(Form dialog, string name, string value)
    {
        ComboBox comboBox = Find<ComboBox>(dialog, name);
        // Single throws when no item, or more than one, has that Name.
        comboBox.SelectedItem = comboBox.Items.Cast<TranslatedValue>().Single(item => item.Name == value);
    }

    /// <summary>
    /// Starts from a saved configuration with two photo folders.
    /// </summary>
    static string[] SaveFolders()
    {
        Configuration.InitializeFolders();
        string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        // Only the first two are saved; the third is added through the dialog in the OK test.
        string[] folders = { Path.Combine(root, "kept"), Path.Combine(root, "removed"), Path.Combine(root, "added") };
        // Deleting the file and forcing a reload before setting the folders keeps an earlier
        // test's saved settings from carrying over.
        File.Delete(Configuration.Filename);
        Configuration.ForceReload();
        Configuration.Instance.PicturesFolders = new FoldersCollection(new[] { folders[0], folders[1] }, true);
        Configuration.Instance.Save();
        return folders;
    }

    [Fact]
    public void ConfigureSavesTheSettingsChangedInTheDialogOnOK()
    {
        string[] folders = SaveFolders();
        EventHandler edit = null;
        // ShowConfigDialog below blocks until the dialog closes, so the edits run from
        // Application.Idle. The handler returns until the dialog is visible, then unhooks itself
        // first so it acts only once.
        edit = delegate
        {
            Form dialog = Application.OpenForms.OfType<ScreenSaverConfigurationDialog>().FirstOrDefault();
            if (dialog == null || !dialog.Visible)
                return;
            Application.Idle -= edit;
            FoldersListControl list = Find<FoldersListControl>(dialog, "foldersList");
            // Removed through its item's delete link, added the way the folder browser adds.
            Control removed = list.Controls.Find("folderDeleteLink", true).Single(link => ((FolderItemControl)link.Parent).FolderName == "removed");
            // Calls the protected OnLinkClicked by reflection to raise LinkClicked as a click
            // would; the link is chosen by its parent item's FolderName.
            typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(removed, new object[] { new LinkLabelLinkClickedEventArgs(null) });
            list.Folders.Add(folders[2]);
            Choose(dialog, "comboBoxStyle", "Puzzle");
            Choose(dialog, "comboBoxSize", "Huge");
            Choose(dialog, "comboBoxQuality", "High");
            Choose(dialog, "comboBoxSpeed", "Slow");
            // The language is chosen by index, as the position of "he" in SupportedLanguages.
            Find<ComboBox>(dialog, "comboBoxLanguage").SelectedIndex = Array.IndexOf(Configuration.SupportedLanguages, "he");
            Find<CheckBox>(dialog, "checkBoxAutoStart").Checked = false;
            Find<Button>(dialog, "buttonOK").PerformClick();
        };
        Application.Idle += edit;

        Configuration edited;
        Assert.Equal(DialogResult.OK, ElsalorUtilities.ShowConfigDialog(null, out edited));
        Assert.Same(Configuration.Instance, edited);

        // Reloading from the file checks what was saved, not just the in-memory object. The
        // expected folders are the kept one, then the added one, in that order.
        Configuration.ForceReload();
        Configuration saved = Configuration.Instance;
        Assert.Equal(new[] { folders[0], folders[2] }, saved.PicturesFolders.Folders);
        Assert.Equal(StillMosaicStylers.Puzzle, saved.StillMosaicStyle);
        Assert.Equal(StillMosaicPieceSizeType.Huge, saved.MosaicSize);
        Assert.Equal(ScreensaverQualities.High, saved.ScreensaverQuality);
        Assert.Equal(ScreensaverSpeeds.Slow, saved.ScreensaverSpeed);
        Assert.Equal("he", saved.Language);
        Assert.False(saved.LoadOnStartup);
        Assert.True(saved.ConfigDialogShown);
    }

    [Fact]
    public void CancelKeepsTheConfiguration()
    {
        SaveFolders();
        byte[] before = File.ReadAllBytes(Configuration.Filename);
        using (ScreenSaverConfigurationDialog dialog = new ScreenSaverConfigurationDialog())
        {
            // Shown without a modal loop, so the test sets controls directly. Cancel must leave
            // both the file and Instance unchanged despite the style and folder edits.
            dialog.Show();
            Choose(dialog, "comboBoxStyle", "Puzzle");
            Find<FoldersListControl>(dialog, "foldersList").Folders.Clear();
            Find<Button>(dialog, "buttonCancel").PerformClick();
        }
        Assert.Equal(before, File.ReadAllBytes(Configuration.Filename));
        Assert.NotEqual(StillMosaicStylers.Puzzle, Configuration.Instance.StillMosaicStyle);
        Assert.Equal(2, Configuration.Instance.PicturesFolders.Folders.Length);
    }
}
