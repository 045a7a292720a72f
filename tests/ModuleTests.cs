/*
 * Runs module operations through Station and checks the log header, limit selection, driving-data
 * parsing, flag handling and the PADB wiring. Limits come either from the shipped file or from an
 * XML string given to Station.RunWithLimits. Operations 9001 and 9002 are template tests, and 117
 * has two conditions that probe which limits apply. Each test starts its own run and reads only
 * that run's result and log.
 */
using System.IO;
using System.Linq;
using Agilent.CalTest.ModuleCommon;
using Agilent.TMDeveloper.ComponentModel.Services.Runtime;
using Host;
using Xunit;

namespace Tests
{
    public class ModuleTests
    {
        /// <summary>
        /// Opening shared by the XML limit strings built here; each test appends its own test nodes
        /// and the closing tag.
        /// </summary>
        const string Head = "<?xml version=\"1.0\"?><limits rev=\"t\">";

        [Fact]
        public void SequenceRunsAnOperationBetweenLogHeaderAndFooter()
        {
            // The log header must carry the module, test and instrument fields, plus the final
            // status spelled PASS.
            RunResult run = Station.Run("9001");
            OperationResult op = run[9001];
            Assert.Equal("Template Test", op.Name);
            Assert.Equal("Move File", op.Group);
            Assert.Equal(CalTestStatusEnum.Pass, op.Status);
            string log = File.ReadAllText(op.LogFile);
            Assert.Contains("Logfile Name:       M9430xPretestModule9001Log.txt", log);
            Assert.Contains("Module Name:        M9430xPretest", log);
            Assert.Contains("Module Description: M9430x pretest module", log);
            Assert.Contains("Test Name:          Template Test", log);
            Assert.Contains("Instrument Model:   M9430A", log);
            Assert.Contains("Instrument SN:      SN00000001", log);
            Assert.Contains("Instrument FW Rev:  2.1.0", log);
            Assert.Contains("Cal/Test Status:    PASS", log);
        }

        [Fact]
        public void TemplateTestPassesWithShippedLimitsAndFailsWhenTheyExcludeTheReading()
        {
            Assert.Equal(CalTestStatusEnum.Pass, Station.Run("9001")[9001].Status);
            // Limits of 1.5 to 3 on condition 0 leave out the template's reading, so it fails, and
            // 1.5 is reported as its lower limit.
            RunResult run = Station.RunWithLimits(Head + "<test num=\"9001\"><cond num=\"0\" l=\"1.5\" h=\"3\"/></test></limits>", "9001");
            Assert.Equal(CalTestStatusEnum.Fail, run[9001].Status);
            Assert.Equal(1.5, run[9001].Conditions.Single().LowerLimit);
        }

        [Fact]
        public void DrivingDataTemplateRecordsOneResultPerRowWithTheHeaderFields()
        {
            // Two data rows give two test points. The "Troubleshoot(dB)" column becomes field
            // Troubleshoot with units dB, and each condition text joins Type and Troubleshoot with
            // ";".
            RunResult run = Station.Run("9002");
            Assert.Equal(CalTestStatusEnum.Pass, run[9002].Status);
            var points = run.Results.Published.Where(f => f.IsTestPoint).ToList();
            Assert.Equal(2, points.Count);
            Assert.Equal("Max Power", points[0]["Type"].Value);
            Assert.Equal("3", points[0]["Troubleshoot"].Value);
            Assert.Equal("dB", points[0]["Troubleshoot"].Units);
            Assert.Equal(1.0, points[1]["Datum"].Value);
            Assert.Equal(new[] { "Max Power;3", "5dB Power;4" }, run[9002].Conditions.Select(c => c.Condition));
        }

        /// <summary>
        /// Each header breaks one rule: Units missing, LL given twice, or no Variables column. The
        /// data row is the same each time, and the operation must stop with Error and a message
        /// containing the given text.
        /// </summary>
        [Theory]
        [InlineData("Variables,Type,Troubleshoot(dB),LL,UL", "does not contain 'Units' field")]
        [InlineData("Variables,Type,Troubleshoot(dB),Units,LL,LL,UL", "multiple 'LL' fields")]
        [InlineData("Type,Troubleshoot(dB),Units,LL,UL", "Could not find row 'Variables'")]
        public void DrivingDataHeaderErrorsStopTheOperation(string header, string message)
        {
            string dir = Station.CopyOfWorkingDirectory();
            File.WriteAllText(Path.Combine(dir, "csv", "TemplateDD.csv"), header + "\n0,Max Power,3,dBm,-1,1\n");
            OperationResult op = Station.Run("--flag", "WorkingDirectory=" + dir, "9002")[9002];
            Assert.Equal(CalTestStatusEnum.Error, op.Status);
            Assert.Contains(message, op.Error.Message);
        }

