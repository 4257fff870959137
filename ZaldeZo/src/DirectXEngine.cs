using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using SlimDX.Direct3D9;

using AdapterInformation = SlimDX.Direct3D9.AdapterInformation;
using Device = SlimDX.Direct3D9.Device;
using Font = System.Drawing.Font;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;
using Texture = SlimDX.Direct3D9.Texture;
using Sprite = SlimDX.Direct3D9.Sprite;
using Rectangle = System.Drawing.Rectangle;
using ResultCode = SlimDX.Direct3D9.ResultCode;
using Matrix = SlimDX.Matrix;
using Vector2 = SlimDX.Vector2;
using Color = System.Drawing.Color;
using Blend = SlimDX.Direct3D9.Blend;
using Capabilities = SlimDX.Direct3D9.Capabilities;
using SamplerState = SlimDX.Direct3D9.SamplerState;
using RenderState = SlimDX.Direct3D9.RenderState;
using CreateFlags = SlimDX.Direct3D9.CreateFlags;
using Exception = System.Exception;
using PresentParameters = SlimDX.Direct3D9.PresentParameters;
using ImageFormat = System.Drawing.Imaging.ImageFormat;
using Color4 = SlimDX.Color4;
using Format = SlimDX.Direct3D9.Format;
using Graphics = System.Drawing.Graphics;
using SolidBrush = System.Drawing.SolidBrush;
using StringFormat = System.Drawing.StringFormat;
using StringFormatFlags = System.Drawing.StringFormatFlags;
using TextureFilter = SlimDX.Direct3D9.TextureFilter;
using TextRenderingHint = System.Drawing.Text.TextRenderingHint;

namespace ZaldeZo
{
    /// <summary>
    /// Encapsulates entire operations of the Managed DirectX Library.
    /// </summary>
    public sealed class DirectXEngine
    {
        #region Private Fields

        /// <summary>
        /// Encapsulates a set of MDX required to performs fundamental 
        /// rendering and device enumeration
        /// </summary>
        private Device directXDevice;

        /// <summary>
        /// Encapsulates a Sprite interface used for sprite drawing.
        /// </summary>
        private Sprite directXSprite;

        /// <summary>
        /// Reflects the nature of the granted graphics resources.
        /// </summary>
        private bool isLost = false;

        /// <summary>
        /// Indicates the surface where the engine will paint.
        /// </summary>
        private Control paintSurface;

        /// <summary>
        /// Represents the clip bounds of the image being cached in memory.
        /// </summary>
        private Rectangle cacheClipBounds;

        /// <summary>
        /// Reflects whether PrePaint has begun a scene that PostPaint has not ended yet.
        /// </summary>
        private bool isSceneOpen;

        /// <summary>
        /// Encapsulates a Direct3D object with SlimDX Library 
        /// required to enumerate, identify and describe graphics
        /// accelerators.
        /// </summary>
        private Direct3D direct3D = new Direct3D();

        /// <summary>
        /// Encapsulates a set of graphics adapter information useful
        /// to gather basic adapter's configurations and retrieval 
        /// of device capabilities.
        /// </summary>
        private AdapterInformation adapterInfo;

        /// <summary>
        /// Serializes the loaded texture images to avoid 
        /// duplicating texture resources when a similar ones
        /// are explicitly demanded.
        /// </summary>
        private Dictionary<string, Texture> imageTextures =
                                              new Dictionary<string, Texture>();


        /// <summary>
        /// Serializes the drawn text textures to avoid 
        /// duplicating texture resources when a similar ones
        /// are explicitly demanded.
        /// </summary>
        private Dictionary<string, CachedText> textTextures =
                                                 new Dictionary<string, CachedText>();

        /// <summary>
        /// FIFO image textures queue.
        /// </summary>
        private Queue<string> imageTexturesQueue =
                                                 new Queue<string>();

        /// <summary>
        /// Represents the maximal capacity of loaded images that can be resident
        /// in the system memory.
        /// </summary>
        private short resourcesSize = 10;


        #endregion Private Fields

        #region Member Classes

        #region CachedText

