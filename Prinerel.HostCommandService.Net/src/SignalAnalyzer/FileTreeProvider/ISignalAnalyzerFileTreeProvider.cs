/*
 * Contract for returning the signal file tree's root directory.
 */
using Prinerel.HostCommandService.Net.Data;

namespace Prinerel.HostCommandService.Net.SignalAnalyzer.FileTreeProvider
{
  internal interface ISignalAnalyzerFileTreeProvider
  {
    SignalAnalyzerDirectory GetFileTree();
  }
}
