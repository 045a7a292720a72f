/*
 * Defines verification operation 306, a network-analyzer isolation test that takes power-up, board
 * paths, measurement and cleanup from RFIOPretestBase and adds only its own driving data.
 * UserSetup must call the base first, which powers the board and loads the port maps. It then
 * reads its rows and names the four condition fields that UserRun uses for each row.
 */
using System.ComponentModel;
using System.Windows.Forms;
using Agilent.CalTest.ModuleCommon;
using Agilent.Etms.Drivers;
using Agilent.SAFaultDetectives.TestLib;
using Agilent.NPIM943X.Debug;
using Agilent.NPIM943X.Flash;
// for file reading/writing
using Agilent.Apa.MfgTools.MtGeneric;
using Agilent.Apa.MfgTools.PersistLimitsUtil;
using Agilent.Apa.MfgTools.MfgUtils;

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    [CalTestAlgorithmAttribute((int)306,
            "RFIO FD Port Tx/Rx Isolation Test",
            OperationTypeEnum.Verification,
            OperationRecoverTypeEnum.NoSpecialRecoverOp)]
    [DesignerCategory("Code")]
    class RFIOFDPortTxRxIsolation : RFIOPretestBase
    {
        public RFIOFDPortTxRxIsolation(IContainer container)
            : base(container)
        {
        }
        public RFIOFDPortTxRxIsolation()
        {
        }
        /// <summary>
        /// Initializes instruments and devices.
        /// </summary>
        protected override void UserAssemble()
        {
            base.UserAssemble();
        }
        /// <summary>
        /// Initializes hardware for testing
        /// </summary>
        protected override void UserSetup()
        {
            base.UserSetup();
            // Each key row of this CSV becomes one subtest in the base's UserRun loop.
            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\RFIOFDPortTxRxIsolation.csv");
            mSubTests = mDrivingData.GetKeyDataList();
            // The field order sets the order of the ';'-separated condition parts. With no "Power"
            // or board-setting field, LoadCalSet and ApplyRowSettings skip those steps.
            DrivingDataFields.Add("Measurement");
            DrivingDataFields.Add("Port");
            DrivingDataFields.Add("S-Parameter");
            DrivingDataFields.Add("Frequency(MHz)");
            PrintDrivingDataFields();
        }
        /// <summary>
        /// Turn off the power supplies.
        /// </summary>
        protected override void UserCleanup()
        {
            base.UserCleanup();
        }
    }
}