        /// <summary>
        /// Encapsulates serialized image and its properties.
        /// </summary>
        private sealed class CachedText
        {
            /// <summary>
            /// Texture built from the rendered text bitmap; null when the bitmap could not be
            /// converted, since FromBitmap returns null on failure.
            /// </summary>
            public Texture TextureHandle;

            /// <summary>
            /// Represents the size of the image in hand.
            /// </summary>
            public Size ImageSize;
        }

        #endregion CachedText

        #endregion Member Classes

        #region Constructors
        #endregion Constructors

        #region Private Methods

        /// <summary>
        /// Allocates and initializes a new instance of the PresentParameters class
        /// </summary>
        /// <returns>The presentation parameters matching the paint surface.</returns>
        private PresentParameters Presentation()
        {
            PresentParameters pp = new PresentParameters();
            pp.Windowed = true;
            // The back buffer is tied to the paint surface's window handle and current client
            // size, so a resize changes what a reset must supply.
            pp.DeviceWindowHandle = PaintSurface.Handle;
            pp.SwapEffect = SwapEffect.Discard;
            pp.AutoDepthStencilFormat = Format.D16;
            pp.EnableAutoDepthStencil = true;
            pp.BackBufferWidth = PaintSurface.Width;
            pp.BackBufferHeight = PaintSurface.Height;

            // Always reads adapter 0, the same adapter the device is created on and whose caps
            // DeviceCapabilities queries.
            adapterInfo = direct3D.Adapters[0];

            // Matches the back buffer to the desktop's current format, which a windowed device
            // uses.
            pp.BackBufferFormat = adapterInfo.CurrentDisplayMode.Format;

            return pp;
        }

        /// <summary>
        /// Loads an image from the specified file into a 32-bit ARGB texture.
        /// </summary>
        /// <param name="imagePath">the specified image file to be loaded.</param>
        /// <returns>Loaded texture resource</returns>
        private Texture FromFile(string imagePath)
        {
            // Null or empty paths yield no texture.
            if (string.IsNullOrEmpty(imagePath))
            {
                return null;
            }

            // Any load failure, such as a missing file or an unsupported format, becomes a null
            // result instead of an exception.
            try
            {
                // Width and height of 0 take the size from the file; one mip level and no
                // filtering keep pixels as stored; the managed pool lets Direct3D restore the
                // texture itself after a device reset.
                return Texture.FromFile(directXDevice, //device
                                                imagePath, //image path
                                                0, //default width
                                                0, //default height
                                                1, //default number of mipmap levels in the texture resource
                                                Usage.None, //default resource utilization
                                                SlimDX.Direct3D9.Format.A8R8G8B8, //premultiplied 32-bit ARGB
                                                Pool.Managed, //system memory which specifies mananged resources pool
                                                Filter.None, //no image filtering
                                                Filter.None, //no mipmap filtering
                                                0); //no color key
            }
            catch
            {
                // A null texture tells the caller that the load failed.
                return null;
            }
        }

        /// <summary>
        /// Converts the specified bitmap into a 32-bit ARGB texture.
        /// </summary>
        /// <param name="imageBitmap">the specified image to be loaded.</param>
        /// <returns>Loaded texture resource</returns>
        private Texture FromBitmap(Bitmap imageBitmap)
        {
            // A null bitmap gives no texture instead of an exception.
            if (imageBitmap == null)
            {
                return null;
            }

            MemoryStream stream = null;

            try
            {
                // The bitmap is round-tripped through PNG in memory so the texture loader can read
                // it as an image file, alpha channel included.
                stream = new MemoryStream();
                imageBitmap.Save(stream, ImageFormat.Png);
                // Rewinds the stream, because Save leaves the position at the end and the loader
                // would otherwise read nothing.
                stream.Position = 0;

                // The bitmap's own width and height are passed so the texture has exactly the
                // bitmap's size, which the sprite source rectangles rely on.
                return Texture.FromStream(directXDevice, //device
                                                stream, //image stream
                                                imageBitmap.Width, //image width
                                                imageBitmap.Height, //image height
                                                1, //default number of mipmap levels in the texture resource
                                                Usage.None, //default resource utilization                   
                                                SlimDX.Direct3D9.Format.A8R8G8B8, //bitmap format
                                                Pool.Managed, //system memory which specifies mananged resources pool
                                                Filter.None, //no image filtering
                                                Filter.None, //no mipmap filtering
                                                0); //no color key
            }
            catch
            {
                return null;
            }
            finally
            {
                // The stream is disposed whether or not the texture load threw.
                if (stream != null)
                {
                    stream.Dispose();
                    stream = null;
                }
            }
        }

