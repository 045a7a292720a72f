// Stand-in for the VISA I/O (sessions, the resource manager functions) and the digitizer
// (receiver) and baseband generator (source) module drivers. A session opens the bench device
// named by its VISA address (an alias such as "WDIF"); the drivers keep what the code sets on that
// device and read the board's stored identity, self tests, bus readings and captures from the
// bench (see bench.txt, "# The WDIF digitizer and BBG modules").
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using StandIn;

namespace Agilent.ModularInstruments.Common.IO
{
    /// <summary>An open I/O session to a module.</summary>
    public interface ISession { }

    /// <summary>A VISA session to a module, by its resource address.</summary>
    public class VisaSession : ISession
    {
        public BenchDevice Device { get; private set; }

        public void Open(string address, int timeoutMilliseconds, bool exclusive)
        {
            if (string.IsNullOrEmpty(address)) throw new ArgumentException("No VISA address given");
            Device = BenchDevice.Named(address);
            ModelName = Device.Answer("ModelName");
        }

        public string ModelName { get; private set; }
        public int ModelCode { get { return (int)Device.AnswerDouble("ModelCode"); } }
        public void Close() { }
    }

    /// <summary>VISA completion codes.</summary>
    public static class visaStatusCode
    {
        public const int VI_SUCCESS = 0;
        public const int VI_ERROR_RSRC_NFOUND = unchecked((int)0xBFFF0011);
    }

    /// <summary>VISA attribute ids.</summary>
    public static class visaConstants
    {
        public const int VI_ATTR_MODEL_NAME = unchecked((int)0xBFFF0077);
    }

    /// <summary>
    /// The VISA resource manager functions. The resources a search finds are the bench's answer
    /// "VISA.&lt;expression&gt;" (addresses, comma separated); a resource opens when the bench
    /// knows its model name.
    /// </summary>
    public static class visa32
    {
        static readonly Dictionary<int, object> sHandles = new Dictionary<int, object>();
        static int sNext = 1;

        static int NewHandle(object what)
        {
            lock (sHandles) { sHandles[sNext] = what; return sNext++; }
        }

        static object Handle(int handle)
        {
            lock (sHandles)
            {
                object o;
                if (!sHandles.TryGetValue(handle, out o)) throw new ArgumentException("Not an open VISA handle: " + handle);
                return o;
            }
        }

        public static int viOpenDefaultRM(out int resourceManager)
        {
            resourceManager = NewHandle("RM");
            return visaStatusCode.VI_SUCCESS;
        }

        public static void viFindRsrc(int resourceManager, string expression, out int findList, out int count, StringBuilder description)
        {
            Handle(resourceManager);
            var found = new Queue<string>(BenchDevice.Named("VISA").Answer(expression)
                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(a => a.Trim()));
            count = found.Count;
            description.Clear();
            if (found.Count > 0) description.Append(found.Dequeue());
            findList = NewHandle(found);
        }

        public static void viFindNext(int findList, StringBuilder description)
        {
            var found = (Queue<string>)Handle(findList);
            description.Clear();
            if (found.Count > 0) description.Append(found.Dequeue());
        }

        public static int viOpen(int resourceManager, string resource, int accessMode, long openTimeout, out int session)
        {
            Handle(resourceManager);
            session = 0;
            if (!Bench.Has(resource + ".ModelName")) return visaStatusCode.VI_ERROR_RSRC_NFOUND;
            session = NewHandle(BenchDevice.Named(resource));
            return visaStatusCode.VI_SUCCESS;
        }

        public static void viGetAttribute(int session, int attribute, StringBuilder value)
        {
            var device = (BenchDevice)Handle(session);
            if (attribute != visaConstants.VI_ATTR_MODEL_NAME) throw new NotSupportedException("VISA attribute 0x" + attribute.ToString("X8"));
            value.Clear();
            value.Append(device.Answer("ModelName"));
        }

        public static void viClose(int handle)
        {
            lock (sHandles) sHandles.Remove(handle);
        }
    }
}

namespace Agilent.ObtPhysics.ModuleDriver.TRxModule.Common
{
    using Agilent.ModularInstruments.Common.IO;

