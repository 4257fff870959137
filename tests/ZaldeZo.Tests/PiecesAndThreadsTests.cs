/*
 * Tests for three areas: pieces maps that must return null without hanging when empty and must
 * vary their random picks, MultiThreadedObject runs that must end after an abort without one run
 * touching another, and DirectXEngine texture caches. Calls that could hang go through Ends, which
 * bounds each one to five seconds on a separate thread. The engine tests read DirectXEngine's
 * private dictionaries by reflection through Cache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using ZaldeZo;

public class PiecesAndThreadsTests
{
    /// <summary>
    /// Runs the action on a thread of its own and tells whether it ended within five seconds.
    /// </summary>
    private static bool Ends(ThreadStart action)
    {
        Exception error = null;
        // The thread is a background thread, so if it is still stuck after the timeout it does not
        // keep the test process alive.
        Thread thread = new Thread(() => { try { action(); } catch (Exception e) { error = e; } }) { IsBackground = true };
        thread.Start();
        // Join returns false while the action is still running after 5000 ms.
        bool ended = thread.Join(5000);
        // An exception thrown inside the action is captured and fails the test here rather than
        // being lost on the other thread.
        Assert.Null(error);
        return ended;
    }

    [Fact]
    public void EmptyPiecesMapsGiveNoPiece()
    {
        LabColor color = new LabColor(50, 0, 0);
        IPhoto photo = new StandardPhotoFactory().GetPhoto(new Bitmap(2, 2));
        ProximityPiecesMap cleared = new ProximityPiecesMap();
        cleared.AddPiece(color, photo);
        // An emptied map is checked alongside the fresh ones, so leftovers from Clear would also
        // show up.
        cleared.Clear();
        foreach (IPiecesMap map in new IPiecesMap[] { new ProximityPiecesMap(), cleared, new StandardPiecesMap() })
        {
            // found starts non-null, so the later null check proves that the call itself returned
            // null.
            IPhoto found = photo;
            Assert.True(Ends(() => found = map.GetSimilarPiece(color, true)), map.GetType().Name + " never answered");
            Assert.Null(found);
        }
    }

    [Fact]
    public void RandomPicksVaryAmongCloseMatches()
    {
        // Four pieces 8 to 11 away from the colour, all within 1.5 times the best distance.
        StandardPiecesMap map = new StandardPiecesMap();
        for (int l = 56; l >= 53; l--)
            map.AddPiece(new LabColor(l, -128, -128), new StandardPhotoFactory().GetPhoto(new Bitmap(2, 2)));
        HashSet<IPhoto> picked = new HashSet<IPhoto>();
        // Fifty picks make it very unlikely that a random choice among four close pieces lands on
        // one piece every time.
        for (int i = 0; i < 50; i++)
            picked.Add(map.GetSimilarPiece(new LabColor(45, -128, -128), true));
        Assert.True(picked.Count > 1);
    }

    private sealed class Worker : MultiThreadedObject
    {
        public Worker() : base(false) { }

        protected override object GenerateThreadData(GlobalData globalData, int threadId) { return null; }

        // "hang" waits for a hard abort; "old" goes on a while after its abort.
        protected override void ProcessThread(GlobalData globalData, ThreadData threadData)
        {
            // This branch never polls Aborted.
            if ((string)globalData.Data == "hang")
                Thread.Sleep(Timeout.Infinite);
            // Polls the abort flag every 5 ms.
            while (!globalData.Aborted)
                Thread.Sleep(5);
            if ((string)globalData.Data == "old")
                Thread.Sleep(300);
        }
    }

    [Fact]
    public void AbortedRunsEndAndStayApart()
    {
        Worker hard = new Worker();
        hard.BeginProcess("hang", 2);
        Thread.Sleep(100);
        // The first abort of a running job returns true; the second finds nothing to abort and
        // returns false.
        Assert.True(hard.AbortProcess());
        Assert.False(hard.AbortProcess());
        // Both waits after a hard abort must return, including the repeated one.
        Assert.True(Ends(() => { hard.WaitForProcess(); hard.WaitForProcess(); }));

        Worker soft = new Worker();
        soft.BeginProcess("old", 1);
        Thread.Sleep(100);
        // After this soft abort the old thread sleeps 300 ms more before it ends.
        soft.AbortProcess(true);
        soft.BeginProcess("new", 1);
        // 600 ms lets the old thread finish its 300 ms, so any effect it has on the new run has
        // already happened.
        Thread.Sleep(600);
        Assert.True(soft.AbortProcess(), "the new run was ended by the old run's thread");
    }

    private static IDictionary Cache(DirectXEngine engine, string name)
    {
        // GetField returns null if the field name is not found, and the call then throws
        // NullReferenceException.
        return (IDictionary)typeof(DirectXEngine).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(engine);
    }

    [Fact]
    public void EngineDrawsAfterADeviceReset()
    {
        using (Control surface = new Control { Size = new Size(320, 240) })
        using (Bitmap photo = new Bitmap(16, 16))
        {
            DirectXEngine engine = new DirectXEngine();
            engine.InitializeEngine(surface);
            // A random, never-created file name is expected to make PreProcessImage return false.
            Assert.False(engine.PreProcessImage(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png")));
            Assert.True(engine.PreProcessImage(photo));
            engine.ResetDevice();
            engine.PrePaint(null);
            engine.PaintImage(null, photo, Point.Empty, 255, 1, 1, 0);
            engine.PostPaint(null);
            // The texture is expected under the bitmap's hash code as a string, even after the
            // device reset.
            Assert.NotNull(Cache(engine, "imageTextures")[photo.GetHashCode().ToString()]);
        }
    }

    [Fact]
    public void TextIsRenderedPerColourAndFewAreKept()
    {
        using (Control surface = new Control { Size = new Size(320, 240) })
        using (Font font = new Font(FontFamily.GenericSansSerif, 12))
        {
            DirectXEngine engine = new DirectXEngine();
            engine.InitializeEngine(surface);
            engine.PaintText(null, "Hi", font, Color.White, PointF.Empty, false, Color.Black, Point.Empty, 1, 0, false);
            engine.PaintText(null, "Hi", font, Color.Red, PointF.Empty, false, Color.Black, Point.Empty, 1, 0, false);
            // The same text in two colours gives two cache entries.
            Assert.Equal(2, Cache(engine, "textTextures").Count);
            // 101 distinct strings, "0%" to "100%", go beyond the cache limit, which the count
            // must still respect.
            for (int i = 0; i <= 100; i++)
                engine.PaintText(null, i + "%", font, Color.White, PointF.Empty, false, Color.Black, Point.Empty, 1, 0, false);
            Assert.True(Cache(engine, "textTextures").Count <= engine.MaximalImageCaching);
        }
    }
}
