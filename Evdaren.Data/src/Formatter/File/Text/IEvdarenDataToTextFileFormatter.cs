using System.Collections.Generic;

namespace Evdaren.Data.Formatter.File.Text
{
    internal interface IEvdarenDataToTextFileFormatter
    {
        /// <summary>
        /// Writes the context's region as .lst files and returns their paths.
        /// </summary>
        IEnumerable<string> FormatEvdarenDataToTextFile(EvdarenFileFormatterContext fileFormatterContext);
    }
}