    /// <summary>What a module board carries besides its registers: its temperature sensor.</summary>
    public class AbstractCommonCarrier
    {
        protected AbstractCommonCarrier(BenchDevice device) { Device = device; }
        protected BenchDevice Device { get; private set; }

        /// <summary>The board temperature in degrees C.</summary>
        public object Temperature { get { return Device.AnswerDouble("Temperature?"); } }

        /// <summary>Sets a kept setting of the board.</summary>
        protected void Set(string name, object value) { Device.Keep(name, value); }
    }

    /// <summary>
    /// Board identity and service data of a module (its header EEPROM). Reads give what the board
    /// holds: what BoardWrite last stored, else the board as delivered (bench); the Set calls stage
    /// values that BoardWrite stores.
    /// </summary>
    public class ModuleService
    {
        readonly BenchDevice mDevice;
        readonly Dictionary<string, string> mStaged = new Dictionary<string, string>();
        internal ModuleService(BenchDevice device) { mDevice = device; }

        internal string Stored(string name, int board)
        {
            string v;
            lock (mDevice) if (mDevice.State.TryGetValue(name + board, out v)) return v;
            return mDevice.Answer(name + board + "?");
        }

        void Stage(string name, int board, object value)
        {
            mStaged[name + board] = Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public ushort GetBoardHardwareRevision(int board) { return ushort.Parse(Stored("BoardHardwareRevision", board), CultureInfo.InvariantCulture); }
        public object GetBoardPartNumber(int board) { return Stored("BoardPartNumber", board); }
        public object GetBoardMaterialRevision(int board) { return Stored("BoardMaterialRevision", board); }
        public object GetBoardOfRevision(int board) { return char.Parse(Stored("BoardOfRevision", board)); }
        public object GetBoardName(int board) { return Stored("BoardName", board); }
        public object GetBoardOptionFlags(int board) { return ushort.Parse(Stored("BoardOptionFlags", board), CultureInfo.InvariantCulture); }

        public void SetBoardHardwareRevision(int board, ushort revision) { Stage("BoardHardwareRevision", board, revision); }
        public void SetBoardPartNumber(int board, string partNumber) { Stage("BoardPartNumber", board, partNumber); }
        public void SetBoardSerialNumber(int board, string serialNumber) { Stage("BoardSerialNumber", board, serialNumber); }
        public void SetBoardMaterialRevision(int board, string materialRevision) { Stage("BoardMaterialRevision", board, materialRevision); }
        public void SetBoardOfRevision(int board, char ofRevision) { Stage("BoardOfRevision", board, ofRevision); }
        public void SetBoardName(int board, string name) { Stage("BoardName", board, name); }
        public void SetBoardOptionFlags(int board, ushort flags) { Stage("BoardOptionFlags", board, flags); }

        /// <summary>Stores the staged values of the board with their authorization code.</summary>
        public void BoardWrite(int board, string authorization)
        {
            if (string.IsNullOrEmpty(authorization)) throw new ArgumentException("BoardWrite needs an authorization code");
            string suffix = board.ToString(CultureInfo.InvariantCulture);
            foreach (var kv in mStaged.Where(s => s.Key.EndsWith(suffix)).ToList())
            {
                mDevice.Keep(kv.Key, kv.Value);
                mStaged.Remove(kv.Key);
            }
            mDevice.Keep("BoardAuthorization" + suffix, authorization);
        }
    }

    /// <summary>A trigger line of the module's front panel.</summary>
    public class TriggerLine
    {
        readonly BenchDevice mDevice;
        readonly int mIndex;
        internal TriggerLine(BenchDevice device, int index) { mDevice = device; mIndex = index; }

        /// <summary>The threshold in volts, taken by Apply.</summary>
        public double Threshold { get; set; }
        public void Apply() { mDevice.Keep("Trigger" + mIndex + ":Threshold", Threshold); }
    }

    /// <summary>What the digitizer and baseband generator drivers share.</summary>
    public class ModuleBase : IDisposable
    {
        protected ModuleBase(string modelName, int modelCode, ISession session, object reserved, Dictionary<string, string> options)
        {
            var visa = session as VisaSession;
            if (visa == null || visa.Device == null) throw new ArgumentException("The VISA session is not open");
            Device = visa.Device;
            Service = new ModuleService(Device);
            Triggers = new[] { new TriggerLine(Device, 0), new TriggerLine(Device, 1) };
        }

