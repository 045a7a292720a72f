// Stand-in for the bench instrument drivers (spectrum analyzers, RF sources, power sensor, step
// attenuator, the unit under test): each turns its calls into SCPI commands and queries on the
// device's direct I/O, so the device keeps the settings and answers the readings (see
// StandIn.BenchDevice and bench.txt). Frequencies are sent in Hz, levels in dBm.
using System;
using System.Globalization;
using Agilent.CalTest.Common.Services;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.Etms.MeasurementDrivers.Interfaces;

namespace Agilent.Etms.Drivers
{
    /// <summary>A SCPI instrument on a direct I/O link.</summary>
    public class InstrumentBase : IDisposable
    {
        readonly IDirectIO mIO;

        public InstrumentBase(IDirectIO ioDriver)
        {
            if (ioDriver == null) throw new ArgumentNullException("ioDriver", "No device is connected for this driver");
            mIO = ioDriver;
        }

        internal static string Num(double v) { return v.ToString("R", CultureInfo.InvariantCulture); }
        internal static double ToDouble(string s, string what) { return StandIn.Bench.ParseDouble(s, what); }

        public void WriteDevice(string command) { mIO.WriteDevice(command); }

        public string ReadDevice()
        {
            string reply = "";
            mIO.ReadDevice(ref reply);
            return reply;
        }

        public string QueryDevice(string query)
        {
            WriteDevice(query);
            return ReadDevice();
        }

        internal double QueryDouble(string query) { return ToDouble(QueryDevice(query), query); }

        /// <summary>Waits until the device reports its operations complete.</summary>
        public void OperationComplete()
        {
            if (QueryDevice("*OPC?").Trim() != "1") throw new TimeoutException("The device did not complete its operations");
        }

        public void Reset() { WriteDevice("*RST"); }
        public void ClearErrorQueue() { WriteDevice("*CLS"); }

        /// <summary>The number of the oldest error in the device's queue (0 for none).</summary>
        public int GetErrorNumber()
        {
            string reply = QueryDevice(":SYST:ERR?");
            return int.Parse(reply.Split(',')[0].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        public void Dispose() { }
    }
}

namespace Agilent.Etms.Drivers.Interfaces
{
    public enum MxaSaMarkers { Marker1 = 1, eMarker1 = 1, Mkr1 = 1, MXA_SA_MARKER_ONE = 1, One = 1, Normal = 1 }
    public enum MxaSaMarkerMode { Normal, Delta, Discrete }
    public enum MxaSaDetectors { PositivePeak, Rms }
    public enum MxaSaTraceNumber { One = 1, Normal = 1 }
    public enum MxaSaAlignment { Off, On }
    public enum OnOff { Off, On }

    /// <summary>The direct command link of an instrument driver.</summary>
    public class DirectIOCommands
    {
        readonly Agilent.Etms.Drivers.InstrumentBase mInstrument;
        internal DirectIOCommands(Agilent.Etms.Drivers.InstrumentBase instrument) { mInstrument = instrument; }

        public double TimeOutmSec { get; set; } = 10000;
        public void Clear() { mInstrument.WriteDevice("*CLS"); }
        public void WriteDevice(string command) { mInstrument.WriteDevice(command); }
        public void ReadDevice(ref string reply) { reply = mInstrument.ReadDevice(); }
        public void ReadDevice(string query, ref string reply) { reply = mInstrument.QueryDevice(query); }
        public void ReadDevice(string query, ref double reply) { reply = Agilent.Etms.Drivers.InstrumentBase.ToDouble(mInstrument.QueryDevice(query), query); }
        public void ReadDevice(string query, ref int reply) { reply = (int)Math.Round(Agilent.Etms.Drivers.InstrumentBase.ToDouble(mInstrument.QueryDevice(query), query)); }
    }

