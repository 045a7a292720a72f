/*
 * Runs a four-port electronic calibration on the "NA" network analyzer submodule and saves the
 * resulting state on the analyzer's D: drive. UserAssemble fetches the analyzer. UserSetup loads
 * the calset CSV and selects the "Loopback" row. UserRun then reads port numbers and sweep
 * settings from that row, programs the analyzer, calibrates, and stores the state under a file
 * name built from the row name. Subclasses reuse the whole run and only replace CalsetName after
 * the base setup. The cal-array overrides do nothing, so the shared module machinery runs without
 * storing any arrays.
 */
namespace Agilent.CalTest.Modules.M9430xPretest.Utilities
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows.Forms;
    using System.Reflection;
    using System.Diagnostics;
    using System.Threading;
    using Agilent.TMDeveloper.ComponentModel;
    using Agilent.TMFramework.ComponentModel;
    using Agilent.CalTest.ModuleCommon;
    using Agilent.CalTest.Common.BaseTypes;
    using Agilent.CalTest.Common.Algorithms;
    using Agilent.Etms.Drivers;
    using Agilent.Etms.Drivers.Interfaces;
    using Agilent.Etms.MeasurementDrivers.Interfaces;
    using Agilent.Apa.MfgTools.MfgUtils;
    using Agilent.SAFaultDetectives.TestLib;

    [DesignerCategory("Code")]
    [CalTestAlgorithmAttribute(701, "Cal NA for RFIO pretest loopback configuration", OperationTypeEnum.Performance, OperationRecoverTypeEnum.CalculateLimits)]
    internal class RFIOLoopbackConfCal : TmrMeasurementModule
    {
        /// <summary>
        /// Filled from the class's CalTestAlgorithm attribute in either constructor;
        /// OperationNumber reads it, so if no attribute was found the field stays null and
        /// OperationNumber throws a NullReferenceException.
        /// </summary>
        private CalTestAlgorithmAttribute mCalTestAttribute;
        private IConfigurationService mConfigurationService = null;
        private IStatusService mStatusService = null;
        private IDatapointService mM9430xDatapointService = null;
        //resources
        [ResourceAttribute(ResourceKind.Submodule, "NA")]
        protected InstrumentBase NetworkAnalyzer = null;
        
        //CSV variables
        protected CSVDrivingData CalsetSetupCSV = null;
        /// <summary>
        /// Names the CSV row that supplies every calset setting and also forms part of the saved
        /// state file name; set in UserSetup and replaced by subclasses.
        /// </summary>
        protected string CalsetName;
        /// <summary>
        /// When true, UserRun shows a blocking dialog listing the test-set ports to connect to the
        /// ECal unit before anything is sent to the analyzer.
        /// </summary>
        protected bool ShowHookup = false;

        #region constructors

        public RFIOLoopbackConfCal(System.ComponentModel.IContainer container)
            : base(container)
        {
            // The first matching attribute found is kept; if none is found the field is left null.
            Object[] attributes = this.GetType().GetCustomAttributes(typeof(CalTestAlgorithmAttribute), true);
            if (attributes.Length > 0) 
            {
                CalTestAlgorithmAttribute m = (CalTestAlgorithmAttribute)attributes[0];
                this.mCalTestAttribute = m;
            }
        }
        /// <summary>
        /// Same attribute lookup as the container constructor, for creation without a container.
        /// </summary>
        public RFIOLoopbackConfCal() 
        {
            Object[] attributes = this.GetType().GetCustomAttributes(typeof(CalTestAlgorithmAttribute), true);
            if (attributes.Length > 0)
            {
                CalTestAlgorithmAttribute m = (CalTestAlgorithmAttribute)attributes[0];
                this.mCalTestAttribute = m;
            }
        }

        #endregion constructors


        //shared wrapper properties
        public override int OperationNumber
        {
            get
            {
                return this.mCalTestAttribute.OperationNumber;


            }
        }

        /// <summary>
        /// Resolves the service on first use and caches it; a null result is not cached, so the
        /// lookup is tried again on the next access. The two properties below follow the same
        /// pattern.
        /// </summary>
        protected IConfigurationService ConfigurationService
        {
            get
            {
                if (this.mConfigurationService == null)
                    this.mConfigurationService = (IConfigurationService)this.GetService(typeof(IConfigurationService));
                return this.mConfigurationService;
            }

        }
        protected IStatusService StatusService
        {
            get
            {
                if (this.mStatusService == null)
                    this.mStatusService = (IStatusService)this.GetService(typeof(IStatusService));
                return this.mStatusService;
            }

        }

        protected IDatapointService M9430xDatapointService
        {
            get
            {
                if (this.mM9430xDatapointService == null)
                    this.mM9430xDatapointService = (IDatapointService)this.GetService(typeof(IDatapointService));
                return this.mM9430xDatapointService;
            }
        }

        //shared virtual functions
        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            Status = PrimaryOutcome.Continue;


            //Get data from CSV
            int Port1, Port2, Port3, Port4;
            // Each value comes from the CalsetName row under the named column; e.g. in the
            // "Receiver" subclass, Port1 is read from the "Receiver" row's "Port 1" column.
            CalsetSetupCSV.GetData(CalsetName, "Port 1", out Port1);
            CalsetSetupCSV.GetData(CalsetName, "Port 2", out Port2);
            CalsetSetupCSV.GetData(CalsetName, "Port 3", out Port3);
            CalsetSetupCSV.GetData(CalsetName, "Port 4", out Port4);
            double Start, Stop; int numPoints; double bandwidth; int Level;
            CalsetSetupCSV.GetData(CalsetName, "Start Freq (MHz)", out Start);
            CalsetSetupCSV.GetData(CalsetName, "Stop Freq (MHz)", out Stop);
            CalsetSetupCSV.GetData(CalsetName, "Num Points", out numPoints);
            CalsetSetupCSV.GetData(CalsetName, "IF BW (kHz)", out bandwidth);
            CalsetSetupCSV.GetData(CalsetName, "Level (dBm)", out Level);
            //Write instructions to hook up ECal to whichever rftest IO path setup is being used
            if (ShowHookup)
                MessageBox.Show("Please connect the following test set ports to the ECal unit:" + "\nPort "+Port1+"\nPort " + Port2 + "\nPort "+Port3+"\nPort "+Port4);
            //Convert MHz to Hz
            Start *= 1e6;
            // Start and Stop are scaled from MHz to Hz and the IF bandwidth from kHz to Hz, e.g. a
            // 10 MHz start becomes 1e7 and a 1 kHz bandwidth becomes 1000.
            Stop *= 1e6;
            bandwidth *= 1000;

            //Setup measurement mult channel
            NetworkAnalyzer.Reset();
            // Cleared right after the reset so that the error check after saving looks only at
            // errors raised by the commands of this run.
            NetworkAnalyzer.ClearErrorQueue();
            // Configures multiport channel 1 under the test set name and maps its ports 1 to 4 to
            // the test-set port numbers read from the CSV.
            NetworkAnalyzer.WriteDevice("SENS:MULT1:NAME \"E5092_X10\"");
            NetworkAnalyzer.WriteDevice("SENS:MULT1:STATE ON");
            NetworkAnalyzer.WriteDevice("SENS:MULT1:DISPLAY ON");
            NetworkAnalyzer.WriteDevice("SENS:MULT1:PORT1 \"" + Port1 + "\"");
            NetworkAnalyzer.WriteDevice("SENS:MULT1:PORT2 \"" + Port2 + "\"");
            NetworkAnalyzer.WriteDevice("SENS:MULT1:PORT3 \"" + Port3 + "\"");
            NetworkAnalyzer.WriteDevice("SENS:MULT1:PORT4 \"" + Port4 + "\"");
            NetworkAnalyzer.OperationComplete();
            // Numbers are appended with default string conversion, so they are formatted with the
            // current culture; e.g. a start of 1e7 is sent as 10000000.
            NetworkAnalyzer.WriteDevice("SOUR:POW " + Level);
            NetworkAnalyzer.WriteDevice("SENS:FREQ:START " + Start);
            NetworkAnalyzer.WriteDevice("SENS:FREQ:STOP " + Stop);
            NetworkAnalyzer.WriteDevice("SENS:SWE:POIN " + numPoints);
            NetworkAnalyzer.WriteDevice("SENS:BAND:RES " + bandwidth);
            NetworkAnalyzer.OperationComplete();
            // Continuous sweep is turned off and bus triggering selected, so the analyzer sweeps
            // only on a trigger command.
            NetworkAnalyzer.WriteDevice("INIT:CONT OFF");
            NetworkAnalyzer.WriteDevice("TRIG:SOUR BUS");
            NetworkAnalyzer.WriteDevice("CALC1:FORM MLOG");
            NetworkAnalyzer.WriteDevice("CALC1:MARK1 ON");
            NetworkAnalyzer.OperationComplete();
            //Do ECal Cal
            NetworkAnalyzer.WriteDevice("SENS:CORR:COLL:ECAL:ISOL ON");
            NetworkAnalyzer.WriteDevice("SENS:CORR:COLL:ECAL:ORI ON");
            NetworkAnalyzer.WriteDevice("SENS:CORR:COLL:ECAL:SOLT4 1,2,3,4");
            // Waits a fixed 60 seconds after starting the calibration before the completion call,
            // so every run takes at least a minute.
            Thread.Sleep(60000);
            NetworkAnalyzer.OperationComplete();
            //Save cal state on D: under a name per configuration
            NetworkAnalyzer.WriteDevice("MMEM:STOR:STYP CDST");
            NetworkAnalyzer.WriteDevice("MMEM:STOR \"D:\\B2RFIO_" + CalsetName + ".sta\"");
            // The result is Pass only when the analyzer's error number reads 0 after saving; any
            // other value fails the operation.
            if (NetworkAnalyzer.GetErrorNumber() == 0)
                Status = PrimaryOutcome.Pass;
            else
                Status = PrimaryOutcome.Fail;
            return Status;


        }
        
        
        /// <summary>
        /// The true argument makes the submodule service throw, rather than return null, when no
        /// "NA" driver can be found or built.
        /// </summary>
        protected override void UserAssemble()
        {
            base.UserAssemble();
            //Get resources
            NetworkAnalyzer = (InstrumentBase)SubmoduleService.GetSubmodule(this, "NA", typeof(InstrumentBase), true);
        }

        /// <summary>
        /// Loads RFIONACalSetConfigs.csv from the csv folder under the working directory and
        /// selects "Loopback"; subclasses call this first and then overwrite CalsetName, so the
        /// order of those two steps matters.
        /// </summary>
        protected override void UserSetup()
        {
            base.UserSetup();

            //Load CSV data                                                                                     
            CalsetSetupCSV = new CSVDrivingData(ConfigurationService.WorkingDirectory + "\\" + "csv\\RFIONACalSetConfigs.csv");
            CalsetName = "Loopback";

            // Any present value of the "Interactive Debug" flag other than exactly "Off" turns the
            // hookup dialog on; e.g. both "On" and "off" do, while a missing flag leaves it off.
            string CalCheck = ConfigurationService.GetFlag("Interactive Debug");
            if (CalCheck != null)
                if (CalCheck != "Off")
                    ShowHookup = true;


        }
        protected override void UserCleanup()
        {
            // Sends *RST so the analyzer returns to its reset state once the module finishes.
            NetworkAnalyzer.WriteDevice("*RST");
            
        }
        /// <summary>
        /// All cal-array members are empty: nothing is written, reads return null, sizes are 0, and
        /// persisting or applying does nothing.
        /// </summary>
        protected override void WriteCalArray(string calArrayName, List<double> array)
        {
             //don't do anything for this module, just use this interface in order to use the shared functions
        }
        protected override List<double> GetCalArray(string calArrayName)
        {
            return null;
        }
        protected override void SetCalArraySize(string calArrayName, int size)
        {
        }
        protected override int GetCalArraySize(string calArrayName)
        {
            return 0;
        }
        protected override void PersistCalArrays()
        {
        }
        protected override void ApplyCalArrays() 
        {
        }
    }


}
