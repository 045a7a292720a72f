/*
 * Registers operation 818 as a test that recovers by retrying. Its setup runs the base setup
 * first, then loads the Cannon20 downlink-port driving data from the working directory's csv
 * folder. It takes that file's row keys as the subtests and lists five field names before logging
 * them.
 */
using Agilent.CalTest.Common.BaseTypes;
using Agilent.CalTest.Common.Constants;
using Agilent.CalTest.ModuleCommon;
using Agilent.SAFaultDetectives.TestLib;
using Agilent.TMDeveloper.ComponentModel;
using Agilent.Apa.MfgTools.MfgUtils;


namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    [System.ComponentModel.DesignerCategory("Code")]
    [CalTestAlgorithmAttribute(818, "Cannon20RFIODownlinkPortTest", OperationTypeEnum.Test, OperationRecoverTypeEnum.RetryOperation)]
    internal class Cannon20DownlinkPortTest : RFIOPretestBaseCannon20
    {
        public Cannon20DownlinkPortTest(System.ComponentModel.IContainer container)
            : base(container)
        {
        }

        public Cannon20DownlinkPortTest()
        {
        }

        protected override void UserAssemble()
        {
            base.UserAssemble();

        }

        protected override void UserSetup()
        {
            base.UserSetup();

            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\" + @"Cannon20\RFIODnlinkPortTestCannon20.csv");
            mSubTests = mDrivingData.GetKeyDataList();
            // Field names are added in this order; "Frequency(MHz)" carries its units in the
            // trailing parentheses.
            DrivingDataFields.Add("Port");
            DrivingDataFields.Add("High power path");
            DrivingDataFields.Add("Tx Path");
            DrivingDataFields.Add("S-Parameter");
            DrivingDataFields.Add("Frequency(MHz)");

            PrintDrivingDataFields();
        }

        protected override void UserCleanup()
        {
            base.UserCleanup();
        }
    }
}
