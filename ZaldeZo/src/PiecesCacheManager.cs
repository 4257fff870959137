using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;

namespace ZaldeZo
{
    /// <summary>
    /// Supplies pieces, the photo found at a mosaic location resized to the piece size. Resized
    /// pieces are kept in memory and, for photos backed by a file, in
    /// Configuration.CachedPiecesFolder so later runs skip the resize. The hit rate is shared by
    /// all instances.
    /// </summary>
    public class PiecesCacheManager
    {
        /// <summary>
        /// Pieces kept in memory per manager; the oldest one is disposed when a new one exceeds it.
        /// </summary>
        private const int k_MaxMemoryPieces = 512;
        /// <summary>
        /// CompactCacheFolder deletes the least recently used files above this total size.
        /// </summary>
        private const long k_MaxCacheFolderBytes = 100L * 1024 * 1024;
        private static readonly TimeSpan s_CompactInterval = TimeSpan.FromDays(1);

        private static int s_Hits = 0;
        private static int s_Misses = 0;
        private static object s_CompactSyncRoot = new object();
        private static SizeF s_DefaultResolution = GetDefaultResolution();

        private IPhotoFactory m_PhotoFactory;
        private Dictionary<string, IPhoto> m_Pieces = new Dictionary<string, IPhoto>();
        private Queue<string> m_PiecesOrder = new Queue<string>();

        public PiecesCacheManager(IPhotoFactory photoFactory)
        {
            m_PhotoFactory = photoFactory;
        }

        public static void ResetHitRate()
        {
            Interlocked.Exchange(ref s_Hits, 0);
            Interlocked.Exchange(ref s_Misses, 0);
        }

        /// <summary>
        /// Percentage of requests served from memory or disk since the last reset; 0 before any
        /// request.
        /// </summary>
        public static float GetHitRate()
        {
            int hits = s_Hits;
            int total = hits + s_Misses;
            if (total == 0)
            {
                return 0f;
            }
            return (float)hits / (float)total * 100f;
        }

        /// <summary>
        /// Returns the piece built at size multiplied by sizeFactor, so it stays sharp when it is
        /// drawn scaled up by that factor. A factor below 1 counts as 1.
        /// </summary>
        public IPhoto GetPiece(Size size, GetPieceFromPointHandler pieceFromPoint, Point location, int sizeFactor)
        {
            int factor = Math.Max(sizeFactor, 1);
            return GetPiece(new Size(size.Width * factor, size.Height * factor), pieceFromPoint, location);
        }

        public IPhoto GetPiece(Size size, GetPieceFromPointHandler pieceFromPoint, Point location)
        {
            IPhoto source = pieceFromPoint(location);
            string key = string.Format("{0}|{1}x{2}", source.Key, size.Width, size.Height);
            IPhoto piece;
            lock (m_Pieces)
            {
                // A piece disposed by a caller is rebuilt rather than handed out again.
                if (m_Pieces.TryGetValue(key, out piece) && !piece.IsDisposed)
                {
                    Interlocked.Increment(ref s_Hits);
                    return piece;
                }
            }

            string filename = GetPieceFilename(source, size);
            Bitmap bitmap = LoadPieceFile(filename);
            if (bitmap != null)
            {
                Interlocked.Increment(ref s_Hits);
            }
            else
            {
                Interlocked.Increment(ref s_Misses);
                bitmap = CreatePiece(source, size);
                if (bitmap != null)
                {
                    SavePieceFile(bitmap, filename);
                }
                else
                {
                    // An unreadable photo gives a blank piece, which is not stored on disk.
                    bitmap = new Bitmap(Math.Max(size.Width, 1), Math.Max(size.Height, 1));
                }
            }
            return AddPiece(key, m_PhotoFactory.GetPhoto(bitmap));
        }

        /// <summary>
        /// Stores the piece unless another thread stored the same key first, in which case that
        /// one is kept and returned.
        /// </summary>
        private IPhoto AddPiece(string key, IPhoto piece)
        {
            lock (m_Pieces)
            {
                IPhoto existing;
                if (m_Pieces.TryGetValue(key, out existing))
                {
                    if (!existing.IsDisposed)
                    {
                        piece.Dispose();
                        return existing;
                    }
                }
                else
                {
                    m_PiecesOrder.Enqueue(key);
                }
                m_Pieces[key] = piece;

                while (m_PiecesOrder.Count > k_MaxMemoryPieces)
                {
                    string oldKey = m_PiecesOrder.Dequeue();
                    IPhoto oldPiece = m_Pieces[oldKey];
                    m_Pieces.Remove(oldKey);
                    // A piece still in protected mode is disposed when it leaves that mode.
                    oldPiece.Dispose();
                }
                return piece;
            }
        }

