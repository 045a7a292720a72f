// The Cannon2.5 RFIO tests: the header write (831), the tests measured through
// RFIOPretestBaseCannon25's run (832-843, 845) and the noise figure test (844).
using System.IO;
using System.Linq;
using Agilent.CalTest.ModuleCommon;
using Agilent.TMDeveloper.ComponentModel.Services.Runtime;
using Host;
using StandIn;
using Xunit;

namespace Tests
{
    public class Cannon25Tests
    {
        /// <summary>
        /// These rows add exact lower and upper limits to the checks used for the Cannon2.0 rows.
        /// Row 845 keeps an empty field in its condition text ("TRUE;;S42"), so the empty column
        /// stays in the joined text.
        /// </summary>
        [Theory]
        [InlineData(832, 14, 6, "Tx;FALSE;TRUE;Thru;S42;1000", -6.396, -12, -2)]
        [InlineData(833, 6, 3, "640;16;400;FALSE", -17.395, -22, -14)]
        [InlineData(834, 6, 3, "0;400;FALSE", -1.195, -6, 0)]
        [InlineData(835, 10, 6, "Rx;S14;1500;TRUE", -2.045, -8, 0)]
        [InlineData(836, 6, 3, "TRUE;0;400;FALSE", 13.944, 10, 20)]
        [InlineData(837, 2, 1, "FALSE;-10;FALSE", -2.195, -6, 0)]
        [InlineData(838, 8, 6, "FALSE;FALSE;S12;1000;TRUE", -10.295, -16, -4)]
        [InlineData(840, 2, 0, "TRUE;S12;FALSE", -5.895, -12, -2)]
        [InlineData(841, 2, 0, "Tx;FALSE;TRUE;Thru;S42;800;1900;4000;4500;1;2;0;10", -69.2, -200, -60)]
        [InlineData(842, 2, 0, "Tx;FALSE;TRUE;Thru;1000;100;-2;-12;-10", -6.396, -12, -2)]
        [InlineData(843, 6, 1, "Rx;S14;2150;TRUE", -2.37, -8, 0)]
        [InlineData(845, 2, 1, "HD;FALSE;TRUE;;S42;800;1900;4000;4500;1;2;0;10", -70.8, -200, -60)]
        public void EachRowIsMeasuredOnItsBoardPathAndJudgedAgainstItsLimits(int op, int points, int index, string condition, double datum, double lower, double upper)
        {
            OperationResult r = Station.RunPassing(op, points);
            Assert.Equal(condition, r.Conditions[index].Condition);
            Assert.Equal(datum, r.Conditions[index].Datum, 9);
            Assert.Equal(lower, r.Conditions[index].LowerLimit);
            Assert.Equal(upper, r.Conditions[index].UpperLimit);
            Assert.Contains("Condition " + condition + ": ", File.ReadAllText(r.LogFile));
        }

        [Fact]
        public void HeaderTheOperatorTypesIsWrittenToTheBoardFlashAndReadBack()
        {
            // --answer supplies the header the operator would type for 831.
            OperationResult r = Station.Run("--answer", "11,M9420-63002,1,SN00001234,A", "831")[831];
            Assert.Equal(CalTestStatusEnum.Pass, r.Status);
            Assert.Equal("Compare Write Read", r.Conditions.Single().Condition);
            string log = File.ReadAllText(r.LogFile);
            // The log shows the whole header going out, but only its serial is compared on the way
            // back.
            Assert.Contains("Write Header: 11,M9420-63002,1,SN00001234,A", log);
            Assert.Contains("Read Header: SN00001234", log);
        }

        [Fact]
        public void HeaderWhoseSerialIsNotReadBackFailsAndTheUnitsIdentityIsUsedWithoutTheHarness()
        {
            // Without its last field the header fails. The single condition's status must also
            // mean Fail through CalTestStatus.Meaning.
            OperationResult shortHeader = Station.Run("--answer", "11,M9420-63002,1,SN00001234", "831")[831];
            Assert.Equal(CalTestStatusEnum.Fail, shortHeader.Status);
            Assert.Equal(CalTestStatusEnum.Fail, CalTestStatus.Meaning(shortHeader.Conditions.Single().Status));
            // A header with a different board number and serial also fails.
            Assert.Equal(CalTestStatusEnum.Fail, Station.Run("--answer", "1,X,1,SN1,A", "831")[831].Status);

            string dir = Station.CopyOfWorkingDirectory();
            string csv = Path.Combine(dir, "csv", "RFIOWriterHeader.csv");
            // Changing the Harnessuse row from 1 to 0 makes 831 take its header from the unit's
            // identity rather than from an operator answer.
            File.WriteAllText(csv, File.ReadAllText(csv).Replace("7,Harnessuse,1", "7,Harnessuse,0"));
            BenchDevice dut = BenchDevice.Named("DUT");
            // The DUT answers *IDN? with a header carrying serial SN00005678, and that serial must
            // be the one read back.
            Bench.Set("DUT.*IDN?", "12,M9420-63002,1,SN00005678,A");
            OperationResult fromUnit = Station.Run("--flag", "WorkingDirectory=" + dir, "831")[831];
            Assert.Equal(CalTestStatusEnum.Pass, fromUnit.Status);
            Assert.Contains("Read Header: SN00005678", File.ReadAllText(fromUnit.LogFile));
            // The last write to the DUT must be SYSTem:IDN with an empty quoted argument.
            Assert.Equal("SYSTem:IDN \"\"", dut.Written.Last());
        }

