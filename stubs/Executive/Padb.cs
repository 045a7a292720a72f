// Stand-in for the PADB (production database) client of the test executive: the properties
// panel that identifies the run, and the results adapter that records every published field.
// No server is contacted: the records go to PadbResults.txt in the working directory.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Agilent.CalTest.Common.Services;
using Agilent.CalTest.ModuleCommon;
using Agilent.TMDeveloper.ComponentModel;
using Agilent.TMDeveloper.ComponentModel.Services.Runtime;

namespace Agilent.Apa.Padb.PadbTest
{
    /// <summary>How much an operation stops to show the operator (the "Interactive Debug" flag).</summary>
    public enum DiagnosticFlagsEnum { None, Off, Low, Medium, High }
}

namespace Agilent.Apa.Padb
{
    /// <summary>The run's PADB identity, as the operator sees and edits it in the panel.</summary>
    public class PadbPropertiesControl : UserControl
    {
        readonly Dictionary<string, TextBox> mBoxes = new Dictionary<string, TextBox>();

        public PadbPropertiesControl(TmrCalTestModule module)
        {
            var dut = (IDUTInfoService)module.GetService(typeof(IDUTInfoService));
            int y = 6;
            foreach (string name in new[] { "Device Family", "Device", "Device SN", "Device FW", "Options", "Test Plan", "Test Suite",
                "Test Station Type", "Test Station Name", "Test Step", "Test Run", "Notification Email", "Site" })
            {
                Controls.Add(new Label { Text = name, Location = new Point(6, y + 3), Width = 130 });
                var box = new TextBox { Location = new Point(140, y), Width = 220 };
                Controls.Add(box);
                mBoxes[name] = box;
                y += 26;
            }
            Size = new Size(370, y + 6);
            if (dut != null)
            {
                mBoxes["Device"].Text = dut.ModelNumber;
                mBoxes["Device SN"].Text = dut.SerialNumber;
                mBoxes["Device FW"].Text = dut.FWRevision;
            }
            mBoxes["Test Station Name"].Text = Environment.MachineName;
        }

        public string this[string name] { get { return mBoxes[name].Text; } set { mBoxes[name].Text = value; } }

        public string DeviceFamily { get { return this["Device Family"]; } }
        public string Device { get { return this["Device"]; } }
        public string DeviceSN { get { return this["Device SN"]; } }
        public string DeviceFW { get { return this["Device FW"]; } }
        public string Options { get { return this["Options"]; } }
        public string TestPlan { get { return this["Test Plan"]; } }
        public string TestSuite { get { return this["Test Suite"]; } }
        public string TestStationType { get { return this["Test Station Type"]; } }
        public string TestStationName { get { return this["Test Station Name"]; } }
        public string TestStep { get { return this["Test Step"]; } }
        public string TestRun { get { return this["Test Run"]; } }
        public string NotificationEmail { get { return this["Notification Email"]; } }
        public string GetPadbSite() { return this["Site"]; }
    }

    /// <summary>Records each published field, with its values, as one line of PadbResults.txt.</summary>
    public class PadbResultsAdapter : TmrResultsAdapter
    {
        public PadbResultsAdapter(IStatusService status) : base(status) { }

        public override void ResultsPublished(ResultsManager resultsManager, string resultsFieldPath, ResultField resultsField)
        {
            var config = (IConfigurationService)((IServiceProvider)resultsManager.Site)?.GetService(typeof(IConfigurationService));
            string dir = config == null ? Environment.CurrentDirectory : config.WorkingDirectory;
            var values = resultsField.ChildFields.Cast<ResultField>()
                .Select(f => f.Name + "=" + Convert.ToString(f.Value, CultureInfo.InvariantCulture) + (string.IsNullOrEmpty(f.Units) ? "" : " " + f.Units));
            File.AppendAllText(Path.Combine(dir, "PadbResults.txt"), resultsFieldPath + ": " + string.Join("; ", values) + Environment.NewLine);
            resultsField.ChildFields.Reset();
        }
    }
}
