/*
 * Tests for the WDIF digitizer, BBG and power-supply board operations, all driven through
 * Station.Run. A theory runs each operation on the shipped bench and checks its condition count,
 * one chosen condition and its datum. The facts override bench readings in name/value pairs
 * through RunWith to drive operations into Fail or Error, and use Tone to build synthetic I/Q
 * captures for the digitizer measurements. Tests that delete or rewrite calibration or config
 * files work in a copy of the working directory, so the shipped files stay as they are.
 */
using System;
using System.IO;
using System.Linq;
using Agilent.CalTest.ModuleCommon;
using Agilent.TMDeveloper.ComponentModel;
using Host;
using StandIn;
using Xunit;

namespace Tests
{
    /// <summary>WDIF digitizer, BBG and power-supply board operations (401-412, 501-509, 601, 704).</summary>
    public class WdifBbgPowerSupplyTests
    {
        /// <summary>
        /// Nine comma-separated fields. The fourth, SN00009999, is the serial that 403 must report
        /// back after 402 stores the header.
        /// </summary>
        const string WdifHeader = "2,3,M9430-63010,SN00009999,A,B,WDIF,0,1";

        /// <summary>Runs with bench values set by this test (name, value pairs), then drops them.</summary>
        static RunResult RunWith(string[] bench, params string[] args)
        {
            // Entries are read two at a time, so bench must have an even length; with an odd
            // length, bench[i + 1] runs past the end of the array.
            for (int i = 0; i < bench.Length; i += 2) Bench.Set(bench[i], bench[i + 1]);
            return Station.Run(args);
        }

        /// <summary>
        /// Maps a condition's status to CalTestStatusEnum so it can be compared with Pass or Fail.
        /// </summary>
        static CalTestStatusEnum Meaning(ConditionStatus c) { return CalTestStatus.Meaning(c.Status); }

        /// <summary>One period of a tone (I,Q pairs) at the given level in dB and cycles per period.</summary>
        static string Tone(double dB, int cycles, int period)
        {
            // The level is turned from dB into a linear amplitude: -20 dB gives 0.1, and -40 dB
            // gives 0.01.
            double a = Math.Pow(10, dB / 20);
            // Each sample k is written as a cos,sin pair, so the string holds 2 × period numbers.
            // With cycles 0 the tone is a constant, for example Tone(-50, 0, 1) is the single pair
            // "a,0".
            return string.Join(",", Enumerable.Range(0, period).SelectMany(k => new[]
                { a * Math.Cos(2 * Math.PI * cycles * k / period), a * Math.Sin(2 * Math.PI * cycles * k / period) })
                .Select(v => v.ToString("R", System.Globalization.CultureInfo.InvariantCulture)));
        }

        [Theory]
        [InlineData(401, 1, 0, "WDIFHostverification", 1)]
        [InlineData(403, 12, 5, "HW Revision;3", 1)]
        [InlineData(404, 6, 3, "P3V3_D;1.661", 3.298)]
        [InlineData(405, 1, 0, "WDIFDRAMTest", 1)]
        [InlineData(406, 1, 0, "TriggerTest", 1)]
        [InlineData(407, 1, 0, "2;1024;3.5625000000;-2.0000000000", 4.086)]
        [InlineData(408, 7, 1, "225;-12;1.5;-0.801", -0.801)]
        [InlineData(409, 2, 1, "500;-10;1.5;-10.110;-90.400", -80.290)]
        [InlineData(410, 1, 0, "350;-61.995;-77.996", 16.001)]
        [InlineData(411, 4, 3, "300.005;-5;40;0.21", 0.030)]
        [InlineData(412, 1, 0, "300;-10;10;-10.300", -125.147)]
        [InlineData(501, 1, 0, "BBGHostverification", 1)]
        [InlineData(503, 12, 4, "Hardware ID;2", 1)]
        [InlineData(504, 6, 5, "P1V2_DAC;0.611", 1.198)]
        [InlineData(505, 1, 0, "BBGDRAMTest", 1)]
        [InlineData(506, 1, 0, "TriggerTest", 1)]
        [InlineData(507, 4, 3, "IQDacCommonModeQ;500;0.538", 1.052)]
        [InlineData(508, 4, 1, "2;FIFTy;1000000", 0.498)]
        [InlineData(509, 3, 1, "3;FIFTy;1000000", -269.9)]
        public void OperationPassesOnTheShippedBench(int operation, int conditions, int index, string condition, double datum)
        {
            OperationResult op = Station.Run(operation.ToString())[operation];
            Assert.Equal(CalTestStatusEnum.Pass, op.Status);
            Assert.Equal(conditions, op.Conditions.Count);
            Assert.All(op.Conditions, c => Assert.Equal(CalTestStatusEnum.Pass, Meaning(c)));
            // StartsWith is used because a condition string can carry more fields after the part
            // given here.
            Assert.StartsWith(condition, op.Conditions[index].Condition);
            // With precision 3, both values are rounded to three decimal places before they are
            // compared.
            Assert.Equal(datum, op.Conditions[index].Datum, 3);
        }

