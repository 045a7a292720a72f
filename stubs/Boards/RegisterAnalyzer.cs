// Stand-in for the downconverter board's register driver over the FTDI link. The board is the
// bench device DNC: registers keep what the code writes; what it reads back comes from bench.txt.
using System;
using System.Globalization;
using System.Linq;
using Agilent.NPITestbase.FTDIoperation;
using StandIn;

namespace Agilent.NPIM943X.Downconverter
{
    /// <summary>The downconverter board's registers.</summary>
    public class Register_Analyzer
    {
        /// <summary>
        /// The board's hardware version. The header gives three (0-2 Beagle 2.0, 3-10 Beagle 2.2,
        /// 11 and up Cannon 2.0), which the operations name under several names; Cannon60 is a
        /// version of its own that no header number gives.
        /// </summary>
        public enum BoardVersion
        {
            Version20, Version21, Version22, Cannon60,
            Beagle_Bone = Version20, beagle12 = Version20, EVBoard = Version20, Standalone = Version20,
            Beagle22 = Version21, beagle22 = Version21, Beagle_Bone_2p2 = Version21, Cannon20EVT = Version21, Fifth = Version21,
            Cannon20 = Version22, cannon20 = Version22, Cannon20Production = Version22, DNC128 = Version22,
        }

        /// <summary>
        /// The board's LO2 table: VCO output frequencies (MHz) with their VCO attenuation, the AT2
        /// setting for each (as calibrated) and the ABUS level limits; read from bench.txt
        /// ("DNC.LO_to_AT2.outputfreq = 2000;2500;...").
        /// </summary>
        public class LO_to_AT2
        {
            internal LO_to_AT2()
            {
                outputfreq = Row("outputfreq"); vcoatt = Row("vcoatt"); freq_comp = Row("at2");
                abuslowlimit = Row("abuslowlimit"); abushighlimit = Row("abushighlimit");
            }

            static double[] Row(string name)
            {
                string key = "DNC.LO_to_AT2." + name;
                return Bench.Get(key).Split(';').Select(s => Bench.ParseDouble(s, key)).ToArray();
            }

            public double[] outputfreq { get; private set; }
            public double[] vcoatt { get; private set; }
            public double[] freq_comp { get; private set; }
            public double[] abuslowlimit { get; private set; }
            public double[] abushighlimit { get; private set; }

            /// <summary>The AT2 setting (dB) for a VCO frequency (MHz), interpolated in the table.</summary>
            public double compensation(double frequency)
            {
                if (frequency <= outputfreq[0]) return freq_comp[0];
                for (int i = 1; i < outputfreq.Length; i++)
                    if (frequency <= outputfreq[i])
                        return freq_comp[i - 1] + (freq_comp[i] - freq_comp[i - 1]) * (frequency - outputfreq[i - 1]) / (outputfreq[i] - outputfreq[i - 1]);
                return freq_comp[freq_comp.Length - 1];
            }
        }

        static readonly BenchDevice sBoard = BenchDevice.Named("DNC");
        static LO_to_AT2 sLoToAt2;

        public static FTDI myFTDI { get; private set; }
        public static LO_to_AT2 myLO_to_AT2 { get { return sLoToAt2 ?? (sLoToAt2 = new LO_to_AT2()); } }
        public static decimal[] LO1_value { get; } = new decimal[16];
        public static decimal[] LO2_PLL_value { get; } = new decimal[16];
        public static decimal[] RfTriggerDacValue { get; } = new decimal[2];

        static int sAbusSelect;
        public static int ABUS_Select
        {
            get { return sAbusSelect; }
            set { sAbusSelect = value; sBoard.Keep("ABUS_Select", value); }
        }

        public string FPGA_Version_address { get { return "FPGA_Version"; } }
        public string RfAtten_address { get { return "RfAtten"; } }
        public string RfControl_address { get { return "RfControl"; } }

