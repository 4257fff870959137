/*
 * Maps each mosaic style value to a newly built styler object and keeps a fixed ring of style
 * values so callers can step from one style to the next. GetStyler builds a fresh object on every
 * call. GetNextStyler only reads the list that getStylers fills once, when the static field is set
 * up.
 */
using System;
using System.Collections.Generic;

namespace ZaldeZo
{
    public static class StillMosaicStylersManager
    {
        /// <summary>
        /// Filled once when the type is first used, and shared by GetNextStyler and Stylers.
        /// </summary>
        static List<StillMosaicStylers> styleList = getStylers();

        /// <summary>
        /// Return reference to styler object from type.
        /// </summary>
        /// <param name="stylerType">Type of styler.</param>
        /// <returns>Returns styler object.</returns>
        public static IStillMosaicStyler GetStyler(StillMosaicStylers stylerType)
        {
            // Each filler case passes true as the first argument and false as the third. Its
            // non-filler twin with the same rotation style passes the opposite values.
            switch (stylerType)
            {
                case StillMosaicStylers.Classic: return new PhotoPiecesStyler(false, PhotoRotationStyle.NoRotation, true);
                case StillMosaicStylers.Bricks: return new BrickModeStyler();

                case StillMosaicStylers.ShadowedPhotos: return new PhotoPiecesStyler(false, PhotoRotationStyle.Shadowed, true);
                case StillMosaicStylers.PolaroidPhotos: return new PhotoPiecesStyler(false, PhotoRotationStyle.Polaroid, true);
   
                case StillMosaicStylers.ClassicFiller: return new PhotoPiecesStyler(true, PhotoRotationStyle.NoRotation, false);
                case StillMosaicStylers.PolaroidPhotosFiller: return new PhotoPiecesStyler(true, PhotoRotationStyle.Polaroid, false);
                case StillMosaicStylers.ShadowedPhotosFiller: return new PhotoPiecesStyler(true, PhotoRotationStyle.Shadowed, false);

                case StillMosaicStylers.SimpleCircles: return new CircleStyler(CircleStylers.CircleStyle.SimpleCircles);
                case StillMosaicStylers.SimpleRings: return new CircleStyler(CircleStylers.CircleStyle.SimpleRings);
                case StillMosaicStylers.PhotoCircle: return new CircleStyler(CircleStylers.CircleStyle.SmallCircles);
                case StillMosaicStylers.PhotoInsideRings: return new CircleStyler(CircleStylers.CircleStyle.InsideRings);
                case StillMosaicStylers.PhotoOutsideRings: return new CircleStyler(CircleStylers.CircleStyle.OutsideRings);

                case StillMosaicStylers.Puzzle: return new PuzzleStyler();
                case StillMosaicStylers.Window: return new WindowStyler();
                // Any value without a case here ends up in this branch.
                default: throw new Exception("Unknown styler.");
            }
        }

        public static StillMosaicStylers GetNextStyler(StillMosaicStylers currentStyler)
        {
            int stylerIndex = styleList.IndexOf(currentStyler);
            // The index wraps around the list. Puzzle, at index 13, gives (13+1)%14 = 0, which is
            // ShadowedPhotosFiller. A value missing from the list makes IndexOf return -1, which
            // also gives index 0.
            return styleList[(stylerIndex+1)%styleList.Count];    
        }

        /// <summary>
        /// This order, not the enum order, sets the cycling sequence. Each of the 14 values handled
        /// by GetStyler appears exactly once.
        /// </summary>
        static List<StillMosaicStylers> getStylers()
        {
            var res = new List<StillMosaicStylers>();
            res.Add(StillMosaicStylers.ShadowedPhotosFiller);
            res.Add(StillMosaicStylers.PhotoInsideRings);
            res.Add(StillMosaicStylers.PolaroidPhotosFiller);
            res.Add(StillMosaicStylers.Window);
            res.Add(StillMosaicStylers.ShadowedPhotos);
            res.Add(StillMosaicStylers.PolaroidPhotos);
            res.Add(StillMosaicStylers.PhotoCircle);
            res.Add(StillMosaicStylers.SimpleCircles);
            res.Add(StillMosaicStylers.SimpleRings);
            res.Add(StillMosaicStylers.Classic);
            res.Add(StillMosaicStylers.Bricks);
            res.Add(StillMosaicStylers.PhotoOutsideRings);
            res.Add(StillMosaicStylers.ClassicFiller);
            res.Add(StillMosaicStylers.Puzzle);
            return res;
        }

        /// <summary>
        /// Hands out the same list instance that GetNextStyler reads.
        /// </summary>
        public static List<StillMosaicStylers> Stylers => styleList;
    }
}