    public class MxaAmplitude
    {
        readonly Agilent.Etms.Drivers.InstrumentBase mI;
        internal MxaAmplitude(Agilent.Etms.Drivers.InstrumentBase i) { mI = i; }
        public double ReferenceLeveldBm
        {
            get { return mI.QueryDouble(":DISP:WIND:TRAC:Y:RLEV?"); }
            set { mI.WriteDevice(":DISP:WIND:TRAC:Y:RLEV " + Agilent.Etms.Drivers.InstrumentBase.Num(value)); }
        }
    }

    public class MxaAttenuation
    {
        readonly Agilent.Etms.Drivers.InstrumentBase mI;
        internal MxaAttenuation(Agilent.Etms.Drivers.InstrumentBase i) { mI = i; }
        public int AttenuationdB { set { mI.WriteDevice(":POW:ATT " + value); } }
    }

    public class MxaCalibration
    {
        readonly Agilent.Etms.Drivers.InstrumentBase mI;
        internal MxaCalibration(Agilent.Etms.Drivers.InstrumentBase i) { mI = i; }
        public MxaSaAlignment AutomaticAlignment { set { mI.WriteDevice(":CAL:AUTO " + (value == MxaSaAlignment.On ? "ON" : "OFF")); } }
    }

    public class MxaFrequency
    {
        readonly Agilent.Etms.Drivers.InstrumentBase mI;
        internal MxaFrequency(Agilent.Etms.Drivers.InstrumentBase i) { mI = i; }
        public double CenterFrequencyMHz { set { mI.WriteDevice(":FREQ:CENT " + Agilent.Etms.Drivers.InstrumentBase.Num(value * 1e6)); } }
        public double FrequencySpanMHz { set { mI.WriteDevice(":FREQ:SPAN " + Agilent.Etms.Drivers.InstrumentBase.Num(value * 1e6)); } }
        public double StartFrequencyMHz { set { mI.WriteDevice(":FREQ:STAR " + Agilent.Etms.Drivers.InstrumentBase.Num(value * 1e6)); } }
        public double StopFrequencyMHz { set { mI.WriteDevice(":FREQ:STOP " + Agilent.Etms.Drivers.InstrumentBase.Num(value * 1e6)); } }
    }

    public class MxaMarker
    {
        readonly Agilent.Etms.Drivers.InstrumentBase mI;
        internal MxaMarker(Agilent.Etms.Drivers.InstrumentBase i) { mI = i; }
        public int MarkerPeakExcursiondB { set { mI.WriteDevice(":CALC:MARK:PEAK:EXC " + value); } }
        public OnOff MarkerPeakExcursionState { set { mI.WriteDevice(":CALC:MARK:PEAK:EXC:STAT " + value.ToString().ToUpper()); } }
        public OnOff MarkerThresholdState { set { mI.WriteDevice(":CALC:MARK:PEAK:THR:STAT " + value.ToString().ToUpper()); } }
        public void SetMarkerMode(MxaSaMarkers marker, MxaSaMarkerMode mode)
        {
            mI.WriteDevice(string.Format(":CALC:MARK{0}:MODE {1}", (int)marker, mode == MxaSaMarkerMode.Delta ? "DELT" : "POS"));
        }
        public void SetMarkerToCenter(MxaSaMarkers marker) { mI.WriteDevice(string.Format(":CALC:MARK{0}:CENT", (int)marker)); }
        public void SetMarkerToFrequencyMHz(MxaSaMarkers marker, double frequencyMHz)
        {
            mI.WriteDevice(string.Format(":CALC:MARK{0}:X {1}", (int)marker, Agilent.Etms.Drivers.InstrumentBase.Num(frequencyMHz * 1e6)));
        }
        public void SetMarkerToNextPeak(MxaSaMarkers marker) { mI.WriteDevice(string.Format(":CALC:MARK{0}:MAX:NEXT", (int)marker)); }
        public void SetMarkerToPeak(MxaSaMarkers marker) { mI.WriteDevice(string.Format(":CALC:MARK{0}:MAX", (int)marker)); }
    }

