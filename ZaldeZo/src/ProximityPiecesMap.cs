/*
 * Sorts photos by Lab color into a three-dimensional grid, each cell spanning ProximityGroupSize
 * units of L, A and B, and returns a photo for a requested color. AddPiece maps a color to a cell
 * with CalculateIndexes and appends the photo there, creating the cell on first use.
 * GetSimilarPiece maps its color the same way and, when that cell is null, asks
 * GetNearestPiecesGroup to search ever larger boxes around it. All instance methods share the grid
 * and the piece count, and Clear replaces both with empty ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZaldeZo
{
    public class ProximityPiecesMap : IPiecesMap
    {
        public const int DEFAULT_PROXIMITY_GROUP_SIZE = 4;
        public const float DEFAULT_LIGHTNESS_WEIGHT_RATIO = 2.0f;

        #region Attributes
        /// <summary>
        /// Indexed as [L, A, B]. A cell stays null until AddPiece first puts a piece into it.
        /// </summary>
        PieceCollection[, ,] _map;
        int _piecesCount;
        int _proximityGroupSize;
        float _lightnessWeightRatio;
        /// <summary>
        /// Static, so every instance draws from this one generator.
        /// </summary>
        static readonly Random _rand = new Random(Environment.TickCount);
        #endregion

        #region Properties

        public int ProximityGroupSize
        {
            get { return _proximityGroupSize; }
            set { _proximityGroupSize = value; }
        }
        public float LightnessWeightRatio
        {
            get { return _lightnessWeightRatio; }
            set { _lightnessWeightRatio = value; }
        }

         
        #endregion

        public ProximityPiecesMap()
        {
            _proximityGroupSize = DEFAULT_PROXIMITY_GROUP_SIZE;
            _lightnessWeightRatio = DEFAULT_LIGHTNESS_WEIGHT_RATIO;
            Create();
        }

        void Create()
        {
            // The sizes follow from L spanning 0 to 100 and A and B being shifted into 0 to 255.
            // With the default group size of 4 this gives 26 x 64 x 64 cells, so the largest index
            // from CalculateIndexes, (25, 63, 63), still fits. The grid keeps this size until
            // Clear calls Create again.
            _map = new PieceCollection
                [
                    (int)Math.Ceiling((101f / ProximityGroupSize)),
                    (int)Math.Ceiling((256f / ProximityGroupSize)),
                    (int)Math.Ceiling((256f / ProximityGroupSize))
                ];
        }

        #region IPiecesMap Members

        /// <summary>
        /// When the color's own cell holds pieces, one of them is picked at random whatever
        /// useRandomness says. Otherwise useRandomness decides whether the search gathers every
        /// piece it meets in the first box that has any, or returns the first filled cell it finds.
        /// </summary>
        public IPhoto GetSimilarPiece(LabColor color, bool useRandomness)
        {
            PieceCollection pg;
            int[] indexes = CalculateIndexes(color);

            #region Get Colors
            if (_map[indexes[0], indexes[1], indexes[2]] != null)
                pg = _map[indexes[0], indexes[1], indexes[2]];
            else
                pg = GetNearestPiecesGroup(indexes[0], indexes[1], indexes[2], 3, useRandomness);
            #endregion

            // An empty map has no piece to give.
            if (pg.Pieces.Count == 0)
                return null;

            if (pg.Pieces.Count == 1)
                return pg.Pieces[0].Photo;

            // The upper bound of Random.Next is exclusive, so every piece of the group can be picked.
            int pick = _rand.Next(0, pg.Pieces.Count);

            return pg.Pieces[pick].Photo;
        }

        public void AddPiece(LabColor color, IPhoto piece)
        {
            int[] indexes;
            PieceCollection pg;

            // Serializes AddPiece calls, so two of them cannot both create the same cell or lose
            // an increment of the count.
            lock (_map)
            {
                indexes = CalculateIndexes(color);
                pg = _map[indexes[0], indexes[1], indexes[2]];

                if (pg == null)
                {
                    pg = new PieceCollection();
                    _map[indexes[0], indexes[1], indexes[2]] = pg;
                }

                _map[indexes[0], indexes[1], indexes[2]].Pieces.Add(new MosaicPiece(piece, color));
                _piecesCount++;
            }
        }

        /// <summary>
        /// Counts the pieces added since construction or since the last Clear.
        /// GetNearestPiecesGroup keeps searching only while this is above zero.
        /// </summary>
        public int Count
        {
            get
            {
                return _piecesCount;
            }
        }

        #endregion

        /// <summary>
        /// Grows a box around cell (L, A, B) until it finds pieces. Each round scans only the shell
        /// of the box, in three passes: first the two L faces with their whole A-B area, then the A
        /// faces of the inner L layers, then the B faces of the inner A rows. range starts as the
        /// box width in L cells.
        /// </summary>
        PieceCollection GetNearestPiecesGroup(int L, int A, int B, int range, bool readAll)
        {
            PieceCollection ret = new PieceCollection();

            // Gives up with an empty collection when the map holds no pieces at all.
            while (ret.Pieces.Count == 0 && _piecesCount > 0)
            {
                int delta = (range - 1) / 2;

                // A and B reach only 1/LightnessWeightRatio as far as L. With the default ratio of
                // 2, range 3 gives delta 1 and A_delta ceil(1/2) = 1, range 5 gives 2 and 1, and
                // range 7 gives 3 and 2.
                int A_delta = (int)Math.Ceiling(((range - 1) / 2f) / LightnessWeightRatio);
                int B_delta = (int)Math.Ceiling(((range - 1) / 2f) / LightnessWeightRatio);

                #region L outside
                // Clamps the box to the grid, whose last L index is 100 / ProximityGroupSize,
                // which is 25 by default.
                int LStart = Math.Max(L - delta, 0);
                int LEnd = Math.Min(L + delta, 100 / ProximityGroupSize);

                int AStart, AEnd, BStart, BEnd;

                // Stepping by LEnd - LStart visits only the lowest and highest L layers of the
                // box.
                for (int l = LStart; l <= LEnd; l += LEnd - LStart)
                {
                    AStart = Math.Max(A - A_delta, 0);
                    AEnd = Math.Min(A + A_delta, 255 / ProximityGroupSize);
                    for (int a = AStart; a <= AEnd; a++)
                    {
                        BStart = Math.Max(B - B_delta, 0);
                        BEnd = Math.Min(B + B_delta, 255 / ProximityGroupSize);
                        for (int b = BStart; b <= BEnd; b++)
                        {
                            if (_map[l, a, b] != null)
                            {
                                if (readAll)
                                    ret.Pieces.AddRange(_map[l, a, b].Pieces);
                                else
                                    return _map[l, a, b];
                            }
                        }
                    }
                }
                #endregion

                #region L inside
                // Leaves out the two L faces that the first pass already scanned. With delta 1 and
                // L = 12, this is layer 12 alone.
                LStart = Math.Max(L - delta + 1, 0);
                LEnd = Math.Min(L + delta - 1, 100 / ProximityGroupSize);

                for (int l = LStart; l <= LEnd; l++)
                {
                    AStart = Math.Max(A - A_delta, 0);
                    AEnd = Math.Min(A + A_delta, 255 / ProximityGroupSize);
                    // Steps between the two A edges only.
                    for (int a = AStart; a <= AEnd; a += AEnd - AStart)
                    {
                        BStart = Math.Max(B - B_delta, 0);
                        BEnd = Math.Min(B + B_delta, 255 / ProximityGroupSize);
                        for (int b = BStart; b <= BEnd; b++)
                        {
                            if (_map[l, a, b] != null)
                            {
                                if (readAll)
                                    ret.Pieces.AddRange(_map[l, a, b].Pieces);
                                else
                                    return _map[l, a, b];
                            }
                        }
                    }
                }
                #endregion

                #region A inside
                LStart = Math.Max(L - delta, 0);
                LEnd = Math.Min(L + delta, 100 / ProximityGroupSize);

                for (int l = LStart; l <= LEnd; l++)
                {
                    // Leaves out the A edges that the second pass covered for the inner layers.
                    AStart = Math.Max(A - A_delta + 1, 0);
                    AEnd = Math.Min(A + A_delta - 1, 255 / ProximityGroupSize);
                    for (int a = AStart; a <= AEnd; a++)
                    {
                        BStart = Math.Max(B - B_delta, 0);
                        BEnd = Math.Min(B + B_delta, 255 / ProximityGroupSize);
                        // Steps between the two B edges only.
                        for (int b = BStart; b <= BEnd; b += BEnd - BStart)
                        {
                            if (_map[l, a, b] != null)
                            {
                                if (readAll)
                                    ret.Pieces.AddRange(_map[l, a, b].Pieces);
                                else
                                    return _map[l, a, b];
                            }
                        }
                    }
                }
                #endregion

                // Widens the box by one cell on each side of L for the next round.
                range += 2;
            }

            return ret;
        }

        int[] CalculateIndexes(LabColor color)
        {
            int[] indexes = new int[3];

            // The casts truncate. With group size 4, a color with L 50, A 0 and B 0 lands in cell
            // (12, 32, 32), because adding 128 shifts A and B from -128..127 into 0..255.
            indexes[0] = (int)(color.L / (float)ProximityGroupSize);
            indexes[1] = (int)((color.A + 128d) / (float)ProximityGroupSize);
            indexes[2] = (int)((color.B + 128d) / (float)ProximityGroupSize);

            return indexes;
        }

        #region IPiecesMap Members

        /// <summary>
        /// Replaces the grid with an empty one and resets the piece count.
        /// </summary>
        public void Clear()
        {
            _piecesCount = 0;
            Create();
        }

        #endregion
    }
}