        [Fact]
        public void WdifWriteInformationStoresTheTypedHeaderOnTheBoard()
        {
            // The typed header goes to 402, and 403 reads it back from the board in the same run.
            RunResult run = Station.Run("--answer", WdifHeader, "402", "403");
            Assert.Equal(CalTestStatusEnum.Pass, Meaning(run[402].Conditions.Single()));
            Assert.Contains(run[403].Conditions, c => c.Condition == "Serial Number;SN00009999");
        }

        [Fact]
        public void BbgWriteInformationStoresTheTypedHeaderOnTheBoard()
        {
            RunResult run = Station.Run("--answer", "2,4,M9430-63011,SN00008888,C,D,BBG,1,1", "502", "503");
            Assert.Equal(CalTestStatusEnum.Pass, run[502].Status);
            Assert.Contains(run[503].Conditions, c => c.Condition == "Serial Number;SN00008888");
            Assert.Contains(run[503].Conditions, c => c.Condition == "HW Revision;4");
            Assert.Contains(run[503].Conditions, c => c.Condition == "Option Flags;1");
        }

        [Fact]
        public void PsuWriteInformationProgramsTheDebugFlashAndReadsItBack()
        {
            OperationResult op = Station.Run("--answer", "SN00005692", "601")[601];
            Assert.Equal(CalTestStatusEnum.Pass, op.Status);
            Assert.Contains("Write Header: SN00005692", File.ReadAllText(op.LogFile));
        }

        [Fact]
        public void AttenuatorCalWritesTheErrorsTheLinearityTestApplies()
        {
            string dir = Station.CopyOfWorkingDirectory();
            // The calibration file is deleted first, so the text compared below can only come from
            // 704's own write.
            File.Delete(Path.Combine(dir, "csv", "WDIFATTCal.csv"));
            OperationResult cal = Station.Run("--flag", "WorkingDirectory=" + dir, "704")[704];
            Assert.Equal(CalTestStatusEnum.Pass, cal.Status);
            Assert.Equal(90, cal.Conditions.Count(c => Meaning(c) == CalTestStatusEnum.Pass));
            // The regenerated file must match the shipped file text exactly, so any change to its
            // number formatting breaks this test.
            Assert.Equal(File.ReadAllText(Path.Combine(Station.Folder, "csv", "WDIFATTCal.csv")), File.ReadAllText(Path.Combine(dir, "csv", "WDIFATTCal.csv")));

            // The 10 dB section reads 1 dB more: 704 keeps that error and 411 corrects a capture that did not change by it.
            RunResult run = RunWith(new[] { "PM.:MEAS1? @ SG.:SOURce:POWer:AMPLitude=10 dBm & ATT.:ATT=10", "-1.46" },
                "--flag", "WorkingDirectory=" + dir, "704", "411");
            Assert.Equal(1.08, run[704].Conditions[10].Datum, 2);
            Assert.Equal(CalTestStatusEnum.Fail, run[411].Status);
            Assert.Equal(1.01, run[411].Conditions[1].Datum, 2);

            // With an empty calibration file, 411 cannot apply any errors and ends in Error
            // instead of Fail.
            File.WriteAllText(Path.Combine(dir, "csv", "WDIFATTCal.csv"), "");
            OperationResult op = Station.Run("--flag", "WorkingDirectory=" + dir, "411")[411];
            Assert.Equal(CalTestStatusEnum.Error, op.Status);
            Assert.Contains("WDIFATTCal.csv read error", op.Error.Message);
        }

        [Fact]
        public void HostVerificationFailsForAnotherModule()
        {
            RunResult run = RunWith(new[] { "WDIF.ModelName", "Other Receiver", "BBG.ModelName", "Other Source" }, "401", "501");
            Assert.Equal(CalTestStatusEnum.Fail, run[401].Status);
            Assert.Equal(CalTestStatusEnum.Fail, run[501].Status);
            // A model-name mismatch is recorded as a datum of 0.
            Assert.Equal(0, run[501].Conditions.Single().Datum);
        }

