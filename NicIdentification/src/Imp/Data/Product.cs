namespace NicIdentification.Imp.Data
{
    using System.Xml.Serialization;

    /// <summary>
    /// Number is matched exactly and case-sensitively.
    /// </summary>
    [XmlRoot(ElementName = "Product")]
    public class Product
    {
        [XmlElement(ElementName = "Number")]
        public string Number { get; set; }

        [XmlElement(ElementName = "BuildName")]
        public string BuildName { get; set; }
    }
}
