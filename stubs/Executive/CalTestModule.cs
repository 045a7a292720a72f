// Stand-in for the test executive's module base: the executive loads a module, gives it its
// flags (checked against ExpectedFlagsAndValues) and working directory, and calls StartSequence,
// Perform(operation number) for each chosen operation, and EndSequence. Perform finds the
// operation class by its [CalTestAlgorithm] number, creates it in the module's container, fills
// its [Resource] fields and runs UserAssemble, UserSetup, UserRun and UserCleanup between
// WriteLogfileHeader and WriteLogfileFooter, logging to <ModuleClass><NNNN>Log.txt.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.CalTest.Common.BaseTypes;
using Agilent.CalTest.Common.Services;
using Agilent.TMDeveloper.ComponentModel;
using Agilent.TMDeveloper.ComponentModel.Services;
using Agilent.TMDeveloper.ComponentModel.Services.Runtime;
using Agilent.TMFramework.ComponentModel;

namespace Agilent.CalTest.ModuleCommon
{
    /// <summary>
    /// Services are created on first request and then reused: GetService returns the first listed
    /// component of the requested type, results and submodule requests go through properties that
    /// find or create a single instance, and any other type gets a new default from
    /// GetDefaultService, if one exists, which is then added. Components sited in the module's
    /// container get the same services, because the container answers IContainer itself and passes
    /// every other request to the module. Perform maps the run's outcome through ToStatus. An
    /// outcome with no verdict falls back to the conditions the status service gained during the
    /// run, and an exception gives Error and sets LastError.
    /// </summary>
    public enum OperationTypeEnum
    {
        Unknown, Normal, Adjustment, Adjust, AcceptanceTest, Auto, Both, Cal, Calibration, Characterization, Code,
        Diagnostic, Execute, FCT, Functional, Individual, Integer, IQ, M9430xPretest, Manual, Manufacturing, Measurement,
        NonMeasurement, NonVerification, NotSet, Performance, Pretest, PreTest, Production, Synchronous, Test, Undefined,
        UserDefined, Verification,
    }

    public enum OperationRecoverTypeEnum
    {
        None, Abort, AbortAllRecover, AdjustRepair, AlwaysReset, Both, CalculateLimits, Calibration, Continue, ContinueOnFail,
        CustomRecover, DetectAndReturnToBeginning, MultipleSteps, Normal, NormalRun, NoSpecialRecoverOp,
        OperationSequenceAsAWhole, PhysicalReset, Recover, Recoverable, RecoverableNextOperation, Repeat, RepeatPreviousStep,
        Restart, RestartAdjustment, RestartOperation, Resume, Retest, Retry, RetryOperation, RunPrompt, Stop,
    }

    /// <summary>An operation's or a condition's status (several names mean one thing; see CalTestStatus).</summary>
    public enum CalTestStatusEnum
    {
        Undefined, Pass, Fail, Warning, Error, Aborted,
        PASS, Passed, PASSED, good, Success, NoError, CalTestStatus_Pass, FAIL, Failed, FAILED, bad, CalTestStatus_Fail,
    }

    public static class CalTestStatus
    {
        /// <summary>The status that each name means: Pass, Fail or itself.</summary>
        public static CalTestStatusEnum Meaning(CalTestStatusEnum status)
        {
            switch (status)
            {
                case CalTestStatusEnum.PASS: case CalTestStatusEnum.Passed: case CalTestStatusEnum.PASSED: case CalTestStatusEnum.good:
                case CalTestStatusEnum.Success: case CalTestStatusEnum.NoError: case CalTestStatusEnum.CalTestStatus_Pass:
                    return CalTestStatusEnum.Pass;
                case CalTestStatusEnum.FAIL: case CalTestStatusEnum.Failed: case CalTestStatusEnum.FAILED: case CalTestStatusEnum.bad:
                case CalTestStatusEnum.CalTestStatus_Fail:
                    return CalTestStatusEnum.Fail;
                default:
                    return status;
            }
        }
    }

    /// <summary>Marks an operation class with its number and name.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class CalTestAlgorithmAttribute : Attribute
    {
        public CalTestAlgorithmAttribute(int operationNumber, string name)
            : this(operationNumber, name, OperationTypeEnum.Unknown, OperationRecoverTypeEnum.None) { }
        public CalTestAlgorithmAttribute(int operationNumber, string name, OperationTypeEnum type)
            : this(operationNumber, name, type, OperationRecoverTypeEnum.None) { }
        public CalTestAlgorithmAttribute(int operationNumber, string name, OperationTypeEnum type, OperationRecoverTypeEnum recover)
        {
            OperationNumber = operationNumber; Name = name; OperationType = type; RecoverType = recover;
        }
        public int OperationNumber { get; private set; }
        public string Name { get; private set; }
        public OperationTypeEnum OperationType { get; private set; }
        public OperationRecoverTypeEnum RecoverType { get; private set; }
    }

    [DesignerCategory("Code")]
    public class CalTestModule : Component
    {
        public new virtual object GetService(Type serviceType) { return null; }
    }