    public class MxaMeasurementAcquisition
    {
        readonly Agilent.Etms.Drivers.InstrumentBase mI;
        internal MxaMeasurementAcquisition(Agilent.Etms.Drivers.InstrumentBase i) { mI = i; }
        public string ReadMarkerPeakAmplitude(MxaSaMarkers marker) { return mI.QueryDevice(string.Format(":CALC:MARK{0}:Y?", (int)marker)); }
        public string ReadMarkerPeakFrequency(MxaSaMarkers marker) { return mI.QueryDevice(string.Format(":CALC:MARK{0}:X?", (int)marker)); }
    }

    public class InstrumentSystem
    {
        readonly Agilent.Etms.Drivers.InstrumentBase mI;
        internal InstrumentSystem(Agilent.Etms.Drivers.InstrumentBase i) { mI = i; }
        public bool OperationComplete { get { return mI.QueryDevice("*OPC?").Trim() == "1"; } }
        public void Preset() { mI.WriteDevice(":SYST:PRES"); }
    }

    public class MxaSweep
    {
        readonly Agilent.Etms.Drivers.InstrumentBase mI;
        internal MxaSweep(Agilent.Etms.Drivers.InstrumentBase i) { mI = i; }
        public OnOff InitiateContinuousSweep { set { mI.WriteDevice(":INIT:CONT " + value.ToString().ToUpper()); } }
        public void RestartSweep() { mI.WriteDevice(":INIT:REST"); }
        public int SweepPoints { set { mI.WriteDevice(":SWE:POIN " + value); } }
        public OnOff SweepTimeCoupled { set { mI.WriteDevice(":SWE:TIME:AUTO " + value.ToString().ToUpper()); } }
    }

    public class MxaTrace
    {
        readonly Agilent.Etms.Drivers.InstrumentBase mI;
        internal MxaTrace(Agilent.Etms.Drivers.InstrumentBase i) { mI = i; }
        public void SetDetector(MxaSaTraceNumber trace, MxaSaDetectors detector)
        {
            mI.WriteDevice(string.Format(":DET:TRAC{0} {1}", (int)trace, detector == MxaSaDetectors.Rms ? "RMS" : "POS"));
        }
    }

    public class MxaVideo
    {
        readonly Agilent.Etms.Drivers.InstrumentBase mI;
        internal MxaVideo(Agilent.Etms.Drivers.InstrumentBase i) { mI = i; }
        public double ResolutionBandwidthMHz { set { mI.WriteDevice(":BAND " + Agilent.Etms.Drivers.InstrumentBase.Num(value * 1e6)); } }
    }

    public interface IMXASpectrumAnalyzer
    {
        MxaAmplitude Amplitude { get; }
        MxaAttenuation Attenuation { get; }
        MxaCalibration Calibration { get; }
        double DeviceTimeOutmSec { set; }
        DirectIOCommands DirectIOCommands { get; }
        MxaFrequency Frequency { get; }
        MxaMarker Marker { get; }
        MxaMeasurementAcquisition MeasurementAcquisition { get; }
        InstrumentSystem MxaSystem { get; }
        MxaSweep Sweep { get; }
        MxaTrace Trace { get; }
        MxaVideo Video { get; }
    }

    public interface IMXGRfSource
    {
        DirectIOCommands DirectIOCommands { get; }
        InstrumentSystem SourceSystem { get; }
    }
}

namespace Agilent.Etms.MeasurementDrivers.Interfaces
{
    public enum AttenuatorType { Attenuator1, Attenuator2, Bay0, Bay1 }

    public interface IM9430xDutDriver
    {
        string FWRev { get; }
        string ModelNumber { get; }
        bool OptionPresent(string option);
        void OperationComplete();
        void Reset();
        void WriteDevice(string command);
        string ReadDevice();
    }

    public interface ISpectrumAnalyzer
    {
        int Attenuation_dB { set; }
        double Frequency_MHz { get; set; }
        double FrequencySpan_MHz { set; }
        bool InternalReferenceState { set; }
        double MarkerRead();
        double MarkerReadXAxis();
        void MarkerToPeak();
        void MarkerToXPosition(double frequencyMHz);
        int NumAverages { set; }
        bool OperationComplete();
        bool PreampOnState { set; }
        void Preset();
        int ReferenceLevel_dBm { get; set; }
        double ResolutionBandwidth_MHz { set; }
        void RestartMeasurement();
        int TimeOut_ms { set; }
    }

