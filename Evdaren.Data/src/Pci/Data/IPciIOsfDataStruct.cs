namespace Evdaren.Data.Pci.Data
{
    /// <summary>
    /// A version of the PCI configuration space structure
    /// </summary>
    public interface IPciIOsfDataStruct
    {
    }
}