        /// <summary>
        /// Verifies device availability.
        /// </summary>
        private void VerifyDevice()
        {
            // Polls the device state; the result decides whether drawing may go on, must wait, or
            // needs a reset.
            SlimDX.Result result = directXDevice.TestCooperativeLevel();

            if (result.IsFailure)
            {
                // Lost and not yet resettable: drawing stays suspended and the next paint polls
                // again.
                if (result == ResultCode.DeviceLost)
                {
                    isLost = true;
                    return;
                }

                // The device can now be reset, so it is rebuilt and drawing resumes.
                if (result == ResultCode.DeviceNotReset)
                {
                    try
                    {
                        ResetDevice();
                        isLost = false;
                        return;
                    }
                    catch (Exception ex)
                    {
                        // A reset failure propagates to the paint caller, and isLost keeps its
                        // previous value.
                        throw ex;
                    }
                }
            }
            else
            {
                // Any success clears the lost flag so painting resumes.
                isLost = false;
            }
        }

        /// <summary>
        /// Resets the current graphics adapter
        /// </summary>
        public void ResetDevice()
        {
            // The sprite lets go of its device resources before the device is reset, and takes
            // them again after.
            if (directXSprite != null)
            {
                directXSprite.OnLostDevice();
            }

            // Cached textures are released and reloaded before the device reset is issued.
            ReprocessResources();

            // The present parameters are rebuilt, so a new control size becomes the new back
            // buffer size.
            directXDevice.Reset(new PresentParameters[] { Presentation() });

            if (directXSprite != null)
            {
                directXSprite.OnResetDevice();
            }
        }

        /// <summary>
        /// Checks out graphics card capabilities to be verified whether it's
        /// suitable to serve as the graphics adapter.
        /// </summary>
        private CreateFlags DeviceCapabilities(ref Device interfaceDevice)
        {
            // Caps come from adapter 0 with a hardware device, matching the device created in
            // InitializeEngine.
            Capabilities directxCaps = direct3D.GetDeviceCaps(0, DeviceType.Hardware);
            // Software vertex processing is the fallback when the card lacks hardware transform
            // and lighting.
            CreateFlags flags = CreateFlags.SoftwareVertexProcessing;

            if ((directxCaps.DeviceCaps & DeviceCaps.HWTransformAndLight) != 0)
            {
                // Assignment, not OR, because software and hardware vertex processing are mutually
                // exclusive flags.
                flags = CreateFlags.HardwareVertexProcessing;
            }

            if ((directxCaps.DeviceCaps & DeviceCaps.PureDevice) != 0)
            {
                // Pure device is added only on top of the chosen vertex processing mode.
                flags |= CreateFlags.PureDevice;
            }

            return flags;
        }

        /// <summary>
        /// Encapsulates a text derivation.
        /// </summary>
        /// <param name="font">The font which is being derived.</param>
        /// <param name="text">The text which will be derived.</param>
        /// <param name="style">The colour, shadow and direction the text is drawn with.</param>
        /// <returns>The key identifying the text drawn with the font and style.</returns>
        private string GetDerivate(Font font, string text, string style)
        {
            // The key is the font's hash code, then the style, then the text, so the same text
            // drawn in another colour or style is rendered anew.
            return font.GetHashCode().ToString() + style + text;
        }

