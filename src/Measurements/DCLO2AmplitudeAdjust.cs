/*
 * Steps the downconverter's LO2 PLL through the table in the static Register_Analyzer.myLO_to_AT2,
 * setting output frequency, VCO attenuation and a compensated AT2 value for each entry, then reads
 * the ABUS voltage and checks it against that entry's limits. No instrument or CSV is used:
 * frequencies, attenuations and limits all come from that shared table, and each AT2 value used is
 * written back into its freq_comp array. UserSetup only creates the board object, and UserCleanup
 * closes it. AT2Calibratedflag is cleared before the sweep and set once the outer loop ends. The
 * Cannon20 subclass adds nothing beyond its attribute.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using Agilent.TMFramework.ComponentModel;
using Agilent.CalTest.ModuleCommon;
using Agilent.SAFaultDetectives.TestLib;
using Agilent.CalTest.Common.Configuration;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.NPIM943X.Downconverter;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.Etms.Drivers.Standalone;

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    #region DCLO2Amplitude Adjust
    /// <summary>
    /// The attribute tags this algorithm with id 206 and runs it synchronously with no recovery
    /// operation.
    /// </summary>
    [CalTestAlgorithm(206, "DCLO2AmplitudeAdjust", OperationTypeEnum.Synchronous, OperationRecoverTypeEnum.None),
    DesignerCategory("Code")]
    class DCLO2AmplitudeAdjust : M9430xPretestBase
    {
        // DC board registers
        protected Register_Analyzer mDCboard;

        /// <summary>
        /// Static initializers run in order, so latchValues is sized from the already-created empty
        /// latchList, giving length zero.
        /// </summary>
        private static string[] latchList = new string[0];
        private static uint[] latchValues = new uint[latchList.Length];

        #region Constructors
        public DCLO2AmplitudeAdjust(IContainer container)
            : base(container)
        {

        }
        public DCLO2AmplitudeAdjust()
        {
        }
        #endregion

        #region MakeMeasurements
        /// <summary>
        /// No driving file is loaded, because every limit comes from the Register_Analyzer table.
        /// </summary>
        protected override void UserSetup()
        {
            // Call the default
            base.UserSetup();

            // Initializations
            mDCboard = new Register_Analyzer();
        }

        /// <summary>
        /// The board is closed before the base cleanup, in reverse of setup order.
        /// </summary>
        protected override void UserCleanup()
        {
            // Clean-up downconverter data
            mDCboard.Close_Analyzer();

            base.UserCleanup();
        }

        // Measurement to perform after a pass
        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            // condRepeat repeats one table point, and testRepeat reruns the whole sequence from
            // board initialization.
            bool testRepeat, condRepeat, abortFlag;
            int testNumber = this.OperationNumber;
            string strReportResult = "";
            string strInst;
            PrimaryOutcome outcome;
            int n;
            bool result;
            do
            {
                outcome = PrimaryOutcome.Pass;
                testRepeat = false;
                n = 0;

                // Initializations
                mDCboard.IsBealge22HW = IsBealge22HW(0);
                mDCboard.DNCBoardVersion = (Register_Analyzer.BoardVersion)ProductType(0);//Check and set the board version.
                mDCboard.Ininitial_Analyzer();   // initialize the instrument to known state
                // The reference state is set only after Ininitial_Analyzer, so it is applied on
                // top of the initialized board.
                mDCboard.ReferenceStateSet();

                //reset LO2 buffers
                Register_Analyzer.ABUS_Select = 37;
                // The calibrated flag and filter number are set on the object, and RfControl_Write
                // then sends them to the board before the sweep begins.
                mDCboard.AT2Calibratedflag = false;
                mDCboard.SW_2LO_Filter_Num = 0;
                mDCboard.RfControl_Write();

                // One progress step per table entry; condRepeat repeats add extra steps.
                SetProgressBarTotalSteps(Register_Analyzer.myLO_to_AT2.outputfreq.Length);

                // Display test parameters
                strInst = String.Format("DCLO2AmplitudeAdjust");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Detailed, strInst);

                // Print Meas Header Info
                strInst = String.Format("{0,-20}{1,-10}{2,-10}| {3}", "VCOfreq", "VCOATT", "AT2", "TestResult  LL        UL           Result");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Detailed, strInst);

                strInst = String.Format("{0,-20}{1,-10}{2,-10}| {3}", "(MHz)", "(dB)", "(dB)", "(V)         (V)       (V)   ");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Detailed, strInst);

                strInst = String.Format("{0,-20}{1,-10}{2,-10}| {3}", "----", "----", "----", "-----------------------");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Detailed, strInst);


                // Every array indexed by n here (vcoatt, abuslowlimit, abushighlimit and
                // freq_comp) must have at least outputfreq.Length entries, or an
                // IndexOutOfRangeException is thrown.
                for (n = 0; n < Register_Analyzer.myLO_to_AT2.outputfreq.Length; n++)
                {
                    if (!testRepeat && !AbortRequested)
                    {
                        do
                        {
                            //set VCO OUT freq
                            Register_Analyzer.LO2_PLL_value[0] = (decimal)Register_Analyzer.myLO_to_AT2.outputfreq[n];
                            //set attentuation 
                            Register_Analyzer.LO2_PLL_value[6] = (decimal)Register_Analyzer.myLO_to_AT2.vcoatt[n];
                            // Entries 0 and 6 of the static LO2_PLL_value array are set just
                            // above, and this call programs the PLL from them.
                            mDCboard.LO2_PLL_Output_set();
                            //set attenuation 2 and program
                            mDCboard.AT2 = Register_Analyzer.myLO_to_AT2.compensation((double)Register_Analyzer.LO2_PLL_value[0]);
                            mDCboard.RfControl_Write();

                            //read the abus level
                            string rawABUSData;
                            rawABUSData = mDCboard.ABUS_Read();
                            double actValue = 0;
                            // The voltage is read after AT2 has been written, so it reflects this
                            // point's settings.
                            actValue = mDCboard.ABUS_Read_Voltage();

                            //save the value
                            Register_Analyzer.myLO_to_AT2.freq_comp[n] = mDCboard.AT2;

                            // The report line lists the frequency, VCO attenuation and the AT2
                            // value just stored in freq_comp.
                            strReportResult = String.Format("{0,-20}{1,-10}{2,-10}| ", Register_Analyzer.myLO_to_AT2.outputfreq[n], Register_Analyzer.myLO_to_AT2.vcoatt[n], Register_Analyzer.myLO_to_AT2.freq_comp[n]);

                            // n is the point index passed here, and a condRepeat repeats this
                            // point using the same table entry.
                            checkFlagsAndPause(n, actValue, "", out condRepeat, out testRepeat, out abortFlag);
                            if (this.AbortRequested)
                                outcome = PrimaryOutcome.Abort;

                            // The limits are inclusive per point: with a low of 0.5 V and a high
                            // of 1.5 V, a reading of 1.5 V passes.
                            if (actValue >= Register_Analyzer.myLO_to_AT2.abuslowlimit[n] && actValue <= Register_Analyzer.myLO_to_AT2.abushighlimit[n])
                            {
                            }
                            else
                            {
                                outcome = PrimaryOutcome.Fail;
                            }

                            //display on EDD
                            string tmp = String.Format("VCOfreq(double);VCOATT(double);ATT2(double)");
                            // The EDD label joins the three values with semicolons, matching the
                            // three column names in the string above.
                            tmp = String.Format("{0};{1};{2}", Register_Analyzer.myLO_to_AT2.outputfreq[n], Register_Analyzer.myLO_to_AT2.vcoatt[n], Register_Analyzer.myLO_to_AT2.freq_comp[n]);
                            result = MiscUtils.CheckLimits(actValue, Register_Analyzer.myLO_to_AT2.abuslowlimit[n], Register_Analyzer.myLO_to_AT2.abushighlimit[n]);
                            StatusService.UpdateConditionStatus(
                                this,
                                tmp,
                                actValue,
                                Register_Analyzer.myLO_to_AT2.abuslowlimit[n],
                                Register_Analyzer.myLO_to_AT2.abushighlimit[n],
                                (result == true) ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);
                            // Runs once per inner pass, repeats included.
                            IncrementProgress();

                        } while (condRepeat);
                    }
                }
            } while (testRepeat);

            // Reached after the outer loop on every path, whether the outcome is Pass, Fail or
            // Abort, because UserRun has no early return.
            mDCboard.AT2Calibratedflag = true;  // next run will skip the calibration of AT2.

            // Reset to Pass on each outer pass, so only the last pass decides the result.
            return outcome;
        }
        #endregion
    }

    /// <summary>
    /// Cannon 20 Dnc 'LO2 Amplitude Adjust' Measurement
    /// </summary>
    [CalTestAlgorithm(806, "Cannon20DNCLO2AmplitudeAdjust", OperationTypeEnum.Synchronous, OperationRecoverTypeEnum.None),
    DesignerCategory("Code")]
    internal class Cannon20DNCLO2AmplitudeAdjust : DCLO2AmplitudeAdjust
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="Cannon20DNCLO2AmplitudeAdjust"/> class.
        /// </summary>
        /// <param name="container">The container.</param>
        public Cannon20DNCLO2AmplitudeAdjust(IContainer container)
            : base(container)
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="Cannon20DNCLO2AmplitudeAdjust"/> class.
        /// </summary>
        public Cannon20DNCLO2AmplitudeAdjust()
        {
        }
        #endregion
    }
    #endregion
}