    public interface IPowerSensor
    {
        double Frequency_MHz { set; }
        int NumAverages { set; }
        double MeasPower();
        double ReadPower();
        void OperationComplete();
        void Reset();
    }

    public interface IStepAttenuator
    {
        AttenuatorType AttenuatorX { set; }
        AttenuatorType AttenuatorY { set; }
        void SetAttenuation(double attenuationdB);
    }

    public class StandAloneVisaInstrumentBase : Agilent.Etms.Drivers.InstrumentBase
    {
        public StandAloneVisaInstrumentBase(IDirectIO ioDriver) : base(ioDriver) { }
    }
}

namespace Agilent.Etms.DutDrivers.MBO
{
    using Agilent.Etms.MeasurementDrivers.Interfaces;

    /// <summary>The unit under test on its direct I/O link.</summary>
    public class M9430xDutDriver : StandAloneVisaInstrumentBase, IM9430xDutDriver
    {
        public M9430xDutDriver(IDirectIO ioDriver) : base(ioDriver) { }

        public int TimeOut_ms { get; set; } = 10000;

        string IdnField(int i)
        {
            string[] idn = QueryDevice("*IDN?").Split(',');
            return i < idn.Length ? idn[i].Trim() : "";
        }

        public string ModelNumber { get { return IdnField(1); } }
        public string FWRev { get { return IdnField(3); } }

        /// <summary>True when the *OPT? reply lists the option (case-insensitive).</summary>
        public bool OptionPresent(string option)
        {
            foreach (string o in QueryDevice("*OPT?").Trim('"').Split(','))
                if (string.Equals(o.Trim(), option, StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }
    }
}

namespace Agilent.Etms.MeasurementDrivers.MBO
{
    using Agilent.Etms.Drivers;
    using Agilent.Etms.MeasurementDrivers.Interfaces;

    public interface ICwSource { }
    public interface IPowerMeter { }
    public enum PwrMtrChannel { A, B }

    public class MXASpectrumAnalyzer : InstrumentBase, IMXASpectrumAnalyzer
    {
        public MXASpectrumAnalyzer(IDirectIO ioDriver) : base(ioDriver)
        {
            Amplitude = new MxaAmplitude(this); Attenuation = new MxaAttenuation(this); Calibration = new MxaCalibration(this);
            DirectIOCommands = new DirectIOCommands(this); Frequency = new MxaFrequency(this); Marker = new MxaMarker(this);
            MeasurementAcquisition = new MxaMeasurementAcquisition(this); MxaSystem = new InstrumentSystem(this);
            Sweep = new MxaSweep(this); Trace = new MxaTrace(this); Video = new MxaVideo(this);
        }
        public MxaAmplitude Amplitude { get; private set; }
        public MxaAttenuation Attenuation { get; private set; }
        public MxaCalibration Calibration { get; private set; }
        public double DeviceTimeOutmSec { set { DirectIOCommands.TimeOutmSec = value; } }
        public DirectIOCommands DirectIOCommands { get; private set; }
        public MxaFrequency Frequency { get; private set; }
        public MxaMarker Marker { get; private set; }
        public MxaMeasurementAcquisition MeasurementAcquisition { get; private set; }
        public InstrumentSystem MxaSystem { get; private set; }
        public MxaSweep Sweep { get; private set; }
        public MxaTrace Trace { get; private set; }
        public MxaVideo Video { get; private set; }
    }

    public class MXGRfSource : InstrumentBase, IMXGRfSource
    {
        public MXGRfSource(IDirectIO ioDriver) : base(ioDriver)
        {
            DirectIOCommands = new DirectIOCommands(this);
            SourceSystem = new InstrumentSystem(this);
        }
        public DirectIOCommands DirectIOCommands { get; private set; }
        public InstrumentSystem SourceSystem { get; private set; }
    }

