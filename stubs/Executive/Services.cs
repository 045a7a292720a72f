// Stand-in for the test executive's services that a loaded module reaches through GetService:
// configuration (flags and working directory), condition status, equipment (devices by name),
// submodules (drivers over the equipment), DUT info, datapoints, sequence and pause services.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.CalTest.Common.BaseTypes;
using Agilent.TMDeveloper.ComponentModel;
using Agilent.CalTest.ModuleCommon;

namespace Agilent.CalTest.Common.Services
{
    /// <summary>Direct I/O to a device: a command written, a reply read.</summary>
    public interface IDirectIO
    {
        void WriteDevice(string command);
        void ReadDevice(ref string reply);
    }

    /// <summary>The station's devices, by the names the operations ask for.</summary>
    public interface IEquipmentService
    {
        object GetDevice(string name, Type type);
    }

    [DesignerCategory("Code")]
    public class CalTestService : Component
    {
        public CalTestService() { }
    }

    [DesignerCategory("Code")]
    public class EquipmentService : CalTestService, IEquipmentService
    {
        readonly Dictionary<string, object> mDevices = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public void AddDevice(string name, object device) { mDevices[name] = device; }

        /// <summary>The device registered under the name, when it is of the asked type; else null.</summary>
        public object GetDevice(string name, Type type)
        {
            object d;
            if (name != null && mDevices.TryGetValue(name, out d) && (type == null || type.IsInstanceOfType(d))) return d;
            return null;
        }
    }

    /// <summary>Serves drivers for the module's submodules, built over the station's devices.</summary>
    [DesignerCategory("Code")]
    public class SubModuleService : Component
    {
        protected Dictionary<string, object> mDriverDictionary = new Dictionary<string, object>();
        protected IEquipmentService mEquipmentService;

        public SubModuleService(IEquipmentService eqService)
        {
            mEquipmentService = eqService;
        }

        public IConfigurationService ConfigurationService
        {
            get { return (IConfigurationService)GetService(typeof(IConfigurationService)); }
        }

        /// <summary>The driver already made for this name, or null.</summary>
        public object GetSubmodule(object requestor, string moduleName, bool throwException)
        {
            object driver;
            if (mDriverDictionary.TryGetValue(moduleName, out driver)) return driver;
            if (throwException) throw new Exception("No submodule named " + moduleName);
            return null;
        }

        /// <summary>The named submodule as the asked type; a missing one throws.</summary>
        public object GetSubmodule(object requestor, string moduleName, Type type)
        {
            return GetSubmodule(requestor, moduleName, type, true);
        }

        public virtual object GetSubmodule(object requestor, string moduleName, Type type, bool throwException)
        {
            object driver = GetSubmodule(requestor, moduleName, false);
            if (driver == null && mEquipmentService != null) driver = mEquipmentService.GetDevice(moduleName, type);
            if (driver != null && type != null && !type.IsInstanceOfType(driver)) driver = null;
            if (driver == null && throwException)
                throw new Exception(string.Format("No submodule {0} of type {1}", moduleName, type == null ? "" : type.Name));
            return driver;
        }
    }

    /// <summary>Stops or repeats a measurement at a checked condition; this station never pauses.</summary>
    [DesignerCategory("Code")]
    public class PauseService : CalTestService
    {
        public void Check(TmrMeasurementModule measurement) { }
    }

    /// <summary>Where in the results tree the run is.</summary>
    [DesignerCategory("Code")]
    public class RunInfoService : CalTestService
    {
        public string RootFieldPath { get { return ""; } }
        public string CurrentFieldPath { get; set; } = "";
    }
}

namespace Agilent.CalTest.ModuleCommon
{
    using Agilent.CalTest.Common.Services;

    public interface IConfigurationService
    {
        string GetFlag(string name);
        string WorkingDirectory { get; }
    }

    /// <summary>The flags given to the module and its working directory.</summary>
    [DesignerCategory("Code")]
    public class ConfigurationService : CalTestService, IConfigurationService
    {
        readonly Dictionary<string, string> mFlags = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public ConfigurationService(string workingDirectory)
        {
            WorkingDirectory = workingDirectory;
        }

        public string WorkingDirectory { get; private set; }

        /// <summary>The flag's value, or null when it was not given.</summary>
        public string GetFlag(string name)
        {
            string v;
            return mFlags.TryGetValue(name, out v) ? v : null;
        }

        public void SetFlag(string name, string value) { mFlags[name] = value; }
    }

    /// <summary>Limits of an operation's conditions.</summary>
    [DesignerCategory("Code")]
    public class DatapointService : CalTestService, IDatapointService
    {
        public virtual void GetLimits(object operation, Dictionary<string, object> conditions, out double lowerLimit, out double upperLimit)
        {
            lowerLimit = double.NaN;
            upperLimit = double.NaN;
        }
    }
}

namespace Agilent.TMDeveloper.ComponentModel
{
    using Agilent.CalTest.Common.Services;
    using Agilent.CalTest.ModuleCommon;

    public interface IDatapointService
    {
        void GetLimits(object operation, Dictionary<string, object> conditions, out double lowerLimit, out double upperLimit);
    }

    public interface IStatusService
    {
        void UpdateConditionStatus(object measurement, string condition, double datum, double upperLimit, double lowerLimit, CalTestStatusEnum status);
    }

    /// <summary>One judged condition, as the status service keeps it.</summary>
    public class ConditionStatus
    {
        public int OperationNumber;
        public string Condition;
        public double Datum, UpperLimit, LowerLimit;
        public CalTestStatusEnum Status;
        public override string ToString()
        {
            return string.Format("{0}: {1} [{2}, {3}] {4}", Condition, Datum, LowerLimit, UpperLimit, Status);
        }
    }

    /// <summary>Prints each condition's status to the operation's log and keeps it.</summary>
    [DesignerCategory("Code")]
    public class StatusService : CalTestService, IStatusService
    {
        public List<ConditionStatus> Conditions { get; } = new List<ConditionStatus>();

        public void UpdateConditionStatus(object measurement, string condition, double datum, double upperLimit, double lowerLimit, CalTestStatusEnum status)
        {
            var m = measurement as TmrMeasurementModule;
            var c = new ConditionStatus
            {
                OperationNumber = m == null ? 0 : m.OperationNumber,
                Condition = condition, Datum = datum, UpperLimit = upperLimit, LowerLimit = lowerLimit, Status = status
            };
            Conditions.Add(c);
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, "Condition " + c);
        }
    }
}

namespace Agilent.TMDeveloper.ComponentModel.Services
{
    public interface ISequenceService
    {
        void PopupDialogBox(string message, string button1, string button2, string button3, string button4, string button5);
    }

    /// <summary>Shows the operator a message and waits for the answer.</summary>
    [DesignerCategory("Code")]
    public class SequenceService : Agilent.CalTest.Common.Services.CalTestService, ISequenceService
    {
        public void PopupDialogBox(string message, string button1, string button2, string button3, string button4, string button5)
        {
            MessageBox.Show(message, button1);
        }
    }
}

namespace Agilent.CalTest.Common.Services
{
    /// <summary>The unit under test's identity, as its *IDN? reply gives it.</summary>
    public interface IDUTInfoService
    {
        string ModelNumber { get; }
        string SerialNumber { get; }
        string FWRevision { get; }
    }
}
