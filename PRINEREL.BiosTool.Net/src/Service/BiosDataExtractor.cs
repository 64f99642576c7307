/*
 * Reads BIOS configuration values and flattens them into lists or arrays of uint. ACPI method
 * tables come from IBiosInterface.ReadTable and are decoded with AcpiOutputBuffer and the argument
 * structs. DSM tables are read one function at a time, guided by the support bitmask that function
 * 0 returns. UEFI tables come from IUefiBiosInterface.ReadVariable and are cut into fields by the
 * layout of one revision. CreateNew wires the driver-backed ACPI interface and the UEFI interface
 * together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WiFi.Core.Api.Service.Windows.Driver;
using Prinerel.Data.Extensions;
using PRINEREL.BiosTool.Net.Data;
using T=PRINEREL.BiosTool.Net.Extensions.PRINERELBiosToolExtensions;

namespace PRINEREL.BiosTool.Net.Service
{
    internal class BiosDataExtractor : IBiosDataExtractor
    {
        private const uint ACPI_EVAL_INPUT_BUFFER_SIGNATURE = 0x426F6541;
        private const int UEFI_REV_SIZE_BYTES = 1;
        private const ushort ACPI_TYPE_INTEGER = 0;
        private const ushort ACPI_TYPE_PACKAGE = 3;
        private readonly IBiosInterface m_acpiBiosInterface;
        private readonly IUefiBiosInterface m_UefiBiosInterface;

        internal BiosDataExtractor(IBiosInterface acpiBiosInterface, IUefiBiosInterface uefiBiosInterface)
        {
            m_acpiBiosInterface = acpiBiosInterface;
            m_UefiBiosInterface = uefiBiosInterface;
        }

        public List<uint> ReadAcpiTable(string tableName)
        {
            List<uint> tableValues = new List<uint>();
            byte[] tableRawData = m_acpiBiosInterface.ReadTable(tableName);
            AcpiOutputBuffer tableData = new AcpiOutputBuffer(tableRawData);
            // A buffer whose signature does not match yields an empty list rather than an
            // exception.
            if (tableData.signature == ACPI_EVAL_INPUT_BUFFER_SIGNATURE)
                tableValues = ParseAcpiTableData(tableData);
            return tableValues;
        }

        public uint[] ReadAcpiDsmTable(Guid guid, uint revisionId)
        {
            // We iterate over the 32 available uint function indices of DSM table
            uint[] bufferData = Enumerable.Repeat(uint.MaxValue, 32).ToArray();
            uint functionSupport = 0;
            uint funcMaskBit;
            // If function 0 itself fails, every slot, slot 0 included, stays uint.MaxValue.
            try
            {
                functionSupport = m_acpiBiosInterface.ReadDsmTable(guid, revisionId, 0, 0);
                // Function #0 is reserved for "indicating support for functions" of our DSM table
                bufferData[0] = functionSupport;
            }
            catch (Exception)
            {
                // Set the first element indicate "No function is supported"
                bufferData[0] = uint.MaxValue;
                return bufferData;
            }

            // Function #0 support is reserved for the "indicate function support"
            funcMaskBit = 1;
            if ((functionSupport & funcMaskBit) == 0)
            {
                // No more functions supported, we are done
                return bufferData;
            }

            // Bit n of the function-0 mask gates function n. For example, a mask of 0b1011 reads
            // functions 1 and 3, while slot 2 and slots 4 to 31 keep uint.MaxValue.
            for (uint dsmFuncIdx = 1; dsmFuncIdx < 32; dsmFuncIdx++)
            {
                funcMaskBit <<= 1;
                uint currFunctionData = uint.MaxValue;
                // Check if function is supported
                if ((functionSupport & funcMaskBit) == 0)
                {
                    // Function not supported -> no need to call it
                    continue;
                }

                try
                {
                    currFunctionData = m_acpiBiosInterface.ReadDsmTable(guid, revisionId, dsmFuncIdx, 0);
                }
                catch (Exception)
                {
                    // if one of this function read is denied, we just continue to next iteration,
                    // bufferData[index] remains filled with uint.MaxValue for its value
                    // indicating this function failed
                    bufferData[dsmFuncIdx] = uint.MaxValue;
                    continue;
                }
                // Read the function returned value from the DSM table
                bufferData[dsmFuncIdx] = currFunctionData;
            }
            // A supported function that returns uint.MaxValue looks the same as one that failed or
            // is unsupported.
            return bufferData;
        }


        public List<uint> ReadUefiTable(UEFITable uefiTable, Guid guid)
        {
            List<uint> tableValues = new List<uint>();
            // Use latest rev by default
            AcpiTableRevision mandatoryRev = uefiTable.GetMandatoryRevision() ?? uefiTable.Revisions.First();
            // Requests one byte more than the chosen revision's field size because the stored
            // variable starts with a revision byte.
            byte[] tableRawData = m_UefiBiosInterface.ReadVariable(uefiTable.Name, guid, mandatoryRev.GetSizeInBytes() + UEFI_REV_SIZE_BYTES);
            var tableFields = mandatoryRev.GetFieldsByOrder();
            // The first list entry is the revision byte actually stored, which can differ from the
            // revision whose layout is used to read the rest.
            var currRevision = tableRawData[0];
            tableValues.Add(currRevision);
            int offset = 1;
            foreach (TableValueField field in tableFields)
            {
                uint tableValue = uint.MaxValue;
                // Signed types are read as unsigned, so an INT8 of -1 comes back as 255. An
                // unknown type leaves uint.MaxValue in its slot but still advances offset by
                // field.SizeInBytes().
                switch (field.Type)
                {
                    case "INT8":
                    case "UINT8":
                        tableValue = tableRawData[offset];
                        break;
                    case "INT16":
                    case "UINT16":
                        tableValue = BitConverter.ToUInt16(tableRawData, offset);
                        break;
                    case "INT32":
                    case "UINT32":
                        tableValue = BitConverter.ToUInt32(tableRawData, offset);
                        break;
                    default:
                        break;
                }

                tableValues.Add(tableValue);
                // Fields are packed with no padding: for a UINT8 followed by a UINT16, the values
                // sit at offsets 1 and 2.
                offset += (int)field.SizeInBytes();
            }

            return tableValues;

        }

        public static IBiosDataExtractor CreateNew()
        {
            IWindowsWiFiDriverService wifiDriver = WiFi.Core.Imp.Service.Windows.Driver.WindowsWiFiDriverService.CreateNew();
            AcpiBiosInterface acpiBiosInterface = new AcpiBiosInterface(wifiDriver);
            UefiBiosInterface uefiBiosInterface = new UefiBiosInterface();
            return new BiosDataExtractor(acpiBiosInterface, uefiBiosInterface);
        }

        private List<uint> ParseAcpiTableData(AcpiOutputBuffer tableData)
        {
            List<uint> tableValues = new List<uint>();

            // Table always starts with a one length package for the Revision
            AcpiMethodArgumentInteger revisionField = new AcpiMethodArgumentInteger(tableData.data);
            // The revision is added only if its header says integer, but its length still decides
            // where the first package begins.
            if (revisionField.type == ACPI_TYPE_INTEGER)
                tableValues.Add(revisionField.argument);

            // Each element is a 4-byte header plus datalength bytes, so a revision with datalength
            // 4 puts the first package at offset 8 of the package data.
            int packageOffset = revisionField.datalength + 4;
            AcpiMethodArgumentPackage tableArgPackage = new AcpiMethodArgumentPackage(tableData.data.Skip(packageOffset).ToArray());
            // count includes the revision element, hence count - 1 packages follow it.
            for (uint pkgIdx = 0; pkgIdx < tableData.count - 1; pkgIdx++)
            {
                // Pkgs of type integer are single value pkgs like the Revision
                if (tableArgPackage.type == ACPI_TYPE_PACKAGE)
                {
                    AcpiMethodArgumentInteger currArgument = new AcpiMethodArgumentInteger(tableArgPackage.data);
                    int currArgIndex = 0;
                    // Walks the package's integer elements back to back, stopping at the first
                    // non-integer element or once the consumed bytes reach the package's
                    // dataLength.
                    while (currArgument.type == ACPI_TYPE_INTEGER && currArgIndex < tableArgPackage.dataLength)
                    {
                        tableValues.Add(currArgument.argument);
                        currArgIndex += currArgument.datalength + 4;
                        if(currArgIndex < tableArgPackage.data.Length)
                            currArgument = new AcpiMethodArgumentInteger(tableArgPackage.data.Skip(currArgIndex).ToArray());
                    }
                }

                // Skip to next package, which follows this one's header and data
                packageOffset += tableArgPackage.dataLength + 4;
                tableArgPackage = new AcpiMethodArgumentPackage(tableData.data.Skip(packageOffset).ToArray());
            }

            return tableValues;
        }
    }
}
