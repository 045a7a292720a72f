/*
 * Groups the numeric ids of the pretest measurements into nested enums, one per hardware area,
 * inside an abstract class that does nothing but hold them. GroupsEnum gives each area a base
 * value, and the members of each other enum count up from inside one of those hundred-sized
 * blocks. The same ids appear in CalTestAlgorithm attributes: BBGHostverification is 501 here and
 * on its measurement class, BBGDUTInitialization 503 and BBGABUSread 504.
 */
namespace Agilent.CalTest.Modules.M9430xPretest 
{
    /// <summary>
    /// This dictionary is used to provide descriptions for the measurements.
    /// </summary>
    internal abstract class M9430xPretestEnums
    {

        /// <summary>
        /// Analyzer dictionary.
        /// </summary>
        public enum AnalyzerEnum
        {
            /// <summary>
            /// Ids 201 to 226 run without gaps inside the Analyzer block that starts at 200 in
            /// GroupsEnum.
            /// </summary>
            DCWriteinformation = 201, 
            DCAbusread = 202, 
            DC100MHzOutputTest_WDIF = 203, 
            DC100MHzOutputTest_MSO = 204, 
            DCInitialCheck = 205, 
            DCLO2AmplitudeAdjust = 206, 
            DCRFFrequencResponse = 207, 
            DCAIFFrequencyResponse = 208, 
            DCPhaseNoise = 209, 
            DCInputRelatedSpurs = 210, 
            DCSidebandSpur = 211, 
            DCRFTrigger = 212, 
            DCTOI = 213, 
            DCLONulling = 214, 
            DCNoiseFloor = 215, 
            DCResidualResponse = 216, 
            DCExaustiveResidualResponse = 217, 
            DCC2KACPTest = 218, 
            DCTOIFilter= 219, 
            DCSHI = 220, 
            DCGainCompression = 221, 
            DCPreampGainTest = 222, 
            DCRFattenuatorTest = 223, 
            DCStepCalSwitchTest = 224, 
            DCAIFattenuatorTest =225, 
            DCAIFAntiAliasFilterPathTest = 226,  
        }

        /// <summary>
        /// BBG dictionary.
        /// </summary>
        public enum BBGEnum
        {
            /// <summary>
            /// The values 501, 503 and 504 are the same numbers written as literals in the
            /// CalTestAlgorithm attributes of BBGHostverification, BBGDUTInitialization and
            /// BBGABUSread. Renumbering a member here would not change those attributes.
            /// </summary>
            BBGHostverification = 501, 
            BBGWriteinformation = 502, 
            BBGDUTInitialization = 503, 
            BBGABUSread = 504, 
            BBGDRAMTest = 505, 
            BBGTriggerTest = 506,
            BBG_DC_OffsetTest = 507, 
            BBG_IQ_OutputLevelTest = 508, 
            BBG_IQ_OutputPhaseTest = 509, 
        }

        /// <summary>
        /// Cannon20Specify dictionary.
        /// </summary>
        public enum Cannon20SpecifyEnum
        {
            /// <summary>
            /// Ids 801 to 829 sit in the Cannon20DNC block at 800. 830 is skipped, and
            /// Cannon25SpecifyEnum continues from 831 in the same hundred.
            /// </summary>
            Cannon20DNCWriteinformation = 801, 
            Cannon20DNCAbusread = 802, 
            Cannon20DNC100MHzOutputTest_WDIF = 803, 
            Cannon20DNC100MHzOutputTest_MSO = 804, 
            Cannon20DNCInitialCheck = 805, 
            Cannon20DNCLO2AmplitudeAdjust = 806, 
            Cannon20DNCRFFrequencResponse =807, 
            Cannon20DNCAIFFrequencyResponse = 808, 
            Cannon20DNCPhaseNoise = 809, 
            Cannon20DNCInputRelatedSpurs = 810, 
            Cannon20DNCSidebandSpur = 811, 
            Cannon20DNCRFTrigger = 812,
            Cannon20DNCLONulling = 813, 
            Cannon20DNCNoiseFloor = 814, 
            Cannon20DNCResidualResponse = 815, 
            Cannon20DNCExaustiveResidualResponse = 816,
            Cannon20DNCTOI = 817, 
            Cannon20DownlinkPortTest = 818, 
            Cannon20DownlinkAttenTest = 819, 
            Cannon20SrcLinearityTest = 820, 
            Cannon20UplinkPortTest = 821, 
            Cannon20UplinkAttenTest = 822, 
            Cannon20RecLinearityTest = 823, 
            Cannon20LoopbackTest = 824, 
            Cannon20LimiterAmplitudetest = 825, 
            Cannon20FDPortTxRxIsolation = 826,
            RFIOFDPortTxRxIsolationPXACannon20 = 827,  
            Cannon20DNCTOIFilter = 828, 			
            Cannon20DNCInputRelatedSpursExp = 829,
        }

        /// <summary>
        /// Cannon25Specify dictionary.
        /// </summary>
        public enum Cannon25SpecifyEnum
        {
            /// <summary>
            /// No GroupsEnum member starts at 830. These ids share the 800 block with
            /// Cannon20SpecifyEnum.
            /// </summary>
            Cannon25WriteHeader = 831,
            Cannon25DownlinkPortTest = 832,
            Cannon25DownlinkAttenTest = 833, 
            Cannon25SrcLinearityTest = 834, 
            Cannon25UplinkPortTest = 835, 
            Cannon25UplinkAttenAmpTest = 836, 
            Cannon25RecLinearityTest = 837, 
            Cannon25LoopbackTest = 838,    
            Cannon25IsolationTest = 839, 
            Cannon25LimiterAmplitudetest = 840, 
            Cannon25TxSpurtest = 841, 
            Cannon25TxSSBtest = 842, 
            Cannon25RxImagingtest = 843, 
            Cannon25NFtest = 844,
            Cannon25TxSpurPXAandMXG = 845,
        }

