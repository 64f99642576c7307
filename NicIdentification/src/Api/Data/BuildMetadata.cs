/*
 * Holds the numeric ids, steps and flags that NicIdentifier combines into hardware, step, RF and
 * build names.
 */
namespace NicIdentification.Api.Data
{
    public class BuildMetadata
    {
        public int HwType { get; set; }

        public int HwStep { get; set; }

        public int RfId { get; set; }

        public int RfStep { get; set; }

        public int BuildType { get; set; }

        public bool IsJacket { get; set; }

        public bool IsPhyCdb { get; set; }
    }
}