        /// <summary>
        /// Performs derivation operations on the texts to be drawn;
        /// like measuring the real text size.
        /// </summary>
        /// <param name="font">The font which is being derived.</param>
        /// <param name="text">The text being processed.</param>
        /// <param name="color">The color of the text.</param>
        /// <param name="shadowed">shadow to be applied to the text?</param>
        /// <param name="shadowColor">the color inherent to the shadow.</param>
        /// <param name="rightToLeft">The direction of the text.</param>
        /// <returns>The key to the derivate.</returns>
        private string SurveyText(Font font, string text, Color color,
                                bool shadowed, Color shadowColor, bool rightToLeft)
        {
            // Text is rendered to a texture only once per key; later calls just return the key.
            string derivate = GetDerivate(font, text, string.Format("|{0},{1},{2},{3}|",
                                          color.ToArgb(), shadowed, shadowColor.ToArgb(), rightToLeft));

            if (!textTextures.ContainsKey(derivate))
            {
                // quietly measure the text
                SizeF size = SizeF.Empty;

                // Measuring goes through the surface's own Graphics so the size matches the
                // control's resolution.
                using (Graphics g = PaintSurface.CreateGraphics())
                {
                    size = g.MeasureString(text, font);
                }

                // One extra pixel in each direction leaves room for the shadow drawn at offset (1,
                // 1).
                if (shadowed)
                {
                    size.Width += 1;
                    size.Height += 1;
                }

                StringFormat stringFormat = null;

                // Without right-to-left, a null format draws with default layout.
                if (rightToLeft)
                {
                    stringFormat = new StringFormat(StringFormatFlags.DirectionRightToLeft); // right to left format - Hebrew, Arabic etc...
                    stringFormat.Alignment = StringAlignment.Far;
                }

                // quietly draw the text
                Bitmap textBitmap = new Bitmap((int)size.Width, (int)size.Height);

                using (Graphics g = Graphics.FromImage(textBitmap))
                {
                    // Anti-aliasing uses the bitmap's alpha channel, which the sprite blends
                    // later.
                    g.TextRenderingHint = TextRenderingHint.AntiAlias;

                    if (shadowed)
                    {
                        // The shadow is drawn first so the main text lands on top of it.
                        g.DrawString(text, font, new SolidBrush(Color.FromArgb(shadowColor.A, shadowColor)),
                                     new PointF(1, 1), stringFormat);
                    }

                    g.DrawString(text, font, new SolidBrush(Color.FromArgb(color.A, color)),
                                 new PointF(), stringFormat);
                }

                // bundle it
                CachedText textTexture = new CachedText();
                // A null handle is stored if conversion fails; the entry still occupies the key.
                textTexture.TextureHandle = FromBitmap(textBitmap);
                // ToSize truncates fractional sizes, matching the bitmap dimensions built from the
                // same truncated width and height.
                textTexture.ImageSize = size.ToSize();

                // Changing text such as a counter would add a texture per string, so a full cache
                // is emptied before the new text is added.
                if (textTextures.Count >= resourcesSize)
                {
                    foreach (CachedText cachedText in textTextures.Values)
                    {
                        if (cachedText.TextureHandle != null) { cachedText.TextureHandle.Dispose(); }
                    }

                    textTextures.Clear();
                }

                textTextures.Add(derivate, textTexture);
                // The bitmap is no longer needed once its pixels are in the texture.
                textBitmap.Dispose();
                textBitmap = null;
            }

            // Callers look the texture up again by this key.
            return derivate;
        }

        /// <summary>
        /// Obtains needed texture filtering capabilities.
        /// </summary>
        private void FilteringCapabilities()
        {
            //Texture Filtering Capabilities.
            Capabilities dxCaps = directXDevice.Capabilities;

            //Use anisotropic minification if you can.
            if ((dxCaps.TextureFilterCaps & FilterCaps.MinAnisotropic) != 0)
            {
                // Stages 0 and 1 get the same filter; anisotropic is preferred, then linear, else
                // the device default stays.
                directXDevice.SetSamplerState(0, SamplerState.MinFilter, TextureFilter.Anisotropic);
                directXDevice.SetSamplerState(1, SamplerState.MinFilter, TextureFilter.Anisotropic);
            }
            else if ((dxCaps.TextureFilterCaps & FilterCaps.MinLinear) != 0)
            {
                directXDevice.SetSamplerState(0, SamplerState.MinFilter, TextureFilter.Linear);
                directXDevice.SetSamplerState(1, SamplerState.MinFilter, TextureFilter.Linear);
            }

            //Use anisotropic magnification if you can.
            if ((dxCaps.TextureFilterCaps & FilterCaps.MagAnisotropic) != 0)
            {
                // Magnification follows the same preference order as minification.
                directXDevice.SetSamplerState(0, SamplerState.MagFilter, TextureFilter.Anisotropic);
                directXDevice.SetSamplerState(1, SamplerState.MagFilter, TextureFilter.Anisotropic);
            }
            else if ((dxCaps.TextureFilterCaps & FilterCaps.MagLinear) != 0)
            {
                directXDevice.SetSamplerState(0, SamplerState.MagFilter, TextureFilter.Linear);
                directXDevice.SetSamplerState(1, SamplerState.MagFilter, TextureFilter.Linear);
            }
        }

