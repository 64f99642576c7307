namespace NicIdentification.Imp.Data
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    /// <summary>
    /// Later duplicate ids overwrite earlier ones.
    /// </summary>
    [XmlRoot(ElementName = "RfIdToRfName")]
    public class RfIdToRfName
    {
        [XmlElement(ElementName = "Rf")]
        public List<Rf> Rf { get; set; }
    }
}
