/*
 * Measures a source's output power for every entry of per-band status files across eight frequency
 * bands, checks each reading against per-band limits, and saves the readings and derived status
 * lookups as CSV files. UserSetup builds four DataTables on one frequency grid (100 to 6000 MHz in
 * 20 MHz steps), opens the source and presets the analyzer. UserRun then makes an Att pass and an
 * Amp pass. Each pass fills its first table with compensated readings and saves it, then
 * GenerateStatusTable2_Att or _Amp reads that saved file back and picks the closest status for
 * each 1 dB target from 15 to -70 dBm. Any reading outside its limits makes the run fail, but
 * every point is still measured and logged. UserCleanup closes the source and empties the
 * compensation lists.
 */
using System;
using System.ComponentModel;
using Agilent.TMFramework.ComponentModel;

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
	using Agilent.Apa.MfgTools.MfgUtils;
	using Agilent.CalTest.ModuleCommon;
	using Agilent.CalTest.Common.ResultRecord;
	using Agilent.Etms.Drivers.Interfaces;
	using Agilent.SAFaultDetectives.TestLib;
    using Agilent.NPITestbase.CSVreadwrite;
    using Agilent.NPIM943X.Modulator_and_Source;
    using System.Data;

    /// <summary>
    /// Registered as CalTest algorithm 122 with a custom recover type. The tables and writers it
    /// uses are built in UserSetup, so UserRun depends on UserSetup having run first.
    /// </summary>
    [DesignerCategory("Code")]
	[CalTestAlgorithm(122, "MSO Level Status Data Collection", OperationTypeEnum.Execute, OperationRecoverTypeEnum.CustomRecover)]
	internal class MSO_LevelStatusDataCollection : M9430xPretestBase
	{
        /// <summary>
        /// Width of the Att status tables: 30 status columns, so an Att status file may list at
        /// most 30 entries before UserRun indexes past the last column.
        /// </summary>
        private const int mNumberOfStatus_Att = 30;
        /// <summary>
        /// Width of the Amp status tables: 12 status columns, so each DicOfSourceAmpOut-B*Amp.csv
        /// may list at most 12 entries.
        /// </summary>
        private const int mNumberOfStatus_Amp = 12;
        /// <summary>
        /// Number of 1 dB target levels in the second tables: 15 dBm down to 15 - 85 = -70 dBm.
        /// </summary>
        private const int mNumberOfAmplitude = 86;
        /// <summary>
        /// Band definitions loaded in UserSetup; UserRun reads Start, Stop, Step and the limits
        /// from its first eight keys.
        /// </summary>
        protected CSVDrivingData mCSVData;
        protected System.Collections.ArrayList mCsvSubTests;

        /// <summary>
        /// Table1 holds the measured dBm per grid frequency (row) and status (column). It is saved
        /// first, and its file is read back to build Table2.
        /// </summary>
        private CsvStreamWriter CsvOfStatusTable1_Att;
        private CsvStreamWriter CsvOfStatusTable1_Amp;
        private DataTable mDT1_Att;
        private DataTable mDT1_Amp;

        /// <summary>
        /// Table2 holds, per grid frequency, the status name chosen for each dBm header column.
        /// </summary>
        private CsvStreamWriter CsvOfStatusTable2_Att;
        private CsvStreamWriter CsvOfStatusTable2_Amp;
        private DataTable mDT2_Att;
        private DataTable mDT2_Amp;

        /// <summary>
        /// Filled in UserAssemble from the "SA" submodule, and used for every amplitude reading.
        /// </summary>
        [Agilent.TMDeveloper.ComponentModel.Resource(Agilent.TMDeveloper.ComponentModel.ResourceKind.Submodule, "SA")]
        private IMXASpectrumAnalyzer mPXA;

        /// <summary>
        /// Container-based constructor for the component designer; all setup happens in
        /// UserAssemble and UserSetup.
        /// </summary>
        public MSO_LevelStatusDataCollection(IContainer container)
			: base(container)
		{
		}

		public MSO_LevelStatusDataCollection()
		{
		}		

		
		/// <summary>
		/// Resolves the analyzer submodule. The explicit cast throws InvalidCastException if the
		/// "SA" submodule is of another type.
		/// </summary>
		protected override void UserAssemble()
		{
			base.UserAssemble();

            #region Request Submodules
            mPXA = (IMXASpectrumAnalyzer)SubmoduleService.GetSubmodule(this, "SA", typeof(IMXASpectrumAnalyzer));
            #endregion Request Submodules
        }
		
		/// <summary>
		/// Prepares everything UserRun writes to: band data, the four tables and their target
		/// files, the source registers, the analyzer state and the compensation lists.
		/// </summary>
		protected override void UserSetup()
		{
            base.UserSetup();

            // Paths are built under the working directory's csv folder. UserRun and the Table2
            // generators also read and write their files there.
            mCSVData = new CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv\\RF_Freq_Response_Test.csv");
            mCsvSubTests = mCSVData.GetKeyDataList();

            // Shared grid for all four tables: (6000 - 100) / 20 + 1 = 296 frequency rows.
            int StartFreq = 100;
            int StopFreq = 6000;
            int StepFreq = 20;

            CsvOfStatusTable1_Att = new CsvStreamWriter();
            CsvOfStatusTable1_Att.FileName = ConfigurationService.WorkingDirectory + "\\csv\\StatusTable1_Att.csv";
            mDT1_Att = new DataTable();
            // The row comes before the columns. Columns added later give this row DBNull cells
            // that are then overwritten. Empty column names get default names, so the visible
            // header text lives in row 0 instead.
            mDT1_Att.Rows.Add();
            mDT1_Att.Columns.Add("");
            mDT1_Att.Columns.Add("");
            mDT1_Att.Rows[0][0] = "Variables";
            mDT1_Att.Rows[0][1] = "Freq";
            for (int i = 1; i <= mNumberOfStatus_Att; i++)
            {
                mDT1_Att.Columns.Add("");
                // Column i + 1 gets "Status" + i, so the measurement for zero-based status k lands
                // in column k + 2.
                mDT1_Att.Rows[0][i + 1] = ("Status" + i.ToString());
            }
            // Row 1 stays blank. Data starts at row 2, which is why every data write adds 2 to its
            // row index.
            mDT1_Att.Rows.Add();
            int index = 0;
            for (int freq = StartFreq; freq <= StopFreq; freq = freq + StepFreq)
            {
                mDT1_Att.Rows.Add();
                // Column 0 holds the zero-based grid index and column 1 the frequency text. For
                // example, index 59 is labelled 100 + 59 * 20 = 1280.
                mDT1_Att.Rows[index + 2][0] = index;
                mDT1_Att.Rows[index + 2][1] = freq.ToString();
                index++;
            }

            CsvOfStatusTable1_Amp = new CsvStreamWriter();
            CsvOfStatusTable1_Amp.FileName = ConfigurationService.WorkingDirectory + "\\csv\\StatusTable1_Amp.csv";
            mDT1_Amp = new DataTable();
            mDT1_Amp.Rows.Add();
            mDT1_Amp.Columns.Add("");
            mDT1_Amp.Columns.Add("");
            mDT1_Amp.Rows[0][0] = "Variables";
            mDT1_Amp.Rows[0][1] = "Freq";
            for (int i = 1; i <= mNumberOfStatus_Amp; i++)
            {
                mDT1_Amp.Columns.Add("");
                mDT1_Amp.Rows[0][i + 1] = ("Status" + i.ToString());
            }
            mDT1_Amp.Rows.Add();
            index = 0;
            for (int freq = StartFreq; freq <= StopFreq; freq = freq + StepFreq)
            {
                mDT1_Amp.Rows.Add();
                mDT1_Amp.Rows[index + 2][0] = index;
                mDT1_Amp.Rows[index + 2][1] = freq.ToString();
                index++;
            }

            CsvOfStatusTable2_Att = new CsvStreamWriter();
            CsvOfStatusTable2_Att.FileName = ConfigurationService.WorkingDirectory + "\\csv\\StatusTable2_Att.csv";
            mDT2_Att = new DataTable();
            mDT2_Att.Rows.Add();
            mDT2_Att.Columns.Add("");
            mDT2_Att.Columns.Add("");
            mDT2_Att.Rows[0][0] = "Variables";
            mDT2_Att.Rows[0][1] = "Freq";
            // Header values fall by 1 per column, so column 2 reads "15 dBm" and column 87 reads
            // "-70 dBm". The Table2 generators fill the columns in the same order.
            double Power = 15;
            for (int i = 1; i <= mNumberOfAmplitude; i++)
            {
                mDT2_Att.Columns.Add("");
                mDT2_Att.Rows[0][i + 1] = (Power.ToString() + " dBm");
                Power--;
            }
            mDT2_Att.Rows.Add();
            index = 0;
            for (int freq = StartFreq; freq <= StopFreq; freq = freq + StepFreq)
            {
                mDT2_Att.Rows.Add();
                mDT2_Att.Rows[index + 2][0] = index;
                mDT2_Att.Rows[index + 2][1] = freq.ToString();
                index++;
            }

            CsvOfStatusTable2_Amp = new CsvStreamWriter();
            CsvOfStatusTable2_Amp.FileName = ConfigurationService.WorkingDirectory + "\\csv\\StatusTable2_Amp.csv";
            mDT2_Amp = new DataTable();
            mDT2_Amp.Rows.Add();
            mDT2_Amp.Columns.Add("");
            mDT2_Amp.Columns.Add("");
            mDT2_Amp.Rows[0][0] = "Variables";
            mDT2_Amp.Rows[0][1] = "Freq";
            Power = 15;
            for (int i = 1; i <= mNumberOfAmplitude; i++)
            {
                mDT2_Amp.Columns.Add("");
                mDT2_Amp.Rows[0][i + 1] = (Power.ToString() + " dBm");
                Power--;
            }
            mDT2_Amp.Rows.Add();
            index = 0;
            for (int freq = StartFreq; freq <= StopFreq; freq = freq + StepFreq)
            {
                mDT2_Amp.Rows.Add();
                mDT2_Amp.Rows[index + 2][0] = index;
                mDT2_Amp.Rows[index + 2][1] = freq.ToString();
                index++;
            }

            // The source opened here is closed in UserCleanup.
            mRegisterSource = new Register_Source();
            mRegisterSource.Ininitial_Source();

            // Timeout of 100000 ms (100 s) for analyzer I/O. It is set before Preset so the preset
            // runs under it.
            mPXA.DeviceTimeOutmSec = 100000;
            mPXA.MxaSystem.Preset();
            // SCPI command that switches the analyzer to an external frequency reference after the
            // preset.
            mPXA.DirectIOCommands.WriteDevice("SENS:ROSC:SOUR EXT");
            if (mPXA.MxaSystem.OperationComplete)
            {
            }

            // The lists are allocated before the two loader calls below, and UserCleanup only
            // clears them, so they must exist before UserCleanup runs.
            mFreqArrayOfCompensation = new System.Collections.Generic.List<double>();
            mCompensationValue1 = new System.Collections.Generic.List<double>();
            mCompensationValue2 = new System.Collections.Generic.List<double>();
            mCompensationValue3 = new System.Collections.Generic.List<double>();
            GetArrayOfCompensation();
            GetArrayOfPLL_AttConfig();
        }
		
		protected override void UserCleanup()
		{
            // Clears the compensation lists but keeps their instances.
            mRegisterSource.Close_Source();
            mFreqArrayOfCompensation.Clear();
            mCompensationValue1.Clear();
            mCompensationValue2.Clear();
            mCompensationValue3.Clear();
        }
		
		/// <summary>
		/// Runs two passes over the same eight bands, Att files with mode 1 and then Amp files with
		/// mode 2. Each pass saves its Table1 before building its Table2 from that saved file.
		/// </summary>
		public override PrimaryOutcome UserRun(object[] passParameters)
        {
            string strLog, strTemperature, strLLimit, strULimit;
            double tLimitLow, tLimitHigh;
            int startFreq, stopFreq, stepFreq;
            int mPreviousStatusRow;
            double tAmp;
            string strAmp, strCurrent_ABUS_RF_DET;
            // Starts as Pass and is only ever set to Fail. One out-of-limit point fails the run,
            // while the loops still finish every point.
            PrimaryOutcome resultAlgorithm = PrimaryOutcome.Pass;

            strLog = "SN: " + mSerialNumberofBoard;
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Debug, strLog);

            strLog = "Title: I/Q CommonMode Voltage and I/Q Offset DAC value ";
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Debug, strLog);
            strLog = "   ";
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Debug, strLog);

            strLog = string.Format("{0,-15}{1,-25}{2,-15}{3,-15}{4,-15}{5,-15}{6,-15}{7,-15}",
                        "Freq(MHz)",
                        "Output Level Status",
                        "RF_DET",
                        "Temperature",
                        "Output Level",
                        "Lower limit",
                        "Upper limit",
                        "Pass/Fail");
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Debug, strLog);

            // Runs once before either pass, so both passes measure with the same tuning state.
            MSO_IQ_CM_Tune();

            // Only the first eight keys are used. Fewer keys make the ArrayList indexer throw
            // ArgumentOutOfRangeException.
            for (int showSubTest = 0; showSubTest < 8; showSubTest++)
            {
                // strLLimit is reused to read Start, Stop and Step before it finally holds the
                // lower limit.
                mCSVData.GetData(mCsvSubTests[showSubTest].ToString(), "Start(MHz)", out strLLimit);
                // Convert.ToInt16 throws OverflowException above 32767, so band values must fit in
                // a short.
                startFreq = Convert.ToInt16(strLLimit);

                mCSVData.GetData(mCsvSubTests[showSubTest].ToString(), "Stop(MHz)", out strLLimit);
                stopFreq = Convert.ToInt16(strLLimit);

                mCSVData.GetData(mCsvSubTests[showSubTest].ToString(), "Step(MHz)", out strLLimit);
                stepFreq = Convert.ToInt16(strLLimit);

                mCSVData.GetData(mCsvSubTests[showSubTest].ToString(), "LLimit", out strLLimit);
                tLimitLow = Convert.ToDouble(strLLimit);

                mCSVData.GetData(mCsvSubTests[showSubTest].ToString(), "ULimit", out strULimit);
                tLimitHigh = Convert.ToDouble(strULimit);

                CSVDrivingData tempCSVData;
                // The band number is one-based. For example, showSubTest 0 opens
                // DicOfSourceAmpOut-B1Att.csv. Each key in that file becomes one status to
                // measure.
                tempCSVData = new CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv\\DicOfSourceAmpOut-B" + (showSubTest + 1) + "Att.csv");
                System.Collections.ArrayList tempCsvSubTests = tempCSVData.GetKeyDataList();
                for (int showtempSubTest = 0; showtempSubTest < tempCsvSubTests.Count; showtempSubTest++)
                {
                    // Programs the source for band showSubTest + 1 with mode 1 and zero-based
                    // status showtempSubTest, before the sweep that follows.
                    SetSourceOutAmplitude(showSubTest + 1, 1, showtempSubTest);

                    // The row offset is reset for every status because each status re-sweeps the
                    // whole band. For example, band 2 always starts writing at grid row 59,
                    // labelled 1280 MHz.
                    switch (showSubTest)
                    {
                        case 0:
                            mPreviousStatusRow = 0;
                            break;
                        case 1:
                            mPreviousStatusRow = 59;
                            break;
                        case 2:
                            mPreviousStatusRow = 73;
                            break;
                        case 3:
                            mPreviousStatusRow = 87;
                            break;
                        case 4:
                            mPreviousStatusRow = 101;
                            break;
                        case 5:
                            mPreviousStatusRow = 239;
                            break;
                        case 6:
                            mPreviousStatusRow = 258;
                            break;
                        case 7:
                            mPreviousStatusRow = 276;
                            break;
                        default:
                            mPreviousStatusRow = 0;
                            break;
                    }

                    // Stop is exclusive and the step must be positive, or the loop never ends. For
                    // example, Start 100, Stop 1280, Step 20 gives 59 points, rows 0 to 58, ending
                    // just below the next offset of 59. Rows only match their Freq labels when the
                    // step is 20.
                    for (int Freq = startFreq; Freq < stopFreq; Freq = Freq + stepFreq)
                    {
                        SetFreqAndAutoBand((decimal)Freq);

                        // The first 15 statuses (indices 0 to 14) are read with a 20 dBm reference
                        // level, and later ones with -40 dBm.
                        if (showtempSubTest <= 14)
                            tAmp = GetAmplitudFromPXA(Freq, 0.01, 0.0001, 20);
                        else
                            tAmp = GetAmplitudFromPXA(Freq, 0.01, 0.0001, -40);

                        // The compensation set is chosen from the level the analyzer reports back:
                        // 20 selects set 1, -60 to -10 selects set 2 (so -40 lands here), and -100
                        // to below -60 selects set 3. Any other value keeps the previous
                        // mCompensationValue.
                        if (mPXA.Amplitude.ReferenceLeveldBm == 20.0)
                        {
                            GetCompensationOfPxaAndCable(1, Freq, out mCompensationValue);
                        }
                        else if ((mPXA.Amplitude.ReferenceLeveldBm >= -60) && (mPXA.Amplitude.ReferenceLeveldBm <= -10))
                        {
                            GetCompensationOfPxaAndCable(2, Freq, out mCompensationValue);
                        }
                        else if ((mPXA.Amplitude.ReferenceLeveldBm >= -100) && (mPXA.Amplitude.ReferenceLeveldBm < -60))
                        {
                            GetCompensationOfPxaAndCable(3, Freq, out mCompensationValue);
                        }
                        // Compensation is added before the limit test, so the limits apply to the
                        // corrected level.
                        tAmp = tAmp + mCompensationValue;

                        // Truncates, not rounds, to 9 characters for the log column. For example,
                        // -12.3456789 is shown as -12.34567. The full value is stored in the
                        // table.
                        if (tAmp.ToString().Length >= 9)
                            strAmp = tAmp.ToString().Substring(0, 9);
                        else
                            strAmp = tAmp.ToString();

                        strTemperature = GetTemperature();
                        strCurrent_ABUS_RF_DET = GetABUS_RF_DET();
                        // A false result from TestResultStatus marks this point Fail in the log
                        // and fails the whole run.
                        if (!TestResultStatus(tAmp, tLimitLow, tLimitHigh))
                        {
                            strLog = string.Format("{0,-15}{1,-25}{2,-15}{3,-15}{4,-15}{5,-15}{6,-15}{7,-15}",
                                Freq.ToString(),
                                "Status" + (showtempSubTest + 1),
                                strCurrent_ABUS_RF_DET,
                                strTemperature,
                                strAmp,
                                tLimitLow.ToString(),
                                tLimitHigh.ToString(),
                                "Fail");
                            resultAlgorithm = PrimaryOutcome.Fail;
                        }
                        else
                        {
                            strLog = string.Format("{0,-15}{1,-25}{2,-15}{3,-15}{4,-15}{5,-15}{6,-15}{7,-15}",
                                Freq.ToString(),
                                "Status" + (showtempSubTest + 1),
                                strCurrent_ABUS_RF_DET,
                                strTemperature,
                                strAmp,
                                tLimitLow.ToString(),
                                tLimitHigh.ToString(),
                                " ");
                        }
                        LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Debug, strLog);

                        // Stores the corrected reading at data row offset + 2, column status + 2.
                        // The offset then advances one grid row per frequency step.
                        mDT1_Att.Rows[mPreviousStatusRow + 2][showtempSubTest + 2] = tAmp;
                        mPreviousStatusRow++;
                    }
                }
            }
            // Must be saved before GenerateStatusTable2_Att, which reads this file back from disk
            // rather than using mDT1_Att.
            CsvOfStatusTable1_Att.AddData(mDT1_Att, 1);
            CsvOfStatusTable1_Att.Save();

            // Its bool result is not checked, so Table2 is saved even if the generator stopped
            // part-way.
            GenerateStatusTable2_Att();
            CsvOfStatusTable2_Att.AddData(mDT2_Att, 1);
            CsvOfStatusTable2_Att.Save();

            // The second pass repeats the band loop with the Amp status files and mode 2, and
            // fills mDT1_Amp.
            for (int showSubTest = 0; showSubTest < 8; showSubTest++)
            {
                mCSVData.GetData(mCsvSubTests[showSubTest].ToString(), "Start(MHz)", out strLLimit);
                startFreq = Convert.ToInt16(strLLimit);

                mCSVData.GetData(mCsvSubTests[showSubTest].ToString(), "Stop(MHz)", out strLLimit);
                stopFreq = Convert.ToInt16(strLLimit);

                mCSVData.GetData(mCsvSubTests[showSubTest].ToString(), "Step(MHz)", out strLLimit);
                stepFreq = Convert.ToInt16(strLLimit);

                mCSVData.GetData(mCsvSubTests[showSubTest].ToString(), "LLimit", out strLLimit);
                tLimitLow = Convert.ToDouble(strLLimit);

                mCSVData.GetData(mCsvSubTests[showSubTest].ToString(), "ULimit", out strULimit);
                tLimitHigh = Convert.ToDouble(strULimit);

                CSVDrivingData tempCSVData;
                tempCSVData = new CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv\\DicOfSourceAmpOut-B" + (showSubTest + 1) + "Amp.csv");
                System.Collections.ArrayList tempCsvSubTests = tempCSVData.GetKeyDataList();
                for (int showtempSubTest = 0; showtempSubTest < tempCsvSubTests.Count; showtempSubTest++)
                {
                    // Mode 2 pairs with the Amp files. The status index again counts from zero
                    // within the band's file.
                    SetSourceOutAmplitude(showSubTest + 1, 2, showtempSubTest);

                    switch (showSubTest)
                    {
                        case 0:
                            mPreviousStatusRow = 0;
                            break;
                        case 1:
                            mPreviousStatusRow = 59;
                            break;
                        case 2:
                            mPreviousStatusRow = 73;
                            break;
                        case 3:
                            mPreviousStatusRow = 87;
                            break;
                        case 4:
                            mPreviousStatusRow = 101;
                            break;
                        case 5:
                            mPreviousStatusRow = 239;
                            break;
                        case 6:
                            mPreviousStatusRow = 258;
                            break;
                        case 7:
                            mPreviousStatusRow = 276;
                            break;
                        default:
                            mPreviousStatusRow = 0;
                            break;
                    }

                    for (int Freq = startFreq; Freq < stopFreq; Freq = Freq + stepFreq)
                    {
                        SetFreqAndAutoBand((decimal)Freq);

                        // Every Amp status is read at a 20 dBm reference level, so compensation
                        // set 1 applies whenever the analyzer reports 20 back.
                        tAmp = GetAmplitudFromPXA(Freq, 0.01, 0.0001, 20);

                        if (mPXA.Amplitude.ReferenceLeveldBm == 20.0)
                        {
                            GetCompensationOfPxaAndCable(1, Freq, out mCompensationValue);
                        }
                        else if ((mPXA.Amplitude.ReferenceLeveldBm >= -60) && (mPXA.Amplitude.ReferenceLeveldBm <= -10))
                        {
                            GetCompensationOfPxaAndCable(2, Freq, out mCompensationValue);
                        }
                        else if ((mPXA.Amplitude.ReferenceLeveldBm >= -100) && (mPXA.Amplitude.ReferenceLeveldBm < -60))
                        {
                            GetCompensationOfPxaAndCable(3, Freq, out mCompensationValue);
                        }
                        tAmp = tAmp + mCompensationValue;

                        if (tAmp.ToString().Length >= 9)
                            strAmp = tAmp.ToString().Substring(0, 9);
                        else
                            strAmp = tAmp.ToString();

                        strTemperature = GetTemperature();
                        strCurrent_ABUS_RF_DET = GetABUS_RF_DET();
                        if (!TestResultStatus(tAmp, tLimitLow, tLimitHigh))
                        {
                            strLog = string.Format("{0,-15}{1,-25}{2,-15}{3,-15}{4,-15}{5,-15}{6,-15}{7,-15}",
                                Freq.ToString(),
                                "Status" + (showtempSubTest + 1),
                                strCurrent_ABUS_RF_DET,
                                strTemperature,
                                strAmp,
                                tLimitLow.ToString(),
                                tLimitHigh.ToString(),
                                "Fail");
                            resultAlgorithm = PrimaryOutcome.Fail;
                        }
                        else
                        {
                            strLog = string.Format("{0,-15}{1,-25}{2,-15}{3,-15}{4,-15}{5,-15}{6,-15}{7,-15}",
                                Freq.ToString(),
                                "Status" + (showtempSubTest + 1),
                                strCurrent_ABUS_RF_DET,
                                strTemperature,
                                strAmp,
                                tLimitLow.ToString(),
                                tLimitHigh.ToString(),
                                " ");
                        }
                        LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Debug, strLog);

                        // Same row layout as the Att pass. The column is limited to the 12 Amp
                        // status columns.
                        mDT1_Amp.Rows[mPreviousStatusRow + 2][showtempSubTest + 2] = tAmp;
                        mPreviousStatusRow++;
                    }
                }
            }
            // Saved before GenerateStatusTable2_Amp, because that generator reads
            // StatusTable1_Amp.csv from disk.
            CsvOfStatusTable1_Amp.AddData(mDT1_Amp, 1);
            CsvOfStatusTable1_Amp.Save();

            GenerateStatusTable2_Amp();
            CsvOfStatusTable2_Amp.AddData(mDT2_Amp, 1);
            CsvOfStatusTable2_Amp.Save();

            strLog = "-----------------------------------------------------------------------------------------------------------------------------------";
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Debug, strLog);

            strLog = "Test complete!";
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Debug, strLog);

            return resultAlgorithm;
        }

        /// <summary>
        /// Assigns all four attenuator values first and then writes them in one RfAtten_Write,
        /// followed by a 10 ms pause.
        /// </summary>
        private void InitATT()
        {
            mRegisterSource.AT31_Atten = 31;
            mRegisterSource.AT32_Atten = 30;
            mRegisterSource.AT34_Atten = 30;
            mRegisterSource.AT38_Atten = 31;
            mRegisterSource.RfAtten_Write();
            System.Threading.Thread.Sleep(10);
        }

        /// <summary>
        /// Returns the peak marker level from one narrow sweep. The span and RBW are in MHz, so
        /// 0.01 is 10 kHz and 0.0001 is 100 Hz.
        /// </summary>
        private double GetAmplitudFromPXA(double pCenterFreq, double pSpan, double pRBW, double pReferenceLeveldBm)
        {
            // The reference level is set first. UserRun later reads it back to choose the
            // compensation set.
            mPXA.Amplitude.ReferenceLeveldBm = pReferenceLeveldBm;

            // The analyzer is centred 1 MHz above the requested frequency. For example, Freq 1000
            // is measured at 1001 MHz.
            mPXA.Frequency.CenterFrequencyMHz = pCenterFreq + 1;
            mPXA.Frequency.FrequencySpanMHz = pSpan;
            mPXA.Video.ResolutionBandwidthMHz = pRBW;

            // The sweep is restarted after all settings change, so the marker reads a trace taken
            // with the new settings.
            mPXA.Sweep.RestartSweep();

            // Measure and read peak amplitude
            if (mPXA.MxaSystem.OperationComplete)
            {
            }
            mPXA.Marker.SetMarkerToPeak(MxaSaMarkers.Marker1);
            double tPxaMarkAmp = Convert.ToDouble(mPXA.MeasurementAcquisition.ReadMarkerPeakAmplitude(MxaSaMarkers.Marker1));

            return tPxaMarkAmp;
        }

        /// <summary>
        /// For each row of the saved Att Table1, picks the status whose level is closest to each 1
        /// dB target and writes the status name into mDT2_Att. Returns false as soon as
        /// FindClosestIndex yields -1, which leaves the remaining cells unfilled.
        /// </summary>
        protected bool GenerateStatusTable2_Att()
        {
            CSVDrivingData mCSVData1;
            System.Collections.ArrayList mCsvSubTests1;
            string strGetStatus;
            int mDTColumn;
            // find status
            System.Collections.Generic.List<double> tOutputLevel = new System.Collections.Generic.List<double>(); ;
            System.Collections.Generic.List<string> tStatus = new System.Collections.Generic.List<string>();
            // Reads the file saved by UserRun, so the values are the saved text, not the doubles
            // held in mDT1_Att.
            mCSVData1 = new CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv\\StatusTable1_Att.csv");
            mCsvSubTests1 = mCSVData1.GetKeyDataList();

            // Key position showSubTest is written to data row 2 + showSubTest, so the key order
            // must follow the grid rows.
            for (int showSubTest = 0; showSubTest < mCsvSubTests1.Count; showSubTest++)
            {
                tOutputLevel.Clear();
                tStatus.Clear();
                for (int i = 1; i <= mNumberOfStatus_Att; i++)
                {
                    mCSVData1.GetData(mCsvSubTests1[showSubTest].ToString(),
                        "Status" + i.ToString(), out strGetStatus);
                    // Blank cells are skipped, so only statuses measured at this frequency
                    // compete.
                    if (string.IsNullOrEmpty(strGetStatus))
                        continue;
                    tOutputLevel.Add(Convert.ToDouble(strGetStatus));
                    // tStatus is cleared with tOutputLevel for every row, so entry k names the
                    // status whose level is in tOutputLevel[k].
                    tStatus.Add("Status" + i.ToString());
                }
                mDTColumn = 0;
                // Targets start at 15 and drop by 1 for each column, which matches the "15 dBm" to
                // "-70 dBm" headers built in UserSetup.
                double findOutputLevel = 15;
                int findStatus = -1;
                for (int y = 1; y <= mNumberOfAmplitude; y++)
                {
                    // The returned index points into both tOutputLevel and tStatus, because the
                    // two lists are filled together.
                    findStatus = FindClosestIndex(findOutputLevel, tOutputLevel);
                    if (findStatus != -1)
                    {
                        mDT2_Att.Rows[2 + showSubTest][2 + mDTColumn] = tStatus[findStatus];
                        mDTColumn++;
                        findOutputLevel--;
                    }
                    else
                    {
                        // Stops the whole table, not just this row, on the first -1.
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Same procedure as GenerateStatusTable2_Att, but over StatusTable1_Amp.csv, its 12 status
        /// columns and mDT2_Amp.
        /// </summary>
        protected bool GenerateStatusTable2_Amp()
        {
            CSVDrivingData mCSVData1;
            System.Collections.ArrayList mCsvSubTests1;
            string strGetStatus;
            int mDTColumn;
            // find status
            System.Collections.Generic.List<double> tOutputLevel = new System.Collections.Generic.List<double>(); ;
            System.Collections.Generic.List<string> tStatus = new System.Collections.Generic.List<string>();
            // Depends on UserRun having saved StatusTable1_Amp.csv just before the call.
            mCSVData1 = new CSVDrivingData(ConfigurationService.WorkingDirectory + "\\csv\\StatusTable1_Amp.csv");
            mCsvSubTests1 = mCSVData1.GetKeyDataList();

            for (int showSubTest = 0; showSubTest < mCsvSubTests1.Count; showSubTest++)
            {
                tOutputLevel.Clear();
                tStatus.Clear();
                for (int i = 1; i <= mNumberOfStatus_Amp; i++)
                {
                    mCSVData1.GetData(mCsvSubTests1[showSubTest].ToString(),
                        "Status" + i.ToString(), out strGetStatus);
                    // Frequencies a status did not cover stay blank and are left out of the
                    // search.
                    if (string.IsNullOrEmpty(strGetStatus))
                        continue;
                    tOutputLevel.Add(Convert.ToDouble(strGetStatus));
                    tStatus.Add("Status" + i.ToString());
                }
                mDTColumn = 0;
                double findOutputLevel = 15;
                int findStatus = -1;
                for (int y = 1; y <= mNumberOfAmplitude; y++)
                {
                    findStatus = FindClosestIndex(findOutputLevel, tOutputLevel);
                    if (findStatus != -1)
                    {
                        // Writes the status name, not its level, into column 2 + mDTColumn. Column
                        // 2 is the 15 dBm target.
                        mDT2_Amp.Rows[2 + showSubTest][2 + mDTColumn] = tStatus[findStatus];
                        mDTColumn++;
                        findOutputLevel--;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Static initializers run in textual order. latchList is set first, so latchValues can
        /// take its length, which here is 0.
        /// </summary>
        private static string[] latchList = new string[0];
        private static uint[] latchValues = new uint[latchList.Length];
    }
}
