/*
 * Defines a full-port Tx/Rx isolation pretest on top of RFIOPretestBaseCannon20. Assembly and
 * cleanup only delegate to the base, and any run logic is inherited. Setup adds one step: it loads
 * this test's CSV table, then appends the Measurement, Port, S-Parameter and Frequency(MHz) column
 * names.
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
    [CalTestAlgorithmAttribute(826, "Cannon20RFIOFullPortTxRxIsolation", OperationTypeEnum.Production, OperationRecoverTypeEnum.AbortAllRecover)]
    class Cannon20FDPortTxRxIsolation : RFIOPretestBaseCannon20
    {
        #region STAF UserCode
        #region constructors
        public Cannon20FDPortTxRxIsolation(System.ComponentModel.IContainer container)
            : base(container)
        {
        }
        public Cannon20FDPortTxRxIsolation()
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

            // The table is read from the csv\Cannon20 folder under
            // ConfigurationService.WorkingDirectory. Both fields are set after base.UserSetup, so
            // these values replace any left by the base.
            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\Cannon20\RFIOFDPortTxRxIsolationCannon20.csv");
            mSubTests = mDrivingData.GetKeyDataList();

            // Four names are appended in a fixed order before PrintDrivingDataFields runs. Adding
            // a column after that call would leave it out of what is printed.
            DrivingDataFields.Add("Measurement");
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
