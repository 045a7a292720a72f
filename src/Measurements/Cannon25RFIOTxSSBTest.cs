/*
 * Sets up the RFIO transmit single-sideband pretest. UserSetup loads this test's CSV, registers
 * nine per-subtest columns (including limits and source power), prints them, then fetches the
 * spectrum analyzer and signal source and sets a longer analyzer I/O timeout. Cleanup only calls
 * the base class.
 */
using System.ComponentModel;
using Agilent.TMDeveloper.ComponentModel;
using Agilent.TMFramework.ComponentModel;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.TMFramework.ModuleFramework;

using Agilent.CalTest.ModuleCommon;

using Agilent.SAFaultDetectives.TestLib;
using Agilent.Apa.MfgTools.MfgUtils; // To access configuration tags

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    [DesignerCategory("Code")]
    [CalTestAlgorithmAttribute(842, "Cannon25RFIOTxSSBtest", OperationTypeEnum.Unknown)]
    internal class Cannon25RFIOTxSSBtest : RFIOPretestBaseCannon25
    {
        //Add new instrument resources here
        [Resource((ResourceKind)ResourceKindEnum.InstrumentDriver, "SA")]
        protected IMXASpectrumAnalyzer mPXA = null;

        /// <summary>
        /// The signal source is fetched in UserSetup like the analyzer, so both are set only after
        /// setup has run.
        /// </summary>
        [Resource(ResourceKind.InstrumentDriver, "SG")]
        private IMXGRfSource mMXG = null;

        /// <summary>
        /// Constructor
        /// </summary>
        public Cannon25RFIOTxSSBtest(System.ComponentModel.IContainer container)
            : base(container)
        {}
        public Cannon25RFIOTxSSBtest()
        {}

        protected override void UserAssemble()
        {
            base.UserAssemble();
        }
        
        protected override void UserSetup()
        {           
            base.UserSetup();

            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\Cannon25\RFIOTxSSBTestCannon25.csv");
            mSubTests = mDrivingData.GetKeyDataList();      
                       
            //User defined section 1.
            DrivingDataFields.Add("Port");
            DrivingDataFields.Add("Use High power path");
            DrivingDataFields.Add("Use LO Channel");
            DrivingDataFields.Add("Tx Path");
            DrivingDataFields.Add("Frequency(MHz)");
            DrivingDataFields.Add("Offset(KHz)");
            // The upper and lower limits come from the main CSV itself, one pair per subtest.
            DrivingDataFields.Add("Upper Limits");
            DrivingDataFields.Add("Lower Limits");
            DrivingDataFields.Add("MXGPower");
            //User defined section 2.
            PrintDrivingDataFields();

            // The instruments are fetched after the fields are printed, so any failure to get them
            // happens at the end of setup.
            mPXA = (IMXASpectrumAnalyzer)SubmoduleService.GetSubmodule(this, "SA", typeof(IMXASpectrumAnalyzer), true);
            mMXG = (IMXGRfSource)SubmoduleService.GetSubmodule(this, "SG", typeof(IMXGRfSource), true);
            // Lets each analyzer direct I/O call wait up to 60000 ms (60 s) before it times out.
            mPXA.DirectIOCommands.TimeOutmSec = 60000;
        }
        
        protected override void UserCleanup() 
        {
            base.UserCleanup();
        }  
    }   
}
