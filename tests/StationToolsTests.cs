/*
 * Tests for the station-tool operations (9001, 117 and 9003 to 9007), each started through
 * Station.Run and judged by its OperationResult and the files it leaves behind. A test that needs
 * other readings sets bench values with Bench.Set just before its run; Station.Run puts the bench
 * back afterwards, so the values never reach another test. Tests that write files work in a copy
 * of the shipped working directory, passed with "--flag WorkingDirectory=". The log-moving tests
 * use one fixed temp folder whose config rows point the log folder and serial-number board at
 * values of the test's own.
 */
using System.IO;
using System.Linq;
using Agilent.CalTest.ModuleCommon;
using Agilent.SAFaultDetectives.TestLib;
using Host;
using StandIn;
using Xunit;

namespace Tests
{
    public class StationToolsTests
    {
        /// <summary>Runs with one bench value of the test's own.</summary>
        static RunResult RunWithBench(string key, string value, params string[] args)
        {
            // The value is set just before Station.Run because Station.Run resets the bench in its
            // finally block, so this value lasts for this one run only.
            Bench.Set(key, value);
            return Station.Run(args);
        }

        /// <summary>
        /// A working directory whose path holds no operation number (the log movers look for them in
        /// the whole path), with its log folder inside it and the given serial-number board.
        /// </summary>
        static string LogMoveDirectory(string serialNumberBoard = "0")
        {
            // A fixed name is used because the copy's random GUID name could hold digits that read
            // as an operation number. Any folder left by an earlier test is deleted first, so
            // Directory.Move has a free target and no old logs are left in it.
            string dir = Path.Combine(Path.GetTempPath(), "station-tools");
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
            Directory.Move(Station.CopyOfWorkingDirectory(), dir);
            string config = Path.Combine(dir, "csv", "PretestConfig1.csv");
            string[] rows = File.ReadAllLines(config);
            // Row 1 keeps its first field and points its value at a Logs folder inside this
            // directory, so moved logs stay under the test's own folder. Any further columns on
            // the row are dropped.
            rows[1] = rows[1].Split(',')[0] + "," + Path.Combine(dir, "Logs");
            // Row 5 takes the serial-number board. The default "0" is the board these tests read
            // the serial from, and "9" is the board the failing test uses.
            rows[5] = rows[5].Split(',')[0] + "," + serialNumberBoard;
            File.WriteAllLines(config, rows);
            return dir;
        }

        static string[] Names(string dir, string pattern = "*")
        {
            // File names are sorted so the assertions can compare whole arrays in a fixed order,
            // whatever order the file system returns them in.
            return Directory.GetFiles(dir, pattern).Select(Path.GetFileName).OrderBy(n => n).ToArray();
        }

        [Fact]
        public void PowerSensorExampleReadsTheReferenceAndRecordsItWithItsDrivingDataFields()
        {
            RunResult run = Station.Run("9003");
            OperationResult op = run[9003];
            // The operation reports no outcome of its own unless a reading fails: its passing condition decides.
            Assert.Equal(CalTestStatusEnum.Pass, op.Status);
            var c = Assert.Single(op.Conditions);
            Assert.Equal("Digital;50;0", c.Condition);
            Assert.Equal(-0.04, c.Datum);
            Assert.Equal(CalTestStatusEnum.Pass, c.Status);
            var point = run.Results.Published.Single(f => f.IsTestPoint);
            Assert.Equal("50", point["Freq"].Value);
            Assert.Equal("MHz", point["Freq"].Units);
            Assert.Equal("dBm", point["Datum"].Units);
            Assert.Contains("Measured Digital power at 50 MHz is -0.04 dBm.", File.ReadAllText(op.LogFile));
        }

        [Fact]
        public void LfChannelFlagReachesTheSensorAndAReadingOutsideTheLimitsFails()
        {
            // The override only answers a read of channel 2 (READ2 and SENS2), so the failing -1.3
            // can only be read if the "LF Channel=B" flag reaches the sensor. Without the flag,
            // the shipped reading would be read instead.
            OperationResult op = RunWithBench("LF.:READ2? @ :SENS2:FREQ=50e6", "-1.3", "--flag", "LF Channel=B", "9003")[9003];
            Assert.Equal(CalTestStatusEnum.Fail, op.Status);
            Assert.Equal(-1.3, op.Conditions.Single().Datum);
            Assert.Equal(CalTestStatusEnum.Fail, op.Conditions.Single().Status);
        }

        [Fact]
        public void StationCalibrationWritesTheCompensationFileInTheShapeItsReaderReads()
        {
            string dir = Station.CopyOfWorkingDirectory();
            Assert.Equal(CalTestStatusEnum.Pass, Station.Run("--flag", "WorkingDirectory=" + dir, "9004")[9004].Status);
            string file = Path.Combine(dir, "csv", "FinalCompensationOfPxaAndCable.csv");
            // The file opens with its header row and then a row of empty fields; both must stay
            // for CSVDrivingData to read keys 0 to 2 below.
            Assert.Equal(new[] { "Variables,Freq(MHz),Error 1,Error 2,Error 3", ",,,," }, File.ReadAllLines(file).Take(2));
            var data = new CSVDrivingData(file);
            Assert.Equal(new object[] { "0", "1", "2" }, data.GetKeyDataList().ToArray());
            double freq, e1, e2, e3;
            data.GetData("2", "Freq(MHz)", out freq);
            data.GetData("0", "Error 1", out e1);
            data.GetData("0", "Error 2", out e2);
            data.GetData("0", "Error 3", out e3);
            Assert.Equal(6000, freq);
            // 100 MHz: -(14.31 - 14.62), -(-15.62 - -15.41), -((-65.13 - -65.71) + (-15.62 - -15.41)).
            Assert.Equal(0.31, e1, 9);
            Assert.Equal(0.21, e2, 9);
            Assert.Equal(-0.37, e3, 9);
        }

