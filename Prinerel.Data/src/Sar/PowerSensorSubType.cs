/*
 * Lists the power sensor subtypes, each member tagged through NamedDataField with a text label;
 * NotRelevant comes first, so it has value zero and is the default.
 */
using Prinerel.Data.WiFi.Sar.Attributes;

namespace Prinerel.Data.WiFi.Sar
{
    public enum PowerSensorSubType
    {
        [NamedDataField("Not relevant")]
        NotRelevant,
        [NamedDataField("WMI")]
        Wmi,
        [NamedDataField("HID")]
        Hid,
        [NamedDataField("EXTENDED HID")]
        ExtendedHid,
        [NamedDataField("SERVICE")]
        Service,
        [NamedDataField("EXTENDED WMI")]
        ExtendedWmi
    }
}
