/*
 * Sets up a test module that lazily builds its results adapters, results manager, flag table,
 * panels, submodule service and DUT info service, and keeps PADB reporting in step with the "PADB"
 * configuration flag. Reading Panels adds or removes the "PADB Properties" panel according to that
 * flag, and ResultsAdapters and ResultsService then add or remove the PADB adapter according to
 * that panel. Perform and StartSequence both call AddTmrServicesToContainer, which creates the
 * module's own datapoint service once, guarded by mWrappedServicesCreated. StartSequence opens a
 * "Sequence" group that EndSequence publishes, and with PADB on it also publishes key and site
 * items in between. WriteLogfileHeader stores the start time that WriteLogfileFooter uses for the
 * elapsed time. DUTInfoService queries the DUT once in its constructor and then serves cached
 * identity and option values.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;
using System.Diagnostics;
using System.Resources;

using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.CalTest.Common;
using Agilent.CalTest.Common.BaseTypes;
using Agilent.CalTest.Common.Services;
using Agilent.CalTest.ModuleCommon;
using Agilent.CalTest.Modules.M9430xPretest.WrapperServices;
using Agilent.TMDeveloper.ComponentModel;
using Agilent.TMDeveloper.ComponentModel.Services.Runtime;
using Agilent.TMFramework.ComponentModel;

using Agilent.Apa.Padb;
using Agilent.Apa.Padb.Services;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.Etms.MeasurementDrivers.Interfaces;

namespace Agilent.CalTest.Modules.M9430xPretest
{
    [DesignerCategory("Code")]
    public class M9430xPretestModule : TmrCalTestModule
    {
        /// <summary>
        /// Builds the adapter list on first read and keeps the record adapter in it on every read,
        /// while the PADB adapter is in it only when Panels holds "PADB Properties". Because Panels
        /// re-applies the "PADB" flag each time it is read, this getter always reflects the current
        /// flag.
        /// </summary>
        override protected List<TmrResultsAdapter> ResultsAdapters
        {
            get
            {
                if (mResultsAdapters == null) mResultsAdapters = new List<TmrResultsAdapter>();
                // Both adapters are created once and kept in fields, so the later Contains and
                // Remove checks compare against the same instances.
                if (mRecordResultsAdapter == null) mRecordResultsAdapter = new M9430xRecordResultsAdapter((IStatusService)GetService(typeof(IStatusService)));
                if (mPadbResultsAdapter == null) mPadbResultsAdapter = new PadbResultsAdapter((IStatusService)GetService(typeof(IStatusService)));
                if (mResultsAdapters.Contains(mRecordResultsAdapter) == false) mResultsAdapters.Add(mRecordResultsAdapter);
                // For example, with the flag "On" the panel exists and the PADB adapter is added;
                // if the flag later changes to "Off", the next read removes it again.
                if (mResultsAdapters.Contains(mPadbResultsAdapter) == false && Panels.ContainsKey("PADB Properties")) mResultsAdapters.Add(mPadbResultsAdapter);
                else if (mResultsAdapters.Contains(mPadbResultsAdapter) == true && Panels.ContainsKey("PADB Properties") == false) mResultsAdapters.Remove(mPadbResultsAdapter);
                return mResultsAdapters;
            }
        }

        /// <summary>
        /// On first read this creates a ResultsManager, copies in every adapter from
        /// ResultsAdapters that it does not already hold, and adds the manager to this module.
        /// Later reads do not copy from ResultsAdapters again, so they repeat the PADB add or
        /// remove directly on the manager's own Adapters list.
        /// </summary>
        override protected IResultsService ResultsService
        {
            get
            {
                if (mResultsService == null)
                {
                    mResultsService = new ResultsManager();
                    foreach (TmrResultsAdapter adapter in this.ResultsAdapters)
                    {
                        if (((ResultsManager)mResultsService).Adapters.IndexOf(adapter) < 0)
                            ((ResultsManager)mResultsService).Adapters.Add(adapter);
                    }
                    // The manager is added as a component of this module, in the same way
                    // GetService adds a new DUTInfoService.
                    this.Add(((ResultsManager)mResultsService));
                }
                else
                {
                    // Only the PADB adapter is re-synced with the current panel state here; the
                    // record adapter added on the first read stays in place.
                    if (((ResultsManager)mResultsService).Adapters.IndexOf(mPadbResultsAdapter) < 0 && Panels.ContainsKey("PADB Properties"))
                        ((ResultsManager)mResultsService).Adapters.Add(mPadbResultsAdapter);
                    else if (((ResultsManager)mResultsService).Adapters.IndexOf(mPadbResultsAdapter) >= 0 && Panels.ContainsKey("PADB Properties") == false)
                        ((ResultsManager)mResultsService).Adapters.Remove(mPadbResultsAdapter);
                }
                return mResultsService;
            }
        }



        /// <summary>
        /// Built once and cached: each flag name maps to the list of values it may take. For
        /// example, "PADB" may be "Off" or "On", and that value is what Panels checks.
        /// </summary>
        public override Dictionary<string, List<string>> ExpectedFlagsAndValues
        {
            get
            {
                if (mExpectedFlagsAndValues == null)
                {
                    mExpectedFlagsAndValues = new Dictionary<string, List<string>>();

                    mExpectedFlagsAndValues.Add("PADB", new List<string>(new string[] { "Off", "On" }));
                    mExpectedFlagsAndValues.Add("Interactive Debug", new List<string>(new string[] { "Off", "Low", "Medium", "High" }));
                    mExpectedFlagsAndValues.Add("LF Channel", new List<string>(new string[] { "A", "B" }));
                    mExpectedFlagsAndValues.Add("RFIOBoardNum", new List<string>(new string[] { "M9430-63009", "M9430-63058", "M9420-63002" }));
                    mExpectedFlagsAndValues.Add("RFIOPowerSupply", new List<string>(new string[] { "E3631", "E3648" }));
                }
                return mExpectedFlagsAndValues;
            }
        }

        /// <summary>
        /// Starts from base.Panels and creates the PADB properties control on first read only. On
        /// every read it then adds or removes the "PADB Properties" entry. The same control
        /// instance is reused, so turning the flag off and on again restores the control that was
        /// entered before.
        /// </summary>
        public override Dictionary<string, Control> Panels
        {
            get
            {
                if (mPanels == null)
                {
                    mPanels = base.Panels;
                    mPadbProperties = new PadbPropertiesControl(this);
                }

                // Only the exact value "On" shows the panel; "Off" or any other value removes it.
                if (ConfigurationService.GetFlag("PADB") == "On")
                {
                    if (!(mPanels.ContainsKey("PADB Properties"))) mPanels.Add("PADB Properties", mPadbProperties);
                }
                else
                {
                    if (mPanels.ContainsKey("PADB Properties")) mPanels.Remove("PADB Properties");
                }
                return mPanels;
            }
        }

        /// <summary>
        /// Ranges include the lower bound and exclude the upper one. For example, 831
        /// (Cannon25WriteHeader) falls in 831–899 "Cannon2.5 Specified Tests" and 830 falls in
        /// "Cannon2.0 Specified Tests". IDs below 100, from 700 to 799, from 900 to 8999, and from
        /// 9100 up all fall through to "Other Self Tests".
        /// </summary>
        public override string GetOperationGroupName(Int32 operationID)
        {
            if (operationID >= 100 && operationID < 200) return "Source Self Tests";
            else if (operationID >= 200 && operationID < 300) return "Analyzer Self Tests";
            else if (operationID >= 300 && operationID < 400) return "RFIO Self Tests";
            else if (operationID >= 400 && operationID < 500) return "WDIF Self Tests";
            else if (operationID >= 500 && operationID < 600) return "BBG Self Tests";
            else if (operationID >= 600 && operationID < 700) return "Power Supply Self Tests";
            else if (operationID >= 800 && operationID < 831) return "Cannon2.0 Specified Tests";
            else if (operationID >=831 && operationID < 900) return "Cannon2.5 Specified Tests";
            else if (operationID >= 9000 && operationID < 9100) return "Move File";
            else return "Other Self Tests";
        }

        override protected Agilent.CalTest.Common.Services.SubModuleService SubModuleService
        {
            get
            {
                if (mSubModuleService == null)
                {
                    // Created once from the equipment service and then cached; this is the
                    // WrapperServices version of the submodule service, returned through the
                    // common base type.
                    mSubModuleService = new WrapperServices.SubModuleService((IEquipmentService)GetService(typeof(IEquipmentService)));
                }
                return mSubModuleService;
            }
        }



        /// <summary>
        /// IDUTInfoService is resolved here rather than in the base: the first component in
        /// ComponentList whose type implements it is returned. If none is found, a new
        /// DUTInfoService is created and added, so later calls find and reuse it instead of
        /// querying the DUT again.
        /// </summary>
        public override object GetService(Type serviceType)
        {
            IComponent returnable = null;

            if (serviceType == typeof(IDUTInfoService))
            {
                if (ComponentList.Count > 0)
                {
                    foreach (IComponent aService in ComponentList)
                    {
                        if (serviceType.IsAssignableFrom(aService.GetType()))
                        {
                            returnable = aService;
                            break;
                        }
                    }
                }
                if (returnable == null)
                {
                    returnable = new DUTInfoService(this);
                    Add(returnable);
                }
            }
            else
            {
                // Any other service type goes to the base, and the result is cast to IComponent;
                // an object that does not implement IComponent makes this cast throw.
                returnable = (IComponent)base.GetService(serviceType);
            }

            return returnable;
        }

        protected override bool FilterOperations(CalTestAlgorithmAttribute info, Type t)
        {
            // Returns false for every operation, whatever the attribute and type hold.
            return (false);
        }

        public override CalTestStatusEnum Perform(int operationID, Object[] vars)
        {
            // Makes sure the datapoint service exists before the base runs the operation. The flag
            // means the check costs nothing after the first call.
            if (!mWrappedServicesCreated)
            {
                AddTmrServicesToContainer();
            }

            return base.Perform(operationID, vars);
        }

        #region Service Infratructure
        //---------------------------------------------------------------------------------------
        /// <summary>
        /// This method is called when the module requests access to a full implementation of the CalTest
        /// service. It allows the module to specify its own class, instead of the standard one. Also
        /// in this section of code, it is possible to preload selected services as needed.
        /// </summary>
        /// <param name="serviceType">The type of service to load.</param>
        /// <param name="service">An empty instance of the service to load.</param>
        /// <returns>A pointer to the selected service.</returns>
        protected override IComponent GetDefaultService(Type serviceType, IComponent service)
        {
            // Requests for IDatapointService or M9430xDatapointService get a
            // M9430xDatapointService built from the configuration service and the "DUT" submodule.
            // The submodule is fetched through a new WrapperServices.SubModuleService rather than
            // the cached SubModuleService property. Any incoming service instance is replaced.
            if ((typeof(IDatapointService).IsAssignableFrom(serviceType))
                || (typeof(M9430xDatapointService).IsAssignableFrom(serviceType)))
            {
                // 
                // Create pre-configured service for module
                //
                service = new M9430xDatapointService(
                    (IConfigurationService)this.GetService(typeof(IConfigurationService)),
                    (IM9430xDutDriver)new WrapperServices.SubModuleService((IEquipmentService)this.GetService(typeof(IEquipmentService))).GetSubmodule(this, "DUT", typeof(IM9430xDutDriver), true));

                return service;
            }
            else return base.GetDefaultService(serviceType, service);
        }

        /// <summary>
        /// This method called from the AddTmrServicesToContainer in the base class to ensure that the container for this
        /// module has all the services required to execute a measurement.
        /// We override this method to add the M9430X Datapoint service to the list
        /// managed by this module if it is not already there.
        /// </summary>
        override protected void AddTmrServicesToContainer()
        {
            // add base services
            base.AddTmrServicesToContainer();

            // add M9430X services if not already there

            if (!mWrappedServicesCreated)
            {
                IComponent service = null;

                // The null passed in is replaced, because the IDatapointService type takes the
                // first branch of GetDefaultService.
                service = GetDefaultService(typeof(IDatapointService), service);
                Add(service);
                // Kept so that Dispose can release it.
                mM9430xDatapointService = (M9430xDatapointService)service;
                        
                // Set only after the service is added, so the repeated calls from Perform and
                // StartSequence add one datapoint service per module.
                mWrappedServicesCreated = true;
            }
        }

        /// <summary>
        /// This method checks to see if the dependent services have been properly disposed of.
        /// </summary>
        override public void Dispose()
        {
            base.Dispose();

            // The base is disposed first; the datapoint service is disposed only if
            // AddTmrServicesToContainer created it.
            if (mM9430xDatapointService != null) mM9430xDatapointService.Dispose();
        }
        #endregion

        public override void StartSequence()
        {
            // Ensures services exist and resets the field path to the root before results are
            // written. The "Sequence" group opened on mSequenceMeasurement stays open until
            // EndSequence publishes it.
            AddTmrServicesToContainer();

            RunInfoService.CurrentFieldPath = RunInfoService.RootFieldPath;
            ResultsService.Open(mSequenceMeasurement, "Sequence", "Sequence");
            // Reading Panels here re-applies the "PADB" flag; mPadbProperties was created by that
            // getter, so it exists whenever this branch runs.
            if (Panels.ContainsKey("PADB Properties"))
            {
                // Each item is opened, filled from the PADB properties control, and published at
                // once: first the keys, then the site.
                ResultsService.Open(mSequenceMeasurement, "PADB Keys", "SequenceItem");
                ResultsService.AddValue(mSequenceMeasurement, "DEVICE_FAMILY", mPadbProperties.DeviceFamily);
                ResultsService.AddValue(mSequenceMeasurement, "DEVICE", mPadbProperties.Device);
                ResultsService.AddValue(mSequenceMeasurement, "DEVICE_SERIAL_NUMBER", mPadbProperties.DeviceSN);
                ResultsService.AddValue(mSequenceMeasurement, "DC_Firmware Revision", mPadbProperties.DeviceFW);
                ResultsService.AddValue(mSequenceMeasurement, "DC_Options", mPadbProperties.Options);
                ResultsService.AddValue(mSequenceMeasurement, "TEST_PLAN", mPadbProperties.TestPlan);
                ResultsService.AddValue(mSequenceMeasurement, "TEST_SUITE", mPadbProperties.TestSuite);
                ResultsService.AddValue(mSequenceMeasurement, "TEST_STATION_TYPE", mPadbProperties.TestStationType);
                ResultsService.AddValue(mSequenceMeasurement, "TEST_STATION_NAME", mPadbProperties.TestStationName);
                ResultsService.AddValue(mSequenceMeasurement, "TEST_STEP", mPadbProperties.TestStep);
                ResultsService.AddValue(mSequenceMeasurement, "TEST_RUN", mPadbProperties.TestRun);
                ResultsService.AddValue(mSequenceMeasurement, "NOTIFICATION_EMAIL", mPadbProperties.NotificationEmail);
                ResultsService.Publish(mSequenceMeasurement);
                ResultsService.Open(mSequenceMeasurement, "PADB Site", "SequenceItem");
                ResultsService.AddValue(mSequenceMeasurement, "SITE", mPadbProperties.GetPadbSite());
                ResultsService.Publish(mSequenceMeasurement);
            }
        }
        public override void EndSequence()
        {
            // now publish the entire sequence group
            ResultsService.Publish(mSequenceMeasurement);
        }

        public override void WriteLogfileHeader(TmrMeasurementModule measurement)
        {
            // Stored so that WriteLogfileFooter can compute the elapsed time; the footer relies on
            // this header having run first.
            mStartTime = System.DateTime.Now;
            string line = "";

            // Write Start timestamp to log
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.UI, String.Format("\n{0,-20}{1} {2}", "Start Timestamp: ", mStartTime.ToLongTimeString(), mStartTime.ToShortDateString()));

            // Write Logfile Name
            line = String.Format("{0,-20}{1}{2:d4}Log.txt", "Logfile Name: ", this.GetType().Name, measurement.OperationNumber);
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.UI, line);

            // Write Cal/Test Module Name
            line = String.Format("{0,-20}{1}", "Module Name: ", measurement.GetType().Assembly.GetName().Name);
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.UI, line);

            // Write Cal/Test Module Version
            line = String.Format("{0,-20}{1}", "Module Version: ", measurement.GetType().Assembly.GetName().Version.ToString());
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.UI, line);

            // Write Cal/Test Module's Description
            AssemblyDescriptionAttribute attr = (AssemblyDescriptionAttribute)measurement.GetType().Assembly.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false)[0];
            line = String.Format("{0,-20}{1}", "Module Description: ", attr.Description);
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.UI, line);

            // Write Test Name:
            line = String.Format("{0,-20}{1}", "Test Name: ", measurement.OperationName);
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.UI, line);

            // Write Instrument Info:
            IDUTInfoService dutInfo = (IDUTInfoService)GetService(typeof(IDUTInfoService));
            line = String.Format("{0,-20}{1}", "Instrument Model: ", dutInfo.ModelNumber);
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.UI, line);
            line = String.Format("{0,-20}{1}", "Instrument SN: ", dutInfo.SerialNumber);
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.UI, line);
            line = String.Format("{0,-20}{1}", "Instrument FW Rev: ", dutInfo.FWRevision);
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.UI, line);

            // Extra line space
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.UI, "");
        }

        public override void WriteLogfileFooter(TmrMeasurementModule measurement, CalTestStatusEnum outcome)
        {
            string line = measurement.OperationName;
            string txt = "";
            System.DateTime endTime = DateTime.Now;
            endTime = System.DateTime.Now;
            // Elapsed time is measured from the start time saved by WriteLogfileHeader.
            TimeSpan totalTime = endTime - mStartTime;

            // Write end timestamp to log
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.UI, String.Format("\n{0,-20}{1} {2}", "Stop Timestamp: ", endTime.ToLongTimeString(), endTime.ToShortDateString()));

            // Write elapsed time to log
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.UI, String.Format("{0,-20}{1}", "Elapsed Time:", totalTime.ToString()));

            // Write final report on the test (pass/fail)
            txt = String.Format("{0,-20}", "Cal/Test Status: ");
            // The status name is upper-cased; for example, Passed is written as "PASSED".
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.UI, txt + outcome.ToString().ToUpper());
        }

        #region StandardMembers

        /// <summary>
        /// Created once by AddTmrServicesToContainer and disposed in Dispose.
        /// </summary>
        private M9430xDatapointService mM9430xDatapointService;
        private M9430xRecordResultsAdapter mRecordResultsAdapter;
        private PadbResultsAdapter mPadbResultsAdapter;
        private List<TmrResultsAdapter> mResultsAdapters;
        private IResultsService mResultsService;
        private Dictionary<string, List<string>> mExpectedFlagsAndValues;
        private Dictionary<string, Control> mPanels = null;
        /// <summary>
        /// Created on the first read of Panels; it holds the PADB values that StartSequence
        /// publishes.
        /// </summary>
        protected PadbPropertiesControl mPadbProperties;
        private Agilent.CalTest.Common.Services.SubModuleService mSubModuleService;
  
        /// <summary>
        /// A single measurement object carries the whole sequence group, from StartSequence to
        /// EndSequence.
        /// </summary>
        private MeasurementModule mSequenceMeasurement = new MeasurementModule();
        /// <summary>
        /// Guards AddTmrServicesToContainer, so the datapoint service is created only once.
        /// </summary>
        private bool mWrappedServicesCreated = false;
        private System.DateTime mStartTime;

        #endregion
    }

    /// <summary>
    /// Queries the "DUT" device once, in the constructor, and serves only the cached answers
    /// afterwards. Without a DUT device every string stays "" and DevicePresent returns false.
    /// </summary>
    [DesignerCategory("Code")]
    public class DUTInfoService : CalTestService, IDUTInfoService
    {

        public DUTInfoService(CalTestModule loadedModule)
        {
            IEquipmentService equipmentService = (IEquipmentService)loadedModule.GetService(typeof(IEquipmentService));

            // Check to see if the COND is present
            mDirectIO = (IDirectIO)equipmentService.GetDevice("DUT", typeof(IDirectIO));

            // if module has a DUT submodule dependency
            if (mDirectIO != null)
            {
                // Get the DUT model #, fw revision and serial number for status reporting
                string tempString = "";
                mDirectIO.WriteDevice("*IDN?");
                mDirectIO.ReadDevice(ref tempString);
                // The *IDN? reply is split on commas, and fields 1, 2 and 3 are taken as model,
                // serial number and firmware. For example, "X,M9430A,SN1,1.0" gives model
                // "M9430A", serial "SN1" and firmware "1.0". A reply with fewer fields throws
                // IndexOutOfRangeException on the missing ones, which is caught so those values
                // become "".
                string[] idn = tempString.Split(',');
                try { mModelNumber = idn[1].Trim(); }
                catch { mModelNumber = ""; }
                try { mFwRevision = idn[3].Trim(); }
                catch { mFwRevision = ""; }
                try { mSerialNumber = idn[2].Trim(); }
                catch { mSerialNumber = ""; }

                // Get DUT installed options
                tempString = "";
                mDirectIO.WriteDevice("*OPT?");
                mDirectIO.ReadDevice(ref tempString);
                // Stored upper-cased so that OptionPresent can match without regard to case.
                mOptions = tempString.ToUpper();
            }
        }


        #region IDutInfoService Members

        /// <summary>
        /// This method is checks that the DUT is present.
        /// </summary>
        /// <param name="deviceName">Device name to check.</param>
        /// <returns>True if device is present.</returns>
        public virtual bool DevicePresent(string deviceName)
        {
            // Reports only whether a DUT was found at construction; the deviceName argument is not
            // used.
            if (mDirectIO == null) return false;
            return true;
        }


        //---------------------------------------------------------------------------------------
        /// <summary>
        /// This method checks that the DUT contains the required option.
        /// </summary>
        /// <param name="optionString">Option string.</param>
        /// <returns>Result of the check.</returns>
        public virtual bool OptionPresent(string optionString)
        {
            // A substring match on upper-cased text. An empty option string is contained in any
            // string, so it always returns true.
            if (mOptions.Contains(optionString.ToUpper())) return (true);
            return (false);
        }

        //---------------------------------------------------------------------------------------
        /// <summary>
        /// This method is returns a DUT model number
        /// </summary>
        public virtual string ModelNumber
        {
            get
            {
                return (mModelNumber);
            }
        }

        //---------------------------------------------------------------------------------------
        /// <summary>
        /// This method is returns a DUT firmware revision
        /// </summary>
        public virtual string FWRevision
        {
            get
            {
                return (mFwRevision);
            }
        }

        //---------------------------------------------------------------------------------------
        /// <summary>
        /// This method is returns a DUT serial number
        /// </summary>
        public virtual string SerialNumber
        {
            get
            {
                return (mSerialNumber);
            }
        }

        #endregion
        private IDirectIO mDirectIO;
        /// <summary>
        /// These fields start as "", so the getters return "" when no DUT was found or a field was
        /// missing.
        /// </summary>
        private string mOptions = "";
        private string mModelNumber = "";
        private string mFwRevision = "";
        private string mSerialNumber = "";

    }
}
