using System.Collections.Generic;

namespace PRINEREL.HciService.Net.Service
{
    /// <summary>
    /// Outcome of stopping the HCI host: whether it stopped, and the output files (or a reason).
    /// </summary>
    public class StopResult
    {
        public StopResult(bool result, IEnumerable<string> filePaths)
        {
            Result = result;
            FilePaths = filePaths;
        }

        public bool Result { get; }

        public IEnumerable<string> FilePaths { get; }
    }
}
