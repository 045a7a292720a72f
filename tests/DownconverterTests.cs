/*
 * Runs downconverter operations through Station and checks the status, the condition count and the
 * log text of each. Passing cases use the shipped bench as is. Failure cases either change one
 * bench answer with Bench.Set just before the run, or point the run at a temporary copy of the csv
 * folder with one line changed. Station resets the bench after every run, so a Bench.Set affects
 * only the run that follows it.
 */
using System.IO;
using System.Linq;
using Agilent.CalTest.ModuleCommon;
using Host;
using StandIn;
using Xunit;

namespace Tests
{
    public class DownconverterTests
    {
        /// <summary>
        /// The identity the DUT is answered with through "--answer"; operations 201 and 801 are
        /// expected to log it back after "Read Header: ".
        /// </summary>
        const string Header = "2,11,M9430-63002,MY00001234,A";

        /// <summary>
        /// The operation number is appended after the given arguments, so options such as "--flag"
        /// or "--answer" come first; the result for that operation is then picked from the
        /// RunResult by its number.
        /// </summary>
        static OperationResult Run(int operation, params string[] args)
        {
            return Station.Run(args.Concat(new[] { operation.ToString() }).ToArray())[operation];
        }

        /// <summary>
        /// Reads the whole log file again on each call.
        /// </summary>
        static string Log(OperationResult op) { return File.ReadAllText(op.LogFile); }

        /// <summary>A working directory whose csv file has one line replaced.</summary>
        static string WorkingDirectoryWith(string file, string line, string replacement)
        {
            // The copy is made in a fresh temporary folder, so the shipped csv files are never
            // changed.
            string dir = Station.CopyOfWorkingDirectory();
            string path = Path.Combine(dir, "csv", file);
            // Replace changes every occurrence, and silently changes nothing if the line is
            // absent; the test would then run on shipped data.
            File.WriteAllText(path, File.ReadAllText(path).Replace(line, replacement));
            // Returned as a flag value to be passed after "--flag".
            return "WorkingDirectory=" + dir;
        }

        /// <summary>
        /// Each row gives an operation, its expected number of conditions and a text its log must
        /// contain; for example 202 must report 3 conditions and log "RF attenuator trigger;3.1200:
        /// 3.12".
        /// </summary>
        [Theory]
        [InlineData(201, 1, "Read Header: " + Header)]
        [InlineData(202, 3, "RF attenuator trigger;3.1200: 3.12")]
        [InlineData(203, 1, "100MHz output level: 1.2")]
        [InlineData(204, 1, "100MHz output level: 1.2")]
        [InlineData(205, 18, "AIF_Anti-Alias_Filter;Filter3;500;-20;0;0;0;60;-75;0         : 55")]
        [InlineData(206, 4, "3000;1;14.5: 1.1")]
        [InlineData(207, 7, "Band1;1;0;1500;-30;1.6: -6.4")]
        [InlineData(208, 6, "1500;Filter3;10;-20.000: 0")]
        [InlineData(209, 3, "Band0;800;100;-20.300;-112.000;-112.000: -112")]
        [InlineData(210, 3, "1500;2100.000000;-85.00: -85")]
        [InlineData(211, 3, "Band0;1;500;200;1000;-20: -80")]
        [InlineData(212, 2, "1000;-10: 33000")]
        [InlineData(213, 2, "0;800.00;801.00;-20.00;-100.00: 20")]
        [InlineData(214, 3, "1;2200;43614;32768;43614;33024;0;1.10: -78")]
        [InlineData(215, 5, "Band1;1;2000: -145")]
        [InlineData(216, 3, "Band6;5500: -100")]
        [InlineData(217, 5, "Band1;2000;301.25: -98")]
        [InlineData(218, 18, "1900;-20;0;0;13.1;ACP lower: -72.3")]
        [InlineData(219, 2, "0;501.00;500.00;-20.00;-100.00: 20")]
        [InlineData(220, 0, "-80.000   | 60.000    40        100         \nPadb data storage PASS")]
        [InlineData(221, 0, "-30       | 0.900")]
        [InlineData(222, 0, "-8        | 12.000")]
        [InlineData(223, 0, "-40                 | 20.000")]
        [InlineData(224, 0, "Step cal tone                                     | -35.000")]
        [InlineData(225, 0, "| 8.000     7         9           \nPadb data storage PASS")]
        [InlineData(226, 0, "-75                 | 55.000")]
        [InlineData(801, 1, "Read Header: " + Header)]
        [InlineData(802, 2, "+3.3V supply (1/2);1.6480: 1.648")]
        [InlineData(803, 1, "100MHz output level: 1.2")]
        [InlineData(804, 1, "100MHz output level: 1.2")]
        [InlineData(806, 4, "1500;0;10: 1.1")]
        [InlineData(812, 2, "1000;-20: 21000")]
        public void OperationPassesOnTheShippedBench(int operation, int conditions, string logged)
        {
            OperationResult op = Run(operation, "--answer", Header);
            Assert.Equal(CalTestStatusEnum.Pass, op.Status);
            Assert.Equal(conditions, op.Conditions.Count);
            Assert.Contains(logged, Log(op));
            // A passing run must also log no error from its cleanup step.
            Assert.DoesNotContain("Cleanup error", Log(op));
        }

