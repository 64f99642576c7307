namespace Evdaren.Data.Tlv.Types
{
    /// <summary>
    /// Yoyo Data interface for Tlv struct debug type
    /// </summary>
	public interface IFwTlvTypeDebugStruct : IFwTlvTypeStruct
	{
        /// <summary>
        /// Debug header
        /// </summary>
		FwTlvTypeDbgHeader DbgHeader { get; }
	}
}
