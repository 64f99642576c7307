/*
 * Decodes event 5002 assert records into comma-separated text through the inherited Write and
 * WriteLine and, when TableLogger is set, into tagged table rows. Step chooses a path by payload
 * length. A 48-byte entry carries one indexed 32-bit field and is used only when bytes 42 and 43
 * hold fixed marker values. Any other length is read as an Event5002Data block from the payload's
 * tail. Per-field entries depend on order, because the index-0 entry stores the status whose bit
 * picks UMAC or LMAC tags for the entries after it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using EventViewer.Core.Imp.Attributes;
using EventViewer.Core.Imp.EventLog;
using EventViewer.Core.Imp.Logger;
using EventViewer.Core.Imp.Parser.WiFi.Events._5002.Data;

namespace EventViewer.Core.Imp.Parser.WiFi.Events._5002
{
    [EventType(5002)]
    sealed class Event5002 : EventsBase
    {
        /// <summary>
        /// Row lead-in: the time right-aligned in 25 characters in general date-time format, then
        /// the source, the event id and the status as eight hex digits.
        /// </summary>
        private const string    ErrorDataFormat = "{0,25:G} , {1} , {2}, 0x{3:X8}";
        private const string           DataFormat = " , 0x{0:X}";
        /// <summary>
        /// Decimal form, used only for per-field indexes 15 and 16.
        /// </summary>
        private const string DecimalDataFormat = ", {0}";

        private const uint UmacAssertStart = 0x00100000;

        /// <summary>
        /// Status from the latest index-0 entry. It is kept across Step calls and starts at 0, so
        /// entries seen before any index 0 are tagged as LMAC.
        /// </summary>
        private int m_RtStatus = 0;
        private int m_UPc = 0;
        private int m_UBranchLink1 = 0;
        private int m_UBranchLink2 = 0;
        private int m_UInterruptLink1 = 0;
        private int m_UInterruptLink2 = 0;
        private int m_UData1 = 0;
        private int m_UData2 = 0;
        private int m_UData3 = 0;
        private int m_UTimeBeacon = 0;
        private int m_UTimeTsfL = 0;
        private int m_UTimeTsfH = 0;
        private int m_UTimeGp1 = 0;
        private int m_UTimeGp2 = 0;
        private int m_UTimeGp3 = 0;
        private int m_UCodeVersionMajor = 0;
        private int m_UCodeVersionMinor = 0;
        private int m_UHwSiVersion = 0;
    
        public Event5002(IEnumerable<ILogger> loggers) : base(loggers) { }

        public override void Step(LogEntry entry)
        {

            // Exactly 48 bytes selects the per-field layout; a 48-byte entry without the marker in
            // bytes 42 and 43 produces no output.
            if (entry.Data.Length == 48) // LMAC or UMAC ver 1.0
            {
                if ((entry.Data[42] == 0xD0) && (entry.Data[43] == 0xBA)) StepVer1(entry);
            }
            else
            {
                StepVer2(entry);
            }

        }

        /// <summary>
        /// Handles one field of a per-field record: it stores the value by index, picks a tag,
        /// appends the value to the text and writes one table row.
        /// </summary>
        private void StepVer1(LogEntry entry)
        {
            // Uses the status stored by an earlier entry, so fields must arrive after their
            // index-0 entry to be tagged for the right side.
            bool attrIsUmac = (m_RtStatus & UmacAssertStart) == UmacAssertStart;
            // Stays empty for indexes 43 to 255, which no case matches; the value is still
            // written.
            string tableTag = string.Empty;
            bool needVerText = false;
            bool needHexText = false;

            int dataIdx = entry.Data[40];
            // Bytes 44 to 47 are combined little-endian whatever the machine order, so 78 56 34 12
            // gives 0x12345678. A high bit in byte 47 makes the int negative, and X formatting
            // still shows its eight raw hex digits.
            int dataUInt32 = entry.Data[47] << 24 | entry.Data[46] << 16 | entry.Data[45] << 8 | entry.Data[44];

            switch (dataIdx)
            {
                // Index 0 starts a record: it replaces the stored status and recomputes the side
                // for this same entry, so 0x00100005 is tagged UMAC_ASSERT_00100005.
                case 0:
                    m_RtStatus = dataUInt32;
                    attrIsUmac = (m_RtStatus & UmacAssertStart) == UmacAssertStart;
                    tableTag = attrIsUmac ? $"UMAC_ASSERT_{m_RtStatus:X8}" : $"LMAC_ASSERT_{m_RtStatus:X8}";
                    break;
                // At the same index, UMAC tags run one field ahead of LMAC tags. The m_U fields
                // are filled by index whichever side applies.
                case 1:
                    m_UPc = dataUInt32;
                    tableTag = attrIsUmac ? "branchLink1" : "PC address";
                    break;
                case 2:
                    m_UBranchLink1 = dataUInt32;
                    tableTag = attrIsUmac ? "branchLink2" : "BLINK1";
                    break;
                case 3:
                    m_UBranchLink2 = dataUInt32;
                    tableTag = attrIsUmac ? "ILINK1" : "BLINK2";
                    break;
                case 4:
                    m_UInterruptLink1 = dataUInt32;
                    tableTag = attrIsUmac ? "ILINK2" : "ILINK1";
                    break;
                case 5:
                    m_UInterruptLink2 = dataUInt32;
                    tableTag = attrIsUmac ? "Data1" : "ILINK2";
                    break;
                case 6:
                    m_UData1 = dataUInt32;
                    tableTag = attrIsUmac ? "Data2" : "Data1";
                    break;
                case 7:
                    m_UData2 = dataUInt32;
                    tableTag = attrIsUmac ? "Data3" : "Data2";
                    break;
                case 8:
                    m_UData3 = dataUInt32;
                    tableTag = attrIsUmac ? "VerMajor" : "Line";
                    break;
                case 9:
                    m_UTimeBeacon = dataUInt32;
                    tableTag = attrIsUmac ? "VerMinor" : "BeaconTim";
                    break;
                case 10:
                    m_UTimeTsfL = dataUInt32;
                    tableTag = attrIsUmac ? "framePointer" : "TSF_L";
                    break;
                case 11:
                    m_UTimeTsfH = dataUInt32;
                    tableTag = attrIsUmac ? "stackPointer" : "TSF_H";
                    break;
                case 12:
                    m_UTimeGp1 = dataUInt32;
                    tableTag = attrIsUmac ? "cmdHeader" : "TIM_GP1";
                    break;
                case 13:
                    m_UTimeGp2 = dataUInt32;
                    tableTag = attrIsUmac ? "nicIsrPref" : "TIM_GP2";
                    break;
                // UMAC tags exist only for indexes 0 to 13; from index 14 on, the UMAC tag is
                // null.
                case 14:
                    m_UTimeGp3 = dataUInt32;
                    tableTag = attrIsUmac ? null : "TIM_GP3";
                    break;
                // Indexes 15 and 16 set needVerText, so their values are appended in decimal.
                case 15:
                    m_UCodeVersionMajor = dataUInt32;
                    tableTag = attrIsUmac ? null : "VerMajor";
                    needVerText = true;
                    break;
                case 16:
                    m_UCodeVersionMinor = dataUInt32;
                    tableTag = attrIsUmac ? null : "VerMinor";
                    needVerText = true;
                    break;
                // Index 17 sets needHexText, which ends the text row after this value on either
                // side.
                case 17:
                    m_UHwSiVersion = dataUInt32;
                    tableTag = attrIsUmac ? null : "HwSiVer";
                    needHexText = true;
                    break;
                case 18:
                    tableTag = attrIsUmac ? null : "HwBoardVer";
                    break;
                case 19:
                    tableTag = attrIsUmac ? null : "LogPC";
                    break;
                case 20:
                    tableTag = attrIsUmac ? null : "FramePointer";
                    break;
                case 21:
                    tableTag = attrIsUmac ? null : "StackPointer";
                    break;
                case 22:
                    tableTag = attrIsUmac ? null : "CmdHeader";
                    break;
                case 23:
                    tableTag = attrIsUmac ? null : "ISR0";
                    break;
                case 24:
                    tableTag = attrIsUmac ? null : "ISR1";
                    break;
                case 25:
                    tableTag = attrIsUmac ? null : "ISR2";
                    break;
                case 26:
                    tableTag = attrIsUmac ? null : "ISR3";
                    break;
                case 27:
                    tableTag = attrIsUmac ? null : "ISR4";
                    break;
                case 28:
                    tableTag = attrIsUmac ? null : "PrefISR";
                    break;
                case 29:
                    tableTag = attrIsUmac ? null : "WaitBlink";
                    break;
                case 30:
                    tableTag = attrIsUmac ? null : "CtrlField";
                    break;
                case 31:
                    tableTag = attrIsUmac ? null : "DurField";
                    break;
                case 32:
                    tableTag = attrIsUmac ? null : "mhVBits";
                    break;
                case 33:
                    tableTag = attrIsUmac ? null : "AddrMStat";
                    break;
                case 34:
                    tableTag = attrIsUmac ? null : "mpmPmg";
                    break;
                case 35:
                    tableTag = attrIsUmac ? null : "UCodeTS";
                    break;
                case 36:
                    tableTag = attrIsUmac ? null : "FHInfo";
                    break;
                case 37:
                    tableTag = attrIsUmac ? null : "FHInfo";
                    break;
                // Reserved
                case 38:
                case 39:
                case 40:
                case 41:
                case 42:
                    // Indexes 38 to 42 use an empty UMAC tag rather than null.
                    tableTag = attrIsUmac ? string.Empty : "res";
                    break;
            }

            // Index 0 opens a row with the time, source and status; the other indexes append a
            // value after it.
            if (dataIdx == 0)
            {
                Write(ErrorDataFormat, entry.Time, entry.Name, 5002, m_RtStatus);
            }
            else
            {
                Write(needVerText? DecimalDataFormat: DataFormat, dataUInt32);
            }

            // Only index 17 calls WriteLine; every other index goes through Write alone.
            if (needHexText) WriteLine(string.Empty);

            // In TableLogger, this tag-only row takes its value from the last four payload bytes,
            // which here are bytes 44 to 47.
            TableLogEntryWriteData(entry, tableTag);

        }

        /// <summary>
        /// Decodes a trailing Event5002Data block; it neither reads nor changes m_RtStatus, so
        /// per-field tagging is unaffected.
        /// </summary>
        private void StepVer2(LogEntry entry)
        {
            // Any exception, from decoding or from writing, is caught and dropped; rows already
            // written for the entry remain.
            try
            {
                int byteSize = Marshal.SizeOf(typeof(Event5002Data));
                // If the payload is shorter than byteSize, Skip keeps the whole array and
                // Marshal.Copy throws, so the entry yields nothing.
                var bytes = entry.Data.Skip(entry.Data.Length - byteSize).ToArray();
                var intPtr = Marshal.AllocHGlobal(byteSize);
                Event5002Data data;
                // The buffer is freed in finally, so a failing copy or conversion does not leave
                // it allocated.
                try
                {
                    Marshal.Copy(bytes, 0, intPtr, byteSize);

                    // Structs lay out sequentially by default, so UmacData is read from the first
                    // bytes and the LMAC collection from the bytes after it.
                    data = (Event5002Data)Marshal.PtrToStructure(intPtr, typeof(Event5002Data));
                }
                finally
                {
                    Marshal.FreeHGlobal(intPtr);
                }

                // Output order is LMAC 1, LMAC 2, then UMAC, although UMAC comes first in the
                // bytes.
                WriteLmacData(entry, ref data.LmacDataCollection.LmacData1);
                WriteLmacData(entry, ref data.LmacDataCollection.LmacData2);
                WriteUmacData(entry, ref data.UmacData);
            }
            catch {
            }
        }
     
        /// <summary>
        /// Writes one LMAC record as a full text row closed by WriteLine, then eight table rows.
        /// </summary>
        private void WriteLmacData(LogEntry entry, ref LmacData lmacData)
        {
            Write(ErrorDataFormat, entry.Time, entry.Name, 5002, lmacData.RtStatus);

            Write(DataFormat, lmacData.Data1);
            Write(DataFormat, lmacData.Data2);
            Write(DataFormat, lmacData.Data3);
            Write(DataFormat, lmacData.BranchLink2);
            Write(DataFormat, lmacData.InterruptLink1);
            Write(DataFormat, lmacData.InterruptLink2);
            Write(DataFormat, lmacData.WaitEventBlink);
            WriteLine(string.Empty);

            TableLogEntryWriteData(entry, lmacData);
         }
     
        /// <summary>
        /// Works like the LMAC writer but with eleven fields; Major and Minor go out in hex here,
        /// unlike the decimal per-field version indexes.
        /// </summary>
        private void WriteUmacData(LogEntry entry, ref UmacData umacData)
        {
            Write(ErrorDataFormat, entry.Time, entry.Name, 5002, umacData.RtStatus);

            Write(DataFormat, umacData.Data1);
            Write(DataFormat, umacData.Data2);
            Write(DataFormat, umacData.Data3);
            Write(DataFormat, umacData.BranchLink1);
            Write(DataFormat, umacData.BranchLink2);
            Write(DataFormat, umacData.InterruptLink1);
            Write(DataFormat, umacData.InterruptLink2);
            Write(DataFormat, umacData.Major);
            Write(DataFormat, umacData.Minor);
            Write(DataFormat, umacData.CmdHeader);
            WriteLine(string.Empty);

            TableLogEntryWriteData(entry, umacData);
        }
     
        /// <summary>
        /// Per-field path: no row is written when TableLogger is null.
        /// </summary>
        private void TableLogEntryWriteData(LogEntry entry, string tag)
        {
            TableLogger?.WriteLine(entry, tag);
        }
     
        /// <summary>
        /// Block path: each field gets its own row with its decoded value, and the first row's tag
        /// also embeds the status.
        /// </summary>
        private void TableLogEntryWriteData(LogEntry entry, LmacData lmacData)
        {
            if (TableLogger == null) return;

            TableLogger.WriteLine(entry, lmacData.RtStatus, $"LMAC_ASSERT_{lmacData.RtStatus:X8}");
            TableLogger.WriteLine(entry, lmacData.Data1, $"Data1");
            TableLogger.WriteLine(entry, lmacData.Data2, $"Data2");
            TableLogger.WriteLine(entry, lmacData.Data3, $"Data3");
            TableLogger.WriteLine(entry, lmacData.BranchLink2, $"BranchLink2");
            TableLogger.WriteLine(entry, lmacData.InterruptLink1, $"InterruptLink1");
            TableLogger.WriteLine(entry, lmacData.InterruptLink2, $"InterruptLink2");
            TableLogger.WriteLine(entry, lmacData.WaitEventBlink, $"WaitEventBlink");
        }

        private void TableLogEntryWriteData(LogEntry entry, UmacData umacData)
        {
            if (TableLogger == null) return;

            TableLogger.WriteLine(entry, umacData.RtStatus, $"UMAC_ASSERT_{umacData.RtStatus:X8}");
            TableLogger.WriteLine(entry, umacData.Data1, $"Data1");
            TableLogger.WriteLine(entry, umacData.Data2, $"Data2");
            TableLogger.WriteLine(entry, umacData.Data3, $"Data3");
            TableLogger.WriteLine(entry, umacData.BranchLink1, $"BranchLink1");
            TableLogger.WriteLine(entry, umacData.BranchLink2, $"BranchLink2");
            TableLogger.WriteLine(entry, umacData.InterruptLink1, $"InterruptLink1");
            TableLogger.WriteLine(entry, umacData.InterruptLink2, $"InterruptLink2");
            TableLogger.WriteLine(entry, umacData.Major, $"Major");
            TableLogger.WriteLine(entry, umacData.Minor, $"Minor");
            TableLogger.WriteLine(entry, umacData.CmdHeader, $"CmdHeader");
        }

        /// <summary>
        /// Column header for the text rows; the names after the id follow per-field indexes 0 to 17
        /// and the fields those indexes are stored in.
        /// </summary>
        public override void Title()
        {
            WriteLine(
                "Time , Source , Id (5002), rtStatus, uPc, uBranchLink1, uBranchLink2, uInterruptLink1, uInterruptLink2, uData1 , uData2 , uData3, uTimeBeacon, uTimeTsfL, uTimeTsfH, uTimeGp1, uTimeGp2, uTimeGp3, uCodeVersionMajor, uCodeVersionMinor, uHwSiVersion");
        }

    }
}
