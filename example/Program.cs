// The executive's part, in short: load the module, hand it the flags and the working directory,
// register the stand-in devices under the names the operations ask for, then run StartSequence,
// Perform for each operation number given and EndSequence, printing each operation's outcome.
// An operator (Operator.cs) answers the dialogs the operations show.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Agilent.CalTest.Common.Services;
using Agilent.CalTest.ModuleCommon;
using Agilent.CalTest.Modules.M9430xPretest;
using Agilent.TMDeveloper.ComponentModel;
using Agilent.TMDeveloper.ComponentModel.Services.Runtime;
using StandIn;

namespace Host
{
    /// <summary>
    /// One operation's outcome as Run fills it in: its number, name, group, status, the error when
    /// the status is Error, and only the conditions recorded while that operation ran.
    /// </summary>
    public class OperationResult
    {
        public int Number;
        public string Name;
        public string Group;
        public CalTestStatusEnum Status;
        /// <summary>
        /// Set only when Perform returns Error, taken from the module's LastError; otherwise it
        /// stays null.
        /// </summary>
        public Exception Error;
        public List<ConditionStatus> Conditions = new List<ConditionStatus>();
        /// <summary>
        /// Built from the working directory, the module's class name and the number padded to four
        /// digits, so number 12 gives "...0012Log.txt"; Run does not check that the file exists.
        /// </summary>
        public string LogFile;
    }

    public class RunResult
    {
        public M9430xPretestModule Module;
        public string WorkingDirectory;
        public List<OperationResult> Operations = new List<OperationResult>();
        public ResultsManager Results;
        public StatusService Status;
        /// <summary>
        /// Finds an operation by its number; First throws InvalidOperationException for a number
        /// that was not run, and returns the first run when a number was given twice.
        /// </summary>
        public OperationResult this[int number] { get { return Operations.First(o => o.Number == number); } }
    }

    public static class Program
    {
        /// <summary>The station's devices, by the names the operations ask for.</summary>
        public static readonly string[] Devices =
        {
            "DUT", "SA", "SG", "SG2", "NA", "PS", "PM", "LF", "ATT", "Scope", "34980A", "PSA", "MSG", "MSG2", "PSG", "EPM", "PXA",
        };

        /// <summary>
        /// Windows Forms expects its UI thread to be a single-threaded apartment; the operations'
        /// dialogs and the operator's timer run on this thread.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            try
            {
                RunResult run = Run(args, Console.Out);
                // Exit code 0 only when every operation passed, which includes the case where no
                // operation numbers were given, since All is true on an empty list; otherwise 1.
                return run.Operations.All(o => o.Status == CalTestStatusEnum.Pass) ? 0 : 1;
            }
            catch (Exception ex)
            {
                // Any exception from Run, such as a bad argument, a non-numeric operation or a
                // setup failure, prints only its message and gives exit code 2.
                Console.Error.WriteLine(ex.Message);
                return 2;
            }
        }

        /// <summary>
        /// Runs a sequence. Arguments: [--flag NAME=VALUE]... [--answer TEXT]... OPERATION...
        /// The flag WorkingDirectory sets the working directory (default: the executable's folder);
        /// each --answer is what the operator types into the next input box shown.
        /// </summary>
        public static RunResult Run(IEnumerable<string> args, TextWriter output)
        {
            var flags = new List<KeyValuePair<string, string>>();
            var answers = new List<string>();
            var operations = new List<int>();
            string workingDirectory = AppDomain.CurrentDomain.BaseDirectory;
            var list = args.ToList();
            // One pass over the arguments: "--flag" and "--answer" take the next argument, and
            // anything else must parse as an operation number or int.Parse throws. For example,
            // "--flag A=1 --answer x 3 5" gives the flag A=1, the answer x and the operations 3
            // and 5.
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i] == "--flag" || list[i] == "--answer")
                {
                    if (i + 1 >= list.Count) throw new ArgumentException(list[i] + " needs a value");
                    string value = list[++i];
                    // i was just advanced, so list[i - 1] is the option itself.
                    if (list[i - 1] == "--answer") { answers.Add(value); continue; }
                    int eq = value.IndexOf('=');
                    // eq is -1 when there is no '=' and 0 for an empty name such as "=x"; both are
                    // rejected, while an empty value after '=' is allowed.
                    if (eq <= 0) throw new ArgumentException("A flag is NAME=VALUE: " + value);
                    string name = value.Substring(0, eq), v = value.Substring(eq + 1);
                    // WorkingDirectory is never passed to SetFlag; a relative path resolves
                    // against the current directory, and a later occurrence overrides an earlier
                    // one.
                    if (name == "WorkingDirectory") workingDirectory = Path.GetFullPath(v);
                    else flags.Add(new KeyValuePair<string, string>(name, v));
                }
                else operations.Add(int.Parse(list[i]));
            }

            var run = new RunResult { WorkingDirectory = workingDirectory };
            var module = new M9430xPretestModule();
            run.Module = module;
            module.Add(new ConfigurationService(workingDirectory));
            foreach (var f in flags) module.SetFlag(f.Key, f.Value);
            var equipment = new EquipmentService();
            // Every name in Devices is registered, whether or not an operation asks for it.
            foreach (string name in Devices) equipment.AddDevice(name, BenchDevice.Named(name));
            module.Add(equipment);

            // The operator is created before StartSequence, so it answers dialogs from
            // StartSequence, the operations and EndSequence; its timer stops when this block ends.
            using (var op = new Operator(answers))
            {
                module.StartSequence();
                // These services are fetched after StartSequence; Status's condition list is read
                // around each Perform below.
                run.Status = (StatusService)module.GetService(typeof(IStatusService));
                run.Results = (ResultsManager)module.GetService(typeof(ResultsManager));
                foreach (int number in operations)
                {
                    var r = new OperationResult
                    {
                        Number = number,
                        Group = module.GetOperationGroupName(number),
                        LogFile = Path.Combine(workingDirectory, string.Format("{0}{1:d4}Log.txt", module.GetType().Name, number)),
                    };
                    Type t;
                    // The name comes from the CalTestAlgorithmAttribute on the operation's type; a
                    // number missing from module.Operations gets "?" but is still passed to
                    // Perform.
                    r.Name = module.Operations.TryGetValue(number, out t)
                        ? ((CalTestAlgorithmAttribute)Attribute.GetCustomAttribute(t, typeof(CalTestAlgorithmAttribute))).Name : "?";
                    // Conditions accumulate over the whole sequence, so counting them before
                    // Perform lets Skip(before) keep only this operation's.
                    int before = run.Status.Conditions.Count;
                    r.Status = module.Perform(number, new object[0]);
                    if (r.Status == CalTestStatusEnum.Error) r.Error = module.LastError;
                    r.Conditions = run.Status.Conditions.Skip(before).ToList();
                    run.Operations.Add(r);
                    // Prints, for example, "3 Name [Group]: Fail (4 conditions, 1 failed) -
                    // message"; a condition counts as failed when its status means anything other
                    // than Pass.
                    output.WriteLine("{0} {1} [{2}]: {3} ({4} conditions, {5} failed){6}", r.Number, r.Name, r.Group, r.Status,
                        r.Conditions.Count, r.Conditions.Count(c => CalTestStatus.Meaning(c.Status) != CalTestStatusEnum.Pass),
                        r.Error == null ? "" : " - " + r.Error.Message);
                }
                module.EndSequence();
            }
            module.Dispose();
            return run;
        }
    }
}