        protected BenchDevice Device { get; private set; }
        public ModuleService Service { get; private set; }
        public TriggerLine[] Triggers { get; private set; }
        public bool Initialized { get; private set; }

        public void Initialize() { Initialized = true; }
        public string GetBoardSerialNumber(int board) { return Service.Stored("BoardSerialNumber", board); }
        public string GetFpgaVersion(int fpga) { return Device.Answer("FpgaVersion" + fpga + "?"); }
        public string GetFpgaDate(int fpga) { return Device.Answer("FpgaDate" + fpga + "?"); }

        /// <summary>Reads an analog bus node (raw ADC volts); the bench gives the node's reading.</summary>
        public double[] MeasureABus(string node, int range, int samples, int averages, int delay)
        {
            return new[] { Device.AnswerDouble("ABus:" + node) };
        }

        /// <summary>The self test of the trigger lines: passes when the board's report starts with PASS.</summary>
        public bool TriggerSignalSelfTest(out string log)
        {
            log = Device.Answer("TriggerSignalSelfTest?");
            return log.StartsWith("PASS", StringComparison.OrdinalIgnoreCase);
        }

        public void Dispose() { Initialized = false; }
    }
}

namespace Agilent.ObtPhysics.ModuleDriver.TRxModule.Receiver
{
    using Agilent.ModularInstruments.Common.IO;
    using Agilent.ModularInstruments.Core.Events;
    using Agilent.ObtPhysics.ModuleDriver.TRxModule.Boards.Digitizer;
    using Agilent.ObtPhysics.ModuleDriver.TRxModule.Common;

    public class ReceiverModule : ModuleBase
    {
        public ReceiverModule(string modelName, int modelCode, ISession session, object reserved, Dictionary<string, string> options)
            : base(modelName, modelCode, session, reserved, options)
        {
            CoreEvents = new CoreEvents();
            Digitizer = new Digitizer(Device, CoreEvents);
        }

        public Digitizer Digitizer { get; private set; }
        public CoreEvents CoreEvents { get; private set; }
    }

    /// <summary>The module's event bits and the waits registered on them.</summary>
    public class CoreEvents
    {
        class Wait : ICoreWaitObject
        {
            public DigitizerEventBits Bit;
            public bool Signalled;
        }

        readonly List<Wait> mWaits = new List<Wait>();

        public ICoreWaitObject RegisterWaitForEvent(DigitizerEventBits bit)
        {
            var w = new Wait { Bit = bit };
            lock (mWaits) mWaits.Add(w);
            return w;
        }

        /// <summary>True when the event came after the wait was registered.</summary>
        public bool WaitForEvent(ICoreWaitObject wait, int timeoutMilliseconds)
        {
            lock (mWaits) return ((Wait)wait).Signalled;
        }

        public void RemoveSignal(ICoreWaitObject wait)
        {
            lock (mWaits) mWaits.Remove((Wait)wait);
        }

        internal void Signal(IEnumerable<DigitizerEventBits> bits)
        {
            lock (mWaits) foreach (Wait w in mWaits.Where(w => bits.Contains(w.Bit))) w.Signalled = true;
        }
    }

    /// <summary>The digital IF filter of a channel.</summary>
    public class ChannelFilter
    {
        readonly Dictionary<string, object> mSettings;
        readonly string mPrefix;
        internal ChannelFilter(Dictionary<string, object> settings, string prefix) { mSettings = settings; mPrefix = prefix; }

        /// <summary>The bandwidth as a fraction of the sample rate.</summary>
        public double Bandwidth { set { mSettings[mPrefix + "Bandwidth"] = value; } }
    }

    /// <summary>A digitizer channel: its settings take effect with the digitizer's Apply.</summary>
    public class ChannelsItem
    {
        readonly Dictionary<string, object> mSettings;
        readonly string mPrefix;

        internal ChannelsItem(Dictionary<string, object> settings, int index)
        {
            mSettings = settings;
            mPrefix = "Channel" + index + ":";
            ChannelFilter = new ChannelFilter(settings, mPrefix);
        }

