/*
 * Decodes a connection-telemetry payload into one of three marshaled struct layouts and writes one
 * table row per field. The layout is chosen only by matching the payload length after the 40-byte
 * header to each struct's unmanaged size, and any other length produces no output. The bytes are
 * copied to unmanaged memory and marshaled into a boxed struct. Its non-public instance fields are
 * then read by reflection and dispatched by field type to the matching TableLogger.WriteLine
 * overload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using EventViewer.Core.Imp.Attributes;
using EventViewer.Core.Imp.EventLog;
using EventViewer.Core.Imp.Logger;
using EventViewer.Core.Imp.Parser.WiFi.Events._7021.Data;

namespace EventViewer.Core.Imp.Parser.WiFi.Events._7021
{
    [EventType(7021)]
    internal sealed class Event7021 : EventsBase
    {
        private const int EventHeaderDataSize = 40;

        public Event7021(IEnumerable<ILogger> loggers)
            : base(loggers)
        {
        }

        public override void Step(LogEntry entry)
        {
            // Every row here goes straight to TableLogger, so without one the payload is not
            // decoded at all.
            if (TableLogger == null)
            {
                return;
            }

            var versionOneSize = Marshal.SizeOf<WifiConnectionTelemetryVer1>();
            var versionTwoSize = Marshal.SizeOf<WifiConnectionTelemetryVer2>();
            var versionThreeSize = Marshal.SizeOf<WifiConnectionTelemetryVer3>();
            var payLoadSize = entry.Data.Length - EventHeaderDataSize;

            Type objectType = null;
            // Sizes are tested in version order, so if two layouts ever share a size the earlier
            // version wins.
            if (payLoadSize == versionOneSize)
            {
                objectType = typeof(WifiConnectionTelemetryVer1);
            }
            else if (payLoadSize == versionTwoSize)
            {
                objectType = typeof(WifiConnectionTelemetryVer2);
            }
            else if (payLoadSize == versionThreeSize)
            {
                objectType = typeof(WifiConnectionTelemetryVer3);
            }
            else
            {
                // An unmatched length returns silently, and neither a text row nor a tag row is
                // written for the entry.
                return;
            }
            


            // Create off managed pointer, size of payload.
            var ptr = Marshal.AllocHGlobal(payLoadSize);

            // Skip Event header data size
            Marshal.Copy(entry.Data.Skip(EventHeaderDataSize).ToArray(), 0, ptr, payLoadSize);

            // Create generic object based on payload length.
            var genObject = Marshal.PtrToStructure(ptr, objectType);
            
            // Release allocated memory
            Marshal.FreeHGlobal(ptr);

            // Dump object.
            foreach (var field in genObject.GetType()
                .GetFields(BindingFlags.NonPublic | BindingFlags.Instance))
            {
                // Unsigned and small integer fields are widened to uint. A negative short would
                // make Convert.ToUInt32 throw, as would a negative int.
                if (field.FieldType == typeof(uint) || field.FieldType == typeof(int) ||
                    field.FieldType == typeof(short) || field.FieldType == typeof(ushort) ||
                    field.FieldType == typeof(byte))
                {
                    // For example, a ushort of 0xFFFF logs as 65535 under the field's name.
                    TableLogger.WriteLine(entry, Convert.ToUInt32(field.GetValue(genObject)),
                        field.Name);
                    continue;
                }

                if (field.FieldType == typeof(sbyte))
                {
                    var value = (sbyte)field.GetValue(genObject);
                    // The value column holds the magnitude and the label holds the signed value.
                    // For example, -5 logs 5 labelled "name (-5)".
                    TableLogger.WriteLine(entry,
                        (uint)Math.Abs((int)value), $"{field.Name} ({value})");
                    continue;
                }

                if (field.FieldType == typeof(byte[]))
                {
                    var value = (byte[])field.GetValue(genObject);
                    // The bytes are decoded with the platform default encoding and trailing NUL
                    // padding is trimmed for the label only. The raw bytes are still passed as the
                    // value.
                    var str = Encoding.Default.GetString(value).TrimEnd('\0');

                    TableLogger.WriteLine(entry, value,
                        field.Name + " (" + str + ")");
                    continue;
                }

                if (field.FieldType == typeof(MacAddress))
                {
                    var value = (MacAddress)field.GetValue(genObject);
                    // Only the first six bytes are logged, matching what MacAddress.ToString
                    // prints.
                    TableLogger.WriteLine(entry,
                        new[]
                        {
                            value.Entry1, value.Entry2, value.Entry3, value.Entry4, value.Entry5, value.Entry6
                        },
                        $"{field.Name} ({value.ToString()})");
                    continue;
                }

                // A field of any type not matched by these checks is skipped without output.
                if (field.FieldType.IsEnum)
                {
                    var value = (Enum)field.GetValue(genObject);
                    // This round-trips the enum through its name to get the numeric value. An
                    // undefined value's ToString is already its number, which Enum.Parse also
                    // accepts.
                    var numValue = Enum.Parse(field.FieldType, value.ToString());
                    TableLogger.WriteLine(entry,
                        Convert.ToUInt32(numValue), $"{field.Name} ({value.ToString()})");
                    continue;
                }
            }
        }

        /// <summary>
        /// Left empty, so this handler contributes no header line.
        /// </summary>
        public override void Title()
        {
        }
    }
}