        #endregion Private Methods

        #region Public Methods

        /// <summary>
        /// Sets the clip bounds of the graphics in hand.
        /// </summary>
        /// <param name="rect">The rectangular clip bounds to be set.</param>
        public void SetClipBounds(Rectangle rect)
        {
            //Enable the scissor test.
            directXDevice.SetRenderState(RenderState.ScissorTestEnable, true);

            //Sets the scissor target areas
            directXDevice.ScissorRect = rect;
        }

        /// <summary>
        /// Initializes the graphics engine resources.
        /// </summary>
        /// <param name="paintSurface">The control on which the engine paints.</param>
        public void InitializeEngine(Control paintSurface)
        {
            // The surface must be set first because Presentation and the device constructor read
            // its handle and size.
            this.paintSurface = paintSurface;

            // Fresh caches start empty.
            imageTextures = new Dictionary<string, Texture>();
            textTextures = new Dictionary<string, CachedText>();

            // create the d3d dev
            this.directXDevice = new Device(this.direct3D, 0, DeviceType.Hardware,
                                            PaintSurface.Handle, DeviceCapabilities(ref directXDevice),
                                            new PresentParameters[] { Presentation() });

            // obtain graphics card server capabilities
            FilteringCapabilities();

            // enable alpha blending
            directXDevice.SetRenderState<Blend>(RenderState.SourceBlend, Blend.SourceAlpha);
            // Standard "over" blending: destination = source × alpha + destination × (1 − alpha).
            directXDevice.SetRenderState<Blend>(RenderState.DestinationBlend, Blend.InverseSourceAlpha);
            // Blending has to be on for text and image transparency to show.
            directXDevice.SetRenderState(RenderState.AlphaBlendEnable, true);

            // The sprite is created last, after the device exists.
            directXSprite = new Sprite(directXDevice);
        }

        /// <summary>
        /// Prepares the graphics engine for scene drawing.
        /// </summary>
        /// <param name="e">The paint event arguments created by the control.</param>
        public void PrePaint(PaintEventArgs e)
        {
            // PrePaint and PostPaint share this lock so a scene is opened and closed as one pair.
            lock (this) // lock
            {
                // An open scene is left as it is: a second PrePaint before PostPaint does
                // nothing.
                if (isSceneOpen) { return; }
                // A lost device is polled once; if still lost, the frame is skipped and PostPaint
                // finds no open scene.
                if (isLost) { VerifyDevice(); }
                if (isLost) { return; }

                // BeginScene comes before sprite Begin, and PostPaint ends them in reverse order.
                directXDevice.BeginScene();
                directXSprite.Begin(SpriteFlags.AlphaBlend);

                isSceneOpen = true;
            }// end lock
        }

        /// <summary>
        /// Clears the current background to the color specified by the control objects.
        /// </summary>
        /// <param name="paintBrush">The host control brush to be utilized in painting.</param>
        public void PaintBackground(PaintEventArgs e, Brush paintBrush)
        {
            // return on responsibility delegation
            if (isLost) { return; }

            // Non-solid brushes have no single colour, so the background becomes black.
            Color col = Color.Black;

            if (paintBrush is SolidBrush)
            {
                SolidBrush p = paintBrush as SolidBrush;
                col = p.Color;
            }

            // clear the scene
            directXDevice.Clear(ClearFlags.Target, (Color4)col, 1.0f, 0);
        }

