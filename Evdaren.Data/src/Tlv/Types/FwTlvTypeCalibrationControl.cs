/*
 * Parses a calibration-control TLV payload into two uint32 triggers, the flow trigger at offset 0
 * and the event trigger at offset 4.
 */
using System;
using Evdaren.Data.Tlv.Attributes;
using Evdaren.Data.Tlv.Types.Enum;

namespace Evdaren.Data.Tlv.Types
{
    [FwTlvType(FwTlvTypes.FwTlvTypeCalibrationControl)]
    [FwTlvStructType("FW_TLV_CALIB_CONTROL_S")]
    public class FwTlvTypeCalibrationControl : FwTlvTypeBase
    {
        internal FwTlvTypeCalibrationControl(byte[] byteArray)
        {
            int index = 0;
            // Each read is guarded by length, so a short payload leaves the missing triggers at 0
            // instead of throwing.
            if (byteArray.Length >= index + 4)
                FlowTrigger = BitConverter.ToUInt32(byteArray, index);
            index += 4;
            if (byteArray.Length >= index + 4)
                EventTrigger = BitConverter.ToUInt32(byteArray, index);
        }

        public uint FlowTrigger { get; }
        public uint EventTrigger { get; }
    }
}