        [Fact]
        public void PhaseNoiseCheckJudgesEachOffsetAndTakesOneTracePerFrequency()
        {
            BenchDevice sa = BenchDevice.Named("SA");
            // Counting before the run means only this run's ":READ:LPLOT?" writes are compared
            // below.
            int traces = sa.Written.Count(w => w == ":READ:LPLOT?");
            OperationResult op = Station.Run("9005")[9005];
            Assert.Equal(CalTestStatusEnum.Pass, op.Status);
            Assert.Equal(new[] { "MXG;1000;10;-0.210;-121.300;-121.300", "MXG;1000;100;-0.210;-124.800;-124.800", "MXG;3000;10;-0.350;-112.100;-112.100" },
                op.Conditions.Select(c => c.Condition));
            // There are three conditions but only two carriers (1000 and 3000 MHz), so the two
            // 1000 MHz offsets share one trace.
            Assert.Equal(2, sa.Written.Count(w => w == ":READ:LPLOT?") - traces);
        }

        [Fact]
        public void PhaseNoiseAboveItsUpperLimitFailsTheOperation()
        {
            // Only the marker reading for the 3000 MHz carrier is overridden, so only the third
            // condition can fail.
            OperationResult op = RunWithBench("SA.:CALCulate:LPLOT:MARKer1:Y? @ :SENSe:FREQuency:CARRier=3000 MHz & :CALCulate:LPLOT:MARKer1:X=10000",
                "-95.5", "9005")[9005];
            Assert.Equal(CalTestStatusEnum.Fail, op.Status);
            Assert.Equal(new[] { CalTestStatusEnum.Pass, CalTestStatusEnum.Pass, CalTestStatusEnum.Fail },
                op.Conditions.Select(c => CalTestStatus.Meaning(c.Status)).ToArray());
        }

        [Fact]
        public void MoveTestLogFilesFilesTheLogsUnderTheSerialNumberInTheBoardFlash()
        {
            string dir = LogMoveDirectory();
            RunResult run = Station.Run("--flag", "WorkingDirectory=" + dir, "9001", "117", "9006");
            // The operation reports no outcome of its own when it has moved the logs: it judged nothing that failed.
            Assert.Equal(CalTestStatusEnum.Pass, run[9006].Status);
            // The serial is the fourth comma-separated field of the flash value that board 0
            // holds.
            string serial = Bench.Get("DNCFLASH.0x7C0000").Split(',')[3];
            // Each moved log keeps its original name before the first underscore; what follows the
            // underscore is added by the move.
            Assert.Equal(new[] { "M9430xPretestModule0117", "M9430xPretestModule9001" },
                Names(Path.Combine(dir, "Logs", serial)).Select(n => n.Split('_')[0]));
            Assert.Equal(new[] { "M9430xPretestModule0117Log.txt", "M9430xPretestModule9001Log.txt" }, Names(Path.Combine(dir, "Logs", "LogBackup")));
            // Only 9006's own log, written after the move, is left in the working directory.
            Assert.Equal(new[] { "M9430xPretestModule9006Log.txt" }, Names(dir, "*Log.txt"));
        }

        [Fact]
        public void MoveTestLogFilesFailsAndMovesNothingWithoutASerialNumberBoard()
        {
            string dir = LogMoveDirectory("9");
            RunResult run = Station.Run("--flag", "WorkingDirectory=" + dir, "9001", "9006");
            Assert.Equal(CalTestStatusEnum.Fail, run[9006].Status);
            Assert.Contains("Can not read SN from the board", File.ReadAllText(run[9006].LogFile));
            Assert.Contains("M9430xPretestModule9001Log.txt", Names(dir));
            // The Logs folder is never created, which shows the operation stopped before moving or
            // backing up any file.
            Assert.False(Directory.Exists(Path.Combine(dir, "Logs")));
        }

        [Fact]
        public void MoveRfioLogFilesFilesTheTestLogsUnderTheSerialNumberTheOperatorTypes()
        {
            string dir = LogMoveDirectory();
            // The operator log ends in "Log.txt" but is not a test log, and it must be left where
            // it is.
            File.WriteAllText(Path.Combine(dir, "OperatorLog.txt"), "");
            RunResult run = Station.Run("--flag", "WorkingDirectory=" + dir, "--answer", "RF0042", "9001", "9007");
            Assert.Equal(CalTestStatusEnum.Pass, run[9007].Status);
            Assert.StartsWith("M9430xPretestModule9001_", Names(Path.Combine(dir, "Logs", "RF0042")).Single());
            Assert.Equal(new[] { "M9430xPretestModule9007Log.txt", "OperatorLog.txt" }, Names(dir, "*Log.txt"));
        }

        [Fact]
        public void MoveRfioLogFilesFailsWhenNoTestLogIsLeft()
        {
            string dir = LogMoveDirectory();
            // No test runs before 9007 here, so no test log is in the directory and the operation
            // fails.
            OperationResult op = Station.Run("--flag", "WorkingDirectory=" + dir, "--answer", "RF0042", "9007")[9007];
            Assert.Equal(CalTestStatusEnum.Fail, op.Status);
            Assert.Contains("There is no test Log file in the directory", File.ReadAllText(op.LogFile));
        }
    }
}
