/*
 * Lets the user pick an image file, view it zoomed and rotated, and returns its bitmap, path and
 * visible area after OK. SelectImage stores the chosen path and LoadImage reloads the image from
 * it. The form's Load handler calls SelectImage at once and cancels the dialog if no file exists.
 */
using ZaldeZo;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

public sealed class ImageViewerForm : Form
{
	private string imagePath;

	/// <summary>
	/// Set while the zoom box's ZoomChanged handler writes the track bar value, so the Scroll
	/// handler does not push that value back into the zoom box.
	/// </summary>
	private bool updatingZoom;

	private IContainer components;

	private Panel buttonPanel;

	private ZoomPictureBox zoomPictureBox;

	private Button cancelButton;

	private Button okButton;

	private LinkLabel selectImageLink;

	private Panel viewerPanel;

	private TrackBar zoomTrackBar;

	private LinkLabel changeImageLink;

	private Panel toolPanel;

	private PictureBox rotateRightPictureBox;

	private PictureBox rotateLeftPictureBox;

	public ImageViewerForm()
	{
		InitializeComponent();
		// The form keeps its designed shorter side and takes the screen's aspect ratio: a
		// 1920×1080 screen and a 600×500 design give side 500, width 888 and height 553.
		Size bounds = Screen.PrimaryScreen.Bounds.Size;
		float aspectRatio = (float)bounds.Width / (float)bounds.Height;
		int side = Math.Min(Size.Width, Size.Height);
		Size = new Size((int)(side * aspectRatio), side + 53);
	}

	private void LoadImage()
	{
		bool hasImage = HasImageFile();
		if (hasImage)
		{
			try
			{
				// The previous image is released first, so its file is no longer held.
				if (zoomPictureBox.Image != null)
				{
					// The previous image is disposed before a new one is loaded in its place.
					zoomPictureBox.Image.Dispose();
				}
				zoomPictureBox.Image = Image.FromFile(imagePath);
				zoomPictureBox.Fit(ZoomBoxFitType.Fit);
				// The track bar minimum follows the fitted zoom in percent, so an
				// ActualMinimumZoom of 0.3 gives 30.
				zoomTrackBar.Minimum = (int)(zoomPictureBox.ActualMinimumZoom * 100f);
			}
			catch (Exception)
			{
				// Any load failure leaves no image and hides the viewer, as if no file had been
				// chosen.
				zoomPictureBox.Image = null;
				hasImage = false;
			}
		}
		viewerPanel.Visible = hasImage;
		changeImageLink.Visible = hasImage;
		selectImageLink.Visible = !hasImage;
	}

	private bool HasImageFile()
	{
		return !string.IsNullOrEmpty(imagePath) && System.IO.File.Exists(imagePath);
	}

	private void selectImageLink_Click(object sender, EventArgs e)
	{
		SelectImage();
	}

	private void SelectImage()
	{
		OpenFileDialog openFileDialog = new OpenFileDialog();
		openFileDialog.Filter = string.Format(ResourceKeys.br(-927832367), Configuration.StandardPictureTypesFilter, AppText.aj());
		openFileDialog.Title = AppText.ak();
		openFileDialog.CheckFileExists = true;
		openFileDialog.CheckPathExists = true;
		openFileDialog.RestoreDirectory = true;
		if (openFileDialog.ShowDialog(this) == DialogResult.OK)
		{
			imagePath = openFileDialog.FileName;
		}
		// This runs even when the dialog is cancelled, so a previous path is loaded again from
		// disk.
		LoadImage();
	}

	private void changeImageLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
	{
		SelectImage();
	}

	public Bitmap GetBitmap()
	{
		return zoomPictureBox.Image as Bitmap;
	}

	public string GetImagePath()
	{
		return imagePath;
	}

	public Rectangle GetVisibleArea()
	{
		if (zoomPictureBox.Image != null)
		{
			return zoomPictureBox.VisibleArea;
		}
		return Rectangle.Empty;
	}

	private void okButton_Click(object sender, EventArgs e)
	{
		DialogResult = DialogResult.OK;
		Close();
	}

