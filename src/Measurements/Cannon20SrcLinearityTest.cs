/*
 * Registers operation 820, which uses RFIOPretestBaseCannon20's setup, run and cleanup. It adds
 * only the Cannon20 CSV and the three condition fields written with every result.
 */
using System.ComponentModel;
using Agilent.NPIM943X.RFIO;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.CalTest.Common;
using Agilent.CalTest.ModuleCommon;

using Agilent.SAFaultDetectives.TestLib;
using Agilent.TMDeveloper.ComponentModel;

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    [CalTestAlgorithmAttribute(820, "Cannon20RFIOSrcLinearityTest", OperationTypeEnum.M9430xPretest, OperationRecoverTypeEnum.Repeat)]
    [DesignerCategory("Code")]

    internal class Cannon20SrcLinearityTest : RFIOPretestBaseCannon20
    {
        #region Constructors

        public Cannon20SrcLinearityTest(System.ComponentModel.IContainer container)
            : base(container)
        {
        }


        public Cannon20SrcLinearityTest()
            : base()
        {
        }

        #endregion

        protected override void UserAssemble()
        {
            base.UserAssemble();
        }

        protected override void UserSetup()
        {
            base.UserSetup();
            mDrivingData = new CSVDrivingData(this.ConfigurationService.WorkingDirectory + @"\csv\Cannon20\RFIOSrcLinearityTestCannon20.csv");
            mSubTests = mDrivingData.GetKeyDataList();


            // The trailing "(MHz)" of the last name is split off by UpdateTestResult, so results
            // get a "Frequency" column in MHz. Limits are inclusive: a point equal to its lower or
            // upper limit passes.
            DrivingDataFields.Add("Attenuator");
            DrivingDataFields.Add("Power");
            DrivingDataFields.Add("Frequency(MHz)");

            PrintDrivingDataFields();

        }

        protected override void UserCleanup()
        {
            base.UserCleanup();
        }
    }
}
