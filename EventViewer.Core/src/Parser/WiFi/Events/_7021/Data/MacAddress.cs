/*
 * Eight-byte field layout used inside marshaled telemetry structs. ToString prints only the first
 * six bytes as colon-separated two-digit hex, for example 00:1A:2B:3C:4D:5E, and leaves Entry7 and
 * Entry8 out.
 */
namespace EventViewer.Core.Imp.Parser.WiFi.Events._7021.Data
{
    internal struct MacAddress
    {
        internal byte Entry1;
        
        internal byte Entry2;
        
        internal byte Entry3;
        
        internal byte Entry4;
        
        internal byte Entry5;
        
        internal byte Entry6;
        
        internal byte Entry7;
        
        internal byte Entry8;

        public override string ToString()
        {
            return
                $"{Entry1:X2}:{Entry2:X2}:{Entry3:X2}:{Entry4:X2}:{Entry5:X2}:{Entry6:X2}";
        }
    }
}
