// The Cannon2.0 downconverter tests (805, 807-811, 813-817, 828, 829) on the shipped bench,
// whose downconverter is a Cannon 2.0 board (header version 11); a test that needs an older board
// sets its header (version 0-2 Beagle 2.0, 3-10 Beagle 2.2).
using System.IO;
using System.Linq;
using Agilent.CalTest.ModuleCommon;
using Host;
using StandIn;
using Xunit;

namespace Tests
{
    public class Cannon20DownconverterTests
    {
        const string Beagle20Header = "2,2,M9430-63002,MY00001234,A";
        const string Beagle22Header = "2,3,M9430-63002,MY00001234,A";

        /// <summary>
        /// Runs one operation through the station, adding its number as the last argument, and
        /// returns that operation's result from the map keyed by operation number.
        /// </summary>
        static OperationResult Run(int operation, params string[] args)
        {
            return Station.Run(args.Concat(new[] { operation.ToString() }).ToArray())[operation];
        }

        static string Log(OperationResult op) { return File.ReadAllText(op.LogFile); }

        /// <summary>
        /// Each row gives the operation, the number of conditions it must record and a line its log
        /// must contain.
        /// </summary>
        [Theory]
        [InlineData(805, 22, "BoardGain;WLAN80Plus;5500;-30;0;0;0;0;-20;0: 10")]
        [InlineData(807, 5, "Band1;0;0;1990;-30;1.6: 11.6")]
        [InlineData(808, 6, "1500;Filter3;40;-20.000: 0")]
        [InlineData(809, 3, "Band0;800;100;-20.300;-112.000;-112.000: -112")]
        [InlineData(810, 5, "WLAN80Plus;Out;1;0;1;-1;1;0;1;5500;1900.000000;")]
        [InlineData(811, 3, "Band4;0;4200;10;100;-20: -80")]
        [InlineData(813, 3, "1;600;43614;32768;43614;33024;0;0.00: -78")]
        [InlineData(814, 5, "Band1;0;1990: -145")]
        [InlineData(815, 2, "Band6;1;5500: -100")]
        [InlineData(816, 5, "Band1;3;2000;301.25: -98")]
        [InlineData(817, 2, "0;1500.00;1501.00;-20.00;-100.00: 20")]
        [InlineData(828, 2, "0;1501.00;1500.00;-20.00;-100.00: 20")]
        [InlineData(829, 15, "WLAN80Plus;Out;1;0;1;-1;1;0;1;5500;1980.000000;")]
        public void OperationPassesOnTheShippedBench(int operation, int conditions, string logged)
        {
            OperationResult op = Station.RunPassing(operation, conditions);
            Assert.Contains(logged, Log(op));
            Assert.DoesNotContain("Cleanup error", Log(op));
        }

        [Fact]
        public void ABoardGainOutOfItsRowLimitsWarns()
        {
            // The override comes ahead of bench.txt. Its condition is not a setting of the
            // analyzer, so it is looked up on the SG device: the marker reads -25 only while the
            // generator's output state is kept as ON.
            Bench.Set("SA.:CALCulate:MARKer1:Y? @ SG.:OUTPut:STATe=ON", "-25");
            OperationResult op = Run(805);
            Assert.Equal(CalTestStatusEnum.Warning, op.Status);
            var gains = op.Conditions.Where(c => c.Condition.StartsWith("BoardGain;")).ToList();
            // Of the operation's conditions, only those whose name starts with "BoardGain;" are
            // counted here: four rows, each failing with datum 5.
            Assert.Equal(4, gains.Count);
            Assert.All(gains, c => { Assert.Equal(5, c.Datum); Assert.Equal(CalTestStatusEnum.Fail, c.Status); });
        }

        [Fact]
        public void NoIfSignalStopsTheIfResponse()
        {
            // A level of -70 while the source is on stands for an IF signal too weak to see. The
            // operation then stops with an error before it records any condition.
            Bench.Set("SA.:CALCulate:MARKer1:Y? @ SG.:OUTPut:STATe=ON", "-70");
            OperationResult op = Run(808);
            Assert.Equal(CalTestStatusEnum.Error, op.Status);
            Assert.Equal("No signal input,please check", op.Error.Message);
            Assert.Empty(op.Conditions);
        }

        [Fact]
        public void AnIfPeakBelowTheCentreTunesTheOffsetsDownward()
        {
            Bench.Set("SA.:CALCulate:MARKer1:X?", "298750000");
            // "290 MHz" does not parse as a number, so this condition holds only when the analyzer
            // keeps its centre setting as exactly that text, compared without regard to case.
            Bench.Set("SA.:CALCulate:MARKer1:Y? @ :SENSe:FREQuency:CENTer=290 MHz", "-25");
            OperationResult op = Run(808);
            Assert.Equal(CalTestStatusEnum.Fail, op.Status);
            Assert.Equal(new[] { "500;Filter1;10;-25.000" },
                op.Conditions.Where(c => c.Status == CalTestStatusEnum.Fail).Select(c => c.Condition));
        }

