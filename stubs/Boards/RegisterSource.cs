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
        public enum BoardVersion
        {
            Version20, Version21, Version22, Arpeggio, Beagle22, BeagleLite, Bealge_2_0_and_version_abobe, Bealge_MSO, Belise_EXT,
            Cannon20, Cannon30, Cannon35, E8267D, EXD, EXE, Field2AndHD2Board, Field4Board, M9330A, M9331A, M9332A, m9410, m9410A,
            M943XB, M943XC, MSO, MSO20G, MSOplus, PreProduction, Production, v12, v14,
        }

        static readonly BenchDevice sBoard = BenchDevice.Named("MSO");

        public static FTDI myFTDI { get; private set; }
        public static decimal[] DAC_value { get; } = new decimal[16];
        public static decimal[] LO2_PLL_value { get; } = new decimal[16];

        public static int ABUS_Select { set { sBoard.Keep("ABUS_Select", value); } }

        public void Ininitial_Source() { myFTDI = new FTDI("MSO"); }
        public void Close_Source() { if (myFTDI != null) myFTDI.FDTI_close(); }

        public double ABUS_Read_Voltage() { return sBoard.AnswerDouble("ABUS_Read_Voltage"); }

        public void DAC_Write(int channel) { sBoard.Keep("DAC" + channel, DAC_value[channel]); }

        public void LO2_PLL_Output_set()
        {
            for (int i = 0; i < LO2_PLL_value.Length; i++) sBoard.Keep("LO2_PLL_value" + i, LO2_PLL_value[i]);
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
