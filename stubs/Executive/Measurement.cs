// Stand-in for the test executive's measurement base: the operation classes derive from it; the
// executive creates one in the module's container for each Perform and runs its steps.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using Agilent.CalTest.Common.CommonTypes;
using Agilent.CalTest.Common.Services;
using Agilent.CalTest.ModuleCommon;
using Agilent.TMDeveloper.ComponentModel;
using Agilent.TMDeveloper.ComponentModel.Services.Runtime;
using Agilent.TMFramework.ComponentModel;

namespace Agilent.TMFramework.ComponentModel
{
    /// <summary>What a measurement's run reports (several names mean one thing; see TmrCalTestModule.ToStatus).</summary>
    public enum PrimaryOutcome
    {
        Undefined, Pass, Fail, Marginal, Error, Abort, Skip,
        Undetermined, None, NotRun, NotTested, Other, Inconclusive, Passed, Continue, Failed, Refailed, Fail_TestParameters,
        Warning, Levelling, ApplicationError, Critical, Aborted, AbortFramework, Canceled, Cancelled, Terminated,
    }
}

namespace Agilent.TMDeveloper.ComponentModel
{
    /// <summary>The kind of resource a measurement's field names.</summary>
    public enum ResourceKind
    {
        Instrument, Dut, Submodule, SubModule = Submodule, Module = Submodule, Driver, InstrumentDriver = Driver, HardwareDriver = Driver,
        External, GPIB, GpibInstrument = GPIB, MeasurementInstrument = Instrument, MXASpecAn, Optional, PSA, PXA, SA, SG, AnalyzerNA, VnaSignal,
    }

    /// <summary>Marks a field the executive fills with the named submodule before the run.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
    public class ResourceAttribute : Attribute
    {
        public ResourceAttribute(ResourceKind kind, string SubmodName) { Kind = kind; Name = SubmodName; }
        public ResourceKind Kind { get; private set; }
        public string Name { get; private set; }
    }
}

namespace Agilent.TMFramework.ModuleFramework
{
    /// <summary>The framework's resource kinds, as numbers of ResourceKind (the files cast one to the other).</summary>
    public enum ResourceKindEnum
    {
        InstrumentDriver = Agilent.TMDeveloper.ComponentModel.ResourceKind.InstrumentDriver,
    }
}

namespace Agilent.CalTest.Common.CommonTypes
{
    /// <summary>A checked condition, handed to the pause service, which may ask to repeat or abort.</summary>
    public class ConditionResult
    {
        public ConditionResult(string conditionName, double datum, double lower, double upper, bool judged)
        {
            ConditionName = conditionName; Datum = datum; Lower = lower; Upper = upper;
        }
        public string ConditionName { get; private set; }
        public double Datum { get; private set; }
        public double Lower { get; private set; }
        public double Upper { get; private set; }
        public bool RepeatCondition { get; set; }
        public bool RepeatTest { get; set; }
        public bool AbortFlag { get; set; }
    }
}

namespace Agilent.CalTest.Common.BaseTypes
{
    [DesignerCategory("Code")]
    public class TmrMeasurementModule : Component
    {
        public TmrMeasurementModule() { }

        public TmrMeasurementModule(IContainer container)
        {
            if (container != null) container.Add(this);
        }

        CalTestAlgorithmAttribute Attribute
        {
            get { return (CalTestAlgorithmAttribute)System.Attribute.GetCustomAttribute(GetType(), typeof(CalTestAlgorithmAttribute), true); }
        }

        public virtual int OperationNumber { get { return Attribute == null ? 0 : Attribute.OperationNumber; } }
        public string OperationName { get { return Attribute == null ? GetType().Name : Attribute.Name; } }

        public new object GetService(Type serviceType) { return base.GetService(serviceType); }

        public bool AbortRequested { get; internal set; }
        public PrimaryOutcome Status { get; set; } = PrimaryOutcome.Undefined;
        public ConditionResult TestCondition { get; set; }
        public int ProgressTotalSteps { get; private set; }
        public int Progress { get; private set; }

        public void SetProgressBarTotalSteps(int count) { ProgressTotalSteps = count; Progress = 0; }
        public void IncrementProgress() { Progress++; }

        /// <summary>A failed check turns the measurement's status to Fail; a pass keeps it.</summary>
        public void UpdateStatus(bool passed)
        {
            if (!passed) Status = PrimaryOutcome.Fail;
            else if (Status == PrimaryOutcome.Undefined) Status = PrimaryOutcome.Pass;
        }

        public PauseService PauseService { get { return (PauseService)GetService(typeof(PauseService)); } }
        public IResultsService ResultsService { get { return (IResultsService)GetService(typeof(IResultsService)); } }
        public SubModuleService SubmoduleService { get { return (SubModuleService)GetService(typeof(SubModuleService)); } }

        protected virtual void UserAssemble() { }
        protected virtual void UserSetup() { }
        public virtual PrimaryOutcome UserRun(object[] passParameters) { return Status; }
        protected virtual void UserCleanup() { }

        protected virtual void ApplyCalArrays() { }
        protected virtual void PersistCalArrays() { }
        protected virtual List<double> GetCalArray(string calArrayName) { return new List<double>(); }
        protected virtual int GetCalArraySize(string calArrayName) { return 0; }
        protected virtual void SetCalArraySize(string calArrayName, int size) { }
        protected virtual void WriteCalArray(string calArrayName, List<double> array) { }

        /// <summary>Records one judged result: a test point with its condition, datum and limits.</summary>
        protected virtual void UpdateTestResult(string condition, double value, string valueUnits, double uL, double lL)
        {
            IResultsService results = ResultsService;
            results.Open(this, "TestPoint", "TestPoint");
            results.AddValue(this, "Condition", condition, new PropertyKindAttribute(PropertyKinds.Independent));
            results.AddValue(this, "Datum", value, new PropertyKindAttribute(PropertyKinds.Dependent), new UnitsAttribute(valueUnits));
            results.Open(this, "Limit");
            results.AddValue(this, "UL", uL, valueUnits);
            results.AddValue(this, "LL", lL, valueUnits);
            results.Publish(this);
            results.Publish(this);
        }

        /// <summary>Fills each [Resource] field with its submodule, as the executive does before the run.</summary>
        internal void FillResources()
        {
            for (Type t = GetType(); t != null && t != typeof(TmrMeasurementModule); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    foreach (ResourceAttribute r in f.GetCustomAttributes(typeof(ResourceAttribute), false))
                        f.SetValue(this, SubmoduleService.GetSubmodule(this, r.Name, f.FieldType, true));
                }
            }
        }

        internal PrimaryOutcome RunSteps(object[] vars)
        {
            UserAssemble();
            UserSetup();
            return UserRun(vars);
        }

        internal void RunCleanup() { UserCleanup(); }
    }
}

namespace Agilent.CalTest.ModuleCommon
{
    /// <summary>The sequence-level results owner (results that belong to no one operation).</summary>
    public class MeasurementModule
    {
        public MeasurementModule() { }
    }
}