        public BoardVersion DNCBoardVersion { get; set; }
        public bool IsBealge22HW { get; set; }
        public bool IsWLAN11ACSpecial { get; set; }
        /// <summary>Holds the band path set at the band's centre while a sweep retunes the VCO (Cannon2.0 boards).</summary>
        public bool BandLock { set { sBoard.Keep("BandLock", value); } }
        /// <summary>Tunes the LO in its own steps (Cannon boards).</summary>
        public bool LOTuningMode { set { sBoard.Keep("LOTuningMode", value); } }
        public bool AT2Calibratedflag { set { sBoard.Keep("AT2Calibratedflag", value); } }
        public decimal inputfreq { get; set; }
        /// <summary>The IF output frequency (MHz) the board is tuned to.</summary>
        public double CFoutputFreq { get; set; }

        // Register fields, written to the board by the bank writes below.
        public uint AT1 { get; set; }
        public double AT2 { get; set; }
        public double AT3 { get; set; }
        public double AT27 { get; set; }
        public int SW_1_Num { get; set; }
        public int SW_2_Num { get; set; }
        public int SW_11_Num { get; set; }
        public int SW_2LO_NULLING_Num { get; set; }
        public int SW_2LO_Filter_Num { get; set; }
        public int IF2ndFilter_Num { get; set; }
        public int SW_7_8_Num { get; set; }
        public int SW_9_10_Num { get; set; }
        public int IF_SEL_1_2_Num { get; set; }
        public int IF_SEL_3_4_Num { get; set; }
        public int StepCal_Select_Num { get; set; }
        public int CAL_CLK_EN_Num { get; set; }

        public void Ininitial_Analyzer() { Ininitial_Analyzer(false); }

        /// <summary>Opens the link; 1 when the board answers.</summary>
        public int Ininitial_Analyzer(bool quiet)
        {
            myFTDI = new FTDI("DNC");
            return (int)sBoard.AnswerDouble("Ininitial_Analyzer");
        }

        public void Close_Analyzer() { Close_Analyzer(false); }
        public void Close_Analyzer(bool quiet) { if (myFTDI != null) myFTDI.FDTI_close(); }

        void Write(string bank, params object[] fieldsAndValues)
        {
            var text = new System.Text.StringBuilder();
            for (int i = 0; i < fieldsAndValues.Length; i += 2)
            {
                sBoard.Keep((string)fieldsAndValues[i], fieldsAndValues[i + 1]);
                text.AppendFormat(CultureInfo.InvariantCulture, "{0}{1}={2}", i == 0 ? "" : ",", fieldsAndValues[i], fieldsAndValues[i + 1]);
            }
            sBoard.Keep(bank, text.ToString());
        }

        public void RfAtten_Write()
        {
            Write("RfAtten", "AT1", AT1, "AT3", AT3, "AT27", AT27, "SW_1", SW_1_Num, "SW_2", SW_2_Num, "SW_11", SW_11_Num,
                "SW_2LO_NULLING", SW_2LO_NULLING_Num, "IF_SEL_1_2", IF_SEL_1_2_Num, "IF_SEL_3_4", IF_SEL_3_4_Num, "RfTrigger", RfTriggerDacValue[0]);
        }

        public void RfControl_Write()
        {
            Write("RfControl", "AT2", AT2, "SW_2LO_Filter", SW_2LO_Filter_Num, "SW_7_8", SW_7_8_Num, "SW_9_10", SW_9_10_Num,
                "SW_2LO_NULLING", SW_2LO_NULLING_Num, "IF2ndFilter", IF2ndFilter_Num);
        }

        public void RfCalPeriod_Write() { Write("RfCalPeriod", "CAL_CLK_EN", CAL_CLK_EN_Num, "StepCal_Select", StepCal_Select_Num); }
        public void LO1_Output_set() { Write("LO1", "LO1_Freq", LO1_value[0]); }
        public void LO2_PLL_Output_set() { Write("LO2", "LO2_Freq", LO2_PLL_value[0], "LO2_Att", LO2_PLL_value[6]); }
        public void RfTriggerDac_Write() { Write("RfTriggerDac", "RfTriggerDac", RfTriggerDacValue[1]); }
        internal void LoNullingDac_Write(int i, int q) { Write("LoNulling", "LoNulling_I", i, "LoNulling_Q", q); }

