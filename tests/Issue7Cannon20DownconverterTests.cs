// Issue 7: the Cannon2.0 downconverter tests (805, 807-811, 813-817, 828, 829) on the shipped bench,
// whose board header reads as a Beagle hardware version (not Cannon2.0).
using System.IO;
using System.Linq;
using Agilent.CalTest.ModuleCommon;
using Host;
using StandIn;
using Xunit;

namespace Tests
{
    public class Issue7Cannon20DownconverterTests
    {
        static OperationResult Run(int operation, params string[] args)
        {
            return Station.Run(args.Concat(new[] { operation.ToString() }).ToArray())[operation];
        }

        static string Log(OperationResult op) { return File.ReadAllText(op.LogFile); }

        [Theory]
        [InlineData(805, CalTestStatusEnum.Pass, 18, "AIFAttenuator;N/A;0;0;0;8;4;0;-36;0: 8")]
        [InlineData(807, CalTestStatusEnum.Warning, 0, "Only Support Cannon2.0 Test due to different csv")]
        [InlineData(808, CalTestStatusEnum.Pass, 6, "1500;Filter3;10;-20.000: 0")]
        [InlineData(809, CalTestStatusEnum.Pass, 3, "Band0;800;100;-20.300;-112.000;-112.000: -112")]
        [InlineData(810, CalTestStatusEnum.Pass, 402, "Band0;In;1;0;1;-1;1;0;1;900;2600.000000;")]
        [InlineData(811, CalTestStatusEnum.Pass, 3, "Band0;1;500;200;1000;-20: -80")]
        [InlineData(813, CalTestStatusEnum.Pass, 3, "1;2200;43614;32768;43614;33024;0;0.00: -78")]
        [InlineData(814, CalTestStatusEnum.Aborted, 0, "Only Support Cannon2.0 Test due to different csv")]
        [InlineData(815, CalTestStatusEnum.Pass, 2, "Band0;1;500: -100")]
        [InlineData(816, CalTestStatusEnum.Pass, 3, "Band0;1;900;301.25: -98")]
        [InlineData(817, CalTestStatusEnum.Pass, 2, "0;1500.00;1501.00;-20.00;-100.00: 20")]
        [InlineData(828, CalTestStatusEnum.Pass, 2, "0;1501.00;1500.00;-20.00;-100.00: 20")]
        [InlineData(829, CalTestStatusEnum.Pass, 1206, "Band1;In;1;0;1;-1;1;0;1;1500;2180.000000;")]
        public void OperationRunsOnTheShippedBench(int operation, CalTestStatusEnum status, int conditions, string logged)
        {
            OperationResult op = Run(operation);
            Assert.Equal(status, op.Status);
            Assert.Equal(conditions, op.Conditions.Count);
            Assert.All(op.Conditions, c => Assert.Equal(CalTestStatusEnum.Pass, c.Status));
            Assert.Contains(logged, Log(op));
            Assert.DoesNotContain("Cleanup error", Log(op));
        }

        [Fact]
        public void ABoardGainOutOfItsRowLimitsWarns()
        {
            Bench.Set("SA.:CALCulate:MARKer1:Y? @ SG.:OUTPut:STATe=ON", "-25");
            OperationResult op = Run(805);
            Assert.Equal(CalTestStatusEnum.Warning, op.Status);
            var gains = op.Conditions.Where(c => c.Condition.StartsWith("BoardGain;")).ToList();
            Assert.Equal(3, gains.Count);
            Assert.All(gains, c => { Assert.Equal(5, c.Datum); Assert.Equal(CalTestStatusEnum.Fail, c.Status); });
        }

        [Fact]
        public void NoIfSignalStopsTheIfResponse()
        {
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
            Bench.Set("SA.:CALCulate:MARKer1:Y? @ :SENSe:FREQuency:CENTer=290 MHz", "-25");
            OperationResult op = Run(808);
            Assert.Equal(CalTestStatusEnum.Fail, op.Status);
            Assert.Equal(new[] { "500;Filter3;10;-25.000", "1500;Filter3;10;-25.000" },
                op.Conditions.Where(c => c.Status == CalTestStatusEnum.Fail).Select(c => c.Condition));
        }

        [Fact]
        public void PhaseNoiseAboveItsOffsetLimitFails()
        {
            Bench.Set("SA.:CALCulate:LPLOT:MARKer1:Y? @ :CALCulate:LPLOT:MARKer1:X=100000", "-95");
            OperationResult op = Run(809);
            Assert.Equal(CalTestStatusEnum.Fail, op.Status);
            Assert.Equal(new[] { "Band0;800;100;-20.300;-95.000;-95.000" },
                op.Conditions.Where(c => c.Status == CalTestStatusEnum.Fail).Select(c => c.Condition));
        }

        [Fact]
        public void ASpecialSpurRowIsMeasuredAtItsStartFrequencyOnly()
        {
            string dir = Station.CopyOfWorkingDirectory();
            string csv = Path.Combine(dir, "csv", "DCInputRelatedSpurs.csv");
            File.WriteAllText(csv, File.ReadAllText(csv).Replace("0,Band0,", "0,Special,"));
            OperationResult op = Run(810, "--flag", "WorkingDirectory=" + dir);
            Assert.Equal(CalTestStatusEnum.Pass, op.Status);
            Assert.Equal(2, op.Conditions.Count);
            Assert.StartsWith("Special;In;1;0;1;-1;1;0;1;500;", op.Conditions[0].Condition);
            Assert.StartsWith("Band1;In;1;0;1;-1;1;0;1;1500;", op.Conditions[1].Condition);
        }

        [Fact]
        public void ASidebandSpurOutOfLimitsWarnsAndFails()
        {
            Bench.Set("SA.:CALCulate:MARKer1:Y? @ :SENSe:AVERage:STATe=ON", "-70");
            OperationResult op = Run(811);
            Assert.Equal(CalTestStatusEnum.Fail, op.Status);
            Assert.Equal(3, op.Conditions.Count);
            Assert.All(op.Conditions, c => { Assert.Equal(-50, c.Datum); Assert.Equal(CalTestStatusEnum.Warning, c.Status); });
        }
    }
}
