/*
 * Checks three control behaviours. Deleting a folder whose path ends in ")" through its delete
 * link must take it out of the list. Setting an icon after a tab's text must widen the tab. A zoom
 * box must paint its background around an image smaller than itself.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using ZaldeZo;
using ZaldeZo.Controls;

public class ControlsFaultsTests
{
    [Fact]
    public void DeletingAFolderWhosePathEndsWithAParenthesisTakesItOutOfTheList()
    {
        // The list control is handed this very List, and the test expects the deletion to show up
        // in it.
        List<string> folders = new List<string> { Path.Combine(Path.GetTempPath(), "photos (2)") };
        using (FoldersListControl list = new FoldersListControl())
        {
            list.Folders = folders;
            Control link = list.Controls.Find("folderDeleteLink", true).Single();
            typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(null) });
        }
        Assert.Empty(folders);
    }

    [Fact]
    public void ATabGivenAnIconAfterItsTextIsWidenedForTheIcon()
    {
        using (ElsalorSingleTab tab = new ElsalorSingleTab())
        {
            tab.Text = "Settings";
            int width = tab.Width;
            tab.Icon = new Bitmap(16, 16);
            // Expected width is the text-only width plus the 16-pixel icon plus 4 pixels; for
            // example, a 60-pixel tab becomes 80.
            Assert.Equal(width + 16 + 4, tab.Width);
        }
    }

    [Fact]
    public void TheZoomBoxClearsTheAreaAroundASmallerImage()
    {
        using (ZoomPictureBox box = new ZoomPictureBox { Size = new Size(100, 50), BackColor = Color.White })
        using (Bitmap small = new Bitmap(10, 10))
        using (Bitmap drawn = new Bitmap(100, 50))
        {
            // First the initial image alone, then the image scaled to the box's height.
            foreach (bool scaled in new[] { false, true })
            {
                if (scaled)
                    box.Image = small;
                else
                    box.InitialImage = small;
                // Filling with red first means a pixel the box fails to paint stays red. Pixel (1,
                // 1) must come out white in both passes.
                using (Graphics graphics = Graphics.FromImage(drawn))
                    graphics.Clear(Color.Red);
                box.DrawToBitmap(drawn, new Rectangle(0, 0, 100, 50));
                Assert.Equal(Color.White.ToArgb(), drawn.GetPixel(1, 1).ToArgb());
            }
        }
    }
}
