// Plain stand-in for the SlimDX DirectX renderer, which can't be had on this machine.
// It draws nothing on a GPU; it only offers the types and members the project calls.
// This file holds the textures and the sprite that draws them.

using System;
using System.Drawing;
using System.IO;

namespace SlimDX.Direct3D9
{
    /// <summary>
    /// A texture. The stand-in reads the image with System.Drawing, so missing files and bad
    /// image data fail as they would on a real device, and keeps only the texture size.
    /// </summary>
    public class Texture : IDisposable
    {
        private readonly int width;
        private readonly int height;

        private Texture(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// A width or height of 0 takes that size from the image.
        /// </summary>
        public static Texture FromFile(Device device, string fileName, int width, int height, int levelCount,
                                       Usage usage, Format format, Pool pool, Filter filter, Filter mipFilter,
                                       int colorKey)
        {
            using (Bitmap image = new Bitmap(fileName))
            {
                return FromImage(image, width, height);
            }
        }

        /// <summary>
        /// Reads the image from the stream's current position. A width or height of 0 takes that
        /// size from the image.
        /// </summary>
        public static Texture FromStream(Device device, Stream stream, int width, int height, int levelCount,
                                         Usage usage, Format format, Pool pool, Filter filter, Filter mipFilter,
                                         int colorKey)
        {
            using (Bitmap image = new Bitmap(stream))
            {
                return FromImage(image, width, height);
            }
        }

        private static Texture FromImage(Bitmap image, int width, int height)
        {
            return new Texture(width > 0 ? width : image.Width, height > 0 ? height : image.Height);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Draws textures with a transformation. The stand-in keeps the transformation and draws
    /// nothing. Like the real one, it cannot begin between OnLostDevice and OnResetDevice.
    /// </summary>
    public class Sprite : IDisposable
    {
        private Matrix transform = Matrix.Identity;
        private bool lost;

        public Sprite(Device device)
        {
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }
        }

        public Matrix Transform
        {
            get { return transform; }
            set { transform = value; }
        }

        public void Begin(SpriteFlags flags)
        {
            if (lost)
            {
                throw new InvalidOperationException("The sprite has lost its device.");
            }
        }

        /// <summary>
        /// Draws nothing; a null texture, which the callers pass after a failed load, is accepted.
        /// </summary>
        public void Draw(Texture texture, Rectangle sourceRectangle, Color4 color)
        {
        }

        public void End()
        {
        }

        public void OnLostDevice()
        {
            lost = true;
        }

        public void OnResetDevice()
        {
            lost = false;
        }

        public void Dispose()
        {
        }
    }
}
