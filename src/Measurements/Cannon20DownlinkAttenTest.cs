/*
 * Defines a downlink attenuator pretest on top of RFIOPretestBaseCannon20. Assembly and cleanup
 * only call the base, and any run logic is inherited. The one addition is a setup step that loads
 * this test's own CSV table and appends three column names to DrivingDataFields.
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
    [CalTestAlgorithmAttribute(819, "Cannon20RFIODownlinkAttenTest", OperationTypeEnum.Production, OperationRecoverTypeEnum.AbortAllRecover)]
    class Cannon20DownlinkAttenTest : RFIOPretestBaseCannon20
    {
        #region STAF UserCode
        #region constructors
        public Cannon20DownlinkAttenTest(System.ComponentModel.IContainer container)
            : base(container)
        {
        }
        public Cannon20DownlinkAttenTest()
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
            // csv\Cannon20\RFIODnlinkAttenTestCannon20.csv, so the file must sit under that
            // folder. Both fields are assigned after base.UserSetup, so they replace whatever the
            // base setup left in them.
            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\Cannon20\RFIODnlinkAttenTestCannon20.csv");
            mSubTests = mDrivingData.GetKeyDataList();

            // The names are appended before PrintDrivingDataFields is called, so all three are
            // already in DrivingDataFields when it runs.
            DrivingDataFields.Add("Attenuator");
            DrivingDataFields.Add("Attenuator Setting(dB)");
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
