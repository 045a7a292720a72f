// The Cannon2.0 RFIO tests (818-827) measured through RFIOPretestBaseCannon20's run, and the
// Cannon2.0 network analyzer cals (705-707).
using System.IO;
using System.Linq;
using Agilent.CalTest.ModuleCommon;
using Agilent.TMDeveloper.ComponentModel.Services.Runtime;
using Host;
using StandIn;
using Xunit;

namespace Tests
{
    public class Cannon20RfioTests
    {
        [Theory]
        [InlineData(818, 18, 6, "Tx;FALSE;Att;S42;400", -2.356)]
        [InlineData(819, 6, 3, "640;16;400", -16.956)]
        [InlineData(820, 6, 3, "610;0;400", -1.456)]
        [InlineData(821, 9, 0, "Rx;S12;400", -1.456)]
        [InlineData(822, 6, 3, "TRUE;0;400", 14.144)]
        [InlineData(823, 6, 3, "TRUE;-10;400", 12.744)]
        [InlineData(824, 6, 3, "FALSE;TRUE;S12;400", 8.644)]
        [InlineData(825, 3, 0, "TRUE;S12;400", -8.039)]
        [InlineData(826, 9, 6, "Isolation;FD;S12;400", -71.22)]
        [InlineData(827, 9, 6, "Isolation;FD;S12;400", -71.5)]
        public void EachRowIsMeasuredOnItsBoardPathAndJudgedAtItsFrequencies(int op, int points, int index, string condition, double datum)
        {
            OperationResult r = Station.RunPassing(op, points);
            Assert.Equal(condition, r.Conditions[index].Condition);
            Assert.Equal(datum, r.Conditions[index].Datum, 9);
            Assert.Contains("Condition " + condition + ": ", File.ReadAllText(r.LogFile));
        }

        /// <summary>
        /// The run must write exactly four port writes, each starting with "SENS:MULT1:PORT",
        /// numbered 1 to 4 in order. Row 705 gives PORT1 "7", PORT2 "8", PORT3 "4" and PORT4 "1".
        /// The state must then be stored under D:\C2RFIO_&lt;calSet&gt;.sta.
        /// </summary>
        [Theory]
        [InlineData(705, "Loopback", "Low", "7 8 4 1")]
        [InlineData(706, "Receiver", "Off", "7 2 4 3")]
        [InlineData(707, "Source", "Off", "1 8 2 3")]
        public void AnalyzerCalStoresTheCannon20CalSetOfItsConfiguration(int op, string calSet, string interactive, string ports)
        {
            var written = Station.AnalyzerWritesOfPassingRun(op, "--flag", "Interactive Debug=" + interactive);
            Assert.Equal(ports.Split(' ').Select((p, i) => "SENS:MULT1:PORT" + (i + 1) + " \"" + p + "\""), written.Where(w => w.StartsWith("SENS:MULT1:PORT")));
            Assert.Contains("MMEM:STOR \"D:\\C2RFIO_" + calSet + ".sta\"", written);
        }

        [Fact]
        public void OneFailingPointFailsTheOperationAndIsRecordedWithItsFields()
        {
            // The csv is edited in a copy of the working directory, so the shipped file is left as
            // it was.
            string dir = Station.CopyOfWorkingDirectory();
            string csv = Path.Combine(dir, "csv", "Cannon20", "RFIOLoopbackTestCannon20.csv");
            // The Source Loopback row's upper limit drops from 15 to 8.5, which puts its 400 MHz
            // reading of 8.644 (see row 824 above) out of range.
            File.WriteAllText(csv, File.ReadAllText(csv).Replace("1,FALSE,TRUE,Source Loopback,RCVR,SRC,400 1800 3800,dB,5,15", "1,FALSE,TRUE,Source Loopback,RCVR,SRC,400 1800 3800,dB,5,8.5"));
            RunResult run = Station.Run("--flag", "WorkingDirectory=" + dir, "824");
            Assert.Equal(CalTestStatusEnum.Fail, run[824].Status);
            Assert.Equal(new[] { "FALSE;TRUE;S12;400" }, run[824].Conditions.Where(c => c.Status == CalTestStatusEnum.Fail).Select(c => c.Condition));
            // ElementAt(3) picks the fourth published test point, which the assertions below tie
            // to the edited row at 400 MHz, with 8.5 as the upper limit in its one group.
            ResultField point = run.Results.Published.Where(f => f.IsTestPoint).ElementAt(3);
            Assert.Equal("FALSE", point["Limiting Amp Path"].Value);
            Assert.Equal("TRUE", point["RCVR Amp"].Value);
            Assert.Equal("S12", point["S-Parameter"].Value);
            Assert.Equal("400", point["Frequency"].Value);
            Assert.Equal("MHz", point["Frequency"].Units);
            Assert.Equal("dB", point["Datum"].Units);
            Assert.Equal(8.5, point.Groups.Single()["UL"].Value);
        }