        /// <summary>
        /// Paints the specified text specifying its corresponding color, position and font.
        /// </summary>
        /// <param name="e">The paint event arguments created by the control.</param>
        /// <param name="text">Encapsulates the text to be drawn.</param>
        /// <param name="color">The color of the text.</param>
        /// <param name="position">The position where the text will be drawn inside the control.</param>
        /// <param name="font">Encapsulates the font of the text to be drawn.</param>
        /// <param name="shadowed">determines whether the text to be drawn is shadowed?</param>
        /// <param name="shadowColor">The shadow color which will be used to shade the text.</param>
        public void PaintText(PaintEventArgs e, string text, Font font, Color color,
                              PointF position, bool shadowed, Color shadowColor,
                              Point shadowOffset, float zoom, float angle, bool rightToLeft)
        {
            // return on responsibility delegation
            if (isLost) { return; }

            // return on invalid parameters
            if (string.IsNullOrEmpty(text)) { return; }

            // Renders and caches the text on first use; after this the key is present.
            string derivate = SurveyText(font, text, color, shadowed, shadowColor, rightToLeft);

            // explicity fetch text derivation
            CachedText textTexture = textTextures[derivate];

            // normalized coordinates
            Vector2 drawPoints = new Vector2(PaintSurface.Width * position.X - textTexture.ImageSize.Width * position.X,
                                             PaintSurface.Height * position.Y - textTexture.ImageSize.Height * position.Y);

            // 50% adjustment - center rotation
            Vector2 translationPoints = new Vector2(textTexture.ImageSize.Width * 0.5f, textTexture.ImageSize.Height * 0.5f);

            // rotate and transform the sprite accordingly
            directXSprite.Transform = Matrix.Transformation2D(Vector2.Zero,
                                                             0.0f,
                                                             new Vector2(zoom, zoom),
                                                             translationPoints,
                                                             angle,
                                                             new Vector2(drawPoints.X, drawPoints.Y));

            // draw the text onto directx surface
            directXSprite.Draw(textTexture.TextureHandle,
                               new Rectangle(Point.Empty, textTexture.ImageSize),
                               (Color4)Color.FromArgb(color.A, Color.White));

            // restore previous transformation settings
            directXSprite.Transform = Matrix.Identity;
        }

        /// <summary>
        /// Paints the specified image on the graphic rendering control.
        /// </summary>
        /// <param name="e">The paint event arguments created by the control.</param>
        /// <param name="imagePath">The path of the image resource to be drawn.</param>
        /// <param name="position">The position where the image will be drawn inside the control.</param>
        /// <param name="alpha">The alpha factor applied to the drawn image.</param>
        public void PaintImage(PaintEventArgs e, string imagePath, Point position,
                               int alpha, float zoomX, float zoomY, float angle)
        {
            // return on responsibility delegation
            if (isLost) { return; }

            // Loads and caches the file on first use; the path itself is the cache key.
            if (!PreProcessImage(imagePath)) { return; }

            // scaling and rotation around the origin
            Vector2 translationPoints = new Vector2();

            // rotate and transform the sprite accordingly
            directXSprite.Transform = Matrix.Transformation2D(translationPoints,
                                                              0.0f,
                                                              new Vector2(zoomX, zoomY),
                                                              translationPoints,
                                                              angle,
                                                              new Vector2(position.X, position.Y));

            // draw the texture onto directx surface
            directXSprite.Draw(imageTextures[imagePath],
                               cacheClipBounds,
                               (Color4)Color.FromArgb(alpha, Color.White));

            // restore previous transformation settings
            directXSprite.Transform = Matrix.Identity;
        }