        [Fact]
        public void DutInitializationFailsOnTheGoldenImageAndStopsOnAnUnreadableVersion()
        {
            // A single "*." entry answers the FPGA version query for both 403 and 503. The value
            // 1.2 makes both report the golden image as their first condition.
            RunResult run = RunWith(new[] { "*.FpgaVersion0?", "1.2" }, "403", "503");
            Assert.Equal(CalTestStatusEnum.Fail, run[403].Status);
            Assert.Equal(CalTestStatusEnum.Fail, run[503].Status);
            Assert.Equal("GoldenImage;1", run[403].Conditions[0].Condition);

            // The value 24 cannot be used as a version, so both operations stop with an error
            // instead of judging a condition.
            run = RunWith(new[] { "*.FpgaVersion0?", "24" }, "403", "503");
            Assert.Equal("Read FPGA Version Error", run[403].Error.Message);
            Assert.Equal("Read FPGA Version Error", run[503].Error.Message);
        }

        [Fact]
        public void SelfTestsFailOnAFailingBoardReport()
        {
            // Each self-test reply begins with FAIL, so the DRAM and trigger tests on both boards
            // fail, each with a datum of 0.
            RunResult run = RunWith(new[] { "*.DramSelfTest?", "FAIL: bank 2 data line 7", "*.TriggerSignalSelfTest?", "FAIL: trigger line 1" },
                "405", "406", "505", "506");
            Assert.All(run.Operations, o => Assert.Equal(CalTestStatusEnum.Fail, o.Status));
            Assert.All(run.Operations, o => Assert.Equal(0, o.Conditions.Single().Datum));
        }

        [Fact]
        public void BusReadingsAreCalibratedAndJudgedPerNode()
        {
            // The "*." entry sets P1V8_D on both boards; the second entry sets the BBG common-mode
            // Q node only when its output is set to 500.
            RunResult run = RunWith(new[] { "*.ABus:P1V8_D", "1.0", "BBG.ABus:IQDacCommonModeQ @ QCommonModeOutD=500", "0.4" }, "404", "504", "507");
            Assert.Equal(CalTestStatusEnum.Fail, run[404].Status);
            Assert.Equal(CalTestStatusEnum.Fail, run[504].Status);
            Assert.Equal(CalTestStatusEnum.Fail, run[507].Status);
            // Only the overridden node fails in 404; every other node keeps passing.
            Assert.Equal(new[] { "P1V8_D;1.000" }, run[404].Conditions.Where(c => Meaning(c) == CalTestStatusEnum.Fail).Select(c => c.Condition));
            Assert.Equal(1.976, run[504].Conditions[4].Datum, 3);
            Assert.Equal(0.776, run[507].Conditions[3].Datum, 3);

            // The 5 V reference and the common calibrate the bus: a shifted common moves every node.
            run = RunWith(new[] { "WDIF.ABus:ACOM_S14", "0.2" }, "404");
            Assert.Equal(CalTestStatusEnum.Fail, run[404].Status);
            Assert.Equal(2.163, run[404].Conditions[2].Datum, 3);
        }

        [Fact]
        public void DigitizerMeasurementsFailOnABadCapture()
        {
            RunResult run = RunWith(new[]
            {
                "WDIF.Capture @ Channel0:OutputDataType=Int16", "30,-2,30,2",
                "WDIF.Capture @ SG.:SOURce:FREQuency:CW=375 MHz & Channel0:OutputDataType=Complex64", Tone(-14.3, 3, 8),
                "WDIF.Capture @ SG.:SOURce:FREQuency:CW=500 MHz & Channel0:OutputDataType=Float64", Tone(-50, 0, 1),
                "WDIF.Capture @ DitherEnable=True & Channel0:OutputDataType=Ieee754Dfp", Tone(-62, 6, 25),
                "WDIF.Capture @ ATT.:ATT=40 & Channel0:OutputDataType=Rm64", Tone(-44.6, 1, 10),
            }, "407", "408", "409", "410", "411");
            // All five operations fail, but the count check below shows that several still pass
            // some of their conditions.
            Assert.All(run.Operations, o => Assert.Equal(CalTestStatusEnum.Fail, o.Status));
            Assert.Equal(30, run[407].Conditions.Single().Datum, 3);
            Assert.Equal(-2.0, run[408].Conditions.Last().Datum, 2);
            Assert.Equal(-39.89, run[409].Conditions[1].Datum, 2);
            Assert.Equal(0, run[410].Conditions.Single().Datum, 2);
            Assert.Equal(1.01, run[411].Conditions[3].Datum, 2);
            // The counts are compared in the order the operations were named (407 to 411), so the
            // assertion relies on run.Operations keeping that order.
            Assert.Equal(new[] { 0, 6, 1, 0, 3 }, run.Operations.Select(o => o.Conditions.Count(c => Meaning(c) == CalTestStatusEnum.Pass)));
        }

