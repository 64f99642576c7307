/*
 * Collects the repeated BuildType XML elements that NicsDatabase turns into its build-type
 * id-to-name dictionary.
 */
namespace NicIdentification.Imp.Data
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    [XmlRoot(ElementName = "BuildTypeIdToName")]
    public class BuildTypeIdToName
    {
        [XmlElement(ElementName = "BuildType")]
        public List<BuildType> BuildType { get; set; }
    }
}
