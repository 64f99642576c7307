/*
 * Works out the wall-clock time of the last keyboard or mouse input. It asks user32
 * GetLastInputInfo for the tick count of that input, then subtracts the time elapsed since then
 * from the current time.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using syrelia.AppContext.PRINEREL.SensingHID;

namespace syrelia.AppContext.PRINEREL.SensingHID
{
    internal struct LASTINPUTINFO
    {
        [MarshalAs(UnmanagedType.U4)]
        public uint cbSize;
        [MarshalAs(UnmanagedType.U4)]
        public uint dwTime;
        public static readonly int SizeOf = Marshal.SizeOf(typeof(LASTINPUTINFO));
    }

    public class SensingHIDManager
    {
        [DllImport("user32.dll")]
        private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);

        /// <summary>
        /// Get the time of the last input
        /// </summary>
        /// <returns></returns>
        public DateTime GetLastInputTime()
        {
            LASTINPUTINFO lastInPut = new LASTINPUTINFO();
            // The Win32 call requires cbSize to hold the struct size before it runs.
            lastInPut.cbSize = (uint)Marshal.SizeOf(lastInPut);
            lastInPut.dwTime = 0;

            DateTime now = DateTime.Now;
            GetLastInputInfo(ref lastInPut);
            // The subtraction is done on uint and wraps, so the result stays correct when the tick
            // counter rolls over. For example, a TickCount of 5000 and a dwTime of 3000 give 2000
            // ms idle.
            long idleMilliseconds = unchecked((uint)Environment.TickCount - lastInPut.dwTime);
            // One millisecond is 10000 ticks, so 2000 ms becomes 20,000,000 ticks.
            TimeSpan idle = TimeSpan.FromTicks(idleMilliseconds * 10000L);

            return now - idle;
        }
    }
}
