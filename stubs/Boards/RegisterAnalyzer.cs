// Stand-in for the downconverter board's register driver over the FTDI link. The board is the
// bench device DNC: registers keep what the code writes; what it reads back comes from bench.txt.
using System;
using System.Globalization;
using Agilent.NPITestbase.FTDIoperation;
using StandIn;

namespace Agilent.NPIM943X.Downconverter
{
    /// <summary>The downconverter board's registers.</summary>
    public class Register_Analyzer
    {
        public enum BoardVersion
        {
            Version20, Version21, Version22, Beagle_Bone, Beagle_Bone_2p2, beagle12, beagle22, Beagle22, cannon20, Cannon20,
            Cannon20EVT, Cannon20Production, Cannon60, DNC128, EVBoard, Fifth, Standalone,
        }

        static readonly BenchDevice sBoard = BenchDevice.Named("DNC");

        public static FTDI myFTDI { get; private set; }

        public void Ininitial_Analyzer() { Ininitial_Analyzer(false); }

        /// <summary>Opens the link; 1 when the board answers.</summary>
        public int Ininitial_Analyzer(bool quiet)
        {
            myFTDI = new FTDI("DNC");
            return (int)sBoard.AnswerDouble("Ininitial_Analyzer");
        }

        public void Close_Analyzer() { Close_Analyzer(false); }
        public void Close_Analyzer(bool quiet) { if (myFTDI != null) myFTDI.FDTI_close(); }
    }
}