        /// <summary>
        /// Paints the specified image on the graphic rendering control.
        /// </summary>
        /// <param name="e">The paint event arguments created by the control.</param>
        /// <param name="image">The image which is to be drawn.</param>
        /// <param name="position">The position where the image will be drawn inside the control.</param>
        /// <param name="alpha">The alpha factor applied to the drawn image.</param>
        public void PaintImage(PaintEventArgs e, Bitmap image, Point position,
                               int alpha, float zoomX, float zoomY, float angle)
        {
            // return on responsibility delegation
            if (isLost) { return; }

            // derive the key of the given image
            string derivate = image.GetHashCode().ToString();

            // return on unsuccessful image load
            if (!PreProcessImage(image)) { return; }

            // rotate and transform the sprite accordingly
            directXSprite.Transform = Matrix.Transformation2D(Vector2.Zero,
                                                              0.0f,
                                                              new Vector2(zoomX, zoomY),
                                                              Vector2.Zero,
                                                              angle,
                                                              new Vector2(position.X, position.Y));

            // draw the texture onto directx surface
            directXSprite.Draw(imageTextures[derivate],
                               new Rectangle(Point.Empty, image.Size),
                               (Color4)Color.FromArgb(alpha, Color.White));

            // restore previous transformation settings
            directXSprite.Transform = Matrix.Identity;
        }

        /// <summary>
        /// Finalizes the graphics engine scene and presents drawn objects to
        /// the visible surface.
        /// </summary>
        /// <param name="e">The paint event arguments created by the control.</param>
        public void PostPaint(PaintEventArgs e)
        {
            // Runs only if PrePaint opened a scene under the same lock.
            lock (this) // lock
            {
                if (!isSceneOpen) { return; }
                if (isLost) { return; }

                // Sprite End flushes batched draws and must precede EndScene.
                directXSprite.End();
                directXDevice.EndScene();

                // Present is where a lost device is usually reported.
                try
                {
                    directXDevice.Present();
                }
                catch (System.Threading.ThreadAbortException)
                {
                    // Thread aborts are rethrown rather than treated as a lost device.
                    throw;
                }
                catch
                {
                    //we lost the device, elegantly ignore this call and 
                    //restore the device on next paint call.
                    VerifyDevice();
                }

                // The scene is marked closed even when Present failed, so the next PrePaint can
                // start a new one.
                isSceneOpen = false;
            }// end lock
        }

        /// <summary>
        /// Frees the graphics engine resources.
        /// </summary>
        public void FinalizeEngine()
        {
            // Textures are released before the device that owns them.
            ClearResources();

            // Nulling the caches makes the null checks in PreProcessImage and ReprocessResources
            // skip their work after shutdown.
            imageTextures = null;
            textTextures = null;

            directXSprite.Dispose();
            directXSprite = null;

            directXDevice.Dispose();
            directXDevice = null;
        }

        /// <summary>
        /// Trims the texture resource specified by an image file's path.
        /// </summary>
        /// <param name="imagePath">Path to the image acquiring texture trimming and premultipled alpha</param>
        public bool PreProcessImage(string imagePath)
        {
            // A cached path is not loaded again.
            return imageTextures.ContainsKey(imagePath) || PreProcessImage(imagePath, FromFile(imagePath));
        }

        /// <summary>
        /// Trims the texture resource specified by a bitmap image.
        /// </summary>
        /// <param name="image">The image acquiring texture trimming and premultipled alpha</param>
        public bool PreProcessImage(Bitmap image)
        {
            //Evaluate the derivation of the given bitmap image.
            string derivate = image.GetHashCode().ToString();

            // bail out on invalid parameters.
            if (imageTextures == null) { return true; }

            // reuse existing resource
            if (!imageTextures.ContainsKey(derivate))
            {
                // The bitmap is converted only when its key is not cached yet.
                return PreProcessImage(derivate, FromBitmap(image));
            }

            return true;
        }

        /// <summary>
        /// A generic method used to post process loaded textures.
        /// </summary>
        /// <param name="resourcePath">The path to the resource being processed.</param>
        /// <param name="loadedImage">The loaded version of the image acquirred from respective file.</param>
        /// <returns>False if the image could not be loaded, true otherwise.</returns>
        private bool PreProcessImage(string resourcePath, Texture loadedImage)
        {
            // A failed load is not cached, so nothing is drawn from it.
            if (loadedImage == null) { return false; }

            // Existing entries are kept; a duplicate key leaves the cache unchanged.
            if (!imageTextures.ContainsKey(resourcePath))
            {
                imageTextures.Add(resourcePath, loadedImage);

                // bundle it;
                imageTexturesQueue.Enqueue(resourcePath);

                // check resources size
                if (imageTextures.Count > resourcesSize)
                {
                    // get the path of the earlier loaded image
                    string resourceVictim = imageTexturesQueue.Dequeue();

                    // The victim may already have been removed elsewhere, hence the check.
                    if (imageTextures.ContainsKey(resourceVictim))
                    {
                        // dispose and free loaded image
                        if (imageTextures[resourceVictim] != null)
                        {
                            imageTextures[resourceVictim].Dispose();
                            imageTextures[resourceVictim] = null;
                        }

                        imageTextures.Remove(resourceVictim);
                    }
                }

                // serialize earlier cash clip bounds privately
                cacheClipBounds = new Rectangle(Point.Empty, PaintSurface.Size);
            }

            return true;
        }

