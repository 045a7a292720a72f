/*
 * Sets up the uplink attenuator and amplifier pretest. UserSetup runs the base setup, loads the
 * uplink attenuation CSV, uses its keys as subtests and registers four per-subtest column names
 * before printing them. Assemble and cleanup only call the base class.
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
    [CalTestAlgorithmAttribute(836, "Cannon25UplinkAttenAmpTest", OperationTypeEnum.Unknown)]
    internal class Cannon25UplinkAttenAmpTest : RFIOPretestBaseCannon25
    {
        public Cannon25UplinkAttenAmpTest(System.ComponentModel.IContainer container)
            : base(container) { }
        public Cannon25UplinkAttenAmpTest()
        { }

        protected override void UserAssemble()
        {
            base.UserAssemble();
        }

        protected override void UserSetup()
        {
            base.UserSetup();

            // The file name differs from the class name, so renaming either one does not affect
            // the other.
            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\Cannon25\RFIOUplinkAttenTestCannon25.csv");
            mSubTests = mDrivingData.GetKeyDataList();

            //User defined section 1.
            DrivingDataFields.Add("Preamp");
            // Each name must match a column header in the uplink attenuation CSV.
            DrivingDataFields.Add("Attenuation");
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