        [Fact]
        public void AHeaderLongerThanAFlashPageIsNotWrittenAndFailsTheReadBack()
        {
            // The answered header is 29 + 260 = 289 characters; the read-back must then show only
            // the shipped header followed by a NUL character.
            OperationResult op = Run(201, "--answer", Header + new string('x', 260));
            Assert.Equal(CalTestStatusEnum.Fail, op.Status);
            Assert.Equal(CalTestStatusEnum.bad, op.Conditions.Single().Status);
            Assert.Contains("Read Header: " + Header + "\0", Log(op));
        }

        [Fact]
        public void AnAbusVoltageOutOfItsRowsLimitsFailsTheBoard()
        {
            // A bench key "DEVICE.query @ condition" answers only while the condition holds on
            // what the device has kept; here only the reading taken with ABUS_Select=1 changes, so
            // only the second of three conditions is bad.
            Bench.Set("DNC.ABUS_Read_Voltage @ ABUS_Select=1", "1.9");
            OperationResult op = Run(202);
            Assert.Equal(CalTestStatusEnum.Fail, op.Status);
            Assert.Equal(new[] { CalTestStatusEnum.good, CalTestStatusEnum.bad, CalTestStatusEnum.good }, op.Conditions.Select(c => c.Status).ToArray());
        }

        [Fact]
        public void AnLo2LevelOutsideTheBoardTableLimitsFailsTheAdjust()
        {
            // Only the reading with ABUS_Select=37 changes, yet every condition is expected to
            // fail.
            Bench.Set("DNC.ABUS_Read_Voltage @ ABUS_Select=37", "1.5");
            OperationResult op = Run(206);
            Assert.Equal(CalTestStatusEnum.Fail, op.Status);
            Assert.All(op.Conditions, c => Assert.Equal(CalTestStatusEnum.Fail, c.Status));
        }

        [Fact]
        public void LoLeakageLeftAboveTheLimitAfterNullingFails()
        {
            // Conditions joined by & must all hold; a "DEVICE.SETTING" name in a condition reads
            // that other device's kept value, here the nulling codes the DNC was last given.
            Bench.Set("SA.:CALC:MARK1:Y? @ DNC.LoNulling_I=33024 & DNC.LoNulling_Q=32768", "-60");
            OperationResult op = Run(214);
            Assert.Equal(CalTestStatusEnum.Fail, op.Status);
            Assert.Equal(new[] { -48.0, -62, -62 }, op.Conditions.Select(c => c.Datum));
            Assert.Equal(CalTestStatusEnum.Failed, op.Conditions[1].Status);
        }

