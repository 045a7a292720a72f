/*
 * Defines an uplink attenuation pretest on top of RFIOPretestBaseCannon20. Assembly and cleanup
 * only call the base, and any run logic is inherited. The setup override adds this test's own CSV
 * table and registers three column names: Preamp, Attenuation and Frequency(MHz).
 */
using Agilent.TMFramework.ComponentModel;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.SAFaultDetectives.TestLib;
using Agilent.CalTest.ModuleCommon;
using Agilent.NPIM943X;
using Agilent.NPIM943X.Modulator;
using Agilent.NPIM943X.Downconverter;
using Agilent.NPIM943X.Flash;
using Agilent.NPIM943X.DCLOnullingNewCalibration;
using Agilent.TMFramework.Visa;
using System.Windows.Forms;

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{ 
    [CalTestAlgorithmAttribute(822, "Cannon20RFIOUplinkAttenTest", OperationTypeEnum.Production, OperationRecoverTypeEnum.AbortAllRecover)]
    [System.ComponentModel.DesignerCategory("Code")]
    class Cannon20UplinkAttenTest : RFIOPretestBaseCannon20
    {
        #region STAF UserCode
        #region constructors
        public Cannon20UplinkAttenTest(System.ComponentModel.IContainer container)
            : base(container)
        {
        }
        public Cannon20UplinkAttenTest()
            : base()
        { }
        #endregion

        #region overrides

        protected override void UserAssemble()
        {
            base.UserAssemble();
            return;
        }

        protected override void UserSetup()
        {
            base.UserSetup(); 

            // The table is read from csv\Cannon20 under ConfigurationService.WorkingDirectory.
            // Both assignments follow base.UserSetup, so they replace any values the base placed
            // in these fields.
            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\Cannon20\RFIOUplinkAttenTestCannon20.csv");
            mSubTests = mDrivingData.GetKeyDataList();

            // These are appended before PrintDrivingDataFields runs, so the three names are
            // already in DrivingDataFields when it is called.
            DrivingDataFields.Add("Preamp");
            DrivingDataFields.Add("Attenuation");
            DrivingDataFields.Add("Frequency(MHz)");
            PrintDrivingDataFields();
        }

        protected override void UserCleanup()
        {
            base.UserCleanup();
        }
        #endregion
        #endregion
    }
}
