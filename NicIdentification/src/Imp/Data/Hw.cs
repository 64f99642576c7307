/*
 * One Hw XML entry: a hex Id string plus a Name and a JacketName. NicsDatabase stores them in two
 * dictionaries under the parsed Id.
 */
namespace NicIdentification.Imp.Data
{
    using System.Xml.Serialization;

    [XmlRoot(ElementName = "Hw")]
    public class Hw
    {
        [XmlElement(ElementName = "Name")]
        public string Name { get; set; }

        [XmlElement(ElementName = "JacketName")]
        public string JacketName { get; set; }

        [XmlElement(ElementName = "Id")]
        public string Id { get; set; }
    }
}
