using System.Collections.Generic;
using System.IO;
using System.Text;
using App.Strings;

namespace Collector
{
    /// <summary>
    /// The CSV writer of a collector's export: rows of cells, each row optionally starting with a
    /// label, cells separated by the separator the transposed export joins its values with
    /// (StringTable.GetString17), written out as UTF-8 text.
    /// </summary>
    public class ExportWriter
    {
        private const char Quote = '"';

        private readonly List<List<string>> rows = new List<List<string>>();

        /// <summary>Starts a new row; a label (when not null) is its first cell.</summary>
        public void BeginRow(string label)
        {
            var row = new List<string>();
            if (label != null)
            {
                row.Add(label);
            }
            rows.Add(row);
        }

        /// <summary>Adds a cell to the current row (a row is started when there is none).</summary>
        public void AddCell(string value)
        {
            if (rows.Count == 0)
            {
                BeginRow(null);
            }
            rows[rows.Count - 1].Add(value ?? string.Empty);
        }

        /// <summary>The rows as text, one line each.</summary>
        public override string ToString()
        {
            string separator = StringTable.GetString17();
            var text = new StringBuilder();
            foreach (List<string> row in rows)
            {
                for (int i = 0; i < row.Count; i++)
                {
                    if (i > 0)
                    {
                        text.Append(separator);
                    }
                    text.Append(Escape(row[i], separator));
                }
                text.AppendLine();
            }
            return text.ToString();
        }

        /// <summary>Writes the rows to the stream (left open).</summary>
        public void WriteTo(Stream output)
        {
            byte[] bytes = new UTF8Encoding(false).GetBytes(ToString());
            output.Write(bytes, 0, bytes.Length);
            output.Flush();
        }

        /// <summary>A cell holding the separator, a quote or a line break is quoted (its quotes doubled).</summary>
        private static string Escape(string cell, string separator)
        {
            bool needsQuotes = (!string.IsNullOrEmpty(separator) && cell.Contains(separator))
                || cell.IndexOf(Quote) >= 0 || cell.IndexOf('\n') >= 0 || cell.IndexOf('\r') >= 0;
            if (!needsQuotes)
            {
                return cell;
            }
            return Quote + cell.Replace(Quote.ToString(), new string(Quote, 2)) + Quote;
        }
    }
}
