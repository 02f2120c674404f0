/*
 * Measures elapsed time with a Stopwatch and optionally logs it when stopped.
 */
using System;
using System.Diagnostics;

namespace RentaZo.Helpers
{
    public class Runtime
    {
        private Stopwatch stopWatch = new Stopwatch();
        public void Start()
        {
            stopWatch.Start();
        }

        /// <summary>
        /// The Stopwatch is never reset, so repeated Start/Stop pairs add up.
        /// </summary>
        public void Stop(Boolean dump)
        {
            stopWatch.Stop();
            if(dump) DumpElapsed();
        }

        private void DumpElapsed()
        {
            // For example, 62.5 seconds logs as 00:01:02.500.
            TimeSpan ts = stopWatch.Elapsed;
            // Format and display the TimeSpan value. 
            string elapsedTime = String.Format("{0:00}:{1:00}:{2:00}.{3:000}",
                ts.Hours, ts.Minutes, ts.Seconds,ts.Milliseconds);
            Log.d("RunTime", elapsedTime);
        }
    }
}
