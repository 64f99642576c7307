namespace Evdaren.Data.Tlv.Types
{
    /// <summary>
    /// Marks a class that holds a TLV union: only the member for the record's type is set.
    /// </summary>
    public interface IFwTlvTypeUnion
    {
    }
}
