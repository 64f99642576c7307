/*
 * Plain holders for table data: BiosTableDataInternal keeps a status, a buffer length, a four-byte
 * table name array and raw data bytes; BiosTableData has no members.
 */
namespace PRINEREL.BiosTool.Net.Data {
    internal class BiosTableData {
        public BiosTableData() {

        }
    }

    internal class BiosTableDataInternal {
        public BiosTableDataInternal() {

        }

        public uint Status { get; set; }
        public uint BufferLength { get; set; }
        public byte[] TableName { get; set; } = new byte[4];
        public byte[] Data { get; set; }
    }
}
