/*
 * Styles a still mosaic as raised and sunken bricks. DrawPiece draws the image the pieces handler
 * returns for each cell. DecorateMosaic then gives every cell a random signed height, may mix each
 * pixel of the output with the input photo, and brightens or darkens cell edges by that height.
 * The Random field is static and seeded once, so all instances share one sequence.
 */
using System;
using System.Drawing;

namespace ZaldeZo
{
    public class BrickModeStyler : IStillMosaicStyler
    {
        /// <summary>
        /// Both values are read from Configuration.Instance when the styler is built, so later
        /// configuration changes do not reach an existing instance.
        /// </summary>
        public int BrickHeightLevels = (ZaldeZo.Configuration.Instance.BrickHeightLevels);
        public int BrickHeightDiff = (ZaldeZo.Configuration.Instance.BrickHeightDiff);     // difference in height between brick levels
        public bool MergeWithOriginal = true;
        public bool MergeWithPieceColor = true;

        public BrickModeStyler()
        {
        }

        private static Random random = new Random((Environment.TickCount));

        public void DrawPiece(Graphics graphics, Point location, Point index, Size size, LabColor color, IStylerPiecesHandler piecesHandler)
        {
            IPhoto piece = piecesHandler.GetPiece(location, size);
            graphics.DrawImage(piece.RawImage, location.X, location.Y);
        }

        public unsafe void DecorateMosaic(IPhoto inputPhoto, IPhoto outputPhoto, Rectangle drawRectangle, Size pieceSize)
        {
            // One extra row and column cover partial cells at the right and bottom. A width of 100
            // with 30-pixel pieces gives 4 columns, and offset 99 maps to index 3.
            int[,] levels = new int
                [drawRectangle.Width / pieceSize.Width + 1,
                 drawRectangle.Height / pieceSize.Height + 1];

            for (int x = 0; x < levels.GetLength(0); x++)
            {
                for (int y = 0; y < levels.GetLength(1); y++)
                {
                    // The magnitude is 2 to BrickHeightLevels+1 and the sign is random. A zero
                    // BrickHeightLevels would throw DivideByZeroException here.
                    levels[x, y] = (random.Next() % BrickHeightLevels + 2) *
                        ((random.Next() % 2) == 1 ? 1 : -1);
                }
            }

            // color filling
            byte outputPixelRed = 0;
            byte outputPixelGreen = 0;
            byte outputPixelBlue = 0;

            int halfPieceWidth = pieceSize.Width / 2;
            int halfPieceHeight = pieceSize.Height / 2;

            for (int x = drawRectangle.Left; x < drawRectangle.Right; x++)
            {
                for (int y = drawRectangle.Top; y < drawRectangle.Bottom; y++)
                {
                    int offsetX = x - drawRectangle.Left;
                    int offsetY = y - drawRectangle.Top;

                    int xIndex = offsetX / pieceSize.Width;
                    int yIndex = offsetY / pieceSize.Height;

                    byte* outputColorPtr = outputPhoto.GetPixelPointer(x, y);
                    outputPixelRed = *(outputColorPtr + 2);
                    outputPixelGreen = *(outputColorPtr + 1);
                    outputPixelBlue = *outputColorPtr;

                    // mixing color
                    if (MergeWithOriginal || MergeWithPieceColor)
                    {
                        int startX = ((x / pieceSize.Width) * pieceSize.Width);
                        int startY = ((y / pieceSize.Height) * pieceSize.Height);

                        byte* inputColorPtr = inputPhoto.GetPixelPointer(x, y);
                        // Colour is sampled at the centre of this pixel's cell, computed from
                        // absolute coordinates and clamped inside the draw rectangle.
                        ExtendedColor inputColor = inputPhoto.GetPixelColor(new Point(Math.Min(startX + halfPieceWidth, drawRectangle.Right - 1), Math.Min(startY + halfPieceHeight, drawRectangle.Bottom - 1)));

                        outputPixelRed = MergeColors(inputColor.Red, *(inputColorPtr + 2), outputPixelRed);
                        outputPixelGreen = MergeColors(inputColor.Green, *(inputColorPtr + 1), outputPixelGreen);
                        outputPixelBlue = MergeColors(inputColor.Blue, *inputColorPtr, outputPixelBlue);
                    }

                    bool outLeftBrickSide = (offsetX % pieceSize.Width) == 0;
                    bool outRightBrickSide = ((offsetX + 1) % pieceSize.Width) == 0;
                    bool outUpBrickSide = (offsetY % pieceSize.Height) == 0;
                    bool outDownBrickSide = ((offsetY + 1) % pieceSize.Height) == 0;

                    // For example, level 3 with BrickHeightDiff 5 gives 0.15. A right-edge red of
                    // 200 becomes 230 and a left-edge red becomes 170.
                    float levelsChange = (levels[xIndex, yIndex] * BrickHeightDiff) / 100f;

                    // Right and bottom edges are tested first, so top-right and bottom-left
                    // corners brighten and only top-left corners darken. A negative level reverses
                    // which side is lit.
                    if (outRightBrickSide || outDownBrickSide || outUpBrickSide && outRightBrickSide)
                    {
                        outputPixelRed = (byte)Math.Min((1f + levelsChange) * outputPixelRed, 255f);
                        outputPixelGreen = (byte)Math.Min((1f + levelsChange) * outputPixelGreen, 255f);
                        outputPixelBlue = (byte)Math.Min((1f + levelsChange) * outputPixelBlue, 255f);
                    }
                    else if (outLeftBrickSide || outUpBrickSide || outDownBrickSide && outLeftBrickSide)
                    {
                        outputPixelRed = (byte)Math.Min((1f - levelsChange) * outputPixelRed, 255f);
                        outputPixelGreen = (byte)Math.Min((1f - levelsChange) * outputPixelGreen, 255f);
                        outputPixelBlue = (byte)Math.Min((1f - levelsChange) * outputPixelBlue, 255f);
                    }

                    outputPhoto.SetPixel(x, y, 255, outputPixelRed, outputPixelGreen, outputPixelBlue);
                }
            }
        }

        /// <summary>
        /// With both flags set the result is 0.5·original + 0.5·√(input·piece). Input 100, piece
        /// 196 and original 60 give 30 + 70 = 100. With only MergeWithOriginal set it averages
        /// original and piece.
        /// </summary>
        private byte MergeColors(byte inputByte, byte originalByte, byte pieceByte)
        {
            float originalWeight = MergeWithOriginal ? 0.5f : 0f;
            byte pieceTerm = MergeWithPieceColor ? ((byte)Math.Sqrt((inputByte * pieceByte))) : pieceByte;

            return (byte)(originalWeight * originalByte + (1f - originalWeight) * pieceTerm);
        }

        public void PrepareMosaic(Rectangle drawRectangle, Size pieceSize, PositionedPiece[,] pieces)
        {
        }

        public void FinalizeMosaic()
        {
        }

        public Size DetectPieceSize(Size surfaceSize, StillMosaicPieceSizeType pieceSizeType)
        {
            return PieceSizing.DetectPieceSize(surfaceSize, pieceSizeType);
        }

        public bool UseRandomness
        {
            get
            {
                return true;
            }
        }
    }
}