    [DesignerCategory("Code")]
    public class TmrCalTestModule : CalTestModule
    {
        /// <summary>The module's container: what is in it finds its services through the module.</summary>
        class ModuleContainer : Container
        {
            readonly TmrCalTestModule mModule;
            public ModuleContainer(TmrCalTestModule module) { mModule = module; }
            protected override object GetService(Type service)
            {
                if (service == typeof(IContainer)) return this;
                return mModule.GetService(service);
            }
        }

        readonly ModuleContainer mContainer;
        readonly List<IComponent> mComponents = new List<IComponent>();
        Dictionary<string, Control> mPanels;

        public TmrCalTestModule() { mContainer = new ModuleContainer(this); }

        public IContainer ModuleComponents { get { return mContainer; } }
        public List<IComponent> ComponentList { get { return mComponents; } }

        /// <summary>Adds a service or component to the module's container.</summary>
        public void Add(IComponent component)
        {
            if (component == null || mComponents.Contains(component)) return;
            mComponents.Add(component);
            if (component.Site == null) mContainer.Add(component);
        }

        public IConfigurationService ConfigurationService { get { return (IConfigurationService)GetService(typeof(IConfigurationService)); } }
        public RunInfoService RunInfoService { get { return (RunInfoService)GetService(typeof(RunInfoService)); } }

        public virtual Dictionary<string, List<string>> ExpectedFlagsAndValues { get { return new Dictionary<string, List<string>>(); } }

        public virtual Dictionary<string, Control> Panels
        {
            get { return mPanels ?? (mPanels = new Dictionary<string, Control>()); }
        }

        protected virtual List<TmrResultsAdapter> ResultsAdapters { get { return new List<TmrResultsAdapter>(); } }

        protected virtual IResultsService ResultsService
        {
            get
            {
                var rm = (ResultsManager)mComponents.FirstOrDefault(c => c is ResultsManager);
                if (rm == null)
                {
                    rm = new ResultsManager();
                    rm.Adapters.AddRange(ResultsAdapters);
                    Add(rm);
                }
                return rm;
            }
        }

        protected virtual SubModuleService SubModuleService
        {
            get
            {
                var s = (SubModuleService)mComponents.FirstOrDefault(c => c is SubModuleService);
                if (s == null) Add(s = new SubModuleService((IEquipmentService)GetService(typeof(IEquipmentService))));
                return s;
            }
        }

        /// <summary>
        /// The executive's flag check: a flag that ExpectedFlagsAndValues lists takes only the
        /// values listed there.
        /// </summary>
        public void SetFlag(string name, string value)
        {
            List<string> allowed;
            if (ExpectedFlagsAndValues.TryGetValue(name, out allowed) && !allowed.Contains(value))
                throw new ArgumentException(string.Format("Flag '{0}' does not take the value '{1}'; expected one of: {2}",
                    name, value, string.Join(", ", allowed)));
            var config = GetService(typeof(IConfigurationService)) as ConfigurationService;
            if (config == null) throw new InvalidOperationException("The module has no configuration service");
            config.SetFlag(name, value);
        }

        public override object GetService(Type serviceType)
        {
            if (serviceType == typeof(IResultsService) || serviceType == typeof(ResultsManager)) return ResultsService;
            if (typeof(SubModuleService).IsAssignableFrom(serviceType))
            {
                SubModuleService s = SubModuleService;
                Add(s);
                return s;
            }
            foreach (IComponent c in mComponents)
                if (serviceType.IsInstanceOfType(c)) return c;
            IComponent d = GetDefaultService(serviceType, null);
            if (d != null) Add(d);
            return d;
        }

        /// <summary>The executive's own service for a type, or null.</summary>
        protected virtual IComponent GetDefaultService(Type serviceType, IComponent service)
        {
            if (serviceType == typeof(IConfigurationService) || serviceType == typeof(ConfigurationService))
                return new ConfigurationService(Environment.CurrentDirectory);
            if (serviceType == typeof(IStatusService) || serviceType == typeof(StatusService)) return new StatusService();
            if (serviceType == typeof(IEquipmentService) || serviceType == typeof(EquipmentService)) return new EquipmentService();
            if (serviceType == typeof(ISequenceService) || serviceType == typeof(SequenceService)) return new SequenceService();
            if (serviceType == typeof(PauseService)) return new PauseService();
            if (serviceType == typeof(RunInfoService)) return new RunInfoService();
            return service;
        }

        /// <summary>Makes sure the container holds the services a measurement needs.</summary>
        protected virtual void AddTmrServicesToContainer()
        {
            foreach (Type t in new[] { typeof(IConfigurationService), typeof(IStatusService), typeof(IEquipmentService),
                typeof(ISequenceService), typeof(PauseService), typeof(RunInfoService), typeof(IResultsService), typeof(SubModuleService) })
                GetService(t);
        }

        /// <summary>True drops an operation from those the module offers.</summary>
        protected virtual bool FilterOperations(CalTestAlgorithmAttribute info, Type t) { return false; }

