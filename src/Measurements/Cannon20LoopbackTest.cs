/*
 * Defines a loopback pretest on top of RFIOPretestBaseCannon20. Assembly and cleanup only call the
 * base, and any run logic is inherited. Setup loads this test's CSV table and appends four column
 * names: the limiting amp path, the RCVR amp, the S-parameter and the frequency.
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
    [System.ComponentModel.DesignerCategory("Code")]
    [CalTestAlgorithmAttribute(824, "Cannon20RFIOLoopbackTest", OperationTypeEnum.Production, OperationRecoverTypeEnum.AbortAllRecover)]
    class Cannon20LoopbackTest : RFIOPretestBaseCannon20
    {
        #region STAF UserCode
        #region constructors
        public Cannon20LoopbackTest(System.ComponentModel.IContainer container)
            : base(container)
        {
        }
        public Cannon20LoopbackTest()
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

            // The path is built from ConfigurationService.WorkingDirectory and
            // csv\Cannon20\RFIOLoopbackTestCannon20.csv. Both fields are assigned after
            // base.UserSetup, so these values win over anything the base set.
            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\Cannon20\RFIOLoopbackTestCannon20.csv");
            mSubTests = mDrivingData.GetKeyDataList();

            // The names are added before PrintDrivingDataFields is called, so all four are in
            // DrivingDataFields when it runs.
            DrivingDataFields.Add("Limiting Amp Path");
            DrivingDataFields.Add("RCVR Amp");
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