        /// <summary>
        /// Groups dictionary.
        /// </summary>
        public enum GroupsEnum
        {
            /// <summary>
            /// Each base is a multiple of 100. Dividing a measurement id by 100 (integer division)
            /// and multiplying by 100 gives its base: 504 gives 500, BBG, and 9003 gives 9000,
            /// templates.
            /// </summary>
            Source = 100, 
            Analyzer = 200, 
            Rfio = 300, 
            WDIF = 400, 
            BBG = 500, 
            PSU = 600, 
            Utilities = 700, 
            Cannon20DNC = 800, 
            /// <summary>
            /// This member has the same name as the nested TemplateEnum type. C# keeps them apart
            /// because one is reached as GroupsEnum.TemplateEnum and the other as
            /// M9430xPretestEnums.TemplateEnum.
            /// </summary>
            TemplateEnum = 9000, 				
        }

        /// <summary>
        /// Powersupply dictionary.
        /// </summary>
        public enum PowersupplyEnum
        {
            /// <summary>
            /// Ids 601 to 603 sit in the PSU block at 600.
            /// </summary>
            PSUWriteinformation = 601, 
            PSUAbusread = 602, 
            PSUflashtest = 603, 
        }

        /// <summary>
        /// RFIO dictionary.
        /// </summary>
        public enum RfioEnum
        {
            /// <summary>
            /// Ids 301 to 306 sit in the Rfio block. The same test names carry a Cannon20 prefix at
            /// 818 to 826 in Cannon20SpecifyEnum.
            /// </summary>
            DownlinkPortTest= 301, 
            UplinkPortTest = 302, 
            LoopbackTest = 303, 
            DownlinkAttenTest = 304, 
            UplinkAttenTest = 305, 
            FDPortTxRxIsolation = 306,
        }

        /// <summary>
        /// Source dictionary.
        /// </summary>
        public enum SourceEnum
        {
            /// <summary>
            /// Ids 101 to 124 sit in the Source block at 100.
            /// </summary>
            SourceWriteinformation = 101, 
            SourceAbusread = 102, 
            Source100MHzOutputAndLOunlockTest = 103, 
            SourceIqMapCheck = 104, 
            MSOFreqResponse = 105, 
            MSOATT1Test = 106, 
            MSOATT2Test = 107, 
            MSOATT4Test = 108, 
            Frac_N_SpursTest_Amp = 109, 
            MsoNoiseFloor_Att = 110, 
            MsoNoiseFloor_Amp = 111, 
            SourceHarmonics_Amp = 112, 
            SourceSubHarmonics_Amp = 113, 
            SourcePhaseNoise_Amp_modulation = 114, 
            MSOTOI = 115, 
            FMtest = 116, 
            TestA = 117, 
            TestC = 118, 
            PADB  = 119, 
            ATT_Data_Collection_T4 = 120, 
            ATT_Data_Collection_T6 = 121, 
            LevelStatusDataCollection = 122,
            SourceFilterPerformance = 123,
            NonHarmonicSpursDataCollection_Amp = 124,
        }

        /// <summary>
        /// Template dictionary.
        /// </summary>
        public enum TemplateEnum
        {
            /// <summary>
            /// Ids start at 9001, one above the 9000 base, well outside the 100 to 899 range used
            /// by the other groups.
            /// </summary>
            Template = 9001, 
            TemplateDD = 9002, 
            ExampleTestUsingPowerSensor = 9003, 
            StationCalibration = 9004, 	
            MXGPhaseNoiseCheck= 9005,
            MoveTestLogFiles = 9006,	
            MoveRFIOLogFiles = 9007
        }

        /// <summary>
        /// Utilities dictionary.
        /// </summary>
        public enum UtilitiesEnum
        {
            /// <summary>
            /// Ids 701 to 707 sit in the Utilities block at 700.
            /// </summary>
            CalNARFIOLoopbackConf = 701, 
            CalNARFIOReceiverConf = 702, 
            CalNARFIOSourceConf = 703, 
            WDIFATTCal = 704, 
            Cannon20CalNARFIOLoopback = 705, 
            Cannon20CalNARFIOReceiverConf = 706, 
            Cannon20CalNARFIOSourceConf = 707, 
        }

        /// <summary>
        /// WDIF dictionary.
        /// </summary>
        public enum WDIFEnum
        {
            /// <summary>
            /// Ids 401 to 412. The first six match BBGEnum's 501 to 506 in name and order.
            /// </summary>
            WDIFHostverification = 401, 
            WDIFWriteinformation = 402, 
            WDIFDUTInitialization = 403, 
            WDIFABUSread = 404, 
            WDIFDRAMTest = 405, 
            WDIFTriggerTest = 406, 
            WDIFDCoffset = 407, 
            WDIFFrequencResponse = 408, 		
            WDIFAAA = 409, 
            WDIFDitherTest = 410, 
            WDIFADCLinearityTest = 411, 
            WDIFPhasenoise = 412, 
        }
    }
}
