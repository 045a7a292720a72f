/*
 * Operation 841 is a test that recovers by retrying and reuses the shared Cannon25 RFIO base,
 * adding only its driving data. After base setup it loads RFIOTxSpurTestCannon25.csv from the
 * working directory's csv folder, takes its row keys as subtests and lists thirteen field names
 * before logging them. "SwpStartFreq" is among them, so the inherited UserRun handles every row as
 * a spur sweep judged on its highest trace point.
 */
using Agilent.CalTest.Common.BaseTypes;
using Agilent.CalTest.Common.Constants;
using Agilent.CalTest.ModuleCommon;
using Agilent.SAFaultDetectives.TestLib;
using Agilent.TMDeveloper.ComponentModel;
using Agilent.Apa.MfgTools.MfgUtils;


namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    [CalTestAlgorithmAttribute(841, "Cannon25TxSpurtest", OperationTypeEnum.Test, OperationRecoverTypeEnum.RetryOperation)]
    [System.ComponentModel.DesignerCategory("Code")]
    internal class Cannon25TxSpurtest : RFIOPretestBaseCannon25
    {
        public Cannon25TxSpurtest(System.ComponentModel.IContainer container)
            : base(container)
        {
        }

        public Cannon25TxSpurtest()
        {
        }

        protected override void UserAssemble()
        {
            base.UserAssemble();
            
        }

        protected override void UserSetup()
        {
            // Must run first: the base powers the board and loads the analyzer state before this
            // operation's driving data is read.
            base.UserSetup();

            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\" + @"Cannon25\RFIOTxSpurTestCannon25.csv");
            mSubTests = mDrivingData.GetKeyDataList();
            // The field order fixes how the base labels each ';'-separated condition value; a
            // count that differs from the condition string throws when a result is published.
            DrivingDataFields.Add("Port");
            DrivingDataFields.Add("High power path");
            DrivingDataFields.Add("Use LO Channel");
            DrivingDataFields.Add("Tx Path");
            DrivingDataFields.Add("S-Parameter");
            DrivingDataFields.Add("InputstartFreq");
            DrivingDataFields.Add("InputstopFreq");
            DrivingDataFields.Add("SwpStartFreq");
            DrivingDataFields.Add("SwpStopFreq");
            DrivingDataFields.Add("n1");
            DrivingDataFields.Add("n2");
            DrivingDataFields.Add("n3");
            DrivingDataFields.Add("step");

            PrintDrivingDataFields();
        }

        protected override void UserCleanup()
        {
            base.UserCleanup();
        }
    }
}
