/*
 * Builds and tears down the native inputs for a parse. The trace bytes are copied into one
 * unmanaged block. A ByteArray struct describing that block is marshaled into a second block, and
 * that second block plus the file paths form the ParsingContext. FreeParsingContext releases both
 * blocks.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using ValvoTix.TraceParser.Net.Api.Service.Data;
using ValvoTix.TraceParser.Net.Imp.Native.Context;
using ValvoTix.TraceParser.Net.Imp.Native.Data;

namespace ValvoTix.TraceParser.Net.Imp.Service.Context
{
    class ParsingContextProvider : IParsingContextProvider
    {
        /// <inheritdoc />
        public void GetParsingContext(ITraceBinaryData traceData, out (IntPtr opaqueDataMemoryPtr, ParsingContext parsingContext) parsingContextData)
        {
            // Materializes the trace bytes; empty data leads to a zero-length allocation and a
            // ByteArraySize of 0.
            byte[] yoyoData = traceData.YoyoData.ToArray();
            parsingContextData.opaqueDataMemoryPtr = Marshal.AllocHGlobal(yoyoData.Length);
            Marshal.Copy(yoyoData, 0, parsingContextData.opaqueDataMemoryPtr, yoyoData.Length);
            var byteArray = new ByteArray
            {
                ByteArraySize = (ulong) yoyoData.Length,
                Data = parsingContextData.opaqueDataMemoryPtr
            };
            // Second allocation, holding the ByteArray struct whose address the native side
            // receives.
            var parserOpaqueData = Marshal.AllocHGlobal(Marshal.SizeOf(byteArray));
            Marshal.StructureToPtr(byteArray, parserOpaqueData, true);
            // The strings and memory layout paths are optional and are passed through as null when
            // absent.
            parsingContextData.parsingContext = new ParsingContext(parserOpaqueData, traceData.DevTraceFilePath.FullName, traceData.RegisterFilesDirectory.FullName, traceData.StringsFilePath?.FullName, traceData.MemoryLayoutFilePath?.FullName);
        }

        /// <inheritdoc />
        public void FreeParsingContext(ref (IntPtr opaqueDataMemoryPtr, ParsingContext parsingContext) parsingContextData)
        {
            // Each pointer is freed only if set and then reset to zero, so a second call on the
            // same tuple does nothing.
            if (parsingContextData.opaqueDataMemoryPtr != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(parsingContextData.opaqueDataMemoryPtr);
                parsingContextData.opaqueDataMemoryPtr = IntPtr.Zero;
            }
            if(parsingContextData.parsingContext.ByteArray != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(parsingContextData.parsingContext.ByteArray);
                parsingContextData.parsingContext.ByteArray = IntPtr.Zero;
            }
        }
    }
}
