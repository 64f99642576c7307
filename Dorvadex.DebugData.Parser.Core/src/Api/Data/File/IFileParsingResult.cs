namespace Dorvadex.DebugData.Parser.Core.Api.Data.File
{
    /// <summary>
    /// The outcome of parsing one file: on success FilePath is the output written beside the input.
    /// </summary>
    public interface IFileParsingResult
    {
        bool HasPassed { get; }

        string FilePath { get; }

        string Message { get; }
    }
}
