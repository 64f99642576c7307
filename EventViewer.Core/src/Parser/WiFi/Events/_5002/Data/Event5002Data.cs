namespace EventViewer.Core.Imp.Parser.WiFi.Events._5002.Data
{
    //---------------------------------------------------------------------------
    //      5002.Mvm.lmac1.rt_status : LMAC ASSERT, code=x, pc=y, branchLink1=, branchLink2=, interruptLink1=, interruptLink2=, Data1=z, Data2=, Data3=, line=, beaconTime=, tsf_L=, tsf_H=, timerGP1=, timerGP2=, timerGP3=, nicCtlVer=, codeVer=v , hwboardver, log pc, frame pointer, stack pointer, cmd header, isr0, isr1, isr2, isr3, isr4, isr prefetch, wait event bblink, ctrl field, dur field, mh cached bits, addr mismatch stat, MPM PMG source, UCODE_SW_SERIAL_NUMBER, FH_INT_STATUS_LOW, FH_INT_STATUS_HIGH
    //      5002.Mvm.lmac2.rt_status : LMAC ASSERT, code=x, pc=y, branchLink1=, branchLink2=, interruptLink1=, interruptLink2=, Data1=z, Data2=, Data3=, line=, beaconTime=, tsf_L=, tsf_H=, timerGP1=, timerGP2=, timerGP3=, nicCtlVer=, codeVer=v , hwboardver, log pc, frame pointer, stack pointer, cmd header, isr0, isr1, isr2, isr3, isr4, isr prefetch, wait event bblink, ctrl field, dur field, mh cached bits, addr mismatch stat, MPM PMG source, UCODE_SW_SERIAL_NUMBER, FH_INT_STATUS_LOW, FH_INT_STATUS_HIGH
    //      5002.Mvm.umac.rt_status  : ASSERT, Data1=z, Data2=, Data3=, pc=, branchLink1=, branchLink2=, interruptLink1=, interruptLink2=, majorVersion=f.e, MinorVersionVersion=g.h, cmdHeaderOpcode=
    //---------------------------------------------------------------------------

    struct Event5002Data
    {
        /// <summary>
        /// Field order sets the binary layout: UMAC first, then both LMAC blocks and the trailing
        /// words.
        /// </summary>
        internal UmacData UmacData;
        internal LmacDataCollection LmacDataCollection;
    }

    /// <summary>
    /// Eight 32-bit words, 32 bytes in all.
    /// </summary>
    struct LmacData
    {
        internal uint RtStatus;
        internal uint Data1;
        internal uint Data2;
        internal uint Data3;
        internal uint BranchLink2;
        internal uint InterruptLink1;
        internal uint InterruptLink2;
        internal uint WaitEventBlink;
    }

    /// <summary>
    /// Two LMAC blocks plus three words, 76 bytes in all.
    /// </summary>
    struct LmacDataCollection
    {
        internal LmacData LmacData1;
        internal LmacData LmacData2;
        internal uint TimeGp2;
        internal uint HwSiVersion;
        internal uint HwBoardVersion;
    }

    /// <summary>
    /// Eleven 32-bit words, 44 bytes in all; the whole Event5002Data is 120 bytes, the number
    /// StepVer2 takes from the end of the record.
    /// </summary>
    struct UmacData
    {
        internal uint RtStatus;
        internal uint Data1;
        internal uint Data2;
        internal uint Data3;
        internal uint BranchLink1;
        internal uint BranchLink2;
        internal uint InterruptLink1;
        internal uint InterruptLink2;
        internal uint Major;
        internal uint Minor;
        internal uint CmdHeader;
    }

}
