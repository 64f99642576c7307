/*
 * Pairs a 32-bit address with a 32-bit value.
 */
namespace WiFi.Core.Imp.Service.Data
{
    internal class DirectAccessStruct
    {
        internal uint Value { get; set; }

        internal uint Address { get; set; }
    }
}
