// Stand-in for the VISA session and the digitizer (receiver) and baseband generator (source)
// module drivers. A session opens the bench device named by its VISA address; the module
// drivers read the board's stored identity and measurements from it (see bench.txt).
using System;
using System.Collections.Generic;
using System.Globalization;
using StandIn;

namespace Agilent.ModularInstruments.Common.IO
{
    /// <summary>A VISA session to a module, by its resource address.</summary>
    public class VisaSession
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
}

namespace Agilent.ObtPhysics.ModuleDriver.TRxModule.Common
{
    using Agilent.ModularInstruments.Common.IO;

    /// <summary>Board identity and service data of a module (kept on the module's bench device).</summary>
    public class ModuleService
    {
        readonly BenchDevice mDevice;
        internal ModuleService(BenchDevice device) { mDevice = device; }

        public ushort GetBoardHardwareRevision(int board)
        {
            return (ushort)mDevice.AnswerDouble("BoardHardwareRevision" + board + "?");
        }
    }

    /// <summary>What the digitizer and baseband generator drivers share.</summary>
    public class ModuleBase : IDisposable
    {
        protected ModuleBase(string modelName, int modelCode, VisaSession session, object reserved, Dictionary<string, string> options)
        {
            if (session == null || session.Device == null) throw new ArgumentException("The VISA session is not open");
            Device = session.Device;
            Service = new ModuleService(Device);
        }

        protected BenchDevice Device { get; private set; }
        public ModuleService Service { get; private set; }
        public bool Initialized { get; private set; }

        public void Initialize() { Initialized = true; }
        public string GetBoardSerialNumber(int board) { return Device.Answer("BoardSerialNumber" + board + "?"); }
        public void Dispose() { Initialized = false; }
    }
}

namespace Agilent.ObtPhysics.ModuleDriver.TRxModule.Receiver
{
    using Agilent.ModularInstruments.Common.IO;
    using Agilent.ObtPhysics.ModuleDriver.TRxModule.Common;

    public class ReceiverModule : ModuleBase
    {
        public ReceiverModule(string modelName, int modelCode, VisaSession session, object reserved, Dictionary<string, string> options)
            : base(modelName, modelCode, session, reserved, options) { }
    }
}

namespace Agilent.ObtPhysics.ModuleDriver.TRxModule.Source
{
    using Agilent.ModularInstruments.Common.IO;
    using Agilent.ObtPhysics.ModuleDriver.TRxModule.Common;

    public class SourceModule : ModuleBase
    {
        public SourceModule(string modelName, int modelCode, VisaSession session, object reserved, Dictionary<string, string> options)
            : base(modelName, modelCode, session, reserved, options) { }
    }
}