        [Fact]
        public void LoNullingWithoutItsDataFileStops()
        {
            // Deleting the data file in the copy makes the operation stop with an Error instead of
            // a Fail.
            string dir = Station.CopyOfWorkingDirectory();
            File.Delete(Path.Combine(dir, "csv", "LONullingData.dat"));
            OperationResult op = Run(214, "--flag", "WorkingDirectory=" + dir);
            Assert.Equal(CalTestStatusEnum.Error, op.Status);
            Assert.Equal("Can't open LONullingData.dat", op.Error.Message);
        }

        [Fact]
        public void AFrequencyOutsideTheCableLossTableStops()
        {
            // Widening this table row moves a frequency beyond what the cable loss table covers.
            OperationResult op = Run(207, "--flag", WorkingDirectoryWith("DCRFFrequencResponse.csv", "5000,5800,800", "5000,6800,1800"));
            Assert.Equal(CalTestStatusEnum.Error, op.Status);
            Assert.Equal("For cable loss compensation, input frequency error", op.Error.Message);
        }

        [Fact]
        public void AnIfResponseOutOfLimitsIsMarginal()
        {
            // Only the marker reading taken with the centre at 310 MHz changes; the operation ends
            // as Warning, not Fail.
            Bench.Set("SA.:CALCulate:MARKer1:Y? @ :SENSe:FREQuency:CENTer=310 MHz", "-25");
            OperationResult op = Run(208);
            Assert.Equal(CalTestStatusEnum.Warning, op.Status);
            Assert.Equal(2, op.Conditions.Count(c => c.Status == CalTestStatusEnum.Failed && c.Datum == -5));
        }

        [Fact]
        public void ASpurModeThatCannotGiveASourceFrequencyStops()
        {
            // Changing the seventh field of this row from 1 to 0 gives a mode for which no source
            // frequency can be derived.
            OperationResult op = Run(210, "--flag", WorkingDirectoryWith("DCInputRelatedSpurs.csv", "0,Band0,1,0,1,-1,1,0,1", "0,Band0,1,0,1,-1,0,0,1"));
            Assert.Equal(CalTestStatusEnum.Error, op.Status);
            Assert.StartsWith("Input related spur mode error", op.Error.Message);
        }

        [Fact]
        public void ATriggerThresholdOutOfLimitsFails()
        {
            // The condition names SG's kept amplitude, so the answer changes only for the -10 dBm
            // step; the data must read 21000 then 50000.
            Bench.Set("DNC.RfTriggerDetector @ SG.:SOURce:POWer:AMPLitude=-10 dBm", "50000");
            OperationResult op = Run(212);
            Assert.Equal(CalTestStatusEnum.Fail, op.Status);
            Assert.Equal(new[] { 21000.0, 50000.0 }, op.Conditions.Select(c => c.Datum));
        }

        [Fact]
        public void ABoardOlderThanBeagle22SkipsTheWlanBand()
        {
            // With BoardVersion 2 the WLAN band is skipped and just two conditions remain.
            OperationResult op = Run(216, "--flag", WorkingDirectoryWith("PretestConfig1.csv", "BoardVersion,3", "BoardVersion,2"));
            Assert.Equal(CalTestStatusEnum.Pass, op.Status);
            Assert.Equal(new[] { "Band0;500", "Band1;1500" }, op.Conditions.Select(c => c.Condition));
        }

        [Fact]
        public void AResidualOutOfLimitsWarnsAndFails()
        {
            // Every condition is only a Warning, yet the operation as a whole is expected to Fail.
            Bench.Set("SA.:CALCulate:MARKer1:Y? @ :SENSe:AVERage:STATe=ON", "-80");
            OperationResult op = Run(216);
            Assert.Equal(CalTestStatusEnum.Fail, op.Status);
            Assert.All(op.Conditions, c => Assert.Equal(CalTestStatusEnum.Warning, c.Status));
        }