        public ChannelFilter ChannelFilter { get; private set; }
        public int BlockSize { set { mSettings[mPrefix + "BlockSize"] = value; } }
        public TriggerSources TriggerSource { set { mSettings[mPrefix + "TriggerSource"] = value; } }
        public double SampleRate { set { mSettings[mPrefix + "SampleRate"] = value; } }
        public double InputSampleRate { set { mSettings[mPrefix + "InputSampleRate"] = value; } }
        public double OffsetFrequency { set { mSettings[mPrefix + "OffsetFrequency"] = value; } }
        public DataTypes OutputDataType { set { mSettings[mPrefix + "OutputDataType"] = value; } }
        public OutputDomains OutputDomain { set { mSettings[mPrefix + "OutputDomain"] = value; } }
        public FftWindows FftWindow { set { mSettings[mPrefix + "FftWindow"] = value; } }

        /// <summary>Back to the defaults: the channel's settings are dropped.</summary>
        public void Reset()
        {
            foreach (string k in mSettings.Keys.Where(k => k.StartsWith(mPrefix)).ToList()) mSettings.Remove(k);
            mSettings[mPrefix + "Reset"] = true;
        }
    }

    /// <summary>
    /// The digitizer board. Settings are staged and kept on the board's bench device by Apply; a
    /// capture (Start) takes the bench's "Capture" samples for the kept settings (conditions may
    /// name the settings of the source "SG." and attenuator "ATT." that feed the input). The
    /// bench holds one period of the captured block, interleaved I and Q (a file name ending in
    /// .txt names a file beside bench.txt, '#' lines are comments); a longer block repeats it.
    /// </summary>
    public class Digitizer : AbstractCommonCarrier
    {
        readonly Dictionary<string, object> mStaged = new Dictionary<string, object>();
        readonly CoreEvents mEvents;
        double[] mCapture;

        internal Digitizer(BenchDevice device, CoreEvents events) : base(device)
        {
            mEvents = events;
            Channels = new[] { new ChannelsItem(mStaged, 0) };
        }

        public ChannelsItem[] Channels { get; private set; }
        public double IfCenterFrequency { set { mStaged["IfCenterFrequency"] = value; } }
        public double IfInputLevel { set { mStaged["IfInputLevel"] = value; } }
        public bool UseIfSlopeCorrection { set { mStaged["UseIfSlopeCorrection"] = value; } }
        public bool UseIfAttenCorrection { set { mStaged["UseIfAttenCorrection"] = value; } }
        public bool UseRfCorrection { set { mStaged["UseRfCorrection"] = value; } }
        public bool UseExtRfCorrection { set { mStaged["UseExtRfCorrection"] = value; } }
        public bool UseStepCalCorrection { set { mStaged["UseStepCalCorrection"] = value; } }
        public bool MultiCaptureMode { set { mStaged["MultiCaptureMode"] = value; } }
        public ReceiverOptions Options { set { mStaged["Options"] = value; } }
        public bool DitherEnable { set { mStaged["DitherEnable"] = value; } }
        public bool DitherLevelLarge { set { mStaged["DitherLevelLarge"] = value; } }
        public double DitherRate { set { mStaged["DitherRate"] = value; } }

        /// <summary>Writes the staged settings to the board.</summary>
        public void Apply() { Apply(true); }

        public void Apply(bool waitForSettled)
        {
            lock (Device)
            {
                foreach (string reset in mStaged.Keys.Where(k => k.EndsWith(":Reset")))
                {
                    string channel = reset.Substring(0, reset.Length - "Reset".Length);
                    foreach (string k in Device.State.Keys.Where(k => k.StartsWith(channel)).ToList()) Device.State.Remove(k);
                }
                foreach (var kv in mStaged.Where(kv => !kv.Key.EndsWith(":Reset"))) Set(kv.Key, kv.Value);
                mStaged.Clear();
            }
        }

        /// <summary>Writes the staged dither and option registers (the same as Apply for them).</summary>
        public void UpdateRegValues(bool waitForSettled) { Apply(waitForSettled); }

        public void Stop() { }

