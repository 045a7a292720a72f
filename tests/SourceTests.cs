/*
 * Runs the source board operations through Station and checks their status, conditions, log text
 * and the files they write. Tests that need a failure or a stop either change a bench answer with
 * Bench.Set or edit a copy of the working directory. Operation 101 programs the header from which
 * 105 later reads the board version. The test that programs a different header therefore writes
 * Header again in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using Agilent.CalTest.ModuleCommon;
using Host;
using StandIn;
using Xunit;

namespace Tests
{
    /// <summary>The source (MSO) board self tests, operations 101-124.</summary>
    public class SourceTests
    {
        /// <summary>The header the operator types into 101: the board's own header on the bench.</summary>
        const string Header = "2,3,M9430-63002,SN00002345,A";

        /// <summary>
        /// The operation number is the last argument, so Run("--answer", Header, "101") returns
        /// run[101]. int.Parse throws if the last argument is not a number.
        /// </summary>
        static OperationResult Run(params string[] args)
        {
            return Station.Run(args)[int.Parse(args[args.Length - 1])];
        }

        [Theory]
        [InlineData(102, CalTestStatusEnum.Pass, 16)]
        [InlineData(103, CalTestStatusEnum.Pass, 3)]
        [InlineData(104, CalTestStatusEnum.Pass, 4)]
        [InlineData(106, CalTestStatusEnum.Pass, 96)]
        [InlineData(107, CalTestStatusEnum.Pass, 96)]
        [InlineData(108, CalTestStatusEnum.Pass, 48)]
        [InlineData(109, CalTestStatusEnum.Pass, 0)]
        [InlineData(110, CalTestStatusEnum.Pass, 66)]
        [InlineData(111, CalTestStatusEnum.Pass, 66)]
        [InlineData(112, CalTestStatusEnum.Pass, 5)]
        [InlineData(113, CalTestStatusEnum.Pass, 6)]
        [InlineData(114, CalTestStatusEnum.Pass, 8)]
        [InlineData(115, CalTestStatusEnum.Pass, 4)]
        [InlineData(116, CalTestStatusEnum.Pass, 8)]
        [InlineData(120, CalTestStatusEnum.Pass, 0)]
        [InlineData(121, CalTestStatusEnum.Pass, 0)]
        [InlineData(123, CalTestStatusEnum.Pass, 0)]
        [InlineData(124, CalTestStatusEnum.Pass, 0)]
        public void OperationRunsOnAGoodBoard(int number, CalTestStatusEnum status, int conditions)
        {
            // On a good board no error is set, the condition count matches the row, and each
            // condition's status means Pass.
            OperationResult op = Run(number.ToString());
            // 103 and 104 set their outcome only on a failure, 113 and 114 start from Critical.
            Assert.Equal(status, op.Status);
            Assert.Null(op.Error);
            Assert.Equal(conditions, op.Conditions.Count);
            Assert.All(op.Conditions, c => Assert.Equal(CalTestStatusEnum.Pass, CalTestStatus.Meaning(c.Status)));
            // "Pass/Fail" is removed case-sensitively, but the search for "Fail" ignores case.
            Assert.DoesNotContain("Fail", File.ReadAllText(op.LogFile).Replace("Pass/Fail", ""), StringComparison.OrdinalIgnoreCase);
        }

        [Fact]
        public void WriteInformationProgramsTheTypedHeaderAndReadsItBack()
        {
            OperationResult op = Run("--answer", Header, "101");
            Assert.Equal(CalTestStatusEnum.Pass, op.Status);
            Assert.Equal("Compare Write Read", op.Conditions.Single().Condition);
            Assert.Contains("Read Header: " + Header, File.ReadAllText(op.LogFile));

            // A header longer than the page is refused (the operator acknowledges), so it does not read back.
            op = Run("--answer", new string('S', 300), "101");
            // The operation ends in Error while its single condition means Fail.
            Assert.Equal(CalTestStatusEnum.Error, op.Status);
            Assert.Equal(CalTestStatusEnum.Fail, CalTestStatus.Meaning(op.Conditions.Single().Status));
        }

        [Fact]
        public void BoardVersionComesFromTheHeaderThatWriteInformationProgrammed()
        {
            // The finally restores Header so that later runs read its version field, 3, again.
            try
            {
                // Version 1 is a board without output below 380 MHz: the 100 MHz points are skipped.
                RunResult run = Station.Run("--answer", "2,1,M9430-63002,SN00002345,A", "101", "105");
                // With version 1 there are 10 conditions instead of the 12 of test 105 below: the
                // two 100 MHz rows are dropped.
                Assert.Equal(10, run[105].Conditions.Count);
                Assert.DoesNotContain(run[105].Conditions, c => c.Condition.StartsWith("100;"));

                // A header without its fields can't give the version: the operation stops.
                run = Station.Run("--answer", "SN00002345", "101", "105");
                Assert.Equal(CalTestStatusEnum.Error, run[105].Status);
                Assert.Contains("Can't read header", run[105].Error.Message);
            }
            finally
            {
                Assert.Equal(CalTestStatusEnum.Pass, Run("--answer", Header, "101").Status);
            }
        }

        [Fact]
        public void FrequencyResponseAddsTheAnalyzerAndCableCompensation()
        {
            // Each datum is the reading plus a compensation. For example, at 100 MHz -1.6 + 0.38 =
            // -1.22, and at 600 MHz -1.6 + 0.584 = -1.016.
            OperationResult op = Run("105");
            Assert.Equal(CalTestStatusEnum.Pass, op.Status);
            Assert.Equal(12, op.Conditions.Count);
            // -1.6 dBm read; 0.38 dB at the 100 MHz row, 0.55 to 0.72 dB between 500 and 1000 MHz.
            Assert.Equal(-1.22, op.Conditions.First(c => c.Condition == "100;OutputAtt").Datum, 6);
            Assert.Equal(-1.016, op.Conditions.First(c => c.Condition == "600;FinalAmp").Datum, 6);
        }

        [Fact]
        public void AbusReadFailsAChannelOutsideItsLimits()
        {
            // The ABUS voltage read while channel 3 is selected answers 4.2, and only "+5V_ANA"
            // must fail.
            Bench.Set("MSO.ABUS_Read_Voltage @ ABUS_Select=3", "4.2");
            OperationResult op = Run("102");
            Assert.Equal(CalTestStatusEnum.Fail, op.Status);
            Assert.Equal(new[] { "+5V_ANA" }, op.Conditions.Where(c => c.Status == CalTestStatusEnum.Fail).Select(c => c.Condition));
        }

        [Fact]
        public void UnlockedLoFailsTheLockCheck()
        {
            // With this status register value, HMC833 reads 0 and HMC830 reads 1, and 103 fails.
            Bench.Set("MSO.Status_Reg", "08");
            OperationResult op = Run("103");
            Assert.Equal(CalTestStatusEnum.Fail, op.Status);
            Assert.Equal(0, op.Conditions.Single(c => c.Condition == "HMC833").Datum);
            Assert.Equal(1, op.Conditions.Single(c => c.Condition == "HMC830").Datum);
        }

        [Fact]
        public void IqMapCheckRefusesAnUnknownMeasurement()
        {
            string dir = Station.CopyOfWorkingDirectory();
            string csv = Path.Combine(dir, "csv", "SourceIqMapCheck.csv");
            // The measurement name ImageRejection becomes Image, which 104 refuses after recording
            // one condition.
            File.WriteAllText(csv, File.ReadAllText(csv).Replace(",ImageRejection,1000,", ",Image,1000,"));
            OperationResult op = Run("--flag", "WorkingDirectory=" + dir, "104");
            Assert.Equal(CalTestStatusEnum.Error, op.Status);
            Assert.Equal("Meas' val error for SourceIqMapCheck", op.Error.Message);
            Assert.Single(op.Conditions);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void PadbStoresTheResultLinesInARecordFile()
        {
            // Start is taken a second early so the record written during the run has a write time
            // at or after it. Single requires exactly one such file.
            DateTime start = DateTime.Now.AddSeconds(-1);
            OperationResult op = Run("119");
            // No verdict of its own: 39 of its 70 fixed points lie outside 0..30.
            Assert.Equal(CalTestStatusEnum.Fail, op.Status);
            // The log reports the storage as PASS even though the operation fails.
            Assert.Contains("Padb data storage PASS", File.ReadAllText(op.LogFile));
            string record = Directory.GetFiles(Environment.CurrentDirectory, "pretest_*.dbdif").Single(f => File.GetLastWriteTime(f) >= start);
            string[] lines = File.ReadAllLines(record);
            // The record is deleted before its lines are checked, so it is removed even when an
            // assertion fails.
            File.Delete(record);
            Assert.Contains("TestName=PADB_Test", lines);
            Assert.Equal(70, lines.Count(l => l.StartsWith("hello=hello")));
        }

        [Fact]
        public void LevelStatusCollectionWritesTheShippedStatusTables()
        {
            string dir = Station.CopyOfWorkingDirectory();
            // Deleting the status tables in the copy makes 122 write them anew.
            foreach (string f in Directory.GetFiles(Path.Combine(dir, "csv"), "StatusTable*")) File.Delete(f);
            OperationResult op = Run("--flag", "WorkingDirectory=" + dir, "122");
            Assert.Equal(CalTestStatusEnum.Pass, op.Status);
            foreach (string table in new[] { "StatusTable2_Att.csv", "StatusTable2_Amp.csv" })
            {
                // The shipped table keeps the header, the empty row and a few of 122's rows.
                string[] shipped = File.ReadAllLines(Path.Combine(Station.Folder, "csv", table));
                string[] written = File.ReadAllLines(Path.Combine(dir, "csv", table));
                // The first two lines must match the shipped table exactly.
                Assert.Equal(written.Take(2), shipped.Take(2));
                foreach (string row in shipped.Skip(2))
                    Assert.Equal(written.Single(w => w.Split(',')[1] == row.Split(',')[1]), row);
            }
            Directory.Delete(dir, true);
        }

        [Fact]
        public void LevelStatusCollectionTakesABandDictionaryWithFewerStatuses()
        {
            string dir = Station.CopyOfWorkingDirectory();
            string dictionary = Path.Combine(dir, "csv", "DicOfSourceAmpOut-B1Att.csv");
            // Keeping the first 21 lines gives this band dictionary fewer statuses than the
            // others.
            File.WriteAllLines(dictionary, File.ReadAllLines(dictionary).Take(21));
            OperationResult op = Run("--flag", "WorkingDirectory=" + dir, "122");
            Assert.Equal(CalTestStatusEnum.Pass, op.Status);
            string row = File.ReadAllLines(Path.Combine(dir, "csv", "StatusTable2_Att.csv")).First(l => l.StartsWith("0,100,"));
            // Beyond the first two columns, no "StatusN" entry in row 0,100 may have N above 20.
            Assert.DoesNotContain(row.Split(',').Skip(2), s => s.StartsWith("Status") && int.Parse(s.Substring(6)) > 20);
            Directory.Delete(dir, true);
        }
    }
}
