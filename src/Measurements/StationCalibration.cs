/*
 * Runs a station calibration that finds the level error of a spectrum analyzer and its cable
 * against a power meter, and saves the negated error as compensation in a CSV file. UserSetup
 * reads the test frequencies from a driving-data CSV and sizes every readout and error buffer to
 * that count. UserRun presets the analyzer, resets the source and meter, zeros the meter sensor,
 * calls measStationError, and finally resets the source again. measStationError first sweeps the
 * source through the meter, then through the analyzer at four reference levels, and combines the
 * readings into three error rows. UserSetup must run first, because the buffers it allocates are
 * null before then.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.CalTest.ModuleCommon;
using Agilent.CalTest.Modules.M9430xPretest.Measurements;
using Agilent.ModularInstruments.Common.IO;
using Agilent.SAFaultDetectives.TestLib;
using Agilent.TMFramework.ComponentModel;
using Agilent.TMFramework.ComponentModel.Navigation;
using Agilent.TMDeveloper.ComponentModel;

using Agilent.Etms.DutDrivers.MBO;
using Agilent.Etms.Drivers.Interfaces;

using System.Windows.Forms;

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    /// <summary>
    /// Calibration step registered under algorithm id 9004. The three instrument drivers are held
    /// in fields and shared by all of its methods.
    /// </summary>
    [CalTestAlgorithmAttribute(9004, "StationCalibration", OperationTypeEnum.UserDefined, OperationRecoverTypeEnum.None)]
    [DesignerCategory("Code")]
    internal class StationCalibration : M9430xPretestBase
    {
        /// <summary>
        /// Power-meter channel used for zeroing, frequency correction and every reading, so
        /// ReadPowerMeter always takes its channel-2 branch.
        /// </summary>
        const int iPMPort = 2;

        protected M9430xDutDriver mPSG;//4438C/E8257/E8361/N5181/N5182
        protected M9430xDutDriver mEPM;//EPM P-Series    

        /// <summary>
        /// The attribute marks this field as a PXA resource. UserSetup assigns it again from
        /// SubmoduleService.
        /// </summary>
        [Resource(ResourceKind.PXA, "PXA")]
        private IMXASpectrumAnalyzer mPXA;  //MXA N9020

        //for data recording
        protected double[] dTestFrequency;
        /// <summary>
        /// Analyzer reference level for each of the four PXA passes, indexed the same way as
        /// dSourceAmpl and dPXAreadout.
        /// </summary>
        private double[] dRefLevel = { 20, -10, -10, -60 };
        /// <summary>
        /// Source power for each pass. The power-meter pass uses only the first two entries, 15 and
        /// -15 dBm. Entries 2 and 3 are both -65 dBm, so only the analyzer setup changes between
        /// those two passes.
        /// </summary>
        private double[] dSourceAmpl = { 15, -15, -65, -65 };
        protected double[][] dPMreadout = new double[2][];//[Pmeter Channel A or B][frequency]
        protected double[][] dPXAreadout = new double[4][];//[RefLevel = { 20, -10, -10, -60}][frequency]     
        /// <summary>
        /// Rows 0 and 1 are analyzer-minus-meter at 15 and -15 dBm. Row 2 carries the -15 dBm error
        /// down to the preamp-on, -60 dBm reference setup.
        /// </summary>
        protected double[][] dErrorData = new double[3][];//[ErrorID][frequency]
        /// <summary>
        /// Each entry is the negated dErrorData entry at the same position. This is the table
        /// written to the output CSV.
        /// </summary>
        protected double[][] dCompensation = new double[3][];//[ErrorID][frequency]
        protected VisaSession mVisaSession = new VisaSession();

        /// <summary>
        /// Span in kHz. The analyzer property takes MHz, so the value is divided by 1000, giving 1
        /// kHz (0.001 MHz).
        /// </summary>
        private double dSpan = 1;
        /// <summary>
        /// Resolution bandwidth in kHz. Divided by 1000 it gives 0.000091 MHz, which is 91 Hz.
        /// </summary>
        private double dResBW = 0.091;

        private static string[] latchList = new string[0];
        /// <summary>
        /// Static initializers run in textual order, so latchList must stay declared above this
        /// line, or reading its Length would fail on null. Its length is zero, so this array is
        /// empty.
        /// </summary>
        private static uint[] latchValues = new uint[latchList.Length];

        public StationCalibration(IContainer container)
            : base(container)
        {

        }

        public StationCalibration()
        {
        }


        /// <summary>
        /// Fetches the source, analyzer and meter drivers, then loads the frequency list. All
        /// readout and error buffers are sized to that list, so their indices stay aligned with
        /// dTestFrequency.
        /// </summary>
        protected override void UserSetup()
        {
            base.UserSetup();
            this.mPSG = (M9430xDutDriver)this.SubmoduleService.GetSubmodule(
                this, "PSG", typeof(M9430xDutDriver), true);
            this.mPXA = (IMXASpectrumAnalyzer)this.SubmoduleService.GetSubmodule(
                this, "PXA", typeof(IMXASpectrumAnalyzer));
            this.mEPM = (M9430xDutDriver)this.SubmoduleService.GetSubmodule(
                this, "EPM", typeof(M9430xDutDriver), true);

            //variable input fields
            CSVDrivingData drivingData =
                new CSVDrivingData(ConfigurationService.WorkingDirectory
                + @"\csv\M9430x.Pretest.StationCalibration.csv");
            // One key per CSV row. The row count becomes the number of test frequencies. With no
            // rows, every later loop does nothing and the saved CSV holds only its header lines.
            mSubTests = drivingData.GetKeyDataList();

            //Info of Frequency List
            dTestFrequency = new double[mSubTests.Count];
            for (int k = 0; k < mSubTests.Count; k++)
            {
                // Each row's frequency in MHz is read from the named column into the matching slot
                // of dTestFrequency.
                drivingData.GetData(mSubTests[k].ToString(),
                    "Test Freq <Linear Vector> (MHz)", out dTestFrequency[k]);
            }
            // The frequencies are already copied into dTestFrequency, so the driving data is not
            // needed after this point.
            drivingData.Clear();

            //Buffer Intitial
            for (int i = 0; i < 3; i++)
            {
                dErrorData[i] = new double[dTestFrequency.Length];
                dCompensation[i] = new double[dTestFrequency.Length];
            }
            for (int i = 0; i < 2; i++)
            {
                dPMreadout[i] = new double[dTestFrequency.Length];
            }
            for (int i = 0; i < 4; i++)
            {
                dPXAreadout[i] = new double[dTestFrequency.Length];
            }
        }


        /// <summary>
        /// Disposes the meter and source drivers fetched in UserSetup, then runs the base cleanup
        /// last.
        /// </summary>
        protected override void UserCleanup()
        {
            mEPM.Dispose();
            mPSG.Dispose();
            base.UserCleanup();
        }

        /// <summary>
        /// Configures the analyzer, resets the source and meter, zeros the meter, runs the
        /// measurement, and resets the source. It returns Pass in all cases; the readings are only
        /// logged and saved, never checked against limits.
        /// </summary>
        public override PrimaryOutcome UserRun(object[] passParameters)
        {

            bool done = false;
            bool abortRun = false;
            bool retest = false;
            int operation = OperationNumber;

            //setup PXA
            mPXA.MxaSystem.Preset();
            while (!mPXA.MxaSystem.OperationComplete);
            // After each setting, the code spins until the analyzer reports OperationComplete.
            // This keeps the settings applied in order before the next one is sent.
            mPXA.Calibration.AutomaticAlignment = MxaSaAlignment.Off;
            while (!mPXA.MxaSystem.OperationComplete);

            // The SCPI writes below select swept mode, AC input coupling, a positive-peak
            // detector, accuracy-based sweep-time rules and the internal frequency reference.
            mPXA.Sweep.SweepPoints = 1001;
            while (!mPXA.MxaSystem.OperationComplete);
            mPXA.DirectIOCommands.WriteDevice("SENS:SWE:TYPE SWP");
            while (!mPXA.MxaSystem.OperationComplete);
            mPXA.DirectIOCommands.WriteDevice("INPUT:COUP AC");
            while (!mPXA.MxaSystem.OperationComplete);
            mPXA.DirectIOCommands.WriteDevice("SENS:DET:FUNC POS");
            while (!mPXA.MxaSystem.OperationComplete);
            mPXA.DirectIOCommands.WriteDevice("SWEEP:TIME:AUTO:RULES ACC");
            while (!mPXA.MxaSystem.OperationComplete);
            mPXA.DirectIOCommands.WriteDevice("SENS:ROSC:SOUR:TYPE INT");
            while (!mPXA.MxaSystem.OperationComplete);

            mPXA.Frequency.FrequencySpanMHz = dSpan / 1000;
            while (!mPXA.MxaSystem.OperationComplete);
            mPXA.Amplitude.ReferenceLeveldBm = dRefLevel[0];
            while (!mPXA.MxaSystem.OperationComplete);
            mPXA.Video.ResolutionBandwidthMHz = dResBW / 1000;
            while (!mPXA.MxaSystem.OperationComplete);
            mPXA.Sweep.SweepTimeCoupled = OnOff.On;
            while (!mPXA.MxaSystem.OperationComplete);
            // Continuous sweep is turned off, so each RestartSweep in measStationError takes
            // exactly one fresh sweep before the marker is read.
            mPXA.Sweep.InitiateContinuousSweep = OnOff.Off;
            while (!mPXA.MxaSystem.OperationComplete);


            //setup PSG             
            mPSG.WriteDevice("*RST");
            // Sending *OPC? and then reading its reply blocks until the reset finishes. Reading
            // the reply also clears it, so it is not returned by a later ReadDevice.
            mPSG.WriteDevice("*OPC?");
            mPSG.ReadDevice();

            //setup PM
            mEPM.WriteDevice("*RST");
            mEPM.WriteDevice("*OPC?");
            mEPM.ReadDevice();
            // Sensor zeroing can run much longer than a normal query. The longer timeout is set
            // before the *OPC? read that waits on it.
            mEPM.TimeOut_ms = 30000;//if not setting this, will have time out issue
            // Formats as CAL2:ZERO:AUTO ONCE, which zeros the sensor on the configured meter
            // channel once.
            string command = string.Format("CAL{0}:ZERO:AUTO ONCE", (iPMPort));
            mEPM.WriteDevice(command);
            mEPM.WriteDevice("*OPC?");
            mEPM.ReadDevice();

            // Both operator prompts, all measurements, the error calculation and the CSV write
            // happen inside this call.
            this.measStationError();


            //reset instrument to safety
            mPSG.WriteDevice("*RST");
            // Reset to safety: this second reset runs after all measurements are done.
            mPSG.WriteDevice("*OPC?");
            mPSG.ReadDevice();

            // A failure in storeErrorIntoCSV is shown in a message box, and this line is still
            // reached.
            return PrimaryOutcome.Pass;
        }

        /// <summary>
        /// Takes meter readings for source rows 0 and 1, then analyzer readings for rows 0 to 3, at
        /// every test frequency. It then derives three error rows and their compensation. Each
        /// phase begins with a blocking message box that waits for the operator to move the source
        /// cable before measuring.
        /// </summary>
        public void measStationError()
        {
            string resultString;
            int retryConter = 1;

            // Blocks until the operator dismisses it, so the meter pass starts only after the
            // cable change.
            MessageBox.Show("请将PSG与EPM连接");

            //print table    
            resultString = string.Format("Power meter readout");
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.None, resultString);
            resultString = string.Format("{0,10}{1,10}{2,10}", "", "", "PM");
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.None, resultString);
            resultString = string.Format("{0,10}{1,10}{2,10}", "Freq", "Ampl", "readout");
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.None, resultString);
            resultString = string.Format("{0,10}{1,10}{2,10}", "(MHz)", "(dBm)", "(dBm)");
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.None, resultString);
            resultString = string.Format("{0,10}{1,10}{2,10}", "----", "----", "----");
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.None, resultString);


            //Turn On RF Output
            mPSG.WriteDevice(":OUTP:STAT ON");
            mPSG.WriteDevice("*OPC?");
            mPSG.ReadDevice();

            //SET FREQ and  AMPL
            for (int k = 0; k < 2; k++)
            {
                // Frequency is the inner loop. All frequencies are measured at 15 dBm first, then
                // all of them again at -15 dBm.
                for (int j = 0; j < dTestFrequency.Length; j++)
                {
                    String writeStr;
                    writeStr = string.Format("FREQ:CW {0} MHz", dTestFrequency[j]);
                    mPSG.WriteDevice(writeStr);
                    mPSG.WriteDevice("*OPC?");
                    mPSG.ReadDevice();

                    // The amplitude is joined into the string by concatenation. For k = 1 this
                    // gives ":POWER:LEVEL -15 DBM".
                    writeStr = string.Format(":POWER:LEVEL " + dSourceAmpl[k] + " DBM");
                    mPSG.WriteDevice(writeStr);
                    mPSG.WriteDevice("*OPC?");
                    mPSG.ReadDevice();

                    //Measurement             
                    writeStr = string.Format("SENSe{0}:FREQuency {1}MHz", iPMPort, dTestFrequency[j]);
                    // Sets the meter's frequency correction for channel 2 to the current source
                    // frequency, so the sensor's frequency response is applied to the reading.
                    mEPM.WriteDevice(writeStr);//Product defalut not same as functional module
                    mEPM.WriteDevice("*OPC?");
                    mEPM.ReadDevice();

                    // Stored as dPMreadout[k][j], which lines up with dPXAreadout[k][j] for the k
                    // = 0 and 1 error rows.
                    dPMreadout[k][j] = ReadPowerMeter(iPMPort);

                    //print table    
                    resultString = string.Format("{0,10:F0}{1,10:F2}{2,10:F2}",
                        dTestFrequency[j], dSourceAmpl[k], dPMreadout[k][j]);
                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.None, resultString);


                }

            }

            // A blank log line separates the meter table from the analyzer table.
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.None, "");

            //PXA
            MessageBox.Show("请将PSG与PXA连接");

            //Print Table
            resultString = string.Format("PXA readout");
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.None, resultString);
            resultString = string.Format("{0,10}{1,10}{2,10}{3,10}", "", "", "PXA", "PXA");
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.None, resultString);
            resultString = string.Format("{0,10}{1,10}{2,10}{3,10}", "Freq", "Ampl", "RefLevel", "readout");
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.None, resultString);
            resultString = string.Format("{0,10}{1,10}{2,10}{3,10}", "(MHz)", "(dBm)", "(dBm)", "(dBm)");
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.None, resultString);
            resultString = string.Format("{0,10}{1,10}{2,10}{3,10}", "----", "----", "----", "----");
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.None, resultString);


            // Four analyzer passes, using the same k index into dRefLevel and dSourceAmpl. Only
            // pass 3 changes the input path, by turning on the preamp.
            for (int k = 0; k < 4; k++)
            {
                //setup LNA if need
                if (k == 3)
                {

                    // In pass 3 the preamp is enabled across the full band and input attenuation
                    // is set to 0 dB, to read the -65 dBm signal against a -60 dBm reference
                    // level.
                    mPXA.DirectIOCommands.WriteDevice("SENSE:POW:GAIN:BAND FULL");
                    mPXA.DirectIOCommands.WriteDevice("SENS:POW:GAIN:STAT ON");
                    // This attenuation is not restored in the later branch. Pass 3 is the last
                    // pass, so no later reading uses a different value.
                    mPXA.Attenuation.AttenuationdB = 0;
                }
                else
                {
                    mPXA.DirectIOCommands.WriteDevice("SENS:POW:GAIN:STAT OFF");
                }
                while (!mPXA.MxaSystem.OperationComplete);

                // The reference level is set once per pass, before its frequency loop.
                mPXA.Amplitude.ReferenceLeveldBm = dRefLevel[k];
                while (!mPXA.MxaSystem.OperationComplete);


                for (int j = 0; j < dTestFrequency.Length; j++)
                {
                    String writeStr;
                    writeStr = string.Format("FREQ:CW {0} MHz", dTestFrequency[j]);
                    mPSG.WriteDevice(writeStr);
                    mPSG.WriteDevice("*OPC?");
                    mPSG.ReadDevice();

                    writeStr = string.Format(":POWER:LEVEL " + dSourceAmpl[k] + " DBM");
                    mPSG.WriteDevice(writeStr);
                    mPSG.WriteDevice("*OPC?");
                    mPSG.ReadDevice();

                    //Measurement
                    //PXA                 
                    mPXA.Frequency.CenterFrequencyMHz = dTestFrequency[j];
                    while (!mPXA.MxaSystem.OperationComplete);

                    // After the center frequency changes, a fresh single sweep is taken so the
                    // peak search sees the new trace.
                    mPXA.Sweep.RestartSweep();//make sure new sweep
                    while (!mPXA.MxaSystem.OperationComplete);
                    mPXA.Marker.SetMarkerToPeak(MxaSaMarkers.Marker1);
                    while (!mPXA.MxaSystem.OperationComplete);
                    // Moves the center frequency to the peak marker. This centers the signal
                    // within the 1 kHz span before the final reading.
                    mPXA.Marker.SetMarkerToCenter(MxaSaMarkers.Marker1);
                    while (!mPXA.MxaSystem.OperationComplete);

                    // A second sweep after re-centering. The marker read below comes from this
                    // sweep, not the first.
                    mPXA.Sweep.RestartSweep();//make sure new sweep
                    while (!mPXA.MxaSystem.OperationComplete);
                    mPXA.Marker.SetMarkerToPeak(MxaSaMarkers.Marker1);
                    while (!mPXA.MxaSystem.OperationComplete);
                    // The marker amplitude is converted to double and stored. It is the same
                    // source setting as dPMreadout[k][j] when k is 0 or 1.
                    dPXAreadout[k][j] = Convert.ToDouble(mPXA.MeasurementAcquisition.ReadMarkerPeakAmplitude(MxaSaMarkers.Marker1));

                    //print table                
                    resultString = string.Format("{0,10:F0}{1,10:F2}{2,10:F2}{3,10:F2}",
                                dTestFrequency[j], dSourceAmpl[k], dRefLevel[k], dPXAreadout[k][j]);
                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.None, resultString);



                }//for j
            }//for k

            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.None, "");

            //Calc Error 
            for (int k = 0; k < 2; k++)
            {
                for (int j = 0; j < dTestFrequency.Length; j++)
                {
                    // Error is analyzer minus meter at the same source level. For example,
                    // analyzer -15.30 and meter -15.10 give -0.20 dB.
                    dErrorData[k][j] = (dPXAreadout[k][j]) - (dPMreadout[k][j]);
                }
            }
            for (int j = 0; j < dTestFrequency.Length; j++)
            {
                // Pass 3 minus pass 2 is the level shift from turning on the preamp at the -60 dBm
                // reference; adding error row 1 gives the total error. For example, -64.20 -
                // (-64.80) + (-0.20) = 0.40 dB.
                dErrorData[2][j] = (dPXAreadout[3][j]) - (dPXAreadout[2][j]) + dErrorData[1][j];
            }
            for (int k = 0; k < 3; k++)
            {
                for (int j = 0; j < dTestFrequency.Length; j++)
                {
                    // Compensation is the error with its sign flipped. An error of 0.40 dB is
                    // stored as -0.40.
                    dCompensation[k][j] = -dErrorData[k][j];
                }
            }

            //print table

            resultString = string.Format("Calculated Compensation Of PXA and Cable");
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.None, resultString);
            resultString = string.Format("{0,10}{1,10}{2,10}{3,10}", "Freq", "Error1", "Error2", "Error3");
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.None, resultString);
            resultString = string.Format("{0,10}{1,10}{2,10}{3,10}", "(MHz)", "(dBm)", "(dBm)", "(dBm)");
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.None, resultString);
            resultString = string.Format("{0,10}{1,10}{2,10}{3,10}", "----", "----", "----", "----");
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.None, resultString);
            // Logs one row per frequency with the three compensation values, then writes the same
            // values to the CSV.
            for (int j = 0; j < dTestFrequency.Length; j++)
            {
                resultString = string.Format("{0,10:F0}{1,10:F2}{2,10:F2}{3,10:F2}"
                        , dTestFrequency[j], dCompensation[0][j], dCompensation[1][j], dCompensation[2][j]);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.None, resultString);
            }

            //store CSV
            storeErrorIntoCSV();

            return;
        }

        /// <summary>
        /// Writes the compensation table to a fixed path in the working directory's csv folder,
        /// replacing any file already there.
        /// </summary>
        private void storeErrorIntoCSV()
        {
            // Create CSV Files
            string path = (this.ConfigurationService.WorkingDirectory + @"\csv\FinalCompensationOfPxaAndCable.csv");
            try
            {
                // The false argument means overwrite, not append, so each run replaces the
                // previous table.
                StreamWriter sw = new StreamWriter(path, false);
                sw.WriteLine("Variables,Freq(MHz),Error 1,Error 2,Error 3");
                // The second line is a row of empty fields, written between the header and the
                // data.
                sw.WriteLine(",,,,");
                for (int i = 0; i < dTestFrequency.Length; i++)
                {
                    // Each row starts with the zero-based frequency index under the Variables
                    // column, followed by the frequency and the three compensation values.
                    sw.WriteLine("{0},{1},{2},{3},{4}", i, dTestFrequency[i],
                         dCompensation[0][i],
                         dCompensation[1][i],
                         dCompensation[2][i]);
                }
                sw.Close();

            }
            catch (Exception e)
            {
                // Any exception is shown to the operator and not rethrown, so the caller continues
                // and the run still returns Pass.
                System.Windows.Forms.MessageBox.Show(e.ToString());
            }
        }

        /// <summary>
        /// Sets auto range, auto averaging and auto trigger delay on the given channel. It then
        /// turns off continuous triggering and reads one power value. Only channels 1 and 2 are
        /// handled.
        /// </summary>
        private double ReadPowerMeter(int channel)
        {
            double value;
            // The two branches match except for the channel number in the SENS, INIT and READ
            // commands.
            if (channel == 1)
            {
                mEPM.WriteDevice("SENS1:POW:AC:RANG:AUTO ON");
                mEPM.WriteDevice("SENS1:AVER:COUN:AUTO ON");
                mEPM.WriteDevice("TRIG:DEL:AUTO ON");
                mEPM.WriteDevice("INIT1:CONT OFF");
                mEPM.WriteDevice("READ1:SCAL:POW:AC? DEF,DEF,");
                value = Convert.ToDouble(mEPM.ReadDevice());
            }
            else if (channel == 2)
            {
                mEPM.WriteDevice("SENS2:POW:AC:RANG:AUTO ON");
                mEPM.WriteDevice("SENS2:AVER:COUN:AUTO ON");
                mEPM.WriteDevice("TRIG:DEL:AUTO ON");
                mEPM.WriteDevice("INIT2:CONT OFF");
                mEPM.WriteDevice("READ2:SCAL:POW:AC? DEF,DEF,");
                value = Convert.ToDouble(mEPM.ReadDevice());
            }
            else
            {
                // Any other channel number is written to the console, and 0 is returned as the
                // reading.
                Console.WriteLine("Error in pm channel");
                value = 0;
            }
            return value;
        }
    }
}
