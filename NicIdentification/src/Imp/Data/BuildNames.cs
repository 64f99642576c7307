/*
 * Maps the repeated BuildName XML elements to a list, which NicsDatabase copies into its
 * valid-build list.
 */
namespace NicIdentification.Imp.Data
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    [XmlRoot(ElementName = "BuildNames")]
    public class BuildNames
    {
        [XmlElement(ElementName = "BuildName")]
        public List<string> BuildName { get; set; }
    }
}
