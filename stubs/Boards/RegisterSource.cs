// Stand-in for the source (modulator/MSO) board's register driver over the FTDI link. The board is
// the bench device MSO: registers keep what the code writes; ABUS voltages come from bench.txt.
using System;
using System.Globalization;
using Agilent.NPITestbase.FTDIoperation;
using StandIn;

namespace Agilent.NPIM943X.Modulator_and_Source
{
    /// <summary>The source (modulator) board's registers.</summary>
    public class Register_Source
    {
        /// <summary>
        /// The board's hardware version. The operations name the three versions that the header
        /// gives under several names: the first can't go below 380 MHz, the second below 75 MHz,
        /// the third has its own tables.
        /// </summary>
        public enum BoardVersion
        {
            Version20, Version21, Version22,
            Arpeggio = Version20, Bealge_MSO = Version20, Cannon35 = Version20, E8267D = Version20, EXD = Version20,
            Field2AndHD2Board = Version20, M9330A = Version20, m9410 = Version20, M943XB = Version20, MSO = Version20,
            PreProduction = Version20, v12 = Version20,
            Beagle22 = Version21, BeagleLite = Version21, Bealge_2_0_and_version_abobe = Version21, Belise_EXT = Version21,
            Cannon30 = Version21, EXE = Version21, Field4Board = Version21, M9331A = Version21, m9410A = Version21,
            M943XC = Version21, Production = Version21, v14 = Version21,
            Cannon20 = Version22, M9332A = Version22, MSO20G = Version22, MSOplus = Version22,
        }

        static readonly BenchDevice sBoard = BenchDevice.Named("MSO");

        public static FTDI myFTDI { get; private set; }
        public static decimal[] DAC_value { get; } = new decimal[16];
        public static decimal[] LO2_PLL_value { get; } = new decimal[16];

        public static int ABUS_Select { set { sBoard.Keep("ABUS_Select", value); } }

        BoardVersion mBoardVersion;

        /// <summary>The board's version as the operation read it from the board header.</summary>
        public BoardVersion MSOBoardVersion
        {
            get { return mBoardVersion; }
            set { mBoardVersion = value; sBoard.Keep("MSOBoardVersion", value); }
        }

        public bool IsBealge22HW { set { sBoard.Keep("IsBealge22HW", value); } }
        public bool IsFM { set { sBoard.Keep("IsFM", value); } }
        public bool LOCombinedtuningmode { set { sBoard.Keep("LOCombinedtuningmode", value); } }

        public void Ininitial_Source() { myFTDI = new FTDI("MSO"); }
        public void Close_Source() { if (myFTDI != null) myFTDI.FDTI_close(); }

        public double ABUS_Read_Voltage() { return sBoard.AnswerDouble("ABUS_Read_Voltage"); }

        /// <summary>The selected ABUS channel's reading as the board gives it.</summary>
        public string ABUS_Read() { return sBoard.Answer("ABUS_Read_Voltage"); }

        /// <summary>The status register (LO lock bits), read as hex text.</summary>
        public string Status_Reg_address { get { return "Status_Reg"; } }
        public string Read_Data(string register) { return sBoard.Answer(register); }

        public void DAC_Write(int channel) { sBoard.Keep("DAC" + channel, DAC_value[channel]); }

        public void LO2_PLL_Output_set()
        {
            for (int i = 0; i < LO2_PLL_value.Length; i++) sBoard.Keep("LO2_PLL_value" + i, LO2_PLL_value[i]);
        }

        public void LO2_PLL_ChargePump_set()
        {
            for (int i = 0; i < LO2_PLL_value.Length; i++) sBoard.Keep("LO2_PLL_ChargePump" + i, LO2_PLL_value[i]);
        }

        /// <summary>Chooses the band switch for the LO frequency last set.</summary>
        public void AutoSwitchChannel() { sBoard.Keep("Band", LO2_PLL_value[0]); }

        public int Switch_U29_Num { set { sBoard.Keep("Switch_U29", value); } }
        public int Switch_U59_Num { set { sBoard.Keep("Switch_U59", value); } }
        public int Switch_U64_Num { set { sBoard.Keep("Switch_U64", value); } }
        public int Switch_U65_Num { set { sBoard.Keep("Switch_U65", value); } }
        public void RfControl_Write() { sBoard.Keep("RfControl", "written"); }

        public double AT31_Atten { set { sBoard.Keep("AT31", value); } }
        public double AT32_Atten { set { sBoard.Keep("AT32", value); } }
        public double AT34_Atten { set { sBoard.Keep("AT34", value); } }
        public double AT38_Atten { set { sBoard.Keep("AT38", value); } }
        public void RfAtten_Write() { sBoard.Keep("RfAtten", "written"); }
    }
}
