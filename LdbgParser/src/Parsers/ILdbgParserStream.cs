/*
 * One disposable owner for an input reader and an output writer, with calls to delete the output
 * and to switch input to preprocessed text.
 */
using System;
using System.IO;

namespace LdbgParser.Parsers
{
    internal interface ILdbgParserStream : IDisposable
    {
        TextReader? TextReader { get; }

        TextWriter? TextWriter { get; }

        void DeleteOutput();

        void SavePreprocess(string inputPreProcessed);
    }
}
