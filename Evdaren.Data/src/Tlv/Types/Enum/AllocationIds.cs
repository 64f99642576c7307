namespace Evdaren.Data.Tlv.Types.Enum
{
	/// <summary>
	/// The supported debug Tlv AllocationIds
	/// </summary>
	public enum AllocationIds
	{
		/// <summary>
		/// Invalid Id
		/// </summary>
		FwTlvDebugAllocationIdInvalid = 0,

		/// <summary>
		/// Debug buffer Id
		/// </summary>
		FwTlvDebugAllocationIdDbgc1,

		/// <summary>
		/// Debug buffer Id
		/// </summary>
		FwTlvDebugAllocationIdDbgc2,

		/// <summary>
		/// Debug buffer Id
		/// </summary>
		FwTlvDebugAllocationIdDbgc3,

		/// <summary>
		/// Debug buffer Id
		/// </summary>
		FwTlvDebugAllocationIdDbgc4,


		/// <summary>
		/// "FwTlvDebugAllocationIdInternal" buffer Id
		/// </summary>
		FwTlvDebugAllocationIdInternal = FwTlvDebugAllocationIdDbgc4,

		/// <summary>
		/// The DebugBufferList consists of debug buffers with "allocation_id" values up to
		/// 4 (to match the CPU DBGC device index) and several reserved "allocation_id" values.
		/// Since region "dbgc5" is intended for internal SW use, we chose to use -1 as the "allocation_id" for Dbgc5.
		/// </summary>
		FwTlvDebugAllocationIdFake = -1
	}

	/// <summary>
	/// Debug Tlv list of triggers policies
	/// </summary>
	public enum FwTlvDebugTriggerPolicy
	{
		/// <summary>
		/// Match Time point
		/// </summary>
		FwTlvDebugTriggerPolicyMatchTimePoint = 0,

		/// <summary>
		/// Match Data
		/// </summary>
		FwTlvDebugTriggerPolicyMatchData = 1,

		/// <summary>
		/// Override Region List
		/// </summary>
		FwTlvDebugTriggerPolicyOverrideRegionList = 8,

		/// <summary>
		/// Override Params
		/// </summary>
		FwTlvDebugTriggerPolicyOverrideParams = 9,

		/// <summary>
		/// Override Data
		/// </summary>
		FwTlvDebugTriggerPolicyOverrideData = 10,

		/// <summary>
		/// Fw Dump Complete
		/// </summary>
		FwTlvDebugTriggerPolicyFwDumpComplete = 16
	}

	/// <summary>
	/// Supported Fw Tlv Types
	/// </summary>
	public enum FwTlvTypes
	{
		/// <summary>
		/// UnKnown tlv
		/// </summary>
		FwTlvTypeUnKnown = 0,

		/// <summary>
        /// Build Date
        /// </summary>
        FwTlvTypeBuildDate = 1,

        /// <summary>
        /// Build Tag
        /// </summary>
        FwTlvTypeBuildTag = 2,

        /// <summary>
        /// Supported Mac skus
        /// </summary>
        FwTlvTypeSupportedMacSku = 4,

        /// <summary>
        /// Supported Phy skus
        /// </summary>
        FwTlvTypeSupportedPhySku = 5,

        /// <summary>
        /// Build options
        /// </summary>
        FwTlvTypeBuildOptions = 6,

        /// <summary>
        /// Mem desc
        /// </summary>
        FwTlvTypeMemDesc = 7,

        /// <summary>
        /// Userdefs
        /// </summary>
        FwTlvTypeUserdefs = 8,

        /// <summary>
        /// Sw drop version
        /// </summary>
        FwTlvTypeSvDropVersion = 9,


        /// <summary>
        /// Sw sku options
        /// </summary>
        FwTlvTypeSwSkuOptions = 16,

        /// <summary>
        /// Calibration control
        /// </summary>
        FwTlvTypeCalibrationControl = 17,

        /// <summary>
        /// Api changes
        /// </summary>
        FwTlvTypeApiChanges = 18,

        /// <summary>
        /// Fw capabilities
        /// </summary>
        FwTlvTypeFwCapabilities = 19,

        /// <summary>
        /// Supported channels in scan command
        /// </summary>
        FwTlvTypeSupportedChannelsInScanCommand = 31,

        /// <summary>
        /// Mfuart version
        /// </summary>
        FwTlvTypeMfuartVersion = 33,

        /// <summary>
        /// Sw version
        /// </summary>
        FwTlvTypeSwVersion = 36,

        /// <summary>
        /// Commands versions list
        /// </summary>
        FwTlvTypeCommandsVersionsList = 48,

        /// <summary>
        /// Gscan capabilities
        /// </summary>
        FwTlvTypeGscanCapabilties = 50,

        /// <summary>
        /// Memory section
        /// </summary>
        FwTlvTypeMemorySection = 51,

        /// <summary>
        /// Fmac Api Version
        /// </summary>
        FwTlvTypeFmacApiVersion = 53,

        /// <summary>
        /// UMAC alive address
        /// </summary>
        FwTlvTypeUmacAliveAddrs = 54,

        /// <summary>
        /// LMAC alive address
        /// </summary>
        FwTlvTypeLmacAliveAddrs = 55,

        /// <summary>
        /// Error Recovery Info
        /// </summary>
        FwTlvTypeErrorRecoveryInfo = 57,

        /// <summary>
        /// Hw Type
        /// </summary>
        FwTlvTypeHwType = 58,

        /// <summary>
        /// Fmac Error Recovery Info
        /// </summary>
        FwTlvTypeFmacErrorRecoveryInfo = 59,

        /// <summary>
        /// Fseq Version
        /// </summary>
        FwTlvTypeFseqVersion = 60,

        /// <summary>
        /// Phy Integration Version
        /// </summary>
        FwTlvTypePhyIntegrationVersion = 61,

        /// <summary>
        /// Pnvm Version
        /// </summary>
        FwTlvTypePnvmVersion = 62,

        /// <summary>
        /// Pnvm Sku
        /// </summary>
        FwTlvTypePnvmSku = 64,

        /// <summary>
        /// Tcm Error Info
        /// </summary>
        FwTlvTypeTcmErrorInfo = 65,

        /// <summary>
        /// Number of Stations
        /// </summary>
        FwTlvTypeConstNumOfStations = 256,

        /// <summary>
        /// Debug Group start index
        /// </summary>
        FwTlvTypeDebugGroupStart = 0x01000000,

        /// <summary>
        /// Debug Info
        /// </summary>
        FwTlvTypeDebugInfo = FwTlvTypeDebugGroupStart,

        /// <summary>
        /// Debug buffer allocation
        /// </summary>
        FwTlvTypeDebugBufferAllocation,

        /// <summary>
        /// Debug Hcmd
        /// </summary>
        FwTlvTypeDebugHcmd,

        /// <summary>
        /// Debug Regions list
        /// </summary>
        FwTlvTypeDebugRegions,

        /// <summary>
        /// Debug trigers list
        /// </summary>
        FwTlvTypeDebugTriggers,

        /// <summary>
        /// Debug DbgInfo
        /// </summary>
        FwTlvTypeDbgInfo = 0x01000000+5,

        /// <summary>
        /// Debug buffer allocation
        /// </summary>
        FwTlvTypeDbgBufferAllocation = 0x01000000+6,

        /// <summary>
        /// Debug Hcmd
        /// </summary>
        FwTlvTypeDbgHcmd = 0x01000000+7,

        /// <summary>
        /// Debug Region
        /// </summary>
        FwTlvTypeDbgRegion = 0x01000000+8,

        /// <summary>
        /// Debug Trigger
        /// </summary>
        FwTlvTypeDbgTrigger = 0x01000000+9,

        /// <summary>
        /// Debug Config Set
        /// </summary>
        FwTlvTypeDbgConfigSet = 0x01000000+10,

        /// <summary>
        /// Debug Preset Override
        /// </summary>
        FwTlvTypeDbgPresetOverride = 0x01000000+11,

        /// <summary>
        /// Debug Token Full Cfg
        /// </summary>
        FwTlvTypeDbgTokenFullCfg = 0x01000000+12
    }
}
