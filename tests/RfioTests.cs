// The RFIO self tests (301-306) measured through RFIOPretestBase's run, and the network
// analyzer cals (701-703).
using System.IO;
using System.Linq;
using Agilent.CalTest.ModuleCommon;
using Agilent.TMDeveloper.ComponentModel.Services.Runtime;
using Host;
using StandIn;
using Xunit;

namespace Tests
{
    public class RfioTests
    {
        /// <summary>
        /// Same checks as the Cannon2.0 rows: one condition's text, its datum to nine places, and
        /// the matching "Condition &lt;text&gt;: " line in the log.
        /// </summary>
        [Theory]
        [InlineData(301, 18, 0, "FD1;FALSE;S42;400", -1.195)]
        [InlineData(302, 12, 0, "FD1;S14;400", -1.495)]
        [InlineData(303, 6, 0, "FALSE;S12;400", -5.195)]
        [InlineData(304, 6, 0, "610;16;400", -17.195)]
        [InlineData(305, 6, 3, "TRUE;0;400", 14.044)]
        [InlineData(306, 9, 6, "Isolation;FD1;S12;400", -69.22)]
        public void EachRowIsMeasuredOnItsBoardPathAndJudgedAtItsFrequencies(int op, int points, int index, string condition, double datum)
        {
            OperationResult r = Station.RunPassing(op, points);
            Assert.Equal(condition, r.Conditions[index].Condition);
            Assert.Equal(datum, r.Conditions[index].Datum, 9);
            Assert.Contains("Condition " + condition + ": ", File.ReadAllText(r.LogFile));
        }

        [Theory]
        [InlineData(701, "Loopback", "Low", "7 8 4 1")]
        [InlineData(702, "Receiver", "Off", "7 2 4 3")]
        [InlineData(703, "Source", "Off", "1 8 2 3")]
        public void AnalyzerCalStoresTheCalSetOfItsConfiguration(int op, string calSet, string interactive, string ports)
        {
            // The four PORT writes must follow the listed order, and the state must be stored
            // under a B2RFIO_ name, not C2RFIO_.
            var written = Station.AnalyzerWritesOfPassingRun(op, "--flag", "Interactive Debug=" + interactive);
            Assert.Equal(ports.Split(' ').Select((p, i) => "SENS:MULT1:PORT" + (i + 1) + " \"" + p + "\""), written.Where(w => w.StartsWith("SENS:MULT1:PORT")));
            Assert.Contains("MMEM:STOR \"D:\\B2RFIO_" + calSet + ".sta\"", written);
        }

        [Fact]
        public void OneFailingPointFailsTheOperationAndIsRecordedWithItsFields()
        {
            string dir = Station.CopyOfWorkingDirectory();
            string csv = Path.Combine(dir, "csv", "RFIOLoopbackTest.csv");
            // The upper limit of row 0 drops from -2 to -5.5, above which 303's 400 MHz reading of
            // -5.195 lies, so that point fails.
            File.WriteAllText(csv, File.ReadAllText(csv).Replace("0,FALSE,Source Loopback,RCVR,SRC,400 1800 3800,dB,-12,-2", "0,FALSE,Source Loopback,RCVR,SRC,400 1800 3800,dB,-12,-5.5"));
            RunResult run = Station.Run("--flag", "WorkingDirectory=" + dir, "303");
            Assert.Equal(CalTestStatusEnum.Fail, run[303].Status);
            Assert.Equal(new[] { "FALSE;S12;400" }, run[303].Conditions.Where(c => c.Status == CalTestStatusEnum.Fail).Select(c => c.Condition));
            // Here the failing point is the first published test point, with no RCVR Amp field
            // checked.
            ResultField point = run.Results.Published.First(f => f.IsTestPoint);
            Assert.Equal("FALSE", point["Limiting Amp Path"].Value);
            Assert.Equal("S12", point["S-Parameter"].Value);
            Assert.Equal("400", point["Frequency"].Value);
            Assert.Equal("MHz", point["Frequency"].Units);
            Assert.Equal("dB", point["Datum"].Units);
            Assert.Equal(-5.5, point.Groups.Single()["UL"].Value);
        }

        [Fact]
        public void PortsThatNoCalSetHoldsStopTheOperation()
        {
            string dir = Station.CopyOfWorkingDirectory();
            string csv = Path.Combine(dir, "csv", "RFIONACalSetConfigs.csv");
            // Dropping the Source port set stops 301 with Error. Three conditions have already
            // been recorded by then, unlike 818, which records none.
            File.WriteAllLines(csv, File.ReadAllLines(csv).Where(l => !l.StartsWith("Source,")));
            OperationResult r = Station.Run("--flag", "WorkingDirectory=" + dir, "301")[301];
            Assert.Equal(CalTestStatusEnum.Error, r.Status);
            Assert.Equal("Invalid test set port configuration.", r.Error.Message);
            Assert.Equal(3, r.Conditions.Count);
        }

        [Fact]
        public void SupplyAndBoardFlagsAreReadAsSetupReadsThem()
        {
            BenchDevice ps = BenchDevice.Named("PS");
            int before = ps.Written.Count;
            // With the E3648 and board M9430-63058 both accepted, output 1 gets 3.5 V, 3 A and
            // output 2 gets 12.2 V, 1.0 A. No invalid-flag line appears in the log.
            OperationResult e3648 = Station.Run("--flag", "RFIOPowerSupply=E3648", "--flag", "RFIOBoardNum=M9430-63058", "302")[302];
            Assert.Equal(CalTestStatusEnum.Pass, e3648.Status);
            Assert.Equal(new[] { "INST:SEL OUT1", "VOLT 3.5", "CURR 3", "INST:SEL OUT2", "VOLT 12.2", "CURR 1.0" },
                ps.Written.Skip(before).SkipWhile(w => w != "INST:SEL OUT1").Take(6));
            Assert.DoesNotContain("flag has invalid value", File.ReadAllText(e3648.LogFile));

            // M9420-63002, the Cannon2.0 fallback, is refused here and replaced by M9430-63009.
            OperationResult other = Station.Run("--flag", "RFIOBoardNum=M9420-63002", "302")[302];
            Assert.Equal(CalTestStatusEnum.Pass, other.Status);
            Assert.Contains("Error: RFIOBoardNum flag has invalid value.  Assuming RFIO is M9430-63009.", File.ReadAllText(other.LogFile));
        }
    }
}
