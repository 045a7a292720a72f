// Stand-in for the test-bed CSV library: a reader of a whole CSV file by 1-based row and column,
// and a writer that places DataTable rows from a 1-based row on and saves them as CSV lines.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Agilent.SAFaultDetectives.TestLib;

namespace Agilent.NPITestbase.CSVreadwrite
{
    public class CsvStreamReader
    {
        List<List<string>> mRows = new List<List<string>>();

        /// <summary>Setting the file name reads the file.</summary>
        public string FileName
        {
            set { mRows = File.ReadAllLines(value).Where(l => l.Trim().Length > 0).Select(CSVDrivingData.SplitLine).ToList(); }
        }

        public int RowCount { get { return mRows.Count; } }
        public int ColCount { get { return mRows.Count == 0 ? 0 : mRows.Max(r => r.Count); } }

        /// <summary>The cell at 1-based row and column; "" outside the file.</summary>
        public object this[int row, int column]
        {
            get
            {
                if (row < 1 || row > mRows.Count || column < 1 || column > mRows[row - 1].Count) return "";
                return mRows[row - 1][column - 1];
            }
        }
    }

    public class CsvStreamWriter
    {
        readonly SortedDictionary<int, List<string>> mRows = new SortedDictionary<int, List<string>>();

        public string FileName { get; set; }

        /// <summary>Places the table's rows from the 1-based row startRow on (column names are not written).</summary>
        public void AddData(DataTable table, int startRow)
        {
            for (int i = 0; i < table.Rows.Count; i++)
                mRows[startRow + i] = table.Rows[i].ItemArray.Select(c => Convert.ToString(c, System.Globalization.CultureInfo.InvariantCulture)).ToList();
        }

        public void Save()
        {
            int last = mRows.Count == 0 ? 0 : mRows.Keys.Max();
            var lines = new List<string>();
            for (int r = 1; r <= last; r++)
            {
                List<string> cells;
                lines.Add(mRows.TryGetValue(r, out cells) ? string.Join(",", cells.Select(Quote)) : "");
            }
            File.WriteAllLines(FileName, lines);
        }

        static string Quote(string cell)
        {
            return cell.IndexOfAny(new[] { ',', '"' }) < 0 ? cell : "\"" + cell.Replace("\"", "\"\"") + "\"";
        }
    }
}
