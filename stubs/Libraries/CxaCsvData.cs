// Stand-in for the common library's driving-data reader that takes whole arrays from one cell:
// a CSV file with a header row naming the columns and one row per key (the first cell); a cell
// holds one value, or a list of values separated by ';'.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace CXACommonLib.CSVData
{
    public class CSVDrivingData
    {
        readonly Agilent.SAFaultDetectives.TestLib.CSVDrivingData mTable;

        public CSVDrivingData(string csvFilePath)
        {
            mTable = new Agilent.SAFaultDetectives.TestLib.CSVDrivingData(csvFilePath);
        }

        public void Clear() { mTable.Clear(); }

        public void GetData(string key, string column, ref string value)
        {
            mTable.GetData(key, column, out value);
        }

        public void GetData(string key, string column, ref string[] values)
        {
            values = Items(key, column);
        }

        public void GetData(string key, string column, ref int[] values)
        {
            values = Items(key, column).Select(s =>
            {
                int v;
                if (!int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v))
                    throw new FormatException(string.Format("[{0}, {1}]: '{2}' is not a whole number", key, column, s));
                return v;
            }).ToArray();
        }

        /// <summary>The cell's numbers; an empty cell gives none unless required is set, which makes it an error.</summary>
        public void GetData(string key, string column, ref double[] values, bool required)
        {
            string[] items = Items(key, column);
            if (items.Length == 0 && required) throw new FormatException(string.Format("[{0}, {1}]: no value", key, column));
            values = items.Select(s => Number(s, key, column)).ToArray();
        }

        string[] Items(string key, string column)
        {
            string cell;
            mTable.GetData(key, column, out cell);
            return cell.Split(';').Select(s => s.Trim()).Where(s => s.Length > 0).ToArray();
        }

        static double Number(string text, string key, string column)
        {
            double d;
            if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                throw new FormatException(string.Format("[{0}, {1}]: '{2}' is not a number", key, column, text));
            return d;
        }
    }
}
