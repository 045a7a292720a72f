/*
 * Registers operation 823, which runs entirely through RFIOPretestBaseCannon20. It only supplies
 * its own Cannon20 CSV and the condition field names for its results.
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
    [CalTestAlgorithmAttribute(823, "Cannon20RFIORecLinearityTest", OperationTypeEnum.M9430xPretest, OperationRecoverTypeEnum.Repeat)]
    [DesignerCategory("Code")]

    internal class Cannon20RecLinearityTest : RFIOPretestBaseCannon20
    {



        #region Constructors

        public Cannon20RecLinearityTest(System.ComponentModel.IContainer container)
            : base(container)
        {
        }


        public Cannon20RecLinearityTest()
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
            mDrivingData = new CSVDrivingData(this.ConfigurationService.WorkingDirectory + @"\csv\Cannon20\RFIORecLinearityTestCannon20.csv");
            mSubTests = mDrivingData.GetKeyDataList();


            // MeasurePath is not overridden, so each row's network analyzer trace is linearly
            // interpolated. For example, -10 dB measured at 100 MHz and -20 dB at 200 MHz give -15
            // dB at a requested 150 MHz.
            DrivingDataFields.Add("Preamp");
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
