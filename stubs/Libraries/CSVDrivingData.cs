// Stand-in for the test library's driving-data reader: a CSV file with a header row (the row
// whose first cell is "Variables", else the first row) that names the columns, and one keyed row
// per subtest (the key is the first cell). Values are read by row key and column name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Agilent.SAFaultDetectives.TestLib
{
    public class CSVDrivingData
    {
        List<string> mColumns = new List<string>();
        readonly List<string> mKeys = new List<string>();
        readonly Dictionary<string, List<string>> mRows = new Dictionary<string, List<string>>();

        public CSVDrivingData(string csvFilePath)
        {
            CSVFileName = csvFilePath;
            if (!File.Exists(csvFilePath)) throw new FileNotFoundException("Driving data file not found: " + csvFilePath, csvFilePath);
            var lines = new List<List<string>>();
            foreach (string line in File.ReadAllLines(csvFilePath))
            {
                List<string> cells = SplitLine(line);
                if (cells.TrueForAll(c => c.Length == 0)) continue;
                lines.Add(cells);
            }
            int header = lines.FindIndex(c => c[0] == "Variables");
            if (header < 0) header = 0;
            if (lines.Count == 0) return;
            mColumns = lines[header];
            for (int i = header + 1; i < lines.Count; i++)
            {
                string key = lines[i][0];
                if (key.Length == 0) continue;
                mKeys.Add(key);
                if (!mRows.ContainsKey(key)) mRows[key] = lines[i];
            }
        }

        public string CSVFileName { get; private set; }

        /// <summary>The row keys, in file order.</summary>
        public ArrayList GetKeyDataList() { return new ArrayList(mKeys); }

        /// <summary>The column names of the header row, the key column first.</summary>
        public List<string> Columns { get { return new List<string>(mColumns); } }

        public void Clear()
        {
            mKeys.Clear();
            mRows.Clear();
        }

        public void GetData(string key, string column, out string value)
        {
            value = Cell(key, column);
        }

        public void GetData(string key, string column, out double value)
        {
            string s = Cell(key, column);
            if (!double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                throw new FormatException(Where(key, column) + ": '" + s + "' is not a number");
        }

        public void GetData(string key, string column, out int value)
        {
            string s = Cell(key, column);
            double d;
            if (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out value)) return;
            if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d) && d == Math.Floor(d)) { value = (int)d; return; }
            throw new FormatException(Where(key, column) + ": '" + s + "' is not a whole number");
        }

        public void GetData(string key, string column, out bool value)
        {
            string s = Cell(key, column).Trim();
            if (s == "1") value = true;
            else if (s == "0") value = false;
            else if (!bool.TryParse(s, out value))
                throw new FormatException(Where(key, column) + ": '" + s + "' is not true or false");
        }

        string Cell(string key, string column)
        {
            List<string> row;
            if (key == null || !mRows.TryGetValue(key, out row)) throw new KeyNotFoundException(Where(key, column) + ": no row with this key");
            int c = mColumns.IndexOf(column);
            if (c < 0) throw new KeyNotFoundException(Where(key, column) + ": no such column");
            return c < row.Count ? row[c] : "";
        }

        string Where(string key, string column)
        {
            return string.Format("{0} [{1}, {2}]", Path.GetFileName(CSVFileName), key, column);
        }

        /// <summary>Splits one CSV line: commas separate cells, double quotes enclose a cell that holds commas.</summary>
        internal static List<string> SplitLine(string line)
        {
            var cells = new List<string>();
            var sb = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (c == '"')
                {
                    if (quoted && i + 1 < line.Length && line[i + 1] == '"') { sb.Append('"'); i++; }
                    else quoted = !quoted;
                }
                else if (c == ',' && !quoted) { cells.Add(sb.ToString().Trim()); sb.Clear(); }
                else sb.Append(c);
            }
            cells.Add(sb.ToString().Trim());
            return cells;
        }
    }
}
