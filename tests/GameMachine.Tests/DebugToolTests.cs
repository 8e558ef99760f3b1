/*
 * Tests the two debug overlays: the frame slicer's timing bars and the garbage tracker. The slicer
 * is timed with short sleeps and then drawn into the base target, where bar lengths are checked
 * against the measured milliseconds. The tracker is driven through update with half-second frames,
 * and its private text buffer is read through reflection.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Threading;
using GameMachine;
using Microsoft.Xna.Framework;
using Xunit;

[Collection("Game")]
public class DebugToolTests
{
    [Fact]
    public void FrameSlicerTimesBarsAndDrawsThem()
    {
        GameThread.RunWithMachine((game, gm) =>
        {
            var g = gm.graphicProcessor;
            cFrameSlicer slicer = gm.debug.frameSlicer;
            Assert.NotNull(slicer);
            slicer.newFrame();
            // Stopping a bar that was never started records nothing.
            slicer.drawCycleBar.stop();
            Assert.Empty(slicer.drawCycleBar.duration);
            slicer.Bar1.start(Color.Red);
            Thread.Sleep(3);
            slicer.Bar1.stop();
            // A second stop without a new start adds no duration, leaving a single entry.
            slicer.Bar1.stop();
            Assert.Single(slicer.Bar1.duration);
            slicer.drawCycleBar.start(Color.Blue);
            Thread.Sleep(3);
            slicer.drawCycleBar.stop();

            string report = slicer.Bar1.ToString();
            // Takes the number after "Duration: " in the bar's report, parsed with the current
            // culture's number format.
            double ms = double.Parse(report.Substring(report.IndexOf("Duration: ") + 10).Split(' ')[0], CultureInfo.CurrentCulture);
            // A 3 ms sleep can overshoot, so the range allows up to 12 ms.
            Assert.InRange(ms, 2.5, 12);

            g.setBaseRenderTarget();
            g.graphicsDevice.Clear(Color.Black);
            g.spriteBatchBegin();
            slicer.draw(g);
            g.spriteBatchEnd();
            Color[] p = GameThread.Pixels(g.graphicsDevice);
            // The bars are 600 pixels for 16 ms: the update bar starts at its offset in the frame.
            int red = 0, firstRed = -1;
            // Scans row 41 of the 320-wide target for the red update bar, noting its first x and
            // its width.
            for (int x = 0; x < 320; x++)
                if (p[41 * 320 + x] == Color.Red)
                {
                    red++;
                    firstRed = firstRed < 0 ? x : firstRed;
                }
            Assert.InRange(firstRed, 20, 200);
            // The expected width is ms * 600 / 16, clipped to the room between the bar's start and
            // the right edge. For 3 ms that is about 112 pixels, with 2 pixels of slack either
            // way.
            Assert.InRange(red, Math.Min(ms * 600 / 16, 320 - firstRed) - 2, ms * 600 / 16 + 2);
            // Row 61 holds the blue draw bar from x 21. At about 112 pixels long, it stops well
            // before x 300.
            Assert.Equal(Color.Blue, p[61 * 320 + 21]);
            Assert.Equal(Color.Blue, p[61 * 320 + 100]);
            Assert.Equal(Color.Black, p[61 * 320 + 300]);
            Assert.Equal(Color.Green, p[21 * 320 + 300]);
            // Drawing leaves the draw-cycle bar with no durations, while Bar1 keeps its entry
            // until newFrame.
            Assert.Empty(slicer.drawCycleBar.duration);
            slicer.newFrame();
            Assert.Empty(slicer.Bar1.duration);
        });
    }

    [Fact]
    public void GarbageTrackerCountsACollection()
    {
        GameThread.RunWithMachine((game, gm) =>
        {
            var tracker = new cGarbageTracker();
            // SB is private, so reflection reads the text the tracker builds.
            var text = (StringBuilder)typeof(cGarbageTracker).GetField("SB", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tracker);
            // Each update is given 0.5 s of elapsed time.
            var frame = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.5));
            tracker.update(frame);
            Assert.StartsWith("[          ]Count: 0", text.ToString());
            // The forced collection between the two updates is what the second update reports,
            // raising the count from 0 to 1.
            GC.Collect();
            tracker.update(frame);
            Assert.StartsWith("[GARBAGE!!!]Count: 1", text.ToString());
            Assert.Contains("Timer: 0   (1)", text.ToString());

            var g = gm.graphicProcessor;
            g.setBaseRenderTarget();
            g.graphicsDevice.Clear(Color.Blue);
            tracker.draw(g);
            Color[] p = GameThread.Pixels(g.graphicsDevice);
            // At (210, 110) the tracker's drawing covers the blue clear with black, and some
            // near-white text appears.
            Assert.Equal(Color.Black, p[110 * 320 + 210]);
            Assert.Contains(p, c => c.R > 200 && c.G > 200 && c.B > 200);
        });
    }
}
