/*
 * Works out the mean CIELAB colour of a whole photo or of one rectangle in it. Each pixel is read
 * through a raw pointer, with bytes +2, +1 and +0 taken as red, green and blue, and converted with
 * LabColor.FromRgb. L, a and b are summed separately and then divided by the pixel count. For the
 * whole photo only its thumbnail is read.
 */
using System;
using System.Drawing;

namespace ZaldeZo
{
    public class AverageStatsGenerator : StandardStatsFactory
    {
        protected override unsafe LabColor InternalComputePhotoColor(IPhoto photo)
        {
            IPhoto thumbnail = photo.Thumbnail;

            // Thumbnail reads are bracketed by EnterProtectedMode and ExitProtectedMode(false), so
            // the two calls must stay paired.
            thumbnail.EnterProtectedMode();

            double l = 0.0;
            double a = 0.0;
            double b = 0.0;
            // The divisor is the full thumbnail area, because every thumbnail pixel is visited.
            long total = thumbnail.Size.Width * thumbnail.Size.Height;

            for (int x = 0; x < thumbnail.Size.Width; x++)
            {
                for (int y = 0; y < thumbnail.Size.Height; y++)
                {
                    byte* pixelPtr = thumbnail.GetPixelPointer(x, y);

                    LabColor currentColor = LabColor.FromRgb(*( pixelPtr + 2), *( pixelPtr + 1), *pixelPtr);

                    l += currentColor.L;
                    a += currentColor.A;
                    b += currentColor.B;
                    
                }
            }
            thumbnail.ExitProtectedMode(false);

            return LabColor.FromLab(l / total, a / total, b / total);
        }

        protected override unsafe LabColor InternalComputeAreaColor(IPhoto photo, Rectangle rect)
        {
            double l = 0.0;
            double a = 0.0;
            double b = 0.0;
            long total = 0;

            byte* pixelPtr = null;

            // The rectangle is clipped to the photo first. On a 10×10 photo, (-5,-5,20,20) becomes
            // 0..10 on both axes, since Right is -5+20=15 and is capped at 10.
            int left = Math.Max(rect.Left, 0);
            int top = Math.Max(rect.Top, 0);
            int right = Math.Min(rect.Right, photo.Size.Width);
            int bottom = Math.Min(rect.Bottom, photo.Size.Height);

            for (int x = left; x < right; x++)
            {
                for (int y = top; y < bottom; y++)
                {
                    pixelPtr = photo.GetPixelPointer(x, y);

                    LabColor currentColor = LabColor.FromRgb(*( pixelPtr + 2), *( pixelPtr + 1), *pixelPtr);

                    l += currentColor.L;
                    a += currentColor.A;
                    b += currentColor.B;

                    total++;
                }
            }

            LabColor areaColor = LabColor.Empty;

            // An area with no overlap counts no pixels and returns LabColor.Empty instead of
            // dividing by zero.
            if (total > 0)
            {
                areaColor = LabColor.FromLab(l / total, a / total, b / total);
            }

            return areaColor;
        }

        protected override string CacheFilename
        {
            get
            {
                return ("CbTdvfsdBwfsbhf-wdrScvf");
            }
        }
    }
}
