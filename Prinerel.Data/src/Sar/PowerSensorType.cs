/*
 * Lists the power sensor kinds, each tagged with a NamedDataField label; NoSensor is member zero,
 * so it is the default value.
 */
using Prinerel.Data.WiFi.Sar.Attributes;

namespace Prinerel.Data.WiFi.Sar
{
    public enum PowerSensorType
    {
        [NamedDataField("No sensor")]
        NoSensor,
        [NamedDataField("GENERIC")]
        Generic,
        [NamedDataField("LENOVO")]
        Lenovo,
        [NamedDataField("SURFACE")]
        Surface
    }
}
