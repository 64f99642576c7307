/*
 * Settings for one parsing run: inputs, output file, parsing mode and flags. IsSelfSync and
 * IsUseCmprsFormat start true, and Run may rewrite OutputFile.
 */
using System.Collections.Generic;

namespace LdbgParser {
  public class ContextConfiguration {
    public IEnumerable<string> InputFiles { get; set; }
    public string OutputFile { get; set; }
    public string ParsingMode { get; set; }
    public bool IsSelfSync { get; set; } = true;
    public bool IsUseCmprsFormat { get; set; } = true;
    public string DevtracePath { get; set; }
    public bool IsCdbSupported { get; set; }
    public bool IsUmacWaActive { get; set; }
  }
}
