/*
 * Defines an uplink port pretest on top of RFIOPretestBaseCannon20. Assembly and cleanup only
 * delegate to the base, and any run logic is inherited. Setup loads this test's CSV table and
 * appends the Port, S-Parameter and Frequency(MHz) column names to DrivingDataFields.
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
    [CalTestAlgorithmAttribute(821, "Cannon20RFIOUplinkPortTest", OperationTypeEnum.Production, OperationRecoverTypeEnum.AbortAllRecover)]
    [System.ComponentModel.DesignerCategory("Code")]
    class Cannon20UplinkPortTest : RFIOPretestBaseCannon20
    {
        #region STAF UserCode
        #region constructors
        public Cannon20UplinkPortTest(System.ComponentModel.IContainer container)
            : base(container)
        {
        }
        public Cannon20UplinkPortTest()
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

            // The path is ConfigurationService.WorkingDirectory plus
            // csv\Cannon20\RFIOUplinkPortTestCannon20.csv. Assigning both fields after
            // base.UserSetup makes these the values in effect.
            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\Cannon20\RFIOUplinkPortTestCannon20.csv");
            mSubTests = mDrivingData.GetKeyDataList();

            // The names go in before PrintDrivingDataFields runs, so all three are in
            // DrivingDataFields when it is called.
            DrivingDataFields.Add("Port");
            DrivingDataFields.Add("S-Parameter");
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