    public class XsaSpectrumAnalyzer : InstrumentBase, ISpectrumAnalyzer
    {
        public XsaSpectrumAnalyzer(IDirectIO ioDriver) : base(ioDriver) { }
        public int Attenuation_dB { set { WriteDevice(":POW:ATT " + value); } }
        public double Frequency_MHz
        {
            get { return QueryDouble(":FREQ:CENT?") / 1e6; }
            set { WriteDevice(":FREQ:CENT " + Num(value * 1e6)); }
        }
        public double FrequencySpan_MHz { set { WriteDevice(":FREQ:SPAN " + Num(value * 1e6)); } }
        public bool InternalReferenceState { set { WriteDevice(":ROSC:SOUR " + (value ? "INT" : "EXT")); } }
        public double MarkerRead() { return QueryDouble(":CALC:MARK1:Y?"); }
        public double MarkerReadXAxis() { return QueryDouble(":CALC:MARK1:X?") / 1e6; }
        public void MarkerToPeak() { WriteDevice(":CALC:MARK1:MAX"); }
        public void MarkerToXPosition(double frequencyMHz) { WriteDevice(":CALC:MARK1:X " + Num(frequencyMHz * 1e6)); }
        public int NumAverages { set { WriteDevice(":AVER:COUN " + value); } }
        public new bool OperationComplete() { return QueryDevice("*OPC?").Trim() == "1"; }
        public bool PreampOnState { set { WriteDevice(":POW:GAIN " + (value ? "ON" : "OFF")); } }
        public void Preset() { WriteDevice(":SYST:PRES"); }
        public int ReferenceLevel_dBm
        {
            get { return (int)Math.Round(QueryDouble(":DISP:WIND:TRAC:Y:RLEV?")); }
            set { WriteDevice(":DISP:WIND:TRAC:Y:RLEV " + value); }
        }
        public double ResolutionBandwidth_MHz { set { WriteDevice(":BAND " + Num(value * 1e6)); } }
        public void RestartMeasurement() { WriteDevice(":INIT:REST"); }
        public int TimeOut_ms { get; set; }
    }

    public class PowerSensorWithEPM : InstrumentBase, IPowerSensor
    {
        public PowerSensorWithEPM(IDirectIO ioDriver) : base(ioDriver) { }
        public PwrMtrChannel Channel { get; set; } = PwrMtrChannel.A;
        int Ch { get { return Channel == PwrMtrChannel.B ? 2 : 1; } }
        public double Frequency_MHz { set { WriteDevice(string.Format(":SENS{0}:FREQ {1}", Ch, Num(value * 1e6))); } }
        public int NumAverages { set { WriteDevice(string.Format(":SENS{0}:AVER:COUN {1}", Ch, value)); } }
        public double MeasPower() { return QueryDouble(string.Format(":MEAS{0}?", Ch)); }
        public double ReadPower() { return QueryDouble(string.Format(":READ{0}?", Ch)); }
    }

    public class StepAttenuator : InstrumentBase, IStepAttenuator
    {
        public StepAttenuator(IDirectIO ioDriver) : base(ioDriver) { }
        public AttenuatorType AttenuatorX { set { WriteDevice(":ATT:X " + value); } }
        public AttenuatorType AttenuatorY { set { WriteDevice(":ATT:Y " + value); } }
        public void SetAttenuation(double attenuationdB) { WriteDevice(":ATT " + Num(attenuationdB)); }
    }

    public class EsgCwSourceDriver : InstrumentBase, ICwSource
    {
        public EsgCwSourceDriver(IDirectIO ioDriver) : base(ioDriver) { }
    }

    public class PowerMeter : InstrumentBase, IPowerMeter
    {
        public PowerMeter(IDirectIO ioDriver) : base(ioDriver) { }
    }
}

namespace Agilent.Etms.Drivers.Standalone.M98xxx
{
    /// <summary>The baseband generator instrument driver's base (named by the module, not used).</summary>
    public class BasebandGeneratorBase { }
}
