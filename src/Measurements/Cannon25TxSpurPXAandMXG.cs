/*
 * Spur-test operation 845 binds a spectrum analyzer as "SA" and an RF source as "SG" on top of the
 * shared Cannon25 RFIO setup, and loads the Tx spur driving data with thirteen field names. The
 * field list includes "SwpStartFreq", so the inherited UserRun handles every row as a spur sweep.
 * For each row it sets the analyzer's input and sweep offsets and judges only the highest trace
 * point. Cleanup resets and clears these two instruments before the base cleanup closes the board
 * and resets the supply and analyzer.
 */
using Agilent.CalTest.Common.BaseTypes;
using Agilent.CalTest.ModuleCommon;
using Agilent.NPIM943X.Downconverter;
using Agilent.TMDeveloper.ComponentModel;
using Agilent.SAFaultDetectives.TestLib;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.Etms.Drivers.Interfaces;

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    [CalTestAlgorithmAttribute(845, "Cannon25TxSpurPXAandMXG", OperationTypeEnum.Test, OperationRecoverTypeEnum.RetryOperation)]
    [System.ComponentModel.DesignerCategory("Code")]
    // Note: All measurement modules are TMR modules
    internal class Cannon25TxSpurPXAandMXG : RFIOPretestBaseCannon25
    {
        [ResourceAttribute(ResourceKind.Instrument, "SA")]
        protected IMXASpectrumAnalyzer mPSA; //PXA

        [ResourceAttribute(ResourceKind.Instrument, "SG")]
        protected IMXGRfSource mMSG; //RF Source


        #region Recover Latches

        /// <summary>
        /// latch map
        /// </summary>
        private static string[] latchList = new string[] { };

        /// <summary>
        /// latch values recorded in case of recover latch
        /// </summary>
        private static uint[] latchValues = new uint[latchList.Length];

        #endregion

        public Cannon25TxSpurPXAandMXG(System.ComponentModel.IContainer container)
            : base(container)
        {

        }

        public Cannon25TxSpurPXAandMXG()
        {

        }

        protected override void UserCleanup()
        {
            // The source is reset before both instruments' IO is cleared, and the base cleanup
            // runs last.
            mMSG.DirectIOCommands.WriteDevice("*RST");
            mPSA.DirectIOCommands.Clear();
            mMSG.DirectIOCommands.Clear();
            base.UserCleanup();
        }

        protected override void UserAssemble()
        {
            base.UserAssemble();
        }

        protected override void UserSetup()
        {
            base.UserSetup();
            // Base setup runs first, so the board is powered and the analyzer state loaded before
            // these two lookups replace the resource fields.
            mPSA = (IMXASpectrumAnalyzer)SubmoduleService.GetSubmodule(this, "SA", typeof(IMXASpectrumAnalyzer), true);
            mMSG = (IMXGRfSource)SubmoduleService.GetSubmodule(this, "SG", typeof(IMXGRfSource), true);
            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\" + @"Cannon25\RFIOTxSpurTestCannon25.csv");

            mSubTests = mDrivingData.GetKeyDataList();
            // This order must match the ';'-separated condition string that the base
            // UpdateTestResult splits, or it throws; listing "Use LO Channel" also lets RowFlag
            // read each row's LO flag.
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
    }
}