        [Fact]
        public void PhaseNoiseAboveItsOffsetLimitFails()
        {
            // Numeric conditions match within a relative tolerance of 1e-9, so a kept marker X of
            // 1e5 also selects -95.
            Bench.Set("SA.:CALCulate:LPLOT:MARKer1:Y? @ :CALCulate:LPLOT:MARKer1:X=100000", "-95");
            OperationResult op = Run(809);
            Assert.Equal(CalTestStatusEnum.Fail, op.Status);
            Assert.Equal(new[] { "Band0;800;100;-20.300;-95.000;-95.000" },
                op.Conditions.Where(c => c.Status == CalTestStatusEnum.Fail).Select(c => c.Condition));
        }

        [Fact]
        public void ASpecialSpurRowOfABeagle20BoardIsMeasuredAtItsStartFrequencyOnly()
        {
            // The CSV is edited in a copy of the working directory, and the operation is pointed
            // at that copy through the WorkingDirectory flag.
            string dir = Station.CopyOfWorkingDirectory();
            string csv = Path.Combine(dir, "csv", "DCInputRelatedSpurs.csv");
            // The row whose text holds "0,Band0," is relabelled Special, so the operation treats
            // it as the special spur row.
            File.WriteAllText(csv, File.ReadAllText(csv).Replace("0,Band0,", "0,Special,"));
            // The two header constants differ only in their second field, 2 against 3, which fall
            // in the Beagle 2.0 and Beagle 2.2 version ranges.
            Bench.Set("DNCFLASH.0x7C0000", Beagle20Header);
            OperationResult op = Run(810, "--flag", "WorkingDirectory=" + dir);
            Assert.Equal(CalTestStatusEnum.Pass, op.Status);
            Assert.Equal(2, op.Conditions.Count);
            Assert.StartsWith("Special;In;1;0;1;-1;1;0;1;500;", op.Conditions[0].Condition);
            Assert.StartsWith("Band1;In;1;0;1;-1;1;0;1;1500;", op.Conditions[1].Condition);
        }

        [Fact]
        public void ASidebandSpurOutOfLimitsWarnsAndFails()
        {
            // This reading holds only while analyzer averaging is on, so only the averaged
            // sideband measurements see -70.
            Bench.Set("SA.:CALCulate:MARKer1:Y? @ :SENSe:AVERage:STATe=ON", "-70");
            OperationResult op = Run(811);
            Assert.Equal(CalTestStatusEnum.Fail, op.Status);
            Assert.Equal(3, op.Conditions.Count);
            Assert.All(op.Conditions, c => { Assert.Equal(-50, c.Datum); Assert.Equal(CalTestStatusEnum.Warning, c.Status); });
        }

        [Theory]
        [InlineData(807, CalTestStatusEnum.Warning)]
        [InlineData(814, CalTestStatusEnum.Aborted)]
        public void ABoardThatIsNotCannon20IsRefused(int operation, CalTestStatusEnum status)
        {
            // The same refusal gives a different status for each operation, as the data rows
            // expect, and neither records a condition.
            Bench.Set("DNCFLASH.0x7C0000", Beagle22Header);
            OperationResult op = Run(operation);
            Assert.Equal(status, op.Status);
            Assert.Empty(op.Conditions);
            Assert.Contains("Only Support Cannon2.0 Test due to different csv", Log(op));
        }

        [Theory]
        [InlineData(815, new[] { "Band0;1;500" })]
        [InlineData(816, new[] { "Band0;1;100;301.25", "Band0;1;500;301.25", "Band0;1;900;301.25" })]
        public void ABeagle22BoardSkipsTheWlanBandAndTheProductionFilter(int operation, string[] conditions)
        {
            Bench.Set("DNCFLASH.0x7C0000", Beagle22Header);
            OperationResult op = Run(operation);
            Assert.Equal(CalTestStatusEnum.Pass, op.Status);
            Assert.Equal(conditions, op.Conditions.Select(c => c.Condition));
        }

        [Fact]
        public void ASidebandSpurRowInTuningMode0IsMeasuredWithoutLoTuning()
        {
            // Conditions joined by " & " must all hold. Two of them are read from other devices:
            // DNC's kept LOTuningMode and the generator's CW frequency.
            Bench.Set("SA.:CALCulate:MARKer1:Y? @ :SENSe:AVERage:STATe=ON & DNC.LOTuningMode=True & SG.:SOURce:FREQuency:CW=4200 MHz", "-70");
            Station.RunPassing(811, 3);
        }
    }
}