        /// <summary>
        /// Resizes the upright source to fill the size, cropping the centre to keep its aspect.
        /// Returns null when the source image cannot be loaded.
        /// </summary>
        private static Bitmap CreatePiece(IPhoto source, Size size)
        {
            // GDI+ cannot draw one bitmap from two threads at once, so the source stays locked,
            // and protected from release, while it is read.
            lock (source)
            {
                source.EnterProtectedMode();
                try
                {
                    Bitmap raw = source.RawImage;
                    if (raw == null)
                    {
                        return null;
                    }
                    Bitmap upright = ImageHelper.GetRotatedImage(raw, PhotoInfo.GetRotationAngle(source));
                    try
                    {
                        Bitmap piece = ThumbnailCreator.FromImage(upright, new ThumbnailAttributes(size, ThumbnailFitTypes.FitWithoutStretch));
                        // ThumbnailCreator copies the source DPI; pieces get the default one so
                        // that DrawImage at a point draws them pixel for pixel.
                        piece.SetResolution(s_DefaultResolution.Width, s_DefaultResolution.Height);
                        return piece;
                    }
                    finally
                    {
                        if (upright != raw)
                        {
                            upright.Dispose();
                        }
                    }
                }
                finally
                {
                    source.ExitProtectedMode(false);
                }
            }
        }

        /// <summary>
        /// Photos without a file get no disk entry and return null. The name hashes the path, the
        /// file's last write time, so an edited photo gets a new piece, and the size. Large pieces
        /// are stored as JPEG, the others as PNG.
        /// </summary>
        private static string GetPieceFilename(IPhoto source, Size size)
        {
            string path = source.ImagePath;
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            try
            {
                string hash = Cryptography.GetMD5HashFromString(string.Format("{0}|{1}", path, File.GetLastWriteTimeUtc(path).Ticks));
                string extension = IsJpegPiece(size) ? ".jpg" : ".png";
                return Path.Combine(Configuration.CachedPiecesFolder, string.Format("{0}_{1}x{2}{3}", hash, size.Width, size.Height, extension));
            }
            catch
            {
                return null;
            }
        }

        private static bool IsJpegPiece(Size size)
        {
            return size.Width * size.Height >= Configuration.UseJpegPixelsThreshold;
        }

        /// <summary>
        /// Reads the file into a bitmap of its own, so the file is closed again and can be deleted
        /// by CompactCacheFolder. A missing or unreadable file returns null.
        /// </summary>
        private static Bitmap LoadPieceFile(string filename)
        {
            if (filename == null || !File.Exists(filename))
            {
                return null;
            }
            try
            {
                Bitmap bitmap;
                using (FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (Image image = Image.FromStream(stream))
                {
                    bitmap = new Bitmap(image);
                }
                // The access time orders files for CompactCacheFolder; it is set here because
                // Windows may not update it on reads.
                File.SetLastAccessTimeUtc(filename, DateTime.UtcNow);
                return bitmap;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// A failed write only costs a resize next time; a partial file is removed.
        /// </summary>
        private static void SavePieceFile(Bitmap piece, string filename)
        {
            if (filename == null)
            {
                return;
            }
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(filename));
                if (IsJpegPiece(piece.Size))
                {
                    piece.Save(filename, Configuration.JpegCodecInfo, Configuration.JpegParameters);
                }
                else
                {
                    piece.Save(filename, ImageFormat.Png);
                }
            }
            catch
            {
                try
                {
                    File.Delete(filename);
                }
                catch { }
            }
        }

        /// <summary>
        /// At most once a day (Configuration.LastCacheCompact), deletes the least recently used
        /// piece files until the pieces folder is under 100 MB. Folders of older cache versions
        /// are removed by Configuration.InitializeFolders. Files in use and other errors are
        /// skipped.
        /// </summary>
        public static void CompactCacheFolder()
        {
            lock (s_CompactSyncRoot)
            {
                try
                {
                    Configuration configuration = Configuration.Instance;
                    if (DateTime.Now - configuration.LastCacheCompact < s_CompactInterval)
                    {
                        return;
                    }

                    DirectoryInfo folder = new DirectoryInfo(Configuration.CachedPiecesFolder);
                    if (folder.Exists)
                    {
                        List<FileInfo> files = new List<FileInfo>(folder.GetFiles());
                        long totalBytes = 0;
                        foreach (FileInfo file in files)
                        {
                            totalBytes += file.Length;
                        }
                        // Most recently used first, so deletion starts from the end of the list.
                        files.Sort(delegate(FileInfo a, FileInfo b) { return b.LastAccessTimeUtc.CompareTo(a.LastAccessTimeUtc); });
                        for (int i = files.Count - 1; i >= 0 && totalBytes > k_MaxCacheFolderBytes; i--)
                        {
                            long length = files[i].Length;
                            try
                            {
                                files[i].Delete();
                                totalBytes -= length;
                            }
                            catch { }
                        }
                    }
                    configuration.LastCacheCompact = DateTime.Now;
                }
                catch { }
            }
        }

        /// <summary>
        /// The resolution a new bitmap gets, which is the one the mosaic output uses; 96 DPI when
        /// GDI+ reports none.
        /// </summary>
        private static SizeF GetDefaultResolution()
        {
            using (Bitmap bitmap = new Bitmap(1, 1))
            {
                if (bitmap.HorizontalResolution <= 0 || bitmap.VerticalResolution <= 0)
                {
                    return new SizeF(96f, 96f);
                }
                return new SizeF(bitmap.HorizontalResolution, bitmap.VerticalResolution);
            }
        }
    }
}