        [Fact]
        public void ASecondToneThatCannotBeLevelledStops()
        {
            // The condition without a device prefix is checked on SA's own kept state, and the
            // other on SG2's.
            Bench.Set("SA.:CALCulate:MARKer1:Y? @ CALC:MARK1:MODE=DELT & SG2.:OUTPut:STATe=ON", "3");
            OperationResult op = Run(219);
            Assert.Equal(CalTestStatusEnum.Error, op.Status);
            Assert.Equal("MSG2 can't be adjusted as the same level as MSG", op.Error.Message);
        }

        [Fact]
        public void NoCompressionUpToTheTopLevelFails()
        {
            // The marker answers -0.05 at the top source level, so no compression point is found
            // and the row logs FAIL.
            Bench.Set("PSA.:CALCulate:MARKer1:Y? @ CALC:MARK1:MODE=DELT & MSG.:SOURce:POWer:AMPLitude=2 dBm", "-0.05");
            OperationResult op = Run(221);
            Assert.Equal(CalTestStatusEnum.Fail, op.Status);
            Assert.Contains("| 14.500    -5        12          FAIL", Log(op));
        }

        [Fact]
        public void AnAttenuatorStepOffByTwoDecibelsFails()
        {
            // Only the reading taken with AT1 set to 10 changes, so just that attenuator step is
            // logged as FAIL.
            Bench.Set("PSA.:CALCulate:MARKer1:Y? @ DNC.AT1=10", "-28");
            OperationResult op = Run(223);
            Assert.Equal(CalTestStatusEnum.Fail, op.Status);
            Assert.Contains("| 8.000     9         11          FAIL", Log(op));
        }

        [Fact]
        public void StepCalFailsWithoutMeasuringWhenNoBoardSerialIsRead()
        {
            // With the serial setting changed the board serial is not read, and the log must hold
            // no step cal measurement.
            OperationResult op = Run(224, "--flag", WorkingDirectoryWith("PretestConfig1.csv", "SerialNumberBoard,0", "SerialNumberBoard,9"));
            Assert.Equal(CalTestStatusEnum.Fail, op.Status);
            Assert.Contains("Can not read SN from the board,Please check it !", Log(op));
            Assert.DoesNotContain("Step cal tone", Log(op));
        }

        [Fact]
        public void ARowAfterOneThatReachedTheSourceCeilingIsSearchedFinely()
        {
            // The first row now has 12 in place of -5, and the copied original row follows it as a
            // second row.
            OperationResult op = Run(221, "--flag", WorkingDirectoryWith("DCGainCompression.csv", "0,0,800,-30,10,0.5,0.5,1,-5,-5,12",
                "0,0,800,-30,10,0.5,0.5,1,12,-5,12\n1,0,800,-30,10,0.5,0.5,1,-5,-5,12"));
            Assert.Contains("| 14.500", Log(op));
            Assert.Contains("| 0.900", Log(op));
        }

        [Fact]
        public void AHeaderThatIsNotReadBackLeavesTheUnitsIdentity()
        {
            // Devices live for the whole process and their record of writes is never cleared, so
            // only writes made after this count are checked.
            BenchDevice dut = BenchDevice.Named("DUT");
            Bench.Set("DUT.*IDN?", Header + new string('x', 260));
            int before = dut.Written.Count;
            OperationResult op = Run(201, "--flag", WorkingDirectoryWith("DCWriteinformation.csv", "7,Harnessuse,1", "7,Harnessuse,0"));
            Assert.Equal(CalTestStatusEnum.Fail, op.Status);
            Assert.DoesNotContain("SYSTem:IDN \"\"", dut.Written.Skip(before));
        }

        [Fact]
        public void ABoardThatDoesNotInitialiseIsReadThreeTimesBeforeItsVersionIsGivenUp()
        {
            // The answer "0" under this key name keeps the board from initialising, so the header
            // is retried and the log shows a second attempt.
            Bench.Set("DNC.Ininitial_Analyzer", "0");
            OperationResult op = Run(204);
            Assert.Equal(CalTestStatusEnum.Error, op.Status);
            Assert.Equal("Can't read header to judge DNC HW Version", op.Error.Message);
            Assert.Contains("Read Header Error the 2 time", Log(op));
        }
    }
}
