/*
 * Contract for reading the signal groups of one named file in a directory.
 */
using HostCommandUiTypes.Api.SignalAnalyzer;
using System.Collections.Generic;

namespace Prinerel.HostCommandService.Net.SignalAnalyzer.FileProvider
{
  internal interface ISignalAnalyzerFileProvider
  {
    IEnumerable<ISignalsGroup> GetSignalsGroups(string fileName, string dirName);
  }
}
