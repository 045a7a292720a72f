/*
 * Runs a sideband-spur test on a downconverter board. For each row of a board-specific CSV table,
 * it tunes the board to an input frequency and drives a signal source at that frequency and level.
 * It then uses a spectrum analyzer to measure the strongest signal in up to four offset windows
 * around the IF the board reports, each relative to the carrier peak. UserSetup must run first,
 * because it obtains both instruments and creates the Register_Analyzer object that UserRun and
 * UserCleanup use. checkFlagsAndPause decides after each window whether the row or the whole sweep
 * repeats, and StatusService receives one record per window. CheckBand maps a frequency to a band
 * index, and tuninglofreq uses that index to compute LO settings and push them to the board
 * through static Register_Analyzer arrays.
 */
namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    #region Using directives
    using System;
    using System.Data;
    using System.Resources;
    using System.Threading;
    using System.Xml.XPath;
    using Agilent.CalTest.ModuleCommon;
    using Agilent.TMDeveloper.ComponentModel;
    using Agilent.Etms.MeasurementDrivers.MBO.Interfaces;
    using Agilent.Etms.MeasurementDrivers.MBO.Standalone;
    using Agilent.ObtPhysics.ModuleDriver.Core;
    using Agilent.ObtPhysics.ModuleDriver.Interfaces;
    using Agilent.ObtPhysics.ModuleDriver.TRxModule;
    using Agilent.SAFaultDetectives.TestLib;
    using Agilent.TMFramework.ComponentModel;
    using Agilent.Apa.Padb;
    using Agilent.Apa.MfgTools;
    using Agilent.Apa.MfgTools.MfgUtils;
    using Agilent.Etms.Drivers.Interfaces;
    using Agilent.NPITestbase.InstrumentControl;
    using Agilent.NPIM943X.Debug;
    using Agilent.NPIM943X.Downconverter;

    #endregion

    /// <summary>
    /// The attribute registers the class with the CalTest framework under number 811 and the name
    /// Cannon20DNCSidebandSpur. All board tuning goes through mDCboard, and all stimulus and
    /// measurement go through mMSG and mPSA.
    /// </summary>
    [System.ComponentModel.DesignerCategory("Code")]
    [CalTestAlgorithm(811, "Cannon20DNCSidebandSpur", OperationTypeEnum.NotSet, OperationRecoverTypeEnum.Restart)]
    internal class Cannon20DNCSidebandSpur : Agilent.CalTest.Modules.M9430xPretest.Measurements.M9430xPretestBase
    {
        #region Locals

        /// <summary>
        /// Empty, so the class carries no latch names. latchValues below takes its length from this
        /// array, which works only because static initializers run in source order and this one
        /// comes first.
        /// </summary>
        private static string[] latchList = new String[] { };
        /// <summary>
        /// Sized from latchList, so it has zero elements. Moving this declaration above latchList
        /// would make the initializer read a null array and fail during type initialization.
        /// </summary>
        private static uint[] latchValues = new uint[latchList.Length];

        /// <summary>
        /// Only tuninglofreq touches this field in the class, setting it to 0 at the start of each
        /// call.
        /// </summary>
        double dTunedCFoffset = 0;

        /// <summary>
        /// Bound to the SA resource and assigned again in UserSetup through SubmoduleService, so it
        /// is usable once setup has run.
        /// </summary>
        [Resource(ResourceKind.PSA, "SA")]
        protected IMXASpectrumAnalyzer mPSA;

        /// <summary>
        /// Bound to the SG resource and likewise reassigned in UserSetup before UserRun or
        /// UserCleanup use it.
        /// </summary>
        [Resource(ResourceKind.SG, "SG")]
        protected IMXGRfSource mMSG;

        /// <summary>
        /// Replaced with a new object on each UserSetup and closed in UserCleanup. UserRun sets its
        /// board version, tuning mode and input frequency, and reads the resulting IF back from
        /// CFoutputFreq.
        /// </summary>
        protected Register_Analyzer mDCboard;  // using class instead of API for DNC board (IF and RF) checkout.
        #endregion

        #region Constructors
        /// <summary>
        /// Hands the container to the base class. The instruments and the board object are still
        /// assigned only in UserSetup.
        /// </summary>
        public Cannon20DNCSidebandSpur(System.ComponentModel.IContainer container)
            : base(container)
        {
        }
        /// <summary>
        /// Leaves every field at its declared default until UserSetup runs.
        /// </summary>
        public Cannon20DNCSidebandSpur()
        {
        }
        #endregion

        #region Methods

        /// <summary>
        /// Gets both instruments by resource name, gives the analyzer a longer I/O timeout and
        /// builds a fresh board object. base.UserSetup runs before these steps.
        /// </summary>
        protected override void UserSetup()
        {
            base.UserSetup();
            // Both lookups pass true to GetSubmodule. The casts throw InvalidCastException if the
            // returned object does not implement the requested interface.
            mPSA = (IMXASpectrumAnalyzer)SubmoduleService.GetSubmodule(this, "SA", typeof(IMXASpectrumAnalyzer), true);
            mMSG = (IMXGRfSource)SubmoduleService.GetSubmodule(this, "SG", typeof(IMXGRfSource), true);

            // The value is in milliseconds, so every analyzer read, including the *OPC? waits
            // after the averaged narrow-bandwidth sweeps in UserRun, must finish within 10 s.
            mPSA.DirectIOCommands.TimeOutmSec = 10000;

            // UserRun must set DNCBoardVersion and call Ininitial_Analyzer on this object before
            // any tuning.
            mDCboard = new Register_Analyzer();

        }


        /// <summary>
        /// Resets the source, clears both instruments' I/O and closes the board before the base
        /// cleanup. It dereferences mMSG, mPSA and mDCboard, so it relies on UserSetup having
        /// assigned them.
        /// </summary>
        protected override void UserCleanup()
        {
            // Reset instrument to safe settings
            mMSG.DirectIOCommands.WriteDevice("*RST");


            mPSA.DirectIOCommands.Clear();
            mMSG.DirectIOCommands.Clear();
            // The board is closed before base.UserCleanup, the reverse of setup, where the base
            // runs first.
            mDCboard.Close_Analyzer();
            base.UserCleanup();
        }


        /// <summary>
        /// Maps an input frequency in MHz to a band index from 0 to 11. Ranges are tested in order,
        /// so a shared edge goes to the earlier band: 230 gives 0, 510 gives 1 and 3200 gives 5.
        /// IsWLAN80Plus only matters between 5650 and 6000.
        /// </summary>
        protected int CheckBand(double inputfreq, bool IsWLAN80Plus)
        {
            // Stays -99 for anything below 10 or above 6000, including a NaN input, because every
            // range comparison then fails.
            int BandD = -99;

            if ((inputfreq >= 10) && (inputfreq <= 230))
            {
                BandD = 0;
            }
            else if ((inputfreq > 230) && (inputfreq <= 510))
            {
                BandD = 1;
            }
            else if ((inputfreq > 510) && (inputfreq <= 820))
            {
                BandD = 2;
            }
            else if ((inputfreq > 820) && (inputfreq <= 1000))
            {
                BandD = 3;
            }
            else if ((inputfreq > 1000) && (inputfreq <= 2110))
            {
                BandD = 4;
            }
            else if ((inputfreq > 2110) && (inputfreq <= 3200))
            {
                BandD = 5;
            }
            else if ((inputfreq >= 3200) && (inputfreq <= 3310))
            {
                // Reached only above 3200, because exactly 3200 was taken by band 5. In the same
                // way, 3310, 3620 and 3900 fall into band 6, 7 and 8 respectively.
                BandD = 6;
            }
            else if ((inputfreq >= 3310) && (inputfreq <= 3620))
            {
                BandD = 7;
            }
            else if ((inputfreq >= 3620) && (inputfreq <= 3900))
            {
                BandD = 8;
            }
            else if ((inputfreq >= 3900) && (inputfreq <= 4500))
            {
                BandD = 9;
            }
            else if ((inputfreq >= 4500) && (inputfreq <= 6000))
            {
                // The 6100 bound never applies, because the outer range ends at 6000. So 5650 to
                // 6000 with the flag set gives 11, and the rest of 4500 to 6000 gives 10.
                if ((inputfreq >= 5650) && (inputfreq <= 6100) && IsWLAN80Plus)
                    BandD = 11; // wifi 80+ applications
                else
                    BandD = 10;
            }

            return BandD;
        }

        /// <summary>
        /// Works out the LO2 and LO1 settings for one input frequency and sends both over SPI. On
        /// Cannon20 it starts from the nominal 300 MHz IF offset on every call and writes the
        /// resulting IF to the board's CFoutputFreq.
        /// </summary>
        public void tuninglofreq(double inputfreq, string band)
        {
            // All values here are in MHz. The Cannon20 branch adds or subtracts the two smaller
            // offsets, and uses the 6800 value only in its two top bands.
            double BGoffset = 1700;   //BG offset 1700 MHz
            double AMoffsetW = 300;  // WTA = 300 MHz
            double AMoffsetC = 6800; // CTA = 6800 MHz
            double AMoffsetCP5 = 50; // CP5 = 50 MHz
            // BG_offset_cal and AM_offset_cal2 start at 1697.5 and 6795. When IsBealge22HW is
            // false, the Beagle Band0 and Band3 paths read the first of these. The Beagle Band4
            // and fallback paths read the second before overwriting it.
            double BG_offset_cal = 1697.5;
            double AM_offset_cal = AMoffsetW;
            double AM_offset_cal2 = 6795;
            // tmpLO2_2p5 and AM_offset_cal2 become the LO2 and LO1 values sent at the end. A board
            // version with no case below sends these starting values, 50 and 6795, unchanged.
            double tmpLO2_2p5 = AMoffsetCP5;
            bool IsWLAN80Plus = false;
            int CheckBandReturn = -99;
            // Starting IF of 300. Cannon20 cases 9, 10, 11 and the default never assign it, so
            // those bands always report 300, and LO1 absorbs any rounding instead.
            double tempfreq = 300;


            dTunedCFoffset = 0;

                    // Only Cannon20 and the two Beagle versions have branches. Any other version
                    // goes straight to the SPI writes with the starting values.
                    switch (mDCboard.DNCBoardVersion)
                    {
                        case Register_Analyzer.BoardVersion.Cannon20:
                            {
                                // Cannon20 starts from the nominal 300 MHz IF offset, as the
                                // Beagle branches do.
                                AM_offset_cal = AMoffsetW;  // for forward and 80+ applications

                                // string.Equals is ordinal and case-sensitive, so only the exact
                                // text WLAN80Plus sets the flag, and a null band leaves it false.
                                if (string.Equals(band, "WLAN80Plus"))//for 80+ applications
                                    IsWLAN80Plus = true;

                                // The band index picks a formula below. Cases 0 to 8 round LO2 and
                                // derive the IF from it, so a rounding step shows up in the IF
                                // written to CFoutputFreq.
                                CheckBandReturn = CheckBand(inputfreq, IsWLAN80Plus);
                                switch (CheckBandReturn)
                                    {
                                        case 0: // 10-230
                                        case 2: // 510-820
                                            {
                                                // Example: 100 MHz gives 100 + 1700 + 300 = 2100,
                                                // already on the 2.5 MHz grid, so the IF is -1700 +
                                                // 2100 - 100 = 300 and LO1 is 3400. At 101.3 MHz,
                                                // 2101.3 rounds to 2102.5 and the IF becomes 301.2.
                                                double tmpLO2 = inputfreq + BGoffset + AM_offset_cal;
                                                // Rounds to the nearest multiple of 2.5, with halves
                                                // going up: 2101.25 / 2.5 = 840.5, adding 0.5 floors
                                                // to 841, and the result is 2102.5.
                                                tmpLO2_2p5 = Math.Floor((tmpLO2 / 2.5) + 0.5) * 2.5;
                                                BG_offset_cal = BGoffset;
                                                tempfreq = -BG_offset_cal + tmpLO2_2p5 - inputfreq;
                                                AM_offset_cal2 = BG_offset_cal * 2d;
                                                break;
                                            }
                                        case 1:  //low band   230-510
                                        case 3:
                                            {
                                                // Here LO2 sits 300 below input plus 1700 and the IF
                                                // sign is reversed: 400 MHz gives LO2 1800 and IF
                                                // 1700 - 1800 + 400 = 300, with LO1 at 3400.
                                                double tmpLO2 = inputfreq + BGoffset - AM_offset_cal;
                                                tmpLO2_2p5 = Math.Floor((tmpLO2 / 2.5) + 0.5) * 2.5;
                                                BG_offset_cal = BGoffset;
                                                tempfreq = BG_offset_cal - tmpLO2_2p5 + inputfreq;
                                                AM_offset_cal2 = BG_offset_cal * 2D;
                                                break;
                                            }
                                        case 4:  // 1000-2110
                                            {

                                                // No 1700 term in this band: 1500 MHz gives LO2 1800
                                                // and IF 1800 - 1500 = 300. LO1 is still set to
                                                // 3400.
                                                double tmpLO2 = inputfreq + AM_offset_cal;
                                                tmpLO2_2p5 = Math.Floor((tmpLO2 / 2.5) + 0.5) * 2.5;
                                                tempfreq = tmpLO2_2p5 - inputfreq;
                                                BG_offset_cal = BGoffset;
                                                AM_offset_cal2 = BG_offset_cal * 2D;
                                                break;
                                            }
                                        case 5: // 2110-3200
                                            {
                                                // LO2 sits 300 below the input: 2500 MHz gives LO2
                                                // 2200 and IF 2500 - 2200 = 300.
                                                double tmpLO2 = inputfreq - AM_offset_cal;
                                                tmpLO2_2p5 = Math.Floor((tmpLO2 / 2.5) + 0.5) * 2.5;
                                                tempfreq = inputfreq - tmpLO2_2p5;
                                                BG_offset_cal = BGoffset;
                                                AM_offset_cal2 = BG_offset_cal * 2D;
                                                break;
                                            }
                                        case 6: // 3200-3310
                                        case 8: // 3620-3900
                                            {
                                                // 3700 MHz gives LO2 3700 - 1700 + 300 = 2300 and IF
                                                // 1700 + 2300 - 3700 = 300.
                                                double tmpLO2 = inputfreq - BGoffset + AM_offset_cal;
                                                tmpLO2_2p5 = Math.Floor((tmpLO2 / 2.5) + 0.5) * 2.5;
                                                BG_offset_cal = BGoffset;
                                                tempfreq = BG_offset_cal + tmpLO2_2p5 - inputfreq;
                                                AM_offset_cal2 = BG_offset_cal * 2D;
                                                break;
                                            }
                                        case 7: // 3310 - 3620
                                            {
                                                // Same formula as case 5: 3500 MHz gives LO2 3200
                                                // and IF 300.
                                                double tmpLO2 = inputfreq - AM_offset_cal;
                                                tmpLO2_2p5 = Math.Floor((tmpLO2 / 2.5) + 0.5) * 2.5;
                                                tempfreq = inputfreq - tmpLO2_2p5;
                                                BG_offset_cal = BGoffset;
                                                AM_offset_cal2 = BG_offset_cal * 2D;
                                                break;
                                            }
                                        case 9:  // 3900-4500
                                            {
                                                // LO1 is built from the rounded LO2, so the IF stays
                                                // 300. Example: 4001 MHz gives 6800 - 4001 - 300 =
                                                // 2499, which rounds to 2500, and LO1 becomes 2500 +
                                                // 4001 + 300 = 6801.
                                                double tmpLO2 = AMoffsetC - inputfreq - AM_offset_cal;
                                                tmpLO2_2p5 = Math.Floor((tmpLO2 / 2.5) + 0.5) * 2.5;
                                                BG_offset_cal = BGoffset;
                                                double tmpLO1 = tmpLO2_2p5 + inputfreq + AM_offset_cal;
                                                AM_offset_cal2 = tmpLO1;
                                                break;
                                            }
                                        case 10: // non Wifi non Wifi80+
                                        case 11: // Wifi80+
                                            {
                                                // The 300 term has the opposite sign from case 9,
                                                // and bands 10 and 11 share this formula, so the
                                                // WLAN80Plus flag does not change the values sent.
                                                // Example: 5000 MHz gives LO2 2100 and LO1 2100 +
                                                // 5000 - 300 = 6800.
                                                double tmpLO2 = AMoffsetC - inputfreq + AM_offset_cal;
                                                tmpLO2_2p5 = Math.Floor((tmpLO2 / 2.5) + 0.5) * 2.5;
                                                BG_offset_cal = BGoffset;
                                                double tmpLO1 = tmpLO2_2p5 + inputfreq - AM_offset_cal;
                                                AM_offset_cal2 = tmpLO1;
                                                break;
                                            }
                                        default:
                                            {
                                                // Reached when CheckBand returns -99. The offset is
                                                // recomputed so that LO2 + 300 - input is exact, and
                                                // LO1 is twice that offset: 5 MHz gives LO2 1405,
                                                // offset 1700 and LO1 3400.
                                                double tmpLO2 = inputfreq + BGoffset - AM_offset_cal;
                                                tmpLO2_2p5 = Math.Floor((tmpLO2 / 2.5) + 0.5) * 2.5;
                                                BG_offset_cal = tmpLO2_2p5 + AM_offset_cal - inputfreq;
                                                AM_offset_cal2 = BG_offset_cal * 2D;
                                                break;
                                            }
                                    }

                                    // Only the Cannon20 branch writes CFoutputFreq. The Beagle
                                    // branches leave whatever value the board object already
                                    // holds.
                                    mDCboard.CFoutputFreq = tempfreq;
                                    break;

                            }

                        case Register_Analyzer.BoardVersion.Beagle_Bone:
                        case Register_Analyzer.BoardVersion.Beagle_Bone_2p2:
                            {
                                // The Beagle branches select by the caller's band string rather
                                // than by CheckBand, and some of their paths send LO2 without grid
                                // rounding.
                                if (string.Equals(band, "Band0"))
                                {
                                    // When IsBealge22HW is true and the input is 600 to 800 MHz,
                                    // LO2 is set 260 above the input without rounding, and LO1
                                    // keeps its starting 6795.
                                    if ((mDCboard.IsBealge22HW == true) && (inputfreq >= 600) && (inputfreq <= 800))
                                    {
                                        double tmpLO2 = inputfreq + 260;
                                        tmpLO2_2p5 = tmpLO2;
                                    }
                                    else if (mDCboard.IsBealge22HW == true)
                                    {
                                        // The 1700 offset is used and then recomputed from the
                                        // rounded LO2, so LO1 absorbs the rounding: 100 MHz gives
                                        // LO2 1500 and LO1 2 × (1500 + 300 - 100) = 3400.
                                        double tmpLO2 = inputfreq + BGoffset - AM_offset_cal;
                                        tmpLO2_2p5 = Math.Floor((tmpLO2 / 2.5) + 0.5) * 2.5;

                                        BG_offset_cal = tmpLO2_2p5 + AM_offset_cal - inputfreq;

                                        AM_offset_cal2 = BG_offset_cal * 2D;
                                    }
                                    else
                                    {
                                        // Uses the starting 1697.5 instead: 100 MHz gives LO2
                                        // 1497.5, offset 1497.5 + 300 - 100 = 1697.5 and LO1 3395.
                                        double tmpLO2 = inputfreq + BG_offset_cal - AM_offset_cal;
                                        tmpLO2_2p5 = Math.Floor((tmpLO2 / 2.5) + 0.5) * 2.5;

                                        BG_offset_cal = tmpLO2_2p5 + AM_offset_cal - inputfreq;

                                        AM_offset_cal2 = BG_offset_cal * 2D;
                                    }
                                }
                                else if (string.Equals(band, "Band1"))
                                {
                                    // Band1 and Band2 send LO2 300 above or below the input
                                    // without grid rounding, with LO1 fixed at 3400.
                                    double tmpLO2 = inputfreq + AM_offset_cal;

                                    tmpLO2_2p5 = tmpLO2;
                                    BG_offset_cal = BGoffset;
                                    AM_offset_cal2 = BG_offset_cal * 2D;
                                }
                                else if (string.Equals(band, "Band2"))
                                {
                                    double tmpLO2 = inputfreq - AM_offset_cal;
                                    tmpLO2_2p5 = tmpLO2;
                                    BG_offset_cal = BGoffset;
                                    AM_offset_cal2 = BG_offset_cal * 2D;
                                }
                                else if (string.Equals(band, "Band3"))
                                {
                                    // Mirrors Band0 with LO2 below the input: 3700 MHz gives LO2
                                    // 2300, offset 3700 + 300 - 2300 = 1700 and LO1 3400.
                                    if (mDCboard.IsBealge22HW == true)
                                    {
                                        double tmpLO2 = inputfreq - BGoffset + AM_offset_cal;
                                        tmpLO2_2p5 = Math.Floor((tmpLO2 / 2.5) + 0.5) * 2.5;

                                        BG_offset_cal = inputfreq + AM_offset_cal - tmpLO2_2p5;

                                        AM_offset_cal2 = BG_offset_cal * 2D;
                                    }
                                    else
                                    {
                                        // With 1697.5, 3700 MHz gives 2302.5, already a multiple
                                        // of 2.5, so the offset stays 1697.5 and LO1 is 3395.
                                        double tmpLO2 = inputfreq - BG_offset_cal + AM_offset_cal;
                                        tmpLO2_2p5 = Math.Floor((tmpLO2 / 2.5) + 0.5) * 2.5;
                                        BG_offset_cal = inputfreq + AM_offset_cal - tmpLO2_2p5;
                                        AM_offset_cal2 = BG_offset_cal * 2D;
                                    }
                                }
                                else  if (string.Equals(band, "Band4"))
                                {
                                    // Starts from the initial 6795 rather than 6800 and halves
                                    // LO1: 4000 MHz gives LO2 2495 and LO1 (2495 + 4300) / 2 =
                                    // 3397.5.
                                    double tmpLO2 = AM_offset_cal2 - inputfreq - AM_offset_cal;
                                    tmpLO2_2p5 = Math.Floor((tmpLO2 / 2.5) + 0.5) * 2.5;
                                    BG_offset_cal = BGoffset;
                                    double tmpLO1 = tmpLO2_2p5 + inputfreq + AM_offset_cal;
                                    AM_offset_cal2 = tmpLO1 / 2D;
                                }
                                else
                                {
                                    // Any other band string, null included, lands here: 5000 MHz
                                    // gives LO2 2095 and LO1 (2095 + 4700) / 2 = 3397.5.
                                    double tmpLO2 = AM_offset_cal2 - inputfreq + AM_offset_cal;
                                    tmpLO2_2p5 = Math.Floor((tmpLO2 / 2.5) + 0.5) * 2.5;
                                    BG_offset_cal = BGoffset;
                                    double tmpLO1 = tmpLO2_2p5 + inputfreq - AM_offset_cal;
                                    AM_offset_cal2 = tmpLO1 / 2D;
                                }
                                break;
                            }
                    }


                    // Each value goes into a static Register_Analyzer array, shared across
                    // instances, just before the matching Output_set call. The decimal casts throw
                    // OverflowException on NaN or infinite values.
                    Register_Analyzer.LO2_PLL_value[0] = (decimal)tmpLO2_2p5; 
                    mDCboard.LO2_PLL_Output_set();  // SPI command delivery, LO2 Freq

                    Register_Analyzer.LO1_value[0] = (decimal)AM_offset_cal2; 
                    mDCboard.LO1_Output_set();  // SPI command delivery, LO1 Freq

                    Thread.Sleep(10);
        }

        /// <summary>
        /// Runs the table-driven sweep and returns Pass, Fail or Aborted. The outcome is reset to
        /// Pass at the start of every sweep, so only the final sweep decides the result.
        /// </summary>
        public override PrimaryOutcome UserRun(object[] passParameters)
        {


            // testRepeat and condRepeat are filled by checkFlagsAndPause and steer the outer and
            // inner loops respectively.
            bool testRepeat = false;
            bool condRepeat = false;
            bool abortFlag = false;
            int tempops = OperationNumber;
            string str;
            string strReturn = null;
            string Band;
            double arrayFreq;
            double SpecLL;
            double SpecUL;
            double Mes;
            double InputLevel;
            double SignalLevel;
            double RBW;
            // Holds the IF reported by the board after tuning. The analyzer centre and every
            // offset window are placed relative to it.
            double IFfreq = 300;
            int TuningMode;

            int[] arrayMode = new int[7];
            PrimaryOutcome myPrimaryOutcome = PrimaryOutcome.Pass;

            double arrayFreqRange, arrayStopFreq;

            // The board version comes from ProductType(0) cast to the enum, and it picks the CSV
            // table below.
            mDCboard.DNCBoardVersion = (Register_Analyzer.BoardVersion)ProductType(0);
            // The version is set before Ininitial_Analyzer and ReferenceStateSet, and then an
            // initial tuning is applied before any table row.
            mDCboard.Ininitial_Analyzer();
            mDCboard.ReferenceStateSet();
            // The decimal constructor takes the low, mid and high 32-bit words, a sign and a
            // scale, so 1025 with scale 1 is 102.5.
            mDCboard.inputfreq = new decimal(1025,0,0,false,1);
            mDCboard.InputFreq_to_VCOfreq();
            mDCboard.InputFreq_to_Channelswitch();

            // Beagle_Bone and any unlisted version share one table file. Only Beagle_Bone_2p2 and
            // Cannon20 have their own.
            switch (mDCboard.DNCBoardVersion)
            {
                case Register_Analyzer.BoardVersion.Beagle_Bone_2p2:
                    mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv\\DCSidebandSpurBeagle2.2.csv");
                    break;
                case Register_Analyzer.BoardVersion.Beagle_Bone:

                    mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv\\DCSidebandSpur.csv");
                    break;
                case Register_Analyzer.BoardVersion.Cannon20:

                    mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv\\Cannon20\\DCSidebandSpurCannon20.csv");
                    break;
                default:
                    mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv\\DCSidebandSpur.csv");
                    break;
            }



            // Each key names one table row. GetData below looks up columns by the key's string
            // form.
            mSubTests = mDrivingData.GetKeyDataList();


            // The total equals the row count, but IncrementProgress runs once per inner-loop pass,
            // so skipped rows add no step and repeated rows add more than one.
            SetProgressBarTotalSteps(mSubTests.Count);
            SetProgressBarTotalSteps(mSubTests.Count);



            // The whole sweep repeats as long as checkFlagsAndPause leaves testRepeat set to true.
            do
            {
                // Reset on every sweep, so failures from an earlier sweep do not carry into a
                // repeated one.
                myPrimaryOutcome = PrimaryOutcome.Pass;


                testRepeat = false;
                int i = 0;
                // Each sweep starts with a full analyzer preset and external reference, then a 1
                // MHz span at 300 MHz, a 10 kHz resolution bandwidth and single-sweep mode. Later
                // steps trigger each sweep with :INITiate:IMMediate.
                mPSA.DirectIOCommands.WriteDevice(":SYSTem:PRESet");
                mPSA.DirectIOCommands.WriteDevice("SENS:ROSC:SOUR EXT");
                mPSA.DirectIOCommands.WriteDevice(":SENSe:FREQuency:CENTer 300 MHz");
                mPSA.DirectIOCommands.WriteDevice(":SENSe:FREQuency:Span 1 MHz");
                mPSA.DirectIOCommands.WriteDevice(":SENSe:BANDwidth:RESolution 10  kHz");
                mPSA.DirectIOCommands.WriteDevice(":DISPlay:WINDow:TRACe:Y:RLEVel 10 dBm");
                mPSA.DirectIOCommands.WriteDevice(":INITiate:CONTinuous OFF");
                // The *OPC? query followed by a read holds the code until the analyzer has
                // finished the commands before it.
                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                mPSA.DirectIOCommands.ReadDevice(ref strReturn);

                // The source is reset and its output switched on once per sweep. Frequency and
                // level are set per row.
                mMSG.DirectIOCommands.WriteDevice("*RST");
                mMSG.DirectIOCommands.WriteDevice(":OUTPut:STATe ON");
                mMSG.DirectIOCommands.WriteDevice("*OPC?");
                mMSG.DirectIOCommands.ReadDevice(ref strReturn);

                // The computer name is logged as the station name ahead of the results table.
                sStationName = System.Windows.Forms.SystemInformation.ComputerName;
                str = string.Format("TestStation: {0}", sStationName);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Level1, str);

                str = string.Format("DCSidebandSpur");

                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Level1, str);

                // The header is three text rows plus a dashed rule, each with six left-aligned
                // 10-character columns and a trailing result field.
                str = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}{5,-10}| {6}", "Band", "Tuning", "RF", "offset","offset","Singal", "TestResult  LL        UL           Result");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Level1, str);

                str = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}{5,-10}| {6}", "", "Mode", "Freq", "start", "stop","Level", "");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Level1, str);

                str = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}{5,-10}| {6}", "", "","(MHz)", "(kHz)", "(kHz)","(dBm)","(dBc)      (dBc)     (dBc)   ");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Level1, str);

                str = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}{5,-10}| {6}", "", "----", "----", "----", "----", "----", "-----------------------");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Level1, str);

                // Each sweep, including a repeated one, restarts from the first row.
                i = 0;
                while (i < mSubTests.Count)
                {
                    // Columns are read by exact header name. The first window comes from
                    // OffsetStart1 and OffsetStop1 in kHz and is always measured.
                    mDrivingData.GetData(mSubTests[i].ToString(), "Band", out Band);
                    mDrivingData.GetData(mSubTests[i].ToString(), "TuningMode", out TuningMode);
                    mDrivingData.GetData(mSubTests[i].ToString(), "InputFreq(MHz)", out arrayFreq);
                    mDrivingData.GetData(mSubTests[i].ToString(), "OffsetStart1(kHz)", out arrayFreqRange);
                    mDrivingData.GetData(mSubTests[i].ToString(), "OffsetStop1(kHz)", out arrayStopFreq);
                    mDrivingData.GetData(mSubTests[i].ToString(), "InputLevel(dBm)", out InputLevel);
                    mDrivingData.GetData(mSubTests[i].ToString(), "LL(dB)", out SpecLL);
                    mDrivingData.GetData(mSubTests[i].ToString(), "UL(dB)", out SpecUL);

                    // When IsBealge22HW is true, the board's IsWLAN11ACSpecial flag follows the
                    // row's band. Otherwise, WLAN80Plus rows are skipped entirely, with no
                    // measurement, status record or progress step.
                    if (mDCboard.IsBealge22HW == true)
                    {
                        if (string.Equals(Band, "WLAN80Plus"))//for Wifi80+ applications
                            mDCboard.IsWLAN11ACSpecial = true;
                        else
                            mDCboard.IsWLAN11ACSpecial = false;
                    }
                    else if (string.Equals(Band, "WLAN80Plus"))//for Cannon20 Wifi80+ applications
                    {
                        // i is advanced here because continue bypasses the increment at the bottom
                        // of the row loop.
                        i++;
                        continue;
                    }


                    // Once testRepeat turns true in a sweep, the remaining rows of that sweep are not
                    // measured.
                    if ((!testRepeat) && (!AbortRequested))
                    {
                        // A row is measured again for as long as checkFlagsAndPause returns
                        // condRepeat as true.
                        do
                        {
                            // Mode 1 sets the flag and any other mode clears it.
                            mDCboard.LOTuningMode = (TuningMode == 1);
                            // The board tunes itself from inputfreq and the tuning mode, then the
                            // IF is read back from CFoutputFreq below.
                            mDCboard.inputfreq = (decimal)arrayFreq;
                            mDCboard.InputFreq_to_VCOfreq();
                            mDCboard.InputFreq_to_Channelswitch();  // SPI command delivery, LO2 Freq and Synth filter, and Chanel swicth setting
                            Thread.Sleep(10);
                            // The analyzer centre and the offset windows follow the IF the board
                            // reports after tuning.
                            IFfreq = mDCboard.CFoutputFreq;
                            str = string.Format(":SENSe:FREQuency:CENTer {0} MHz", mDCboard.CFoutputFreq);
                            mPSA.DirectIOCommands.WriteDevice(str);

                            mPSA.DirectIOCommands.WriteDevice("*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref strReturn);

                            // The source is set to the row's input frequency and level after the
                            // analyzer is centred, and *OPC? then waits for it.
                            str = string.Format(":SOURce:FREQuency:CW {0} MHz", arrayFreq);
                            mMSG.DirectIOCommands.WriteDevice(str);

                            str = string.Format(":SOURce:POWer:AMPLitude {0} dBm", InputLevel);
                            mMSG.DirectIOCommands.WriteDevice(str);

                            mMSG.DirectIOCommands.WriteDevice("*OPC?");
                            mMSG.DirectIOCommands.ReadDevice(ref strReturn);

                            // The carrier sweep uses a 1 MHz span around the IF at a 10 dBm
                            // reference level. Its marker peak becomes SignalLevel in dBm.
                            mPSA.DirectIOCommands.WriteDevice(":SENSe:FREQuency:Span 1 MHz");
                            mPSA.DirectIOCommands.WriteDevice(":SENSe:BANDwidth:RESolution 10  kHz");
                            mPSA.DirectIOCommands.WriteDevice(":DISPlay:WINDow:TRACe:Y:RLEVel 10 dBm");

                            mPSA.DirectIOCommands.WriteDevice("*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref strReturn);

                            mPSA.DirectIOCommands.WriteDevice(":INITiate:IMMediate");
                            mPSA.DirectIOCommands.WriteDevice("*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref strReturn);
                            mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:MAXimum");
                            mPSA.DirectIOCommands.WriteDevice("*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref strReturn);
                            mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:Y?");
                            mPSA.DirectIOCommands.ReadDevice(ref str);
                            SignalLevel = Convert.ToDouble(str);

                            // The resolution bandwidth follows the window width in kHz: up to 100
                            // gives 0.030 kHz, above 100 up to 1000 gives 10 kHz, and wider gives
                            // 100 kHz. Example: 50 to 150 gets 0.030, and 200 to 1200 gets 10. A
                            // stop below the start also takes the first branch.
                            if ((arrayStopFreq - arrayFreqRange) <= 100)
                            {
                                RBW = 0.030;
                            }
                            else if ((arrayStopFreq - arrayFreqRange) <= 1000&& (arrayStopFreq - arrayFreqRange) > 100)
                            {
                                RBW = 10;
                            }
                            else
                            {
                                RBW = 100;
                            }

                            // Offsets in kHz are added to the reported IF. For example 50 kHz on
                            // a 300 MHz IF gives a start of 300.05 MHz.
                            str = string.Format(":SENSe:FREQuency:START {0} MHz",IFfreq+arrayFreqRange/1000);
                            mPSA.DirectIOCommands.WriteDevice(str);

                            str = string.Format(":SENSe:FREQuency:STOP {0} MHz", IFfreq+arrayStopFreq/1000);
                            mPSA.DirectIOCommands.WriteDevice(str);

                            str = string.Format(":SENSe:BANDwidth:RESolution {0} kHz", RBW);
                            mPSA.DirectIOCommands.WriteDevice(str);
                            // The spur windows use a -40 dBm reference level and 10 dB
                            // attenuation, unlike the carrier sweep at 10 dBm.
                            mPSA.DirectIOCommands.WriteDevice(":DISPlay:WINDow:TRACe:Y:RLEVel -40 dBm");
                            mPSA.DirectIOCommands.WriteDevice("*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref strReturn);

                            mPSA.DirectIOCommands.WriteDevice("POW:ATT 10");
                            mPSA.DirectIOCommands.WriteDevice("*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref strReturn);
                            mPSA.DirectIOCommands.WriteDevice(":SENSe:AVERage:COUNt 5"); //to improve accuracy
                            mPSA.DirectIOCommands.WriteDevice(":SENSe:AVERage:STATe ON");
                            mPSA.DirectIOCommands.WriteDevice(":INITiate:IMMediate");
                            mPSA.DirectIOCommands.WriteDevice("*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref strReturn);
                            mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:MAXimum");
                            mPSA.DirectIOCommands.WriteDevice("*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref strReturn);
                            mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:Y?");
                            mPSA.DirectIOCommands.ReadDevice(ref str);
                            Mes = Convert.ToDouble(str);
                            // Averaging is switched off after each window, so the next carrier
                            // sweep runs unaveraged. The next window switches it back on.
                            mPSA.DirectIOCommands.WriteDevice(":SENSe:AVERage:STATe OFF");
                            mPSA.DirectIOCommands.WriteDevice("*OPC?");
                            mPSA.DirectIOCommands.ReadDevice(ref strReturn);
                            // The result is in dBc: a -70 dBm spur against a -10 dBm carrier gives
                            // -60, which is then compared with the dBc limits.
                            Mes = Mes - SignalLevel;

                            str = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}{5,-10}| ", Band, TuningMode, arrayFreq, arrayFreqRange, arrayStopFreq, SignalLevel);
                            // The limits are inclusive. Any out-of-limit window turns the outcome
                            // to Fail, and nothing sets it back to Pass until the next sweep.
                            if ((Mes >= SpecLL) && (Mes <= SpecUL))
                            {
                            }
                            else
                            {
                                myPrimaryOutcome = PrimaryOutcome.Fail;
                            }
                            // The first window assigns condRepeat and testRepeat outright, which
                            // clears values left from the previous pass. Later windows only OR
                            // their flags in.
                            checkFlagsAndPause(i, Mes, "", out condRepeat, out testRepeat, out abortFlag);
                            // AbortRequested is checked after each window. Once it is set, the
                            // guard on the row loop stops further rows from being measured.
                            if (AbortRequested)
                                myPrimaryOutcome = PrimaryOutcome.Aborted;

                            strReturn = string.Format("Band(string);TuningMode(double);RFfreq(double);OffsetStart(double);OffsetStop(double);SignalLevel(double)");
                            // The condition key joins the band, tuning mode, input frequency,
                            // window start and stop, and carrier level with semicolons.
                            strReturn = string.Format("{0};{1};{2};{3};{4};{5}", Band, TuningMode, arrayFreq, arrayFreqRange, arrayStopFreq, SignalLevel);

                            // The status record follows MiscUtils.CheckLimits: Pass when it
                            // returns true, otherwise Warning, separately from the outcome set
                            // above.
                            if (MiscUtils.CheckLimits(Mes, SpecLL, SpecUL))
                            {
                                StatusService.UpdateConditionStatus(this, strReturn, Mes,
                                             SpecLL, SpecUL, CalTestStatusEnum.Pass);

                            }
                            else
                            {
                                StatusService.UpdateConditionStatus(this, strReturn, Mes,
                                             SpecLL, SpecUL, CalTestStatusEnum.Warning);

                            }


                            // Windows 2 to 4 reuse this pass's carrier level and IF. Each is
                            // measured only when its start offset is non-zero, so a window
                            // starting at 0 kHz counts as absent.
                            mDrivingData.GetData(mSubTests[i].ToString(), "OffsetStart2(kHz)", out arrayFreqRange);
                            mDrivingData.GetData(mSubTests[i].ToString(), "OffsetStop2(kHz)", out arrayStopFreq);

                            if (arrayFreqRange != 0)
                            {

                                if ((arrayStopFreq - arrayFreqRange) <= 100)
                                {
                                    RBW = 0.030;
                                }
                                else if ((arrayStopFreq - arrayFreqRange) <= 1000 && (arrayStopFreq - arrayFreqRange) > 100)
                                {
                                    RBW = 10;
                                }
                                else
                                {
                                    RBW = 100;
                                }

                                str = string.Format(":SENSe:FREQuency:START {0} MHz", IFfreq + arrayFreqRange / 1000);
                                mPSA.DirectIOCommands.WriteDevice(str);

                                str = string.Format(":SENSe:FREQuency:STOP {0} MHz", IFfreq + arrayStopFreq / 1000);
                                mPSA.DirectIOCommands.WriteDevice(str);

                                str = string.Format(":SENSe:BANDwidth:RESolution {0} kHz", RBW);
                                mPSA.DirectIOCommands.WriteDevice(str);
                                mPSA.DirectIOCommands.WriteDevice(":DISPlay:WINDow:TRACe:Y:RLEVel -40 dBm");
                                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref strReturn);

                                mPSA.DirectIOCommands.WriteDevice("POW:ATT 10");
                                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref strReturn);
                                mPSA.DirectIOCommands.WriteDevice(":SENSe:AVERage:COUNt 5"); //to improve accuracy
                                mPSA.DirectIOCommands.WriteDevice(":SENSe:AVERage:STATe ON");
                                mPSA.DirectIOCommands.WriteDevice(":INITiate:IMMediate");
                                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref strReturn);
                                mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:MAXimum");
                                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref strReturn);
                                mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:Y?");
                                mPSA.DirectIOCommands.ReadDevice(ref str);
                                Mes = Convert.ToDouble(str);
                                mPSA.DirectIOCommands.WriteDevice(":SENSe:AVERage:STATe OFF");
                                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref strReturn);
                                Mes = Mes - SignalLevel;

                                str = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}{5,-10}| ", Band, TuningMode, arrayFreq, arrayFreqRange, arrayStopFreq, SignalLevel);
                                if ((Mes >= SpecLL) && (Mes <= SpecUL))
                                {
                                }
                                else
                                {
                                    myPrimaryOutcome = PrimaryOutcome.Fail;
                                }
                                // Separate locals keep this window's flags from overwriting
                                // earlier ones. With OR, any window that asks for a repeat repeats
                                // the row or the sweep.
                                bool windowCondRepeat, windowTestRepeat;
                                checkFlagsAndPause(i, Mes, "", out windowCondRepeat, out windowTestRepeat, out abortFlag);
                                condRepeat |= windowCondRepeat;
                                testRepeat |= windowTestRepeat;
                                if (AbortRequested)
                                    myPrimaryOutcome = PrimaryOutcome.Aborted;

                                strReturn = string.Format("Band(string);TuningMode(double);RFfreq(double);OffsetStart(double);OffsetStop(double);SignalLevel(double)");
                                strReturn = string.Format("{0};{1};{2};{3};{4};{5}", Band, TuningMode, arrayFreq, arrayFreqRange, arrayStopFreq, SignalLevel);

                                if (MiscUtils.CheckLimits(Mes, SpecLL, SpecUL))
                                {
                                    StatusService.UpdateConditionStatus(this, strReturn, Mes,
                                                 SpecLL, SpecUL, CalTestStatusEnum.Pass);

                                }
                                else
                                {
                                    StatusService.UpdateConditionStatus(this, strReturn, Mes,
                                                 SpecLL, SpecUL, CalTestStatusEnum.Warning);

                                }
                            }

                            // The third window follows the same rules, with its flags merged into
                            // the pass's flags in the same way.
                            mDrivingData.GetData(mSubTests[i].ToString(), "OffsetStart3(kHz)", out arrayFreqRange);
                            mDrivingData.GetData(mSubTests[i].ToString(), "OffsetStop3(kHz)", out arrayStopFreq);

                            if (arrayFreqRange != 0)
                            {

                                if ((arrayStopFreq - arrayFreqRange) <= 100)
                                {
                                    RBW = 0.030;
                                }
                                else if ((arrayStopFreq - arrayFreqRange) <= 1000 && (arrayStopFreq - arrayFreqRange) > 100)
                                {
                                    RBW = 10;
                                }
                                else
                                {
                                    RBW = 100;
                                }

                                str = string.Format(":SENSe:FREQuency:START {0} MHz", IFfreq + arrayFreqRange / 1000);
                                mPSA.DirectIOCommands.WriteDevice(str);

                                str = string.Format(":SENSe:FREQuency:STOP {0} MHz", IFfreq + arrayStopFreq / 1000);
                                mPSA.DirectIOCommands.WriteDevice(str);

                                str = string.Format(":SENSe:BANDwidth:RESolution {0} kHz", RBW);
                                mPSA.DirectIOCommands.WriteDevice(str);
                                mPSA.DirectIOCommands.WriteDevice(":DISPlay:WINDow:TRACe:Y:RLEVel -40 dBm");
                                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref strReturn);

                                mPSA.DirectIOCommands.WriteDevice("POW:ATT 10");
                                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref strReturn);
                                mPSA.DirectIOCommands.WriteDevice(":SENSe:AVERage:COUNt 5"); //to improve accuracy
                                mPSA.DirectIOCommands.WriteDevice(":SENSe:AVERage:STATe ON");
                                mPSA.DirectIOCommands.WriteDevice(":INITiate:IMMediate");
                                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref strReturn);
                                mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:MAXimum");
                                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref strReturn);
                                mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:Y?");
                                mPSA.DirectIOCommands.ReadDevice(ref str);
                                Mes = Convert.ToDouble(str);
                                mPSA.DirectIOCommands.WriteDevice(":SENSe:AVERage:STATe OFF");
                                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref strReturn);
                                Mes = Mes - SignalLevel;

                                str = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}{5,-10}| ", Band, TuningMode, arrayFreq, arrayFreqRange, arrayStopFreq, SignalLevel);
                                if ((Mes >= SpecLL) && (Mes <= SpecUL))
                                {
                                }
                                else
                                {
                                    myPrimaryOutcome = PrimaryOutcome.Fail;
                                }
                                bool windowCondRepeat, windowTestRepeat;
                                checkFlagsAndPause(i, Mes, "", out windowCondRepeat, out windowTestRepeat, out abortFlag);
                                condRepeat |= windowCondRepeat;
                                testRepeat |= windowTestRepeat;
                                if (AbortRequested)
                                    myPrimaryOutcome = PrimaryOutcome.Aborted;

                                strReturn = string.Format("Band(string);TuningMode(double);RFfreq(double);OffsetStart(double);OffsetStop(double);SignalLevel(double)");
                                strReturn = string.Format("{0};{1};{2};{3};{4};{5}", Band, TuningMode, arrayFreq, arrayFreqRange, arrayStopFreq, SignalLevel);

                                if (MiscUtils.CheckLimits(Mes, SpecLL, SpecUL))
                                {
                                    StatusService.UpdateConditionStatus(this, strReturn, Mes,
                                                 SpecLL, SpecUL, CalTestStatusEnum.Pass);

                                }
                                else
                                {
                                    StatusService.UpdateConditionStatus(this, strReturn, Mes,
                                                 SpecLL, SpecUL, CalTestStatusEnum.Warning);

                                }
                            }

                            // This is the fourth and last window. After it, the pass ends and
                            // progress advances.
                            mDrivingData.GetData(mSubTests[i].ToString(), "OffsetStart4(kHz)", out arrayFreqRange);
                            mDrivingData.GetData(mSubTests[i].ToString(), "OffsetStop4(kHz)", out arrayStopFreq);

                            if (arrayFreqRange != 0)
                            {

                                if ((arrayStopFreq - arrayFreqRange) <= 100)
                                {
                                    RBW = 0.030;
                                }
                                else if ((arrayStopFreq - arrayFreqRange) <= 1000 && (arrayStopFreq - arrayFreqRange) > 100)
                                {
                                    RBW = 10;
                                }
                                else
                                {
                                    RBW = 100;
                                }

                                str = string.Format(":SENSe:FREQuency:START {0} MHz", IFfreq + arrayFreqRange / 1000);
                                mPSA.DirectIOCommands.WriteDevice(str);

                                str = string.Format(":SENSe:FREQuency:STOP {0} MHz", IFfreq + arrayStopFreq / 1000);
                                mPSA.DirectIOCommands.WriteDevice(str);

                                str = string.Format(":SENSe:BANDwidth:RESolution {0} kHz", RBW);
                                mPSA.DirectIOCommands.WriteDevice(str);
                                mPSA.DirectIOCommands.WriteDevice(":DISPlay:WINDow:TRACe:Y:RLEVel -40 dBm");
                                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref strReturn);

                                mPSA.DirectIOCommands.WriteDevice("POW:ATT 10");
                                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref strReturn);
                                mPSA.DirectIOCommands.WriteDevice(":SENSe:AVERage:COUNt 5"); //to improve accuracy
                                mPSA.DirectIOCommands.WriteDevice(":SENSe:AVERage:STATe ON");
                                mPSA.DirectIOCommands.WriteDevice(":INITiate:IMMediate");
                                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref strReturn);
                                mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:MAXimum");
                                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref strReturn);
                                mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:Y?");
                                mPSA.DirectIOCommands.ReadDevice(ref str);
                                Mes = Convert.ToDouble(str);
                                mPSA.DirectIOCommands.WriteDevice(":SENSe:AVERage:STATe OFF");
                                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                                mPSA.DirectIOCommands.ReadDevice(ref strReturn);
                                Mes = Mes - SignalLevel;

                                str = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}{5,-10}| ", Band, TuningMode, arrayFreq, arrayFreqRange, arrayStopFreq, SignalLevel);
                                if ((Mes >= SpecLL) && (Mes <= SpecUL))
                                {
                                }
                                else
                                {
                                    myPrimaryOutcome = PrimaryOutcome.Fail;
                                }
                                bool windowCondRepeat, windowTestRepeat;
                                checkFlagsAndPause(i, Mes, "", out windowCondRepeat, out windowTestRepeat, out abortFlag);
                                condRepeat |= windowCondRepeat;
                                testRepeat |= windowTestRepeat;
                                if (AbortRequested)
                                    myPrimaryOutcome = PrimaryOutcome.Aborted;

                                strReturn = string.Format("Band(string);TuningMode(double);RFfreq(double);OffsetStart(double);OffsetStop(double);SignalLevel(double)");
                                strReturn = string.Format("{0};{1};{2};{3};{4};{5}", Band, TuningMode, arrayFreq, arrayFreqRange, arrayStopFreq, SignalLevel);

                                if (MiscUtils.CheckLimits(Mes, SpecLL, SpecUL))
                                {
                                    StatusService.UpdateConditionStatus(this, strReturn, Mes,
                                                 SpecLL, SpecUL, CalTestStatusEnum.Pass);

                                }
                                else
                                {
                                    StatusService.UpdateConditionStatus(this, strReturn, Mes,
                                                 SpecLL, SpecUL, CalTestStatusEnum.Warning);

                                }
                            }
                            // Runs once per pass of the inner loop, including repeated passes of
                            // the same row.
                            IncrementProgress();
                        }
                        while (condRepeat);
                    }
                    // Reached both for measured rows and for rows the testRepeat or abort guard
                    // skips, so after a repeat or abort request the rest of the table is walked
                    // without measuring.
                    i++;
                }
            } while (testRepeat);
            
            return myPrimaryOutcome;
        }
        #endregion
    }
}
