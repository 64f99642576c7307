/*
 * Collects the repeated Hw XML elements read from the HwTypeToHwName section of the database file.
 */
namespace NicIdentification.Imp.Data
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    [XmlRoot(ElementName = "HwTypeToHwName")]
    public class HwTypeToHwName
    {
        [XmlElement(ElementName = "Hw")]
        public List<Hw> Hw { get; set; }
    }
}