        /// <summary>Starts an acquisition: it triggers at once and its block is captured.</summary>
        public void Start()
        {
            var state = new Dictionary<string, string>(Device.State, StringComparer.OrdinalIgnoreCase);
            string key = Device.Name + ".Capture";
            string text;
            if (!Bench.TryGet(key, state, out text)) throw new BenchKeyMissingException(key);
            if (text.EndsWith(".txt", StringComparison.OrdinalIgnoreCase))
                text = string.Join("\n", File.ReadAllLines(Path.Combine(Path.GetDirectoryName(Bench.FilePath), text)).Where(l => !l.StartsWith("#")));
            mCapture = text.Split(new[] { ',', ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => Bench.ParseDouble(s, key)).ToArray();
            if (mCapture.Length == 0 || mCapture.Length % 2 != 0) throw new FormatException(key + ": a capture is I,Q pairs");
            mEvents.Signal((DigitizerEventBits[])Enum.GetValues(typeof(DigitizerEventBits)));
        }

        /// <summary>Copies the captured block (I,Q interleaved) into the caller's buffer.</summary>
        public void GetData(int channel, ArraySegment<double> data, double timeoutSeconds, object reserved, out bool overload)
        {
            if (mCapture == null) throw new InvalidOperationException("GetData before a capture was started");
            for (int i = 0; i < data.Count; i++) data.Array[data.Offset + i] = mCapture[i % mCapture.Length];
            overload = false;
        }

        public void GetData<T>(int channel, ArraySegment<double> data, double timeoutSeconds, object reserved, out bool overload)
        {
            GetData(channel, data, timeoutSeconds, reserved, out overload);
        }

        /// <summary>The DRAM self test: passes when the board's report starts with PASS.</summary>
        public bool DramSelfTest(out string result)
        {
            result = Device.Answer("DramSelfTest?");
            return result.StartsWith("PASS", StringComparison.OrdinalIgnoreCase);
        }
    }
}

namespace Agilent.ObtPhysics.ModuleDriver.TRxModule.Source
{
    using Agilent.ModularInstruments.Common.IO;
    using Agilent.ModularInstruments.Receiver;
    using Agilent.ObtPhysics.ModuleDriver.TRxModule.Common;

    public class SourceModule : ModuleBase
    {
        public SourceModule(string modelName, int modelCode, ISession session, object reserved, Dictionary<string, string> options)
            : base(modelName, modelCode, session, reserved, options)
        {
            BBG = new BasebandGenerator(Device);
        }

        public BasebandGenerator BBG { get; private set; }

        /// <summary>Loads an I/Q waveform file (one "I,Q" pair a line) and plays it on the given trigger.</summary>
        public void PlayArbFile(string path, StartTriggerType trigger)
        {
            int pairs = 0;
            foreach (string line in File.ReadAllLines(path).Where(l => l.Trim().Length > 0))
            {
                string[] iq = line.Split(',');
                if (iq.Length != 2) throw new FormatException(path + ": not an I,Q line: " + line);
                Bench.ParseDouble(iq[0], path);
                Bench.ParseDouble(iq[1], path);
                pairs++;
            }
            if (pairs == 0) throw new FormatException(path + " holds no I/Q samples");
            Device.Keep("ArbFile", Path.GetFileName(path));
            Device.Keep("ArbSamples", pairs);
            Device.Keep("ArbTrigger", trigger);
        }
    }

    /// <summary>The baseband generator board: its DACs and their common-mode controls.</summary>
    public class BasebandGenerator : AbstractCommonCarrier
    {
        internal BasebandGenerator(BenchDevice device) : base(device) { }

        public int DacICntrlValue { set { Set("DacICntrlValue", value); } }
        public int DacQCntrlValue { set { Set("DacQCntrlValue", value); } }
        public int ICommonModeOutD { set { Set("ICommonModeOutD", value); } }
        public int QCommonModeOutD { set { Set("QCommonModeOutD", value); } }

        /// <summary>The DRAM self test: passes when the board's report starts with PASS.</summary>
        public bool DramSelfTest(out string result)
        {
            result = Device.Answer("DramSelfTest?");
            return result.StartsWith("PASS", StringComparison.OrdinalIgnoreCase);
        }
    }
}

namespace Agilent.ModularInstruments.Receiver
{
    /// <summary>What starts a waveform's play.</summary>
    public enum StartTriggerType { Immediate, Software, External }
}
