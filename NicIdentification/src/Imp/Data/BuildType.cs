/*
 * One BuildType XML entry: a name and a hexadecimal Id string, which NicsDatabase parses into an
 * int key.
 */
namespace NicIdentification.Imp.Data
{
    using System.Xml.Serialization;

    [XmlRoot(ElementName = "BuildType")]
    public class BuildType
    {
        [XmlElement(ElementName = "Name")]
        public string Name { get; set; }

        [XmlElement(ElementName = "Id")]
        public string Id { get; set; }
    }
}