        [Fact]
        public void PortsThatNoCalSetHoldsStopTheOperation()
        {
            string dir = Station.CopyOfWorkingDirectory();
            string csv = Path.Combine(dir, "csv", "RFIONACalSetConfigs.csv");
            // Removing every line that starts with "Source," leaves the port set that 818 needs
            // unmatched.
            File.WriteAllLines(csv, File.ReadAllLines(csv).Where(l => !l.StartsWith("Source,")));
            OperationResult r = Station.Run("--flag", "WorkingDirectory=" + dir, "818")[818];
            Assert.Equal(CalTestStatusEnum.Error, r.Status);
            Assert.Equal("Invalid test set port configuration.", r.Error.Message);
            // No conditions are recorded, so this check comes before any measurement of 818.
            Assert.Empty(r.Conditions);
        }

        [Fact]
        public void SetupTakesOnlyTheE3648AndTurnsItOffOnOvercurrent()
        {
            BenchDevice ps = BenchDevice.Named("PS");
            int before = ps.Written.Count;
            // M9430-63009 is not accepted for this board; the log reports it and falls back to
            // M9420-63002. The supply must still be set up and the run must still pass.
            OperationResult other = Station.Run("--flag", "RFIOBoardNum=M9430-63009", "821")[821];
            Assert.Equal(CalTestStatusEnum.Pass, other.Status);
            // The next six supply writes after the first "INST:SEL OUT1" of this run must set
            // output 1 to 3.5 V, 3.5 A and output 2 to 12.2 V, 2.5 A.
            Assert.Equal(new[] { "INST:SEL OUT1", "VOLT 3.5", "CURR 3.5", "INST:SEL OUT2", "VOLT 12.2", "CURR 2.5" },
                ps.Written.Skip(before).SkipWhile(w => w != "INST:SEL OUT1").Take(6));
            Assert.Contains("Error: RFIOBoardNum flag has invalid value.  Assuming RFIO is M9420-63002.", File.ReadAllText(other.LogFile));

            OperationResult e3631 = Station.Run("--flag", "RFIOPowerSupply=E3631", "821")[821];
            Assert.Equal(CalTestStatusEnum.Error, e3631.Status);
            Assert.Equal("Cannot use E3631 power supply for Cannon2 RFIO Pretest", e3631.Error.Message);

            // The current query answers 2.5 when OUT2 is selected, which is above the 2 A named in
            // the error. Resetting before means only this run's writes are searched for "OUTP OFF"
            // after the query.
            Bench.Set("PS.MEAS:CURR? @ INST:SEL=OUT2", "2.5");
            before = ps.Written.Count;
            OperationResult overcurrent = Station.Run("821")[821];
            Assert.Equal(CalTestStatusEnum.Error, overcurrent.Status);
            Assert.Equal("12V power supply current exceeds 2 A.  Aborting.", overcurrent.Error.Message);
            Assert.Contains("OUTP OFF", ps.Written.Skip(before).SkipWhile(w => w != "MEAS:CURR?").ToList());
        }
    }
}
