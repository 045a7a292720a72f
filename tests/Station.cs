// Runs operations the way the example does: the example's Main is executed once (so it is the
// entry assembly, as when started from the command line), then each run calls its Run method.
// After each run the bench is put back as shipped (values set by a test's Bench.Set, what the
// devices kept), so a test may set bench values just before its run.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Agilent.CalTest.ModuleCommon;
using Host;
using StandIn;
using Xunit;

namespace Tests
{
    public static class Station
    {
        static bool sStarted;

        public static string Folder { get { return AppDomain.CurrentDomain.BaseDirectory; } }
        public static string LimitsFile { get { return Path.Combine(Folder, "M9430xPretestLimits.xml"); } }

        public static RunResult Run(params string[] args)
        {
            if (!sStarted)
            {
                AppDomain.CurrentDomain.ExecuteAssembly(Path.Combine(Folder, "Host.exe"), new string[0]);
                sStarted = true;
            }
            try
            {
                return Program.Run(args, new StringWriter());
            }
            finally
            {
                Bench.Reset();
            }
        }

        /// <summary>Runs one operation and checks that it passes with the given number of conditions, each passing.</summary>
        public static OperationResult RunPassing(int operation, int conditions)
        {
            OperationResult op = Run(operation.ToString())[operation];
            Assert.Equal(CalTestStatusEnum.Pass, op.Status);
            Assert.Equal(conditions, op.Conditions.Count);
            Assert.All(op.Conditions, c => Assert.Equal(CalTestStatusEnum.Pass, c.Status));
            return op;
        }

        /// <summary>Runs one operation with the given flags, checks that it passes and returns what the network analyzer was sent meanwhile.</summary>
        public static List<string> AnalyzerWritesOfPassingRun(int operation, params string[] flags)
        {
            BenchDevice na = BenchDevice.Named("NA");
            int before = na.Written.Count;
            Assert.Equal(CalTestStatusEnum.Pass, Run(flags.Concat(new[] { operation.ToString() }).ToArray())[operation].Status);
            return na.Written.Skip(before).ToList();
        }

        /// <summary>Runs with the limits file replaced by the given text, then puts it back.</summary>
        public static RunResult RunWithLimits(string limitsXml, params string[] args)
        {
            string saved = File.ReadAllText(LimitsFile);
            try
            {
                File.WriteAllText(LimitsFile, limitsXml);
                return Run(args);
            }
            finally
            {
                File.WriteAllText(LimitsFile, saved);
            }
        }

        /// <summary>A working directory holding a copy of the shipped csv folder.</summary>
        public static string CopyOfWorkingDirectory()
        {
            string dir = Path.Combine(Path.GetTempPath(), "station-" + Guid.NewGuid().ToString("N"));
            foreach (string f in Directory.GetFiles(Path.Combine(Folder, "csv"), "*", SearchOption.AllDirectories))
            {
                string to = Path.Combine(dir, "csv", f.Substring(Path.Combine(Folder, "csv").Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Copy(f, to);
            }
            return dir;
        }
    }
}
