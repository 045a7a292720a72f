/*
 * Registers operation 825 on RFIOPretestBaseCannon20 and keeps the base run unchanged. Each CSV
 * row sets a board path and loads a network analyzer cal set. The S-parameter trace is then read,
 * interpolated to the row's frequencies and checked against the row's limits. This class only
 * picks the Cannon20 CSV and names the condition fields reported with each point.
 */
using System.ComponentModel;
using Agilent.Etms.DutDrivers.MBO.Standalone;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.TMDeveloper.ComponentModel;
using Agilent.TMDeveloper.ComponentModel.Common;
using Agilent.NPITestbase.CSVreadwrite;
using Agilent.NPITestbase.InstrumentControl;
using Agilent.NPIM943X.Flash;
using Agilent.NPIM943X.Flash.FlashFile;
using Agilent.NPITestbase.FTDIoperation;


using Agilent.NPITestbase;
using Agilent.NPIM943X.Downconverter;
using Agilent.SAFaultDetectives.TestLib;
using Agilent.Etms.MeasurementDrivers.Standalone;
using Agilent.NPITestbase.InstrumentErrorCheck;
using Agilent.NPIM943X.Debug;
using Agilent.CalTest.Common;
using Agilent.CalTest.ModuleCommon;
using Agilent.SA98.NPIImageIO;



namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    [CalTestAlgorithmAttribute(825, "Cannon20RFIOLimiterAmplitudetest", OperationTypeEnum.M9430xPretest, OperationRecoverTypeEnum.Repeat)]
    [DesignerCategory("Code")]

    internal class Cannon20LimiterAmplitudetest : RFIOPretestBaseCannon20
    {
        #region Constructors

        public Cannon20LimiterAmplitudetest(System.ComponentModel.IContainer container)
            : base(container)
        {
        }


        public Cannon20LimiterAmplitudetest()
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
            // Runs after base.UserSetup has powered the board and loaded the analyzer state. Each
            // key in this CSV becomes one sub-test row.
            mDrivingData = new CSVDrivingData(this.ConfigurationService.WorkingDirectory + @"\csv\Cannon20\RFIOLimiterAmplitudetestCannon20.csv");
            mSubTests = mDrivingData.GetKeyDataList();

            // Order and count matter: each point's condition string is split on ';' and must have
            // exactly these three parts, or UpdateTestResult throws.
            DrivingDataFields.Add("Limiting Amp Path");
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
