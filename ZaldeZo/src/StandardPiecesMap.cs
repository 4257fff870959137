using System;
using System.Collections.Generic;

namespace ZaldeZo
{
    public class StandardPiecesMap : IPiecesMap
    {
        #region fields
        // Sequence of collection groupings indexed by range
        private PieceCollection[] index;

        // Number of elements in this collection
        private int count;

        // This represents the distance between LabColor.Empty and the absolute opposite corner of the Lab
        // color space, which is a very extreme corner. This determines the range to divide into 10.
        private double maxDistance;

        // Active sub-set of indexes with actual data
        private List<int> activeIndexes = new List<int>();
        #endregion

        #region constructors
        // Empty constructor
        public StandardPiecesMap()
        {
            this.Initialize();
        }
        #endregion

        // Necessary to determine random picks
        private static readonly Random rng = new Random(Environment.TickCount);

        #region helpers
        // Basic class initialization that is called from the constructor, but also from
        // the Clear method
        private void Initialize()
        {
            this.index = new PieceCollection[10];
            this.count = 0;
            this.activeIndexes.Clear();
            // To determine the range that each ID should be in
            maxDistance = LabColor.Empty.ComputeDistance(new LabColor(100, 127, 127));
        }

        // Returns the range a color falls in, by its distance from LabColor.Empty
        private int DetermineRange(LabColor color)
        {
            return (int)(LabColor.Empty.ComputeDistance(color) / this.maxDistance * 10);
        }

        // Returns the X photo in the collection that is closest to a range.
        public IPhoto GetSimilarPiece(LabColor color, bool useRandomness)
        {
            int range = DetermineRange(color);
            PieceCollection subset = this.index[range];
            if (subset == null)
            {
                int difference = int.MaxValue;
                int closest = -1;
                foreach (int test in activeIndexes)
                {
                    if (Math.Abs(test - range) < difference)
                    {
                        difference = Math.Abs(test - range);
                        closest = test;
                    }
                }
                // An empty map has no piece to give.
                if (closest == -1)
                {
                    return null;
                }
                subset = this.index[range] = this.index[closest];
            }
            List<MosaicPiece> photos = subset.Pieces;
            double minDistance = double.MaxValue;

            List<int[]> candidates = new List<int[]>();
            int bestIndex = 0;

            for (int i = 0; i < photos.Count; i++)
            {
                LabColor clr = photos[i].Color;
                double distance = clr.ComputeDistance(color);
                if (distance < minDistance)
                {
                    minDistance = distance;
                    bestIndex = i;
                    candidates.Insert(0, new int[] { bestIndex, (int)distance });
                }
            }

            if (useRandomness)
            {
                int pick = rng.Next(0, Math.Min(candidates.Count, 4));
                while (candidates[pick][1] / minDistance > 1.5)
                {
                    pick--;
                }
                bestIndex = candidates[pick][0];
            }

            return photos[bestIndex].Photo;
        }
        #endregion

        #region others
        public void AddPiece(LabColor color, IPhoto piece)
        {
            lock (this.index)
            {
                int range = DetermineRange(color);
                PieceCollection toAdd = this.index[range];
                if (toAdd == null)
                {
                    toAdd = this.index[range] = new PieceCollection();
                    activeIndexes.Add(range);
                }
                toAdd.Pieces.Add(new MosaicPiece(piece, color));
                this.count++;
            }
        }

        // Removes all pieces from the map
        public void Clear()
        {
            this.Initialize();
        }

        // Number of elements stored in the structure
        public int Count
        {
            get { return this.count; }
        }
        #endregion
    }
}
