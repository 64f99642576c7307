/*
 * Root object that XmlSerializer fills from the NicsDatabase XML element, with one property per
 * section. NicsDatabase's constructor copies each section into its own lookups, so every section
 * must be present or the copy step hits a null.
 */
namespace NicIdentification.Imp.Data
{
    using System.Xml.Serialization;

    [XmlRoot(ElementName = "NicsDatabase")]
    public class NicsDataBaseBuilder
    {
        [XmlElement(ElementName = "HwTypeToHwName")]
        public HwTypeToHwName HwTypeToHwName { get; set; }

        [XmlElement(ElementName = "RfIdToRfName")]
        public RfIdToRfName RfIdToRfName { get; set; }

        [XmlElement(ElementName = "BuildTypeIdToName")]
        public BuildTypeIdToName BuildTypeIdToName { get; set; }

        [XmlElement(ElementName = "ProductNumberInInfToBuildName")]
        public ProductNumberInInfToBuildName ProductNumberInInfToBuildName { get; set; }

        [XmlElement(ElementName = "BuildNames")]
        public BuildNames BuildNames { get; set; }
    }
}
