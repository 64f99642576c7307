using Evdaren.Data.Region;
using System.Collections.Generic;

namespace Evdaren.Data.Software
{
	/// <summary>
	/// Debug buffer location options
	/// </summary>
	public enum DebugBufferLocation
	{
		/// <summary>
		/// Disable
		/// </summary>
		Disable,

		/// <summary>
		/// SRAM
		/// </summary>
		Sram,

		/// <summary>
		/// DRAM
		/// </summary>
		Dram,

		/// <summary>
		/// NPK
		/// </summary>
		Npk
	}

	/// <summary>
	/// Options for external Yoyo file status
	/// </summary>
	public enum ExternalYoyoFileStatus
	{
		/// <summary>
		/// File doesnt exist
		/// </summary>
		NoFile,

		/// <summary>
		/// File exist
		/// </summary>
		Exist,

		/// <summary>
		/// Exist but corrupted
		/// </summary>
		Corrupted
	}

	/// <summary>
	/// The Fw Tlv Debug Image Type - Used to create external Yoyo file
	/// </summary>
	public enum FwTlvDebugImageType
	{
		/// <summary>
		/// Invalid image type
		/// </summary>
		Invalid,

		/// <summary>
		/// No image type: the name 009 and the software info use for Invalid
		/// </summary>
		None = Invalid,

		/// <summary>
		/// External Yoyo Image
		/// </summary>
		ExternalYoyo,

		/// <summary>
		/// Lmac Init image
		/// </summary>
		LmacInit,

		/// <summary>
		/// Lmac image
		/// </summary>
		Lmac,

		/// <summary>
		/// Umac image
		/// </summary>
		Umac,

		/// <summary>
		/// Umac VM image
		/// </summary>
		UmacVm,

		/// <summary>
		/// Iml image
		/// </summary>
		Iml
	}

    /// <summary>
    /// Yoyo Data interface for Dump Software info
    /// </summary>
	public interface IYoyoDumpSwInfo : IFwRegionData
	{
		/// <summary>
        /// Return the FW image that loaded to the DUT
        /// </summary>
        string FwImageName { get; set; }

		/// <summary>
        /// Return the build tag of the FW that loaded to the DUT
        /// </summary>
        string BuildTag { get; set; }

		/// <summary>
        /// Return the ucode Build Type
        /// </summary>
        byte uCodeBuildType { get; set; }

		/// <summary>
        /// Return the ucode Build Subtype
        /// </summary>
        byte uCodeBuildSubType { get; set; }

		/// <summary>
        /// Return the Hw Step
        /// </summary>
        int HwStep { get; set; }

		/// <summary>
        /// Return the Hw Type
        /// </summary>
        int HwType { get; set; }

		/// <summary>
        /// Return the Rf Id flavor value
        /// </summary>
        int RfIdflavor { get; set; }

		/// <summary>
        /// Return the Rf Id Dash value
        /// </summary>
        int RfIdDash { get; set; }

		/// <summary>
        /// Return the Rf Id step value
        /// </summary>
        int RfIdStep { get; set; }

		/// <summary>
        /// Return the Rf Id type value
        /// </summary>
        int RfIdType { get; set; }

		/// <summary>
        /// Return the lower mac major version
        /// </summary>
        int LowerMacMajorVersion { get; set; }

		/// <summary>
        /// Return the lower mac minor version
        /// </summary>
        int LowerMacMinorVersion { get; set; }

		/// <summary>
        /// Return the upper mac major version
        /// </summary>
        int UpperMacMajorVersion { get; set; }

		/// <summary>
        /// Return the upper mac minor version
        /// </summary>
        int UpperMacMinorVersion { get; set; }

		/// <summary>
        /// Return the trigger time point
        /// </summary>
        int TriggerTimePoint { get; set; }

		/// <summary>
        /// Return the trigger reason
        /// </summary>
        int TriggerReason { get; set; }

		/// <summary>
        /// Return all the region ids which expected to be dumped when yoyo dump invoked - i.e. in case of SW Fatal Error
        /// </summary>
        byte[] ExpectedRegionIDs { get; set; }

		/// <summary>
        /// Return the external yoyo file name if exist
        /// </summary>
        string ExternalYoyoFile { get; set; }

		/// <summary>
        /// Return the Fw image name
        /// </summary>
        string ImageName { get; set; }

		/// <summary>
        /// Return the internal Yoyo config name inserted to Tlv
        /// </summary>
        string InternalDebugConfigName { get; set; }
		
		/// <summary>
        /// Return the external Yoyo config name entered as param
        /// </summary>
        string ExternalDebugConfigName { get; set; }

		/// <summary>
        /// Return true if Phy Jacket will be collected
        /// </summary>
        bool PhyJacket { get; set; }

		/// <summary>
        /// Return true if Phy Cdb will be collected
        /// </summary>
        bool PhyCdb { get; set; }

		/// <summary>
        /// Return the map of Fw file type (Lmac,Umac,iml) to Path
        /// </summary>
        List<System.Tuple<FwTlvDebugImageType, string>> ImageTypesToImageNamesMap { get; }

		/// <summary>
        /// Return the Debug monitor mode
        /// </summary>
        DebugBufferLocation DebugMonitorMode { get; set; }
	}
}
