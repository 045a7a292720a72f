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

        /// <summary>Register addresses of the RFIO board's source (modulator) and receiver (downconverter) control words (as RFIO_RegDefs gives them).</summary>
        public int RFIOControlModulator_address { get { return 3; } }
        public int RFIOControlDownconverter_address { get { return 2; } }
        /// <summary>The RFIO board control register (the address RFIO_RegDefs gives it).</summary>
        public int Board_Control_address { get { return 30; } }

        public void Ininitial_Debug() { Ininitial_Debug(false); }

        /// <summary>Opens the link; 1 when the board answers.</summary>
        public int Ininitial_Debug(bool quiet)
        {
            myFTDI = new FTDI("DEBUG");
            return (int)sBoard.AnswerDouble("Ininitial_Debug");
        }

        public void Close_Debug() { if (myFTDI != null) myFTDI.FDTI_close(); }

        /// <summary>Writes a register: the value is hex text, kept under the register's name (0x20 ...).</summary>
        public void Write_Data(string hexValue, int regAddress)
        {
            sBoard.Keep(RegisterName(regAddress), hexValue);
        }

        /// <summary>Reads a register back (hex text), as the bench answers it or else as it was written.</summary>
        public string Read_Data(int regAddress)
        {
            return sBoard.Answer(RegisterName(regAddress) + "?");
        }

        /// <summary>The RFIO board's temperature sensor, in degrees C.</summary>
        public double ReadRFIOTemp() { return sBoard.AnswerDouble("ReadRFIOTemp"); }

        static string RegisterName(int regAddress) { return "0x" + regAddress.ToString("x2", CultureInfo.InvariantCulture); }
    }
}