        [Fact]
        public void NoiseFigureIsReadAtEachPointOfTheSubtestsColumns()
        {
            // Each of the three frequency points 1500, 2600 and 3500 gives one condition, in that
            // order, with data 4.2, 4.8 and 5.6. The log must also record a temperature of 31.50.
            OperationResult r = Station.Run("844")[844];
            Assert.Equal(CalTestStatusEnum.Pass, r.Status);
            Assert.Equal(new[] { "RFIO1;1000;1500;False;101;4", "RFIO1;1000;2600;False;101;4", "RFIO1;1000;3500;False;101;4" }, r.Conditions.Select(c => c.Condition));
            Assert.Equal(new[] { 4.2, 4.8, 5.6 }, r.Conditions.Select(c => c.Datum));
            Assert.Contains("RFIOTemperature: 31.50", File.ReadAllText(r.LogFile));
        }

        [Fact]
        public void OneFailingPointFailsTheOperationAndIsPublishedWithItsFields()
        {
            // The key selects the formatted-data query issued after that state load, S14
            // definition and debug write. The low answer makes only condition "TRUE;0;400;FALSE"
            // fail, with datum 9.195 below its lower limit of 10.
            Bench.Set(@"NA.CALC1:DATA:FDAT? @ MMEM:LOAD=D:\C2RFIO_Loopback.sta & CALC1:PAR1:DEF=S14 & DEBUG.0x02=6800180", "9.0,0,9.5,0,10.5,0,11.0,0,11.5,0");
            RunResult run = Station.Run("836");
            Assert.Equal(CalTestStatusEnum.Fail, run[836].Status);
            Assert.Equal(new[] { "TRUE;0;400;FALSE" }, run[836].Conditions.Where(c => c.Status == CalTestStatusEnum.Fail).Select(c => c.Condition));
            // The fourth published test point is the failing one. Its Preamp and Frequency fields
            // and its single limit group are checked.
            ResultField point = run.Results.Published.Where(f => f.IsTestPoint).ElementAt(3);
            Assert.Equal("TRUE", point["Preamp"].Value);
            Assert.Equal("400", point["Frequency"].Value);
            Assert.Equal("MHz", point["Frequency"].Units);
            Assert.Equal(9.195, (double)point["Datum"].Value, 9);
            Assert.Equal(10.0, point.Groups.Single()["LL"].Value);
        }

        [Fact]
        public void RowOnTheNFChannelIsMeasuredOncePerNFPathOfItsFrequencies()
        {
            // Rows 0 and 1 on the through path, row 2 over the paths of 1500, 1700 and 1800, 2600 MHz.
            Assert.Equal(5, Station.AnalyzerWritesOfPassingRun(835).Count(w => w == "TRIG:SING"));
        }

        [Fact]
        public void BoardPathNotOnTheCannon25BoardStopsTheOperation()
        {
            string dir = Station.CopyOfWorkingDirectory();
            string csv = Path.Combine(dir, "csv", "Cannon25", "RFIOLoopbackTestCannon25.csv");
            // Row 1's board path becomes "Full Dnlink 1", and 838 must stop with an error naming
            // that path.
            File.WriteAllText(csv, File.ReadAllText(csv).Replace("1,TRUE,FALSE,FALSE,Source Loopback", "1,TRUE,FALSE,FALSE,Full Dnlink 1"));
            OperationResult r = Station.Run("--flag", "WorkingDirectory=" + dir, "838")[838];
            Assert.Equal(CalTestStatusEnum.Error, r.Status);
            Assert.Equal("Invalid RFIO board path: Full Dnlink 1", r.Error.Message);
            // The three conditions recorded before the error stays in the result.
            Assert.Equal(3, r.Conditions.Count);
        }

        [Fact]
        public void SupplyIsTheE3648AndAnOverCurrentSwitchesItOffWhateverTheBoardFlag()
        {
            // The E3631 is refused for this pretest before any measurement.
            OperationResult e3631 = Station.Run("--flag", "RFIOPowerSupply=E3631", "837")[837];
            Assert.Equal(CalTestStatusEnum.Error, e3631.Status);
            Assert.Equal("Cannot use E3631 power supply for Cannon2 RFIO Pretest", e3631.Error.Message);

            BenchDevice ps = BenchDevice.Named("PS");
            int before = ps.Written.Count;
            // An over-current on output 2 still stops 837 and switches the supply off, even with
            // board flag M9430-63009.
            Bench.Set("PS.MEAS:CURR? @ INST:SEL=OUT2", "2.5");
            OperationResult over = Station.Run("--flag", "RFIOBoardNum=M9430-63009", "837")[837];
            Assert.Equal(CalTestStatusEnum.Error, over.Status);
            Assert.Equal("12V power supply current exceeds 2 A.  Aborting.", over.Error.Message);
            Assert.Contains("OUTP OFF", ps.Written.Skip(before).SkipWhile(w => w != "MEAS:CURR?").ToList());
            string log = File.ReadAllText(over.LogFile);
            // The flag is still reported and replaced by M9420-63002 before the abort.
            Assert.Contains("Assuming RFIO is M9420-63002", log);
        }
    }
}
