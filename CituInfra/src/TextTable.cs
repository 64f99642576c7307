using System.Text;

namespace CituInfra
{
    /// <summary>
    /// Plain text table for the logs: a header row and one row per item, columns padded to their
    /// widest cell and separated by '|'.
    /// </summary>
    public class TextTable
    {
        private const string COLUMN_SEPARATOR = " | ";
        private string[] mHeaders = Array.Empty<string>();
        private readonly List<string[]> mRows = new();

        public void LoadData<T>(IEnumerable<T> rows, string[] headers, params Func<T, object>[] columnSelectors)
        {
            // Each call replaces the headers and all earlier rows.
            mHeaders = headers;
            mRows.Clear();
            foreach (var row in rows)
            {
                // A null cell value becomes an empty cell.
                mRows.Add(columnSelectors.Select(selector => selector(row)?.ToString() ?? string.Empty).ToArray());
            }
        }

        /// <summary>
        /// Has the same width as any formatted row, since all rows share the column widths.
        /// </summary>
        public string GetHeaderSplitter() => new string('-', FormatRow(mHeaders).Length);

        public string ToStringTable()
        {
            var table = new StringBuilder();
            table.AppendLine(FormatRow(mHeaders));
            table.AppendLine(GetHeaderSplitter());
            foreach (var row in mRows)
            {
                table.AppendLine(FormatRow(row));
            }
            return table.ToString();
        }

        /// <summary>
        /// The column count comes from the headers, and cells beyond it are ignored. Each width is
        /// the longest of the header and that column's cells: header "Result" with cells "PASS" and
        /// "FAIL" gives 6.
        /// </summary>
        private int[] GetColumnWidths() =>
            mHeaders.Select((header, column) => mRows.Select(row => column < row.Length ? row[column].Length : 0)
                .Append(header.Length).Max()).ToArray();

        private string FormatRow(string[] cells)
        {
            var widths = GetColumnWidths();
            // Missing cells print as blank padding. Cells "a" and "bb" with widths 3 and 2 give "|
            // a   | bb |".
            return "| " + string.Join(COLUMN_SEPARATOR, widths.Select((width, column) =>
                (column < cells.Length ? cells[column] : string.Empty).PadRight(width))) + " |";
        }
    }
}
