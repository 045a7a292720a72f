/*
 * Runs the DCTOI intercept measurement unchanged, but against a Cannon20-specific CSV table. Its
 * UserSetup first lets DCTOI resolve the instruments, open the board driver and load the default
 * table. It then replaces mDrivingData and mSubTests, so the inherited UserRun steps through the
 * rows of DCTOICannon20.csv.
 */
using System.ComponentModel;

using Agilent.Etms.Drivers.Interfaces;
using Agilent.TMFramework.ComponentModel;
using Agilent.CalTest.ModuleCommon;
using Agilent.CalTest.ModuleCommon.MeasurementService;
using Agilent.SAFaultDetectives.TestLib;
using Agilent.CalTest.MeasurementManipulation.EVMAData;
using Agilent.CalTest.MeasurementManipulation.MeasurementSimulation;
using Agilent.NPIM943X;
using Agilent.NPIM943X.Downconverter;
using Agilent.NPIM943X.Flash;
using Agilent.TMFramework.Visa;

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    [CalTestAlgorithmAttribute(817, "Cannon20DNCTOI", OperationTypeEnum.Production, OperationRecoverTypeEnum.AbortAllRecover)]
    [System.ComponentModel.DesignerCategory("Code")]
    class Cannon20DNCTOI : DCTOI
    {
        #region STAF UserCode
        #region constructors
        public Cannon20DNCTOI(System.ComponentModel.IContainer container)
            : base(container)
        {
        }
        public Cannon20DNCTOI()
            : base()
        { }
        #endregion

        #region overrides

        protected override void UserSetup()
        {
            base.UserSetup(); 
            

            // This must come after base.UserSetup. If it were placed before it, the base call
            // would overwrite both fields with the default DCTOI.csv table.
            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\Cannon20\DCTOICannon20.csv");
            mSubTests = mDrivingData.GetKeyDataList();
        }
        #endregion
        #endregion
    }
}
