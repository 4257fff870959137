/*
 * Spreads a photo's tones in place. It builds an intensity histogram and turns its running total
 * into a 0–255 mapping, which is histogram equalization that leaves out intensity-0 pixels. It
 * then smooths that mapping with a Gaussian and blends it with the unchanged level. Last, it
 * scales each pixel's three channels by the ratio of mapped to original intensity, so each channel
 * keeps its share of the colour.
 */
using System;
using System.Drawing;

namespace ZaldeZo
{
    public sealed class AutoLevelsFilter
    {
        public unsafe void Process(IPhoto photo)
        {
            long[] smoothedLevels;
            // Per-level target intensity: first the equalized value, later the smoothed and
            // blended value.
            long[] levels = new long[256];
            long totalPixels = photo.Size.Width * photo.Size.Height;
            int levelCount = 256;
            // histogram counts pixels per ImageHelper intensity; cumulative holds running totals,
            // so cumulative[255] equals totalPixels.
            long[] histogram = new long[256];
            long[] cumulative = new long[256];
            for (int x = 0; x < photo.Size.Width; x++)
            {
                for (int y = 0; y < photo.Size.Height; y++)
                {
                    byte* pixel = photo.GetPixelPointer(x, y);
                    int pixelIntensity = ImageHelper.GetPixelIntensity(pixel);
                    histogram[pixelIntensity]++;
                }
            }
            cumulative[0] = histogram[0];
            for (int level = 1; level < 256; level++)
            {
                cumulative[level] = cumulative[level - 1] + histogram[level];
            }
            // An empty or all-black photo has no levels to spread and is left as it is.
            if (totalPixels == cumulative[0])
                return;
            for (int level = 0; level < 256; level++)
            {
                // Maps each level to its cumulative share, excluding intensity-0 pixels. For
                // example, cumulative[0]=0, total 100, cumulative[128]=50 gives 50*255/100 = 127.
                levels[level] = ((cumulative[level] - cumulative[0]) * (levelCount - 1)) / (totalPixels - cumulative[0]);
            }
            byte requestedRadius = 50;
            byte minRadius = 8;
            byte maxRadius = 0x80;
            // Clamps the fixed request to 8–128, which keeps it at 50. sigma is then 6.25, so the
            // ±50 window spans eight sigmas.
            byte radius = Math.Min(Math.Max(requestedRadius, minRadius), maxRadius);
            float sigma = radius / 8f;
            // Normal-curve constant 1/(sigma·√(2π)), so the weights over the window add up to
            // about 1 and the smoothed values keep their scale.
            double gaussFactor = 1.0 / (sigma * Math.Sqrt(6.2831853071795862));
            double twoSigmaSquared = 2.0 * sigma * sigma;
            smoothedLevels = new long[256];
            int pixelValue = 0;
            while ( pixelValue < 256)
            {
                double sum = 0.0;
                // Samples beyond 0 or 255 reuse the end levels through clampedIndex, so the two
                // ends are not pulled toward zero.
                for (int sample = pixelValue - radius; sample < (pixelValue + radius); sample++)
                {
                    int clampedIndex = Math.Min(Math.Max(sample, 0), 0xff);
                    double weight = gaussFactor * Math.Exp(-(((sample - pixelValue) * (sample - pixelValue)) / twoSigmaSquared));
                    sum += levels[clampedIndex] * weight;
                }
                smoothedLevels[pixelValue] = (int)sum;
                pixelValue++;
            }
            levels = smoothedLevels;
            for (int level = 0; level < 256; level++)
            {
                // Mixes 100/255 of the smoothed level with 155/255 of the level itself. For level
                // 128 with smoothed 127 this gives 49.8 + 77.8 = 127.6, stored as 127.
                levels[level] = (byte)((((100L * levels[level]) / 255f) + ((155f * level) / 255f)));
            }
            for (int x = 0; x < photo.Size.Width; x++)
            {
                for (int y = 0; y < photo.Size.Height; y++)
                {
                    byte* pixel = photo.GetPixelPointer(x, y);
                    int intensity = ImageHelper.GetPixelIntensity(pixel);
                    // Black pixels have no ratio to scale by, since that would divide by zero, so
                    // they are set to 0.
                    if (intensity == 0)
                    {
                        *(pixel + 2) = *(pixel + 1) = *pixel = 0;
                    }
                    else
                    {
                        // Each channel becomes channel·target/intensity, clamped to 0–255. For
                        // intensity 100, target 120 and red 80, red becomes 96.
                        long target = levels[intensity];
                        *(pixel + 2) = (byte)Math.Min(Math.Max(((*(pixel + 2)) * target) / ((float)intensity), 0f), 255f);
                        *(pixel + 1) = (byte)Math.Min(Math.Max(((*(pixel + 1)) * target) / ((float)intensity), 0f), 255f);
                        *(pixel) = (byte)Math.Min(Math.Max(((*(pixel)) * target) / ((float)intensity), 0f), 255f);
                    }
                }
            }
        }
    }
}
