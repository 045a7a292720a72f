// Stand-in for the debug board's register driver over the FTDI link (it also carries the RFIO
// board's control words). The board is the bench device DEBUG: registers keep what is written.
using System;
using System.Globalization;
using Agilent.NPITestbase.FTDIoperation;
using StandIn;

namespace Agilent.NPIM943X.Debug
{
    /// <summary>The debug board's registers (which also carry the RFIO board's control words).</summary>
    public class Register_Debug
    {
        static readonly BenchDevice sBoard = BenchDevice.Named("DEBUG");

        public static FTDI myFTDI { get; private set; }

        public void Ininitial_Debug() { Ininitial_Debug(false); }

        /// <summary>Opens the link; 1 when the board answers.</summary>
        public int Ininitial_Debug(bool quiet)
        {
            myFTDI = new FTDI("DEBUG");
            return (int)sBoard.AnswerDouble("Ininitial_Debug");
        }

        public void Close_Debug() { if (myFTDI != null) myFTDI.FDTI_close(); }
    }
}