        /// <summary>The board's reference state: preamp bypassed, attenuators at 0, LO nulling path closed, cal off.</summary>
        public void ReferenceStateSet()
        {
            AT1 = 0; AT2 = 0; AT3 = 0; AT27 = 0;
            SW_1_Num = 1; SW_2_Num = 1; SW_11_Num = 0; SW_2LO_NULLING_Num = 1; SW_2LO_Filter_Num = 0; SW_7_8_Num = 0; SW_9_10_Num = 0;
            IF_SEL_1_2_Num = 3; IF_SEL_3_4_Num = 3; StepCal_Select_Num = 0; CAL_CLK_EN_Num = 0;
            RfAtten_Write(); RfControl_Write(); RfCalPeriod_Write();
        }

        /// <summary>
        /// Tunes LO2 for inputfreq (MHz) to the IF output: 300 MHz (260 MHz from 600 to 800 MHz on
        /// Beagle 2.2 hardware), through the 1700 MHz first IF below 1 GHz and the 6800 MHz LO above 3.9 GHz.
        /// </summary>
        public void InputFreq_to_VCOfreq()
        {
            decimal f = inputfreq, vco = LO2_PLL_value[0];
            decimal ifout = IsBealge22HW && f >= 600 && f <= 800 ? 260 : 300;
            if (f >= 10 && f <= 1000) vco = ifout == 260 ? f + 260 : f + 1700 - ifout;
            else if (f > 1000 && f <= 2110) vco = f + ifout;
            else if (f > 2110 && f <= 3200) vco = f - ifout;
            else if (f > 3200 && f <= 3900) vco = f - 1700 + ifout;
            else if (f > 3900 && f <= 4500) vco = 6800 - f - ifout;
            else if (f > 4500 && f <= 6000) vco = 6800 - f + ifout;
            CFoutputFreq = (double)ifout;
            LO2_PLL_value[0] = vco;
            LO2_PLL_Output_set();
        }

        /// <summary>Sets the band switches for inputfreq: bands 0 to 5 up to 1000, 2110, 3200, 3900, 4500 and 6000 MHz; 6 for the WLAN 11ac path.</summary>
        public void InputFreq_to_Channelswitch()
        {
            decimal f = inputfreq;
            int band = IsWLAN11ACSpecial ? 6 : f <= 1000 ? 0 : f <= 2110 ? 1 : f <= 3200 ? 2 : f <= 3900 ? 3 : f <= 4500 ? 4 : 5;
            Write("Channelswitch", "Band", band);
        }

        /// <summary>Sets AT2 for the LO2 frequency from the LO2 table.</summary>
        public void VCOfreq_to_AT2()
        {
            AT2 = myLO_to_AT2.compensation((double)LO2_PLL_value[0]);
            RfControl_Write();
        }

        /// <summary>Selects the second-LO filter for the VCO frequency (MHz).</summary>
        public void VCOfreq_to_SW_2LO_Filter(decimal vcoFrequency) { Write("SW_2LO_FilterSelect", "SW_2LO_Filter_Freq", vcoFrequency); }

        /// <summary>The ABUS line chosen by ABUS_Select, in volts.</summary>
        public double ABUS_Read_Voltage() { return sBoard.AnswerDouble("ABUS_Read_Voltage"); }

        /// <summary>The ABUS readout as text.</summary>
        public string ABUS_Read() { return ABUS_Read_Voltage().ToString("0.0000", CultureInfo.InvariantCulture); }

        /// <summary>A register's content: what was last written to it, else what the board holds (bench).</summary>
        public string Read_Data(object address) { return sBoard.Answer(address + "?"); }

        /// <summary>The RF trigger comparator: 1 while the detected RF level is above the trigger DAC.</summary>
        public int RfTriggerOut_read()
        {
            return sBoard.AnswerDouble("RfTriggerDetector") > (double)RfTriggerDacValue[1] ? 1 : 0;
        }
    }
}
