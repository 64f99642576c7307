namespace Evdaren.Data.Region
{
    /// <summary>
    /// Yoyo Data interface for Region dump
    /// </summary>
	public interface IFwRegionData
	{
		/// <summary>
        /// After Tlv parsed, the Event Reason type
        /// </summary>
        int EventReason { get; }
	}
}
