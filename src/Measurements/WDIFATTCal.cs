/*
 * Calibrates a step attenuator pair against a 300 MHz, 10 dBm carrier from the signal generator,
 * measured with a power sensor. UserRun steps through 13 settings, with 0 to 10 dB one at a time
 * plus 20 and 40 dB. The 0 dB reading is the reference, and each setting's error is its nominal
 * value minus the measured drop. From those 13 errors it builds a 90-entry table for 0 to 89 dB by
 * adding the units-digit error to the errors of the sections the tens digit selects. It then
 * negates each sum, checks it against ±2 dB and writes the table to CSV. readcaldata and
 * ATTerrorreadout read such a table back and look values up in it.
 */
#region Using directives
using System;
using System.ComponentModel;
using System.Threading;
using Agilent.CalTest.ModuleCommon;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.TMDeveloper.ComponentModel;
using Agilent.TMFramework.ComponentModel;
using Agilent.Etms.MeasurementDrivers.Standalone;
using Agilent.NPITestbase.CSVreadwrite;
using Agilent.NPITestbase.InstrumentControl;
using System.Data;
using Agilent.Etms.Drivers.Standalone;
#endregion

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    /// <summary>
    /// The three instruments are fetched in UserSetup, and UserCleanup resets the generator and
    /// returns the attenuator to 0 dB.
    /// </summary>
    [CalTestAlgorithm(704, "WDIFATTCal", OperationTypeEnum.Normal, OperationRecoverTypeEnum.Normal)]
    [DesignerCategory("Code")]
    internal class WDIFATTCal : M9430xPretestBase
    {
        #region Private Data Members
        [Resource(ResourceKind.Instrument, "SG")]
        protected IMXGRfSource mSG;
        [Resource(ResourceKind.Instrument, "ATT")]
        protected IStepAttenuator mATT;
        [Resource(ResourceKind.Instrument, "PM")]
        protected IPowerSensor mPowerSensor;
        #endregion

        #region Protected members
        /// <summary>
        /// Attenuator Calibration Parameters
        /// </summary>
        protected int[] mATTSetting;
        /// <summary>
        /// Settings and errors for 0 to 89 dB, filled either by readcaldata from a file or by
        /// UserRun. ATTerrorreadout and writedata read them, and they require both arrays to have
        /// the same length.
        /// </summary>
        protected double[] mATTError;
        /// <summary>
        /// The settings measured directly, in this order. Index 0 must be 0 dB so the reference is
        /// taken first. UserRun adds indexes 10, 11 and 12 by position as the 10, 20 and 40 dB
        /// sections.
        /// </summary>
        protected int[] mATTcalvalue = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 20, 40 };
        /// <summary>
        /// One measured error per entry of mATTcalvalue, so both arrays must keep the same length
        /// of 13.
        /// </summary>
        protected double[] mATTcalerror = new double[13];
        private string[] attnxstring = { "AB1234", "A1B234", "A2B134", "A3B124", "A4B123" };
        private string[] attnystring = { "AB5678", "A5B678", "A6B578", "A7B568", "A8B567" };
        #endregion
        #region Constructors

        public WDIFATTCal(IContainer container)
            : base(container)
        { }
        public WDIFATTCal()
        { }

        #endregion
        protected override void UserSetup()
        {
            base.UserSetup();
            // Get the names virtual equipment
            mSG = (IMXGRfSource)SubmoduleService.GetSubmodule(this, "SG", typeof(IMXGRfSource), true);
            mATT = (IStepAttenuator)SubmoduleService.GetSubmodule(this, "ATT", typeof(IStepAttenuator), true);
            // Bay0 and Bay1 are bound to the X and Y attenuators before any SetAttenuation call.
            mATT.AttenuatorX = AttenuatorType.Bay0;
            mATT.AttenuatorY = AttenuatorType.Bay1;
            mPowerSensor = (IPowerSensor)SubmoduleService.GetSubmodule(this, "PM", typeof(IPowerSensor), true);
            // The sensor is reset and completion is awaited before averaging is set, so the
            // average count of 10 is applied after the reset.
            mPowerSensor.Reset();
            mPowerSensor.OperationComplete();
            mPowerSensor.NumAverages = 10;
        }

        protected override void UserCleanup()
        {   
            // The generator returns to its reset state and the attenuator to 0 dB at the end,
            // whatever the outcome.
            this.mSG.DirectIOCommands.WriteDevice("*RST");
            mATT.SetAttenuation(0); 
            base.UserCleanup();
        }

        /// <summary>
        /// Loads a table shaped like the one writedata produces. An empty file throws. The arrays
        /// get RowCount - 1 entries, read from rows 2 through RowCount in columns 1 and 2, so the
        /// first row is left out; 91 rows give 90 entries. A cell that is not numeric makes Convert
        /// throw.
        /// </summary>
        public void readcaldata(string filename) 
        {
            CsvStreamReader csv = new CsvStreamReader();
            csv.FileName = filename;
            if (csv.RowCount == 0 || csv.ColCount == 0)
            {
                string errMsg = string.Format("CSV file {0} read error", filename);
                throw new Exception(errMsg);
            }
            mATTSetting = new int[csv.RowCount - 1];
            mATTError = new double[csv.RowCount - 1];
            for (int i = 1; i < csv.RowCount; i++) 
            {
                mATTSetting[i-1] = Convert.ToInt32(csv[i + 1, 1]);
                mATTError[i-1] = Convert.ToDouble(csv[i + 1, 2]);          
            }      
        }

        /// <summary>
        /// A linear search that returns the error for the first matching setting, or 0 when the
        /// setting is not in the table. Calling it before mATTSetting is filled throws a
        /// NullReferenceException.
        /// </summary>
        public double ATTerrorreadout(int ATTvalue)
        {
            for (int i = 0; i < mATTSetting.Length; i++)
            {
                if (mATTSetting[i] == ATTvalue) return mATTError[i];
            }
            return 0;
        }

        /// <summary>
        /// Writes a title row and then one row per setting. mATTError is indexed by the length of
        /// mATTSetting, so it must be at least as long.
        /// </summary>
        public void writedata(string filename) 
        {
            CsvStreamWriter csv = new CsvStreamWriter();
            csv.FileName = filename;
            DataTable table = new DataTable();
            table.Columns.Add("ATTsetting(dB)");
            table.Columns.Add("");
            table.Rows.Add();
            table.Rows[0][0] = "ATTsetting(dB)";
            table.Rows[0][1] = "Error(dB)";
            for (int i = 1; i <= mATTSetting.Length; i++)
            {
                table.Rows.Add();
                table.Rows[i][0] = mATTSetting[i - 1];
                table.Rows[i][1] = mATTError[i - 1];
            }
            csv.AddData(table, 1);
            csv.Save();
        }
        /// <summary>
        /// Retry loop: the sweep restarts while checkFlagsAndPause sets testRepeat. The derived
        /// table and the CSV are produced only after a sweep with no rerun and no abort.
        /// </summary>
        public override PrimaryOutcome UserRun(Object[] passParameters)
        {
            bool testRepeat = false;
            bool condRepeat = false;
            bool abortFlag = false;
            int passedOperationNumber = this.OperationNumber;

            string timestamp;
            double meas;
            double reference = 0;
            int i;
            PrimaryOutcome rslt;

            string responseString = "";

            SetProgressBarTotalSteps(2);
            do
            {   // Implement retry for this block of code
                rslt = Agilent.TMFramework.ComponentModel.PrimaryOutcome.Pass;
                testRepeat = false;

                //set SG
                this.mSG.DirectIOCommands.WriteDevice("*RST");
                this.mSG.DirectIOCommands.WriteDevice(":OUTPut:STATe ON");
                
                // Reading the *OPC? reply waits for the reset and output-on to finish before the
                // carrier is set.
                this.mSG.DirectIOCommands.WriteDevice("*OPC?");
                this.mSG.DirectIOCommands.ReadDevice(ref responseString);
                // The carrier is 300 MHz at 10 dBm, and the same 300 MHz is set on the sensor
                // below.
                responseString = string.Format(":SOURce:FREQuency:CW {0} MHz", 300);
                this.mSG.DirectIOCommands.WriteDevice(responseString);
                responseString = string.Format(":SOURce:POWer:AMPLitude {0} dBm", 10);
                this.mSG.DirectIOCommands.WriteDevice(responseString);
                this.mSG.DirectIOCommands.WriteDevice("*OPC?");
                this.mSG.DirectIOCommands.ReadDevice(ref responseString);
                // The sensor frequency matches the carrier so its readings apply to 300 MHz.
                mPowerSensor.Frequency_MHz = 300;
                sStationName = System.Windows.Forms.SystemInformation.ComputerName;
                timestamp = string.Format("TestStation: {0}", sStationName);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, timestamp);
                timestamp = string.Format("WDIFATTCal");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, timestamp);
                timestamp = String.Format("{0,-10}{1,-10}{2,-10}{3,-10}| {4}", "Center", "Input", "External", "PM", "TestResult  LL        UL       ");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, timestamp);
                timestamp = String.Format("{0,-10}{1,-10}{2,-10}{3,-10}| {4}", "Freq", "Level", "ATT", "Read", "                   ");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, timestamp);
                timestamp = String.Format("{0,-10}{1,-10}{2,-10}{3,-10}| {4}", "(MHz)", "(dBm)", "(dB)", "(dBm)", "(dB)        (dB)       (dB)");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, timestamp);
                timestamp = String.Format("{0,-10}{1,-10}{2,-10}{3,-10}| {4}", "----", "----", "----", "----", "-----------------------");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, timestamp);

                // The sweep follows mATTcalvalue in order, so the 0 dB reference exists before any
                // other setting is measured.
                for (i = 0; i < mATTcalvalue.Length; i++)  
                {
                    if (!testRepeat && !AbortRequested) 
                    {
                        // This repeats the same setting while checkFlagsAndPause keeps condRepeat
                        // true, and goes on to the next setting once it is false.
                        while (true) 
                        { 
                            mATT.SetAttenuation(Convert.ToDouble(mATTcalvalue[i]));
                            // The 100 ms pause comes between setting the attenuator and reading
                            // the sensor.
                            Thread.Sleep(100);
                            meas = mPowerSensor.MeasPower();
                            // The 0 dB reading becomes the reference, and its own error is 0 -
                            // (meas - meas) = 0. Repeating this setting also refreshes the
                            // reference.
                            if (mATTcalvalue[i] == 0)
                            { 
                                reference = meas; 
                            }

                            // The error is the nominal step minus the measured drop. For example,
                            // with a reference of 10.0 dBm and a 20 dB reading of -10.2 dBm, the
                            // drop is 20.2 and the error is 20 - 20.2 = -0.2.
                            mATTcalerror[i] = mATTcalvalue[i] - (reference - meas);

                            timestamp = String.Format("{0,-10}{1,-10}{2,-10}{3,-10:F3}| ", 300, 10, mATTcalvalue[i], meas);
                            // The setting's error is passed as the value checked for row i.
                            checkFlagsAndPause(i, mATTcalerror[i], "", out condRepeat, out testRepeat, out abortFlag);
                            if (AbortRequested) rslt = PrimaryOutcome.Aborted;
                            // The -100 and 100 appear only in this log line, while the real limits
                            // are applied to the derived table below.
                            timestamp = String.Format("{0}{1,-10:F3}{2,-10}{3,-10}  ", timestamp, mATTcalerror[i], -100, 100);
                            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, timestamp);
                            if (!condRepeat) break;

                        }
                    }
                }
                // An abort stops before the table is built, so any earlier file stays unchanged.
                if (AbortRequested) return PrimaryOutcome.Aborted;
                // In a do-while, continue jumps to the while (testRepeat) test, which is true
                // here, so the whole sweep, including the generator setup, runs again.
                if (testRepeat) continue;
                IncrementProgress();
                timestamp = String.Format("ATT Errors:");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, timestamp);
                
                int tempindex, decimals;
                // Rebuilds the table for 0 to 89 dB, replacing any table loaded by readcaldata.
                mATTSetting = new int[90];
                mATTError = new double[90];
                for (i = 0; i < mATTSetting.Length; i++)
                {
                    mATTSetting[i] = i;
                    // The units digit picks one of the 0 to 9 dB errors, and the tens digit picks
                    // which of the 10, 20 and 40 dB sections to add.
                    tempindex = mATTSetting[i] / 10;
                    decimals = mATTSetting[i] % 10;
                     mATTError[i] = mATTcalerror[decimals];
                    // For example, 57 uses mATTcalerror[7] and adds mATTcalerror[10] and
                    // mATTcalerror[12]. Tens digits 7, 8 and 9 all add the 10, 20 and 40 dB
                    // errors.
                    switch (tempindex) 
                    { 
                        case 0:
                            mATTError[i] = mATTError[i];
                            break;
                        case 1:
                            mATTError[i] = mATTError[i] + mATTcalerror[10];
                            break;
                        case 2:
                            mATTError[i] = mATTError[i] + mATTcalerror[11];
                            break;
                        case 3:
                            mATTError[i] = mATTError[i] + mATTcalerror[10] + mATTcalerror[11];
                            break;
                        case 4:
                            mATTError[i] = mATTError[i] + mATTcalerror[12];
                            break;
                        case 5:
                            mATTError[i] = mATTError[i] + mATTcalerror[10] + mATTcalerror[12];
                            break;
                        case 6:
                            mATTError[i] = mATTError[i] + mATTcalerror[11] + mATTcalerror[12];
                            break;
                        case 7:
                            mATTError[i] = mATTError[i] + mATTcalerror[10] + mATTcalerror[11] + mATTcalerror[12];
                            break;
                        case 8:
                            mATTError[i] = mATTError[i] + mATTcalerror[10] + mATTcalerror[11] + mATTcalerror[12];
                            break;
                        case 9:
                            mATTError[i] = mATTError[i] + mATTcalerror[10] + mATTcalerror[11] + mATTcalerror[12];
                            break;
                    }
                    // The stored value is the negated sum, and the ±2 dB check and the CSV both
                    // use this negated value.
                    mATTError[i] = -mATTError[i];
                    timestamp = String.Format("{0,-10}{1,-10:F3}", mATTSetting[i], mATTError[i]);
                    string measurement = String.Format("ATTSetting(int)");
                    measurement = String.Format("{0}", mATTSetting[i]);
                    // Each of the 90 settings is reported as its own condition, named by its dB
                    // value.
                    bool success = MiscUtils.CheckLimits(mATTError[i], -2, 2);
                    StatusService.UpdateConditionStatus(this, measurement, mATTError[i], -2, 2, success ? CalTestStatusEnum.Passed : CalTestStatusEnum.Failed);
                    IncrementProgress();
                }
                // The CSV is written only after a complete pass without abort or rerun.
                writedata(this.ConfigurationService.WorkingDirectory + "\\csv\\WDIFATTCal.csv");
                
                /*---------end of testing process-------------- */

            } while (testRepeat);       // ends do statement for whole algorithm

            return rslt;
        }

        #region Resource Report
        /// <summary>
        /// Static initialisers run in text order, so latchList must stay above latchValues, whose
        /// length (0) it sets.
        /// </summary>
        private static string[] latchList = new string[0];

        private static uint[] latchValues = new uint[latchList.Length];
        #endregion
    }
}
