/*
 * Registers operation 827, which measures, at each row frequency, how much of a -15 dBm source
 * tone reaches a spectrum analyzer. The other RFIOPretestBaseCannon20 operations read a network
 * analyzer trace instead. UserSetup runs the base setup, then configures both instruments once and
 * leaves the source output on. The base UserRun sets each row's board path and cal set, then calls
 * the MeasurePath override here, which steps both instruments through the row's frequencies.
 * UserCleanup resets both instruments before the base cleanup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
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
using Agilent.NPIM943X.Drivers;
using Agilent.Etms.MeasurementDrivers.Standalone;
using Agilent.CalTest.Common;
using Agilent.CalTest.ModuleCommon;
using Agilent.SAFaultDetectives.TestLib;
using Agilent.NPIM943X.RFInputPorts;
using Agilent.NPIM943X.RFProcessors;
using System.Windows.Forms;
using Agilent.NPIM943X.Downconverter;
using Agilent.NPIM943X.DCLOnullingNewCalibration;
using Agilent.Apa.Padb;
using Agilent.NPIM943X.RFIO;
using Agilent.NPIM943X.Debug;
using Agilent.Apa.MfgTools.MfgUtils;

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    [CalTestAlgorithmAttribute(827, "Cannon20RFIOFDPortTxRxIsolationPXA", OperationTypeEnum.M9430xPretest, OperationRecoverTypeEnum.Repeat)]
    [DesignerCategory("Code")]

   internal class RFIOFDPortTxRxIsolationPXACannon20:RFIOPretestBaseCannon20
    {
        /// <summary>
        /// Filled in UserSetup from the "SA" submodule; all of its commands go through
        /// DirectIOCommands as raw SCPI strings.
        /// </summary>
        [Resource(ResourceKind.Instrument, "SA")]
        protected IMXASpectrumAnalyzer mPSA;

        [Resource(ResourceKind.Instrument, "SG")]
        protected IMXGRfSource mMSG;

        #region LocalVariables
        /// <summary>
        /// Scratch buffers shared by setup and measurement. readstring only receives *OPC? replies,
        /// which are read to block until the instrument has finished.
        /// </summary>
        private string readstring, commandstring;
        #endregion LocalVariables
        #region Constructors

        public RFIOFDPortTxRxIsolationPXACannon20(System.ComponentModel.IContainer container)
            : base(container)
        {
        }


        public RFIOFDPortTxRxIsolationPXACannon20()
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
            mPSA = (IMXASpectrumAnalyzer)this.SubmoduleService.GetSubmodule(this, "SA", typeof(IMXASpectrumAnalyzer), true);
            mMSG = (IMXGRfSource)this.SubmoduleService.GetSubmodule(this, "SG", typeof(IMXGRfSource), true);

            #region PXA Setup
            // 60000 ms, so the *OPC? reads that wait for the preset and for each sweep have up to
            // 60 s before timing out.
            mPSA.DirectIOCommands.TimeOutmSec = 60000;
            mPSA.DirectIOCommands.WriteDevice(":SYSTem:PRESet");
            //reset the PXA
            mPSA.DirectIOCommands.WriteDevice("SENS:ROSC:SOUR EXT");

            // 300 MHz is only a starting center: MeasurePath retunes it per frequency. The 1 MHz
            // span and 10 kHz resolution bandwidth stay for every sweep.
            mPSA.DirectIOCommands.WriteDevice(":SENSe:FREQuency:CENTer 300 MHz");
            mPSA.DirectIOCommands.WriteDevice(":SENSe:FREQuency:Span 1 MHz");
            mPSA.DirectIOCommands.WriteDevice(":SENSe:BANDwidth:RESolution 10  kHz");
            mPSA.DirectIOCommands.WriteDevice("SENS:POW:ATT:AUTO ON");
            mPSA.DirectIOCommands.WriteDevice(":DISPlay:WINDow:TRACe:Y:RLEVel -40 dBm");

            // With continuous sweep off, the analyzer only sweeps on the INIT:IMM sent per
            // frequency in MeasurePath. Each marker read therefore comes from a sweep taken after
            // retuning.
            mPSA.DirectIOCommands.WriteDevice(":INITiate:CONTinuous OFF"); //Initiate a single sweep
            mPSA.DirectIOCommands.WriteDevice("*OPC?");
            mPSA.DirectIOCommands.ReadDevice(ref readstring);

            #endregion PXA Setup

            #region MXG Setup
            mMSG.DirectIOCommands.WriteDevice("*RST");
            // The output stays on from here until cleanup; only its frequency changes per point.
            mMSG.DirectIOCommands.WriteDevice(":OUTPut:STATe ON");
          
            // This -15 dBm is the reference that MeasurePath adds back as +15, so the two values
            // must change together.
            commandstring = string.Format(":SOURce:POWer:AMPLitude {0} dBm",-15);
            mMSG.DirectIOCommands.WriteDevice(commandstring);
            mMSG.DirectIOCommands.WriteDevice("*OPC?");
            mMSG.DirectIOCommands.ReadDevice(ref readstring);
           
            #endregion MXG Setup

            mDrivingData = new CSVDrivingData(this.ConfigurationService.WorkingDirectory + @"\csv\Cannon20\RFIOFDPortTxRxIsolationCannon20.csv");
            mSubTests = mDrivingData.GetKeyDataList();

            DrivingDataFields.Add("Measurement");
            DrivingDataFields.Add("Port");
            DrivingDataFields.Add("S-Parameter");
            DrivingDataFields.Add("Frequency(MHz)");

            PrintDrivingDataFields();
        }

        /// <summary>
        /// Measures the row's path with the source and analyzer set up above: at each frequency
        /// the source's tone is read at the analyzer's peak, less the source's -15 dBm.
        /// </summary>
        protected override List<double> MeasurePath(string sParam, List<double> freqs)
        {
            List<double> data = new List<double>();
            double peak = 0;
            foreach (double freq in freqs)
            {
                // InvariantCulture keeps a '.' decimal point, so 1950.5 MHz is sent as "1950.5"
                // whatever the system locale.
                mMSG.DirectIOCommands.WriteDevice(string.Format(CultureInfo.InvariantCulture, ":SOURce:FREQuency {0} MHz", freq));
                mPSA.DirectIOCommands.WriteDevice(string.Format(CultureInfo.InvariantCulture, ":SENSe:FREQuency:CENTer {0} MHz", freq));
                // Starts one sweep. The *OPC? query and read after it block until the sweep is
                // done, so the peak search sees data at the new frequency.
                mPSA.DirectIOCommands.WriteDevice(":INITiate:IMMediate");
                mPSA.DirectIOCommands.WriteDevice("*OPC?");
                mPSA.DirectIOCommands.ReadDevice(ref readstring);
                // Moves marker 1 to the highest point in the 1 MHz span, which is taken as the
                // source tone.
                mPSA.DirectIOCommands.WriteDevice(":CALCulate:MARKer1:MAXimum");
                mPSA.DirectIOCommands.ReadDevice(":CALCulate:MARKer1:Y?", ref peak);
                // Stores the level relative to the -15 dBm source: a -62 dBm peak becomes -47 dB.
                // There is one value per requested frequency, in the same order.
                data.Add(peak + 15);
            }
            return data;
        }

        protected override void UserCleanup()
        {
            // Both instruments are reset before base.UserCleanup closes the debug board and resets
            // the power supply and network analyzer.
            mPSA.DirectIOCommands.WriteDevice(":SYSTem:PRESet");
            mMSG.DirectIOCommands.WriteDevice("*RST");
            base.UserCleanup();
        }
    }
}
