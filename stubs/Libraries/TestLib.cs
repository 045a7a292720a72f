// Stand-in for the test library's operator input form (PromptWindow) and its PADB file writer
// (CXAEITestLib.PADFFILE), which turns an operation's result lines into a .dbdif record file.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Agilent.SAFaultDetectives.TestLib
{
    /// <summary>Asks the operator for one value per label, in a modal form.</summary>
    public class PromptWindow
    {
        public string[] inputCollections { get; private set; } = new string[0];

        public void UserConsoleForm(string[] labels)
        {
            using (var form = new Form { Text = "Operator input", FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterScreen })
            {
                var boxes = new List<TextBox>();
                int y = 12;
                foreach (string label in labels)
                {
                    form.Controls.Add(new Label { Text = label, Location = new Point(12, y + 3), Width = 160 });
                    var box = new TextBox { Location = new Point(180, y), Width = 220, Name = label };
                    form.Controls.Add(box);
                    boxes.Add(box);
                    y += 30;
                }
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(325, y + 6) };
                form.Controls.Add(ok);
                form.AcceptButton = ok;
                form.ClientSize = new Size(415, y + 40);
                form.ShowDialog();
                inputCollections = boxes.Select(b => b.Text).ToArray();
            }
        }
    }

    public class CXAEITestLib
    {
        /// <summary>Builds a PADB record file (.dbdif) from the test points named in a config .ini and the result lines.</summary>
        public class PADFFILE
        {
            readonly List<string> mTestPoints = new List<string>();
            readonly List<string> mRecords = new List<string>();
            string[] mHeader = new string[0];
            string mTestName = "", mStartTime = "";

            public string filesavepath { get; set; }

            public void Init(string model, string boardSerial, string mode, string process, string temperature, string stationName)
            {
                mHeader = new[] { "Model=" + model, "SerialNumber=" + boardSerial, "Mode=" + mode, "Process=" + process,
                    "Temperature=" + temperature, "Station=" + stationName };
            }

            /// <summary>Reads the test point names (one per line; [sections] and ';' comments skipped) of the config file.</summary>
            public bool GetEachTestPointInfo(string configFile, string testName, string startTime, string missingValue)
            {
                if (!File.Exists(configFile)) return false;
                mTestName = testName;
                mStartTime = startTime;
                mTestPoints.Clear();
                foreach (string line in File.ReadAllLines(configFile))
                {
                    string t = line.Trim();
                    if (t.Length == 0 || t.StartsWith("[") || t.StartsWith(";")) continue;
                    mTestPoints.Add(t);
                }
                return mTestPoints.Count > 0;
            }

            /// <summary>Takes the result lines between "PADB START" (or the first line, when there is none) and "PADB STOP".</summary>
            public bool GetTestRecord(string[] lines, bool useConfig)
            {
                mRecords.Clear();
                bool inside = Array.IndexOf(lines, "PADB START") < 0;
                foreach (string line in lines)
                {
                    if (line == null) continue;
                    if (line == "PADB START") { inside = true; mRecords.Clear(); continue; }
                    if (line == "PADB STOP") break;
                    if (inside) mRecords.Add(line);
                }
                return useConfig && mRecords.Count > 0;
            }

            /// <summary>Writes the header, then each test point with its result line.</summary>
            public bool WriteFile(StreamWriter writer)
            {
                writer.WriteLine("[Header]");
                foreach (string h in mHeader) writer.WriteLine(h);
                writer.WriteLine("TestName=" + mTestName);
                writer.WriteLine("StartTime=" + mStartTime);
                writer.WriteLine("[Results]");
                for (int i = 0; i < mRecords.Count; i++)
                {
                    string point = i < mTestPoints.Count ? mTestPoints[i] : mTestPoints.LastOrDefault() ?? mTestName;
                    writer.WriteLine(point + "=" + mRecords[i].Trim());
                }
                return mRecords.Count > 0;
            }
        }
    }
}
