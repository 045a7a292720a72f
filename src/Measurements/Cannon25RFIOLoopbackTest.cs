/*
 * Sets up the RFIO loopback pretest. UserSetup calls the base setup first, then loads the loopback
 * CSV, turns its keys into subtests and registers the five columns read per subtest.
 * PrintDrivingDataFields is called only after all five are added. The other overrides only call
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
    [CalTestAlgorithmAttribute(838, "Cannon25RFIOLoopbackTest", OperationTypeEnum.Unknown)]
    internal class Cannon25RFIOLoopbackTest : RFIOPretestBaseCannon25
    {
        /// <summary>
        /// Constructor
        /// </summary> 
        public Cannon25RFIOLoopbackTest(System.ComponentModel.IContainer container)
            : base(container) { }
        public Cannon25RFIOLoopbackTest()
        { }

        protected override void UserAssemble()
        {
            base.UserAssemble();
        }

        protected override void UserSetup() 
        {           
            base.UserSetup();

            // Replaces whatever driving data was present before this point with the loopback CSV.
            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\Cannon25\RFIOLoopbackTestCannon25.csv");
            mSubTests = mDrivingData.GetKeyDataList();

            //User defined section 1.
            DrivingDataFields.Add("Limiting Amp Path");
            // The order of these names follows the order of the Add calls, so changing it also
            // changes the order in DrivingDataFields.
            DrivingDataFields.Add("RCVR Amp");
            DrivingDataFields.Add("S-Parameter");
            DrivingDataFields.Add("Frequency(MHz)");
            DrivingDataFields.Add("Use LO Channel");
            //User defined section 2.
            PrintDrivingDataFields();
        }

        /// <summary>
        /// Deinitialize anything initialized in UserSetup
        /// </summary>
        protected override void UserCleanup()
        {
            base.UserCleanup();
        }
    }
}
