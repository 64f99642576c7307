/*
 * Builds a parsing context from trace data and releases it; FreeParsingContext takes the same
 * pointer-and-context tuple by ref that GetParsingContext hands out.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using ValvoTix.TraceParser.Net.Api.Service.Data;
using ValvoTix.TraceParser.Net.Imp.Native.Context;

namespace ValvoTix.TraceParser.Net.Imp.Service.Context
{
    internal interface IParsingContextProvider
    {
        void GetParsingContext(ITraceBinaryData traceData, out (IntPtr opaqueDataMemoryPtr, ParsingContext parsingContext) parsingContextData);

        void FreeParsingContext(ref (IntPtr opaqueDataMemoryPtr, ParsingContext parsingContext) parsingContextData);
    }
}
