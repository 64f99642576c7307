/*
 * Plain holder for DSM function data: a 16-byte GUID buffer, the revision and function index,
 * arguments, a return value and an access status.
 */
using System;

namespace PRINEREL.BiosTool.Net.Data {
    internal class BiosDsmFunctionData {
        public BiosDsmFunctionData() {

        }

        public byte[] Guid { get; set; } = new byte[16];
        public uint RevisionId { get; set; }
        public uint FunctionIndex { get; set; }
        public uint FunctionArguments { get; set; }
        public uint ReturnValue { get; set; }
        public long AccessStatus { get; set; }
    }
}