        [Fact]
        public void PhaseNoiseFailsWhenTheSkirtRises()
        {
            // A constant tone (cycles 0) with a single sample pair is used as the capture.
            RunResult run = RunWith(new[] { "WDIF.Capture @ Channel0:OffsetFrequency=0 & Channel0:OutputDataType=ReIm", Tone(-40.3, 0, 1) }, "412");
            Assert.Equal(CalTestStatusEnum.Fail, run[412].Status);
            // The datum is 30 dB above the shipped -125.147 that the theory expects.
            Assert.Equal(-95.147, run[412].Conditions.Single().Datum, 2);
        }

        [Fact]
        public void WriteInformationRejectsAnIncompleteHeader()
        {
            // The answers are used in the order the operations ask for them: three fields for 402,
            // and text with no commas for 502.
            RunResult run = Station.Run("--answer", "2,3,M9430-63010", "--answer", "no fields", "402", "502");
            Assert.Equal(CalTestStatusEnum.Error, run[402].Status);
            Assert.Equal(CalTestStatusEnum.Fail, run[502].Status);
            // 402 stops with Error before judging anything, while 502 records a failed condition
            // instead.
            Assert.Empty(run[402].Conditions);

            // Without the harness the header comes from the unit's *IDN?, whose four fields are too few.
            string dir = Station.CopyOfWorkingDirectory();
            // With Harnessuse set to 0, 402 takes the header from the unit's *IDN? rather than
            // from a typed answer.
            File.WriteAllText(Path.Combine(dir, "csv", "WDIFWriteinformation.csv"), "Variables,Meas,Value\n0,Harnessuse,0\n");
            OperationResult op = Station.Run("--flag", "WorkingDirectory=" + dir, "402")[402];
            Assert.Equal(CalTestStatusEnum.Error, op.Status);
            Assert.Equal("header information is not full, please check the input", op.Error.Message);

            // A header whose fields do not parse is refused before the unit's identity is cleared.
            BenchDevice dut = BenchDevice.Named("DUT");
            // This differs from WdifHeader only in its sixth field, "BB".
            Bench.Set("DUT.*IDN?", "2,3,M9430-63010,SN00009999,A,BB,WDIF,0,1");
            int before = dut.Written.Count;
            Assert.Equal(CalTestStatusEnum.Error, Station.Run("--flag", "WorkingDirectory=" + dir, "402")[402].Status);
            // Only writes made during this run are checked, so the empty SYSTem:IDN write must not
            // appear after the header is refused.
            Assert.DoesNotContain("SYSTem:IDN \"\"", dut.Written.Skip(before));
        }

        [Fact]
        public void IqOutputTestsPlayTheWaveformFileAndJudgeTheScope()
        {
            RunResult run = RunWith(new[] { "Scope.:MEASure:VPP? CHANnel3", "0.3", "Scope.:MEASure:PHASe? CHANnel3,CHANnel1", "-90.1" }, "508", "509");
            Assert.Equal(CalTestStatusEnum.Fail, run[508].Status);
            Assert.Equal(CalTestStatusEnum.Fail, run[509].Status);
            // The phase reading stays at -90.1, and the condition still fails.
            Assert.Equal(-90.1, run[509].Conditions[1].Datum); // only a positive reading of channel 2 or 3 is taken a turn back

            // In a copied working directory, 508 ends in Error with a FileNotFoundException
            // instead of a judged condition.
            OperationResult op = Station.Run("--flag", "WorkingDirectory=" + Station.CopyOfWorkingDirectory(), "508")[508];
            Assert.Equal(CalTestStatusEnum.Error, op.Status);
            Assert.IsType<FileNotFoundException>(op.Error);
        }
    }
}
