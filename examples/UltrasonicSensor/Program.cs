using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Sensor = UltrasonicSensor.UltrasonicSensor;

namespace UltrasonicSensor.Example
{
    /// <summary>
    /// Example of UltrasonicSensor (018): finds the sensor's microcontroller, starts it, reads one
    /// measurement and stops it. The library finds the COM port by a WMI search (Windows); where
    /// WMI is missing, the port number given here is opened by the library's own port set-up as
    /// "COM&lt;n&gt;", which on Linux is a file of that name in the working folder (the stand-in
    /// links its pseudo-terminal there). See the README for the stand-in.
    /// Usage: UltrasonicSensor.Example [COM port number]
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            int com;
            try
            {
                com = Sensor.IsUltrasonicInstalled();
            }
            catch (PlatformNotSupportedException e) when (args.Length == 1 && int.TryParse(args[0], out com))
            {
                Console.WriteLine($"No device search here ({e.Message}); using COM{com}.");
                // The set-up that IsUltrasonicInstalled runs on the port it found.
                typeof(Sensor).GetMethod("Setup", BindingFlags.NonPublic | BindingFlags.Static)
                              .Invoke(null, new object[] { "COM" + com, 921600 });
            }

            if (com == 0)
            {
                Console.WriteLine("No ultrasonic sensor found.");
                return 1;
            }

            var start = Sensor.UltrasonicStart();
            Console.WriteLine($"Start on COM{com}: {start}");
            if (start != 0)
            {
                return 2;
            }

            var samples = Sensor.GetSize();
            Console.WriteLine($"Buffer size: {samples} samples");
            var data = IntPtr.Zero;
            Sensor.GetData(ref data);
            var bytes = new byte[samples * 8];
            Marshal.Copy(data, bytes, 0, bytes.Length);
            Marshal.FreeHGlobal(data);
            for (var i = 0; i < samples; i++)
            {
                Console.WriteLine($"  {i}: {BitConverter.ToString(bytes, i * 8, 8)}");
            }

            Console.WriteLine($"Stop: {Sensor.UltrasonicStop()}");
            return 0;
        }
    }
}