        /// <summary>The operations the module offers, by number.</summary>
        public SortedDictionary<int, Type> Operations
        {
            get
            {
                var ops = new SortedDictionary<int, Type>();
                foreach (Type t in GetType().Assembly.GetTypes())
                {
                    if (t.IsAbstract || !typeof(TmrMeasurementModule).IsAssignableFrom(t)) continue;
                    var info = (CalTestAlgorithmAttribute)Attribute.GetCustomAttribute(t, typeof(CalTestAlgorithmAttribute), false);
                    if (info == null || FilterOperations(info, t)) continue;
                    if (ops.ContainsKey(info.OperationNumber))
                        throw new InvalidOperationException(string.Format("Operation {0} is defined by both {1} and {2}", info.OperationNumber, ops[info.OperationNumber].Name, t.Name));
                    ops.Add(info.OperationNumber, t);
                }
                return ops;
            }
        }

        public virtual string GetOperationGroupName(int operationID) { return ""; }

        public virtual void StartSequence() { AddTmrServicesToContainer(); }
        public virtual void EndSequence() { }

        /// <summary>Runs one operation by its number and gives its status.</summary>
        public virtual CalTestStatusEnum Perform(int operationID, object[] vars)
        {
            Type t;
            if (!Operations.TryGetValue(operationID, out t))
                throw new ArgumentException("The module has no operation " + operationID);
            // An operation without a container constructor is created bare and then added to the container.
            var measurement = t.GetConstructor(new[] { typeof(IContainer) }) != null
                ? (TmrMeasurementModule)Activator.CreateInstance(t, new object[] { mContainer })
                : (TmrMeasurementModule)Activator.CreateInstance(t);
            if (measurement.Site == null) mContainer.Add(measurement);
            string logFile = Path.Combine(ConfigurationService.WorkingDirectory, string.Format("{0}{1:d4}Log.txt", GetType().Name, operationID));
            CalTestStatusEnum status;
            LoggingUtils.BeginLog(logFile);
            try
            {
                WriteLogfileHeader(measurement);
                var judged = GetService(typeof(IStatusService)) as StatusService;
                int before = judged == null ? 0 : judged.Conditions.Count;
                try
                {
                    measurement.FillResources();
                    PrimaryOutcome outcome = measurement.RunSteps(vars ?? new object[0]);
                    // An outcome that gives no verdict (Undefined, None, ...) leaves the verdict to the
                    // conditions the operation judged: Fail when one failed, else Pass.
                    status = ToStatus(outcome);
                    if (status == CalTestStatusEnum.Undefined)
                        status = judged != null && judged.Conditions.Skip(before).Any(c => CalTestStatus.Meaning(c.Status) != CalTestStatusEnum.Pass)
                            ? CalTestStatusEnum.Fail : CalTestStatusEnum.Pass;
                }
                catch (Exception ex)
                {
                    LastError = ex;
                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Always, "Operation error: " + ex);
                    status = CalTestStatusEnum.Error;
                }
                finally
                {
                    try { measurement.RunCleanup(); }
                    catch (Exception ex) { LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Always, "Cleanup error: " + ex); }
                }
                WriteLogfileFooter(measurement, status);
            }
            finally
            {
                LoggingUtils.EndLog();
                mContainer.Remove(measurement);
            }
            return status;
        }

        /// <summary>The error that ended the last operation that ended in one.</summary>
        public Exception LastError { get; private set; }

        /// <summary>The operation's status for what its run reports; Undefined for an outcome that gives no verdict.</summary>
        public static CalTestStatusEnum ToStatus(PrimaryOutcome outcome)
        {
            switch (outcome)
            {
                case PrimaryOutcome.Pass: case PrimaryOutcome.Passed: case PrimaryOutcome.Continue:
                    return CalTestStatusEnum.Pass;
                case PrimaryOutcome.Fail: case PrimaryOutcome.Failed: case PrimaryOutcome.Refailed: case PrimaryOutcome.Fail_TestParameters:
                    return CalTestStatusEnum.Fail;
                case PrimaryOutcome.Marginal: case PrimaryOutcome.Warning: case PrimaryOutcome.Levelling:
                    return CalTestStatusEnum.Warning;
                case PrimaryOutcome.Error: case PrimaryOutcome.ApplicationError:
                    return CalTestStatusEnum.Error;
                case PrimaryOutcome.Abort: case PrimaryOutcome.Aborted: case PrimaryOutcome.AbortFramework: case PrimaryOutcome.Canceled:
                case PrimaryOutcome.Cancelled: case PrimaryOutcome.Terminated: case PrimaryOutcome.Skip:
                    return CalTestStatusEnum.Aborted;
                default:
                    return CalTestStatusEnum.Undefined;
            }
        }

        public virtual void WriteLogfileHeader(TmrMeasurementModule measurement) { }
        public virtual void WriteLogfileFooter(TmrMeasurementModule measurement, CalTestStatusEnum outcome) { }

        public new virtual void Dispose()
        {
            mContainer.Dispose();
            base.Dispose();
        }
    }
}