	private void rotateLeftPictureBox_Click(object sender, EventArgs e)
	{
		if (zoomPictureBox.Image == null)
		{
			return;
		}
		zoomPictureBox.Image.RotateFlip(RotateFlipType.Rotate270FlipNone);
		// RotateFlip changes the image in place, so the control has to be told to repaint.
		zoomPictureBox.Invalidate();
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(ImageViewerForm));
		buttonPanel = new Panel();
		changeImageLink = new LinkLabel();
		cancelButton = new Button();
		okButton = new Button();
		selectImageLink = new LinkLabel();
		viewerPanel = new Panel();
		toolPanel = new Panel();
		zoomTrackBar = new TrackBar();
		rotateLeftPictureBox = new PictureBox();
		rotateRightPictureBox = new PictureBox();
		zoomPictureBox = new ZoomPictureBox();
		buttonPanel.SuspendLayout();
		viewerPanel.SuspendLayout();
		toolPanel.SuspendLayout();
		((ISupportInitialize)zoomTrackBar).BeginInit();
		((ISupportInitialize)rotateLeftPictureBox).BeginInit();
		((ISupportInitialize)rotateRightPictureBox).BeginInit();
		SuspendLayout();
		buttonPanel.Controls.Add(changeImageLink);
		buttonPanel.Controls.Add(cancelButton);
		buttonPanel.Controls.Add(okButton);
		componentResourceManager.ApplyResources(buttonPanel, ResourceKeys.br(-927832321));
		buttonPanel.Name = ResourceKeys.br(-927832321);
		componentResourceManager.ApplyResources(changeImageLink, ResourceKeys.br(-927832338));
		changeImageLink.Name = ResourceKeys.br(-927832338);
		((Label)changeImageLink).TabStop = true;
		changeImageLink.LinkClicked += changeImageLink_LinkClicked;
		componentResourceManager.ApplyResources(cancelButton, ResourceKeys.br(-927832423));
		cancelButton.DialogResult = DialogResult.Cancel;
		cancelButton.Name = ResourceKeys.br(-927832423);
		cancelButton.UseVisualStyleBackColor = true;
		componentResourceManager.ApplyResources(okButton, ResourceKeys.br(-927832439));
		okButton.Name = ResourceKeys.br(-927832439);
		okButton.UseVisualStyleBackColor = true;
		okButton.Click += okButton_Click;
		componentResourceManager.ApplyResources(selectImageLink, ResourceKeys.br(-927832387));
		selectImageLink.Name = ResourceKeys.br(-927832387);
		((Label)selectImageLink).TabStop = true;
		selectImageLink.Click += selectImageLink_Click;
		viewerPanel.Controls.Add(zoomPictureBox);
		viewerPanel.Controls.Add(toolPanel);
		componentResourceManager.ApplyResources(viewerPanel, ResourceKeys.br(-927832412));
		viewerPanel.Name = ResourceKeys.br(-927832412);
		toolPanel.Controls.Add(zoomTrackBar);
		toolPanel.Controls.Add(rotateLeftPictureBox);
		toolPanel.Controls.Add(rotateRightPictureBox);
		componentResourceManager.ApplyResources(toolPanel, ResourceKeys.br(-927832495));
		toolPanel.Name = ResourceKeys.br(-927832495);
		componentResourceManager.ApplyResources(zoomTrackBar, ResourceKeys.br(-927832449));
		zoomTrackBar.Maximum = 400;
		zoomTrackBar.Minimum = 1;
		zoomTrackBar.Name = ResourceKeys.br(-927832449);
		zoomTrackBar.SmallChange = 10;
		zoomTrackBar.TickStyle = TickStyle.None;
		zoomTrackBar.Value = 100;
		zoomTrackBar.Scroll += delegate
		{
			if (!updatingZoom)
			{
				zoomPictureBox.Zoom = zoomTrackBar.Value / 100f;
			}
		};
		rotateLeftPictureBox.Cursor = Cursors.Hand;
		componentResourceManager.ApplyResources(rotateLeftPictureBox, ResourceKeys.br(-927832462));
		rotateLeftPictureBox.Image = EmbeddedImages.RotateLeftIcon();
		rotateLeftPictureBox.Name = ResourceKeys.br(-927832462);
		rotateLeftPictureBox.TabStop = false;
		rotateLeftPictureBox.Click += rotateLeftPictureBox_Click;
		rotateRightPictureBox.Cursor = Cursors.Hand;
		componentResourceManager.ApplyResources(rotateRightPictureBox, ResourceKeys.br(-927832545));
		rotateRightPictureBox.Image = EmbeddedImages.RotateRightIcon();
		rotateRightPictureBox.Name = ResourceKeys.br(-927832545);
		rotateRightPictureBox.TabStop = false;
		rotateRightPictureBox.Click += delegate
		{
			if (zoomPictureBox.Image != null)
			{
				zoomPictureBox.Image.RotateFlip(RotateFlipType.Rotate90FlipNone);
				zoomPictureBox.Invalidate();
			}
		};
		zoomPictureBox.Cursor = Cursors.SizeAll;
		componentResourceManager.ApplyResources(zoomPictureBox, ResourceKeys.br(-927832565));
		zoomPictureBox.Image = null;
		zoomPictureBox.InitialImage = null;
		zoomPictureBox.InterpolationMode = InterpolationMode.High;
		zoomPictureBox.MaximumZoom = 4f;
		zoomPictureBox.MinimumZoom = 0.25f;
		zoomPictureBox.Name = ResourceKeys.br(-927832565);
		zoomPictureBox.Zoom = 4f;
		zoomPictureBox.ZoomSteps = 0.25f;
		zoomPictureBox.ZoomChanged += delegate
		{
			updatingZoom = true;
			zoomTrackBar.Value = (int)(zoomPictureBox.Zoom * 100f);
			updatingZoom = false;
		};
		base.AcceptButton = okButton;
		componentResourceManager.ApplyResources(this, ResourceKeys.br(-927831827));
		base.AutoScaleMode = AutoScaleMode.Font;
		base.CancelButton = cancelButton;
		base.Controls.Add(viewerPanel);
		base.Controls.Add(selectImageLink);
		base.Controls.Add(buttonPanel);
		base.DoubleBuffered = true;
		base.FormBorderStyle = FormBorderStyle.FixedDialog;
		base.KeyPreview = true;
		base.MaximizeBox = false;
		base.MinimizeBox = false;
		base.Name = ResourceKeys.br(-927832520);
		base.ShowIcon = false;
		base.ShowInTaskbar = false;
		base.Load += delegate
		{
			SelectImage();
			if (!HasImageFile())
			{
				DialogResult = DialogResult.Cancel;
				Close();
			}
		};
		base.Shown += delegate
		{
			zoomPictureBox.Fit(ZoomBoxFitType.Fit);
		};
		buttonPanel.ResumeLayout(false);
		buttonPanel.PerformLayout();
		viewerPanel.ResumeLayout(false);
		toolPanel.ResumeLayout(false);
		((ISupportInitialize)zoomTrackBar).EndInit();
		((ISupportInitialize)rotateLeftPictureBox).EndInit();
		((ISupportInitialize)rotateRightPictureBox).EndInit();
		ResumeLayout(false);
	}
}
