/*
 * Sets up the RFIO uplink port pretest. UserSetup runs the base setup, loads the uplink port CSV,
 * uses its keys as subtests and registers four per-subtest column names before printing them.
 * Assemble and cleanup only call the base class.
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
    [CalTestAlgorithmAttribute(835, "Cannon25RFIOUplinkPortTest", OperationTypeEnum.Unknown)]
    internal class Cannon25RFIOUplinkPortTest : RFIOPretestBaseCannon25
    {
        public Cannon25RFIOUplinkPortTest(System.ComponentModel.IContainer container)
            : base(container) { }
        public Cannon25RFIOUplinkPortTest()
        { }

        protected override void UserAssemble()
        {
            base.UserAssemble();
        }

        protected override void UserSetup()
        {
            base.UserSetup();

            // Loaded after base.UserSetup, so this file is the driving data that is in effect
            // afterward.
            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\Cannon25\RFIOUplinkPortTestCannon25.csv");
            mSubTests = mDrivingData.GetKeyDataList();

            //User defined section 1.
            DrivingDataFields.Add("Port");
            // Each name must match a column header in the CSV above.
            DrivingDataFields.Add("S-Parameter");
            DrivingDataFields.Add("Frequency(MHz)");
            DrivingDataFields.Add("NFChannel");

            //User defined section 2.
            PrintDrivingDataFields();
        }

        protected override void UserCleanup()
        {
            base.UserCleanup();
        }
    }
}
