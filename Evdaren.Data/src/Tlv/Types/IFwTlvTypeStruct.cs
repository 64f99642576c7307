namespace Evdaren.Data.Tlv.Types
{
    /// <summary>
    /// Yoyo Data interface for Tlv data struct
    /// </summary>
	public interface IFwTlvTypeStruct
	{
        /// <summary>
        /// Tlv struct type as string
        /// </summary>
		string StructType { get; }

        /// <summary>
        /// Tlv type of struct
        /// </summary>
		uint TlvType { get; }
	}
}