        [Fact]
        public void TestAJudgesBothConditionsAgainstTheirLimits()
        {
            // With the shipped limits, ALC Open has lower limit 0.5 and ALC Closed has -0.5, and
            // both pass.
            OperationResult op = Station.Run("117")[117];
            Assert.Equal(new[] { "ALC Open", "ALC Closed" }, op.Conditions.Select(c => c.Condition));
            Assert.Equal(new[] { 0.5, -0.5 }, op.Conditions.Select(c => c.LowerLimit));
            Assert.All(op.Conditions, c => Assert.Equal(CalTestStatusEnum.Pass, c.Status));
            // This file lists only condition 1, with a range of 0.1 to 0.5 that its reading falls
            // outside.
            RunResult failing = Station.RunWithLimits(Head + "<test num=\"117\"><cond num=\"1\" l=\"0.1\" h=\"0.5\"/></test></limits>", "117");
            Assert.Equal(CalTestStatusEnum.Fail, failing[117].Status);
            Assert.Equal(CalTestStatusEnum.Fail, failing[117].Conditions[1].Status);
            Assert.True(double.IsNaN(failing[117].Conditions[0].LowerLimit)); // not kept from the file read before
        }

        [Fact]
        public void PadbFlagAddsThePanelTheAdapterAndTheSequenceKeys()
        {
            // PADB=On adds the "PADB Properties" panel and the PADB results adapter. It also
            // publishes one "PADB Keys" field with 12 children, including the serial, and one
            // "PADB Site" field.
            RunResult on = Station.Run("--flag", "PADB=On", "117");
            Assert.True(on.Module.Panels.ContainsKey("PADB Properties"));
            Assert.Contains(on.Results.Adapters, a => a is Agilent.Apa.Padb.PadbResultsAdapter);
            ResultField keys = on.Results.Published.Single(f => f.Name == "PADB Keys");
            Assert.Equal("SN00000001", keys["DEVICE_SERIAL_NUMBER"].Value);
            Assert.Equal(12, keys.ChildFields.Count);
            Assert.Single(on.Results.Published, f => f.Name == "PADB Site");

            // With PADB=Off, no field whose name starts with PADB is published.
            RunResult off = Station.Run("--flag", "PADB=Off", "117");
            Assert.False(off.Module.Panels.ContainsKey("PADB Properties"));
            Assert.DoesNotContain(off.Results.Adapters, a => a is Agilent.Apa.Padb.PadbResultsAdapter);
            Assert.DoesNotContain(off.Results.Published, f => f.Name.StartsWith("PADB"));
        }

        [Fact]
        public void FlagsAreCheckedByTheExecutiveAndReadInSetup()
        {
            // An unknown Interactive Debug value makes Station.Run itself throw ArgumentException.
            // An unparsable StopOnFail value instead turns into a FormatException recorded as the
            // operation's error.
            Assert.Throws<System.ArgumentException>(() => Station.Run("--flag", "Interactive Debug=Verbose", "117"));
            Assert.Equal(CalTestStatusEnum.Pass, Station.Run("--flag", "Interactive Debug=High", "--flag", "StopOnFail=true", "117")[117].Status);
            OperationResult bad = Station.Run("--flag", "StopOnFail=maybe", "117")[117];
            Assert.Equal(CalTestStatusEnum.Error, bad.Status);
            Assert.IsType<System.FormatException>(bad.Error);
        }

        /// <summary>
        /// Each node wraps a condition 0 with limits 5 to 6, which fails 117. Those limits apply
        /// only when the node matches the unit: fw rev 2.0.5, model M9430A, option B40, or board
        /// RFIO with hwid 3 and rev B. Otherwise the outer 0.5 to 1.5 applies.
        /// </summary>
        [Theory]
        [InlineData("<fw rev=\"2.0.5\">{0}</fw>", true)]
        [InlineData("<fw rev=\"2.1.1\">{0}</fw>", false)]
        [InlineData("<model name=\"M9430A\">{0}</model>", true)]
        [InlineData("<model name=\"M9431A\">{0}</model>", false)]
        [InlineData("<option name=\"B40\">{0}</option>", true)]
        [InlineData("<option name=\"B4\">{0}</option>", false)]
        [InlineData("<board name=\"RFIO\" hwid=\"3\" rev=\"B\">{0}</board>", true)]
        [InlineData("<board name=\"RFIO\" hwid=\"4\">{0}</board>", false)]
        [InlineData("<board name=\"RFIO\" rev=\"C\">{0}</board>", false)]
        public void LimitNodesApplyOnlyToAMatchingUnit(string node, bool applies)
        {
            string xml = Head + "<test num=\"117\"><cond num=\"0\" l=\"0.5\" h=\"1.5\"/><cond num=\"1\" l=\"-1\" h=\"1\"/>"
                + string.Format(node, "<cond num=\"0\" l=\"5\" h=\"6\"/>") + "</test></limits>";
            OperationResult op = Station.RunWithLimits(xml, "117")[117];
            Assert.Equal(applies ? 5 : 0.5, op.Conditions[0].LowerLimit);
            Assert.Equal(applies ? CalTestStatusEnum.Fail : CalTestStatusEnum.Pass, op.Status);
        }

        [Fact]
        public void AMissingLimitIsNaNAndNeverPasses()
        {
            // A limits file with no test nodes leaves every limit NaN. Condition 0 then fails, and
            // with it the operation.
            RunResult run = Station.RunWithLimits("<limits>", "117");
            Assert.True(double.IsNaN(run[117].Conditions[0].LowerLimit));
            Assert.Equal(CalTestStatusEnum.Fail, run[117].Conditions[0].Status);
            Assert.Equal(CalTestStatusEnum.Fail, run[117].Status);
        }
    }
}
