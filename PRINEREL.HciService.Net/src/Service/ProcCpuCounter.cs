using System;
using System.Diagnostics;
using System.Threading;

namespace PRINEREL.HciService.Net.Service
{
    /// <summary>
    /// Measures a process's CPU use.
    /// </summary>
    public static class ProcCpuCounter
    {
        /// <summary>
        /// The average "% Processor Time" of the process over durationMs, sampled every intervalMs
        /// (100 is one processor fully busy); 0 when the process is gone.
        /// </summary>
        public static float GetAvarageCpu(string processName, int processId, int durationMs, int intervalMs)
        {
            try
            {
                using (var process = Process.GetProcessById(processId))
                {
                    var startCpu = process.TotalProcessorTime;
                    var watch = Stopwatch.StartNew();
                    while (watch.ElapsedMilliseconds < durationMs)
                    {
                        Thread.Sleep(intervalMs);
                    }
                    process.Refresh();
                    return (float)((process.TotalProcessorTime - startCpu).TotalMilliseconds * 100 / watch.ElapsedMilliseconds);
                }
            }
            catch (ArgumentException)
            {
                return 0;
            }
        }
    }
}
