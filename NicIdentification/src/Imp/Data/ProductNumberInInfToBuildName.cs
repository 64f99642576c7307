namespace NicIdentification.Imp.Data
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    /// <summary>
    /// Product number to full build name table.
    /// </summary>
    [XmlRoot(ElementName = "ProductNumberInInfToBuildName")]
    public class ProductNumberInInfToBuildName
    {
        [XmlElement(ElementName = "Product")]
        public List<Product> Product { get; set; }
    }
}