        /// <summary>
        /// Reprocess resource if needed.
        /// </summary>
        public void ReprocessResources()
        {
            if (imageTextures != null)
            {
                // Keys are copied first because the loop removes and re-adds entries, which would
                // break a live enumeration.
                string[] resources = new string[imageTextures.Count];
                imageTextures.Keys.CopyTo(resources, 0);

                for (int i = 0; i < resources.Length; ++i)
                {
                    string resourcePath = resources[i];

                    if (imageTextures.ContainsKey(resourcePath))
                    {
                        if (imageTextures[resourcePath] != null)
                        {
                            imageTextures[resourcePath].Dispose();
                            imageTextures[resourcePath] = null;
                        }
                    }

                    // Each removed key also leaves the queue, and PreProcessImage enqueues it
                    // again.
                    imageTexturesQueue.Dequeue();
                    imageTextures.Remove(resourcePath);

                    // Reloading only works for path keys; a bitmap hash key loads no file and is
                    // left out, so the bitmap is converted again when it is next drawn.
                    PreProcessImage(resourcePath);
                }
            }

            if (textTextures != null)
            {
                foreach (KeyValuePair<string, CachedText> textTexture in textTextures)
                {
                    if (textTexture.Value != null)
                    {
                        textTexture.Value.TextureHandle.Dispose();
                    }

                    textTexture.Value.TextureHandle = null;
                }
            }

            // Text textures are rebuilt lazily by SurveyText on the next draw.
            textTextures.Clear();
        }

        /// <summary>
        /// Frees the loaded image resources.
        /// </summary>
        public void ClearResources()
        {
            if (imageTextures != null)
            {
                foreach (KeyValuePair<string, Texture> kvp in imageTextures)
                {
                    // A null entry has nothing to release.
                    if (kvp.Value == null) { continue; }
                    kvp.Value.Dispose();
                }

                // The FIFO queue is not cleared here, so it can still hold keys no longer in the
                // dictionary.
                imageTextures.Clear();
            }

            if (textTextures != null)
            {
                foreach (KeyValuePair<string, CachedText> textTexture in textTextures)
                {
                    if (textTexture.Value != null)
                    {
                        textTexture.Value.TextureHandle.Dispose();
                    }
                }

                textTextures.Clear();
            }
        }

        #endregion Public Methods

        #region Public Properties

        /// <summary>
        /// Gets or sets the paint surface of the engine.
        /// </summary>
        public Control PaintSurface
        {
            get { return paintSurface; }
            set { paintSurface = value; }
        }

        /// <summary>
        /// Reflects the maximal image caching size.
        /// </summary>
        public short MaximalImageCaching
        {
            // Evictions happen only on insert, so lowering this value does not shrink the cache at
            // once.
            get { return resourcesSize; }
            set { resourcesSize = value; }
        }

        /// <summary>
        /// Reflects the current clip bounds being used by the engine.
        /// </summary>
        public Rectangle ClipBounds
        {
            // Reads the live scissor rectangle from the device, which needs the device to exist.
            get { return directXDevice.ScissorRect; }
        }

        /// <summary>
        /// Clears the current working surface.
        /// </summary>
        public void ClearSurface()
        {
            // Clears colour and depth, unlike PaintBackground, which clears only the colour
            // target.
            directXDevice.Clear(ClearFlags.Target | ClearFlags.ZBuffer,
                                (Color4)Color.Black, 1.0f, 0);
        }

        #endregion Public Properties
    }
}
