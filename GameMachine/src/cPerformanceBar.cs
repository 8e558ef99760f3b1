/*
 * Records timed intervals as parallel lists. start adds a microsecond timestamp and remembers a
 * colour. stop adds the stop time, the duration since the most recent start and that colour.
 * duration, colors and stopTime gain one entry for each accepted stop, while startTime gains one
 * for each start. reset empties all four lists, and cFrameSlicer reads duration, startTime and
 * colors to draw its bars.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;

namespace GameMachine
{
    public class cPerformanceBar
    {
        private static bool QueryPerformanceCounter(out long lpPerformanceCount)
        {
            // In microseconds, the unit that readers divide by 1000 to show milliseconds.
            lpPerformanceCount = (long)(System.Diagnostics.Stopwatch.GetTimestamp() * (1000000.0 / System.Diagnostics.Stopwatch.Frequency));
            return true;
        }

        [DllImport("Kernel32.dll")]
        private static extern bool QueryPerformanceFrequency(out long lpFrequency);

        long frequency;

        public List<long> startTime;
        public List<long> stopTime;
        Color currentColor;
        public List<double> duration;
        public List<Color> colors;

        /// <summary>
        /// start sets this flag, and stop and reset clear it; stop records nothing while it is
        /// false.
        /// </summary>
        bool running;
        
        public cPerformanceBar()
        {                        
            duration = new List<double>();
            colors = new List<Color>();

            startTime = new List<long>();
            stopTime = new List<long>();
        }
            
        public void start(Color color)
        {            
            long tmpTime;
            QueryPerformanceCounter(out tmpTime);
            startTime.Add(tmpTime);
            currentColor = color;
            running = true;
        }

        /// <summary>
        /// Adds one sample for each start. The duration pairs it with the latest start, so nested
        /// starts are not matched to their own stops.
        /// </summary>
        public void stop()
        {            
            if (running)
            {
                long tmpTime;
                QueryPerformanceCounter(out tmpTime);
                stopTime.Add(tmpTime);
                // Stored in microseconds. Readers divide by 1000 to show milliseconds.
                duration.Add(stopTime[stopTime.Count - 1] - startTime[startTime.Count - 1]);
                colors.Add(currentColor);
                running = false;
            }
        }

        public override string ToString()
        {
            string s = "";
            for (int i = 0; i < duration.Count; i++)
            {
                // Entries are matched by index, and dividing by 1000 turns microseconds into
                // milliseconds.
                s = s + "\nStart: " + startTime[i] + "  End: " + stopTime[i] + "  Duration: " + (duration[i] / 1000) + " milliseconds";            
            }
            return s;
        }

        public void reset()
        {
            startTime.Clear();
            stopTime.Clear();
            duration.Clear();
            colors.Clear();
            running = false;
        }
    }
}
