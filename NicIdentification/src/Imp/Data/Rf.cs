namespace NicIdentification.Imp.Data
{
    using System.Xml.Serialization;

    /// <summary>
    /// Id is hex; CdbName may be null when absent.
    /// </summary>
    [XmlRoot(ElementName = "Rf")]
    public class Rf
    {
        [XmlElement(ElementName = "Name")]
        public string Name { get; set; }

        [XmlElement(ElementName = "CdbName")]
        public string CdbName { get; set; }

        [XmlElement(ElementName = "Id")]
        public string Id { get; set; }
    }
}
