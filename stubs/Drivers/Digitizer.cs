// Stand-in for the digitizer board's setting enums, the module's event wait objects and the
// module library's application exception (names as the operations use them; where two names
// mean one thing both are kept).
using System;

namespace Agilent.ObtPhysics.ModuleDriver.TRxModule.Boards.Digitizer
{
    public enum DataTypes { Int16, Float64, Complex64, ReIm, Rm64, Ieee754Dfp }
    public enum OutputDomains { RawAdc, Time, Iq, Frequency }
    public enum FftWindows { Auto, Rectangular, Hann, Blackman }
    public enum TriggerSources { Immediate, Soft, Software, ManualSelect, SpectrumTrigger2 }
    public enum ReceiverOptions { None, BypassSpurReduction, BypassFilesForDspurTable, ByPassFilterPeakEnable, NoCDSCalcShiftOnce, DisableFilePreselector }

    /// <summary>The digitizer's event bits: trigger states and acquisition done flags.</summary>
    public enum DigitizerEventBits { Trigger, TrigState, TrigState0, SpectrumTrigger2, CaptureReady, Done, Done0, AcquisitionDone, AlgoData2Rdy }
}

namespace Agilent.ModularInstruments.Core.Events
{
    /// <summary>A wait registered on a module event.</summary>
    public interface ICoreWaitObject { }
}

namespace Agilent.ModularInstruments.Core.Utility
{
    public class InternalApplicationException : Exception
    {
        public InternalApplicationException(string message) : base(message) { }
    }
}
