/*
 * Draws on-screen timing bars for a frame using a small white texture that is stretched and tinted
 * for each segment. newFrame stamps the frame start, adds the previous frame's Bar1 samples to a
 * running total and clears them; callers time sections on Bar1 and drawCycleBar in between. draw
 * places Bar1 segments at their offset from the frame start and lays drawCycleBar segments end to
 * end. It also prints both averages and paints a scale line that turns red when the two bars
 * together pass the scale. drawCycleBar is totalled and cleared inside draw rather than in
 * newFrame.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Runtime.InteropServices;

namespace GameMachine
{
    /// <summary>
    /// use two cPerformanceBar object to print their status as a scaled bar graph
    /// the full scale is 16 ms and the bar is 600 pixels long.
    /// example : if a bar segment is 300 pixel long (in length), it mean that the measured value is 8 ms
    /// </summary>
    public class cFrameSlicer
    {
        /// <summary>
        /// Always returns true, so callers never need to check the result.
        /// </summary>
        private static bool QueryPerformanceCounter(out long lpPerformanceCount)
        {
            // In microseconds, the unit that readers divide by 1000 to show milliseconds.
            lpPerformanceCount = (long)(System.Diagnostics.Stopwatch.GetTimestamp() * (1000000.0 / System.Diagnostics.Stopwatch.Frequency));
            return true;
        }

        float millisecondsPerPixel;

        public cPerformanceBar Bar1
        {
            get { return _bar1; }
        }

        public cPerformanceBar drawCycleBar
        {
            get { return _drawbar; }
        }

        cPerformanceBar _bar1;

        const int BAR_HEIGHT = 4;

        int leftSpace = 20;
        int barWidth = 600;
        float scale = 16;   //milliseconds

        cPerformanceBar _drawbar;
        bool drawCycleDone;

        double bar1GrandTotal;
        long bar1Iterations;

        double drawBarGrandTotal;
        long drawBarIterations;

        Texture2D barElement;

        public cFrameSlicer(GraphicsDevice gDevice)
        {
            _bar1 = new cPerformanceBar();
            _drawbar = new cPerformanceBar();

            // The texture is one pixel wide and BAR_HEIGHT tall; draw stretches it horizontally to
            // each segment's length and tints it.
            barElement = new Texture2D(gDevice, 1, BAR_HEIGHT);

            Color[] data = new Color[BAR_HEIGHT];
            for (int i = 0; i < BAR_HEIGHT; i++)
            {
                data[i] = new Color(255, 255, 255);
            }

            barElement.SetData(data);

            // 16 / 600 ≈ 0.0267 ms per pixel, so a 4000 µs sample (4 ms) draws 150 pixels long.
            millisecondsPerPixel = scale / barWidth;
        }

        long frameStartTime;

        public void newFrame()
        {
            QueryPerformanceCounter(out frameStartTime);

            for (int i = 0; i < _bar1.duration.Count; i++)
            {
                // duration holds doubles, so this division keeps fractional milliseconds.
                bar1GrandTotal += _bar1.duration[i] / 1000;
            }
            // Every frame is counted, even one with no samples, so the average is Bar1 time per
            // frame.
            bar1Iterations++;
            _bar1.reset();            
        }

        public void draw(cGraphicProcessor gProcessor)
        {
            double total = 0;
            int lineLength;
            for (int i = 0; i < _bar1.duration.Count; i++)
            {
                //adapt from timer resolution to millisecond
                lineLength = (int)(((_bar1.duration[i] / 1000f)) / millisecondsPerPixel);

                // The x offset is the time since the frame started, converted to pixels like the
                // length.
                gProcessor.spriteBatch.Draw(barElement,
                                            new Vector2(leftSpace + (_bar1.startTime[i] - frameStartTime) / 1000f / millisecondsPerPixel, 40),
                                           null,
                                           _bar1.colors[i],
                                            0,
                                            Vector2.Zero,
                                            new Vector2(lineLength, 1),
                                            SpriteEffects.None,
                                            0);

                total += _bar1.duration[i] / 1000f;

            }
            // Before the first newFrame call, bar1Iterations is 0 and the printed average is NaN.
            gProcessor.drawText("<-Avg: " + (float)(bar1GrandTotal / bar1Iterations) + " ms", new Vector2(leftSpace + barWidth + 2, 30), Color.White);

            int drawLength = 0;

            // These segments are placed end to end from leftSpace by adding up drawLength, not by
            // their start times.
            for (int i = 0; i < _drawbar.duration.Count; i++)
            {
                lineLength = (int)((_drawbar.duration[i] / 1000f) / millisecondsPerPixel);
                drawBarGrandTotal += _drawbar.duration[i] / 1000;
                total += _drawbar.duration[i] / 1000;

                gProcessor.spriteBatch.Draw(barElement,
                                           new Vector2(leftSpace + drawLength, 60),
                                          null,
                                          _drawbar.colors[i],
                                           0,
                                           Vector2.Zero,
                                           new Vector2(lineLength, 1),
                                           SpriteEffects.None,
                                           0);

                drawLength += lineLength;

            }

            // Only draws that had samples count toward the draw-bar average.
            if (_drawbar.duration.Count > 0)
            {
                drawBarIterations++;
            }

            gProcessor.drawText("<-Avg: " + (float)(drawBarGrandTotal / drawBarIterations) + " ms", new Vector2(leftSpace + barWidth + 2, 50), Color.White);


            Color scaleColor = Color.Green;
            // total adds up both bars in milliseconds, so the scale turns red once they exceed 16
            // ms together.
            if (total > scale)
            {
                scaleColor = Color.Red;
            }

            gProcessor.spriteBatch.Draw(barElement, new Vector2(leftSpace, 20), null, scaleColor, 0, Vector2.Zero, new Vector2(barWidth, 1), SpriteEffects.None, 0);
            gProcessor.drawText("<-" + scale + " ms", new Vector2(leftSpace + barWidth + 2, 10), scaleColor);

            // Clearing here means the next draw shows only samples taken since this one.
            if (_drawbar.duration.Count > 0)
            {
                _drawbar.reset();
            }
        }
    }
}
