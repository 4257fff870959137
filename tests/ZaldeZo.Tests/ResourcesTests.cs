using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using ZaldeZo;
using ZaldeZo.Controls;
using ZaldeZo.Dialogs;
using ZaldeZo.Properties;

public class ResourcesTests
{
    /// <summary>
    /// Each form's InitializeComponent takes its title and the texts of its named labels, links,
    /// buttons and check boxes from the form's own resources; a missing entry leaves one blank.
    /// </summary>
    [Fact]
    public void FormsShowTheTextsOfTheirResources()
    {
        FoldersListControl folders = new FoldersListControl();
        folders.Folders = new List<string> { Path.GetTempPath() };
        Control[] forms = { new AboutDialog(), new AppShareForm(), new ScreenSaverConfigurationDialog(),
            new CrashReportingDialog(new Exception("test")), new SlimDXDownloadDialog(), new WallpaperFirstTimeDialog(), folders,
            new ImageViewerForm(), new ScreensaverForm() };
        foreach (Control form in forms)
        {
            if (form is Form)
                Assert.False(string.IsNullOrEmpty(form.Text), form.Name);
            AssertTextsShown(form);
            form.Dispose();
        }
    }

    private static void AssertTextsShown(Control parent)
    {
        foreach (Control control in parent.Controls)
        {
            if ((control is Label || control is ButtonBase) && control.Name != "")
                Assert.False(string.IsNullOrEmpty(control.Text), parent.Name + "." + control.Name);
            AssertTextsShown(control);
        }
    }

    /// <summary>
    /// Every entry of the Strings table and of the images that ImageResources looks up is there.
    /// </summary>
    [Fact]
    public void ResourceTablesHoldEveryEntryTheCodeReads()
    {
        foreach (PropertyInfo text in typeof(Strings).GetProperties(BindingFlags.Public | BindingFlags.Static))
            if (text.PropertyType == typeof(string))
                Assert.True(text.GetValue(null) != null, text.Name);
        foreach (MethodInfo text in typeof(AppText).GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
            if (text.ReturnType == typeof(string) && text.GetParameters().Length == 0)
                Assert.True(text.Invoke(null, null) != null, text.Name);
        Type images = typeof(Strings).Assembly.GetType("ImageResources");
        foreach (MethodInfo image in images.GetMethods(BindingFlags.NonPublic | BindingFlags.Static))
            if (image.ReturnType == typeof(System.Drawing.Bitmap))
                Assert.True(image.Invoke(null, null) != null, image.Name);
    }
}
