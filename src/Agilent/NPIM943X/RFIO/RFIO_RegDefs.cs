/*
 * Register address table for the RFIO board, together with the bit layouts of its receive and
 * source control registers. Each BFdefs array is parallel to its enum: element i describes the
 * field of enum member i and carries Latch = i. Most fields are single bits assigned downward from
 * bit 31. Each register wrapper builds its own instance and reads its address, enum type and
 * layout from it.
 */
namespace Agilent.NPIM943X.RFIO
{
    internal class RFIO_RegDefs
    {
        internal int PowerSupply_address = 1;
        internal int RFIOControlDownconverter_address = 2;
        internal int RFIOControlModulator_address = 3;
        internal int Power_ABUS_address = 4;
        internal int Debug_ABUS_address = 5;
        internal int ABUS_Value_address = 6;
        internal int HMC704RegAddress = 7;
        internal int ModRegAddress = 8;

        internal int Command_Reg_address = 0x1c;
        internal int Status_Reg_address = 0x1d;
        internal int Board_Control_address = 30;
        internal int Board_Status_address = 0x1f;
        internal int FPGA_Low_Power_address = 0x3d;
        internal int FPGA_Reset_address = 0x3f;
        internal int FPGA_Version_address = 0x3e;
        /// <summary>
        /// Receive layout. Entry 9 (RecRfAtten) spans five bits, 18–22 (0x12–0x16), and every other
        /// entry is a single bit. Bits 16, 17, 4 and 3 belong to no field.
        /// </summary>
        internal readonly BitFieldDefBase[] BFdefs_RfRfioRcvControl = new BitFieldDefBase[] { new BitFieldDefBase(0, 0x1f), new BitFieldDefBase(1, 30), new BitFieldDefBase(2, 0x1d), new BitFieldDefBase(3, 0x1c), new BitFieldDefBase(4, 0x1b), new BitFieldDefBase(5, 0x1a), new BitFieldDefBase(6, 0x19), new BitFieldDefBase(7, 0x18), new BitFieldDefBase(8, 0x17), new BitFieldDefBase(9, 0x12, 0x16), new BitFieldDefBase(10, 15), new BitFieldDefBase(11, 14), new BitFieldDefBase(12, 13), new BitFieldDefBase(13, 12), new BitFieldDefBase(14, 11), new BitFieldDefBase(15, 10), new BitFieldDefBase(0x10, 9), new BitFieldDefBase(0x11, 8), new BitFieldDefBase(0x12, 7), new BitFieldDefBase(0x13, 6), new BitFieldDefBase(20, 5), new BitFieldDefBase(0x15, 2), new BitFieldDefBase(0x16, 1), new BitFieldDefBase(0x17, 0) };
        /// <summary>
        /// Source layout. All 24 fields are single bits. For example, index 14 (SrcAttn1_16dB) is
        /// bit 17 and index 17 (PllPwrEn) is bit 13. Bits 14, 12, 10, 9, 7, 6, 5 and 0 belong to no
        /// field.
        /// </summary>
        internal readonly BitFieldDefBase[] BFdefs_RfRfioSrcControl = new BitFieldDefBase[] { new BitFieldDefBase(0, 0x1f), new BitFieldDefBase(1, 30), new BitFieldDefBase(2, 0x1d), new BitFieldDefBase(3, 0x1c), new BitFieldDefBase(4, 0x1b), new BitFieldDefBase(5, 0x1a), new BitFieldDefBase(6, 0x19), new BitFieldDefBase(7, 0x18), new BitFieldDefBase(8, 0x17), new BitFieldDefBase(9, 0x16), new BitFieldDefBase(10, 0x15), new BitFieldDefBase(11, 20), new BitFieldDefBase(12, 0x13), new BitFieldDefBase(13, 0x12), new BitFieldDefBase(14, 0x11), new BitFieldDefBase(15, 0x10), new BitFieldDefBase(0x10, 15), new BitFieldDefBase(0x11, 13), new BitFieldDefBase(0x12, 11), new BitFieldDefBase(0x13, 8), new BitFieldDefBase(20, 4), new BitFieldDefBase(0x15, 3), new BitFieldDefBase(0x16, 2), new BitFieldDefBase(0x17, 1) };

        /// <summary>
        /// Each access builds a new RegDef. Its BFenum is what the receive wrapper enumerates to
        /// create its latches.
        /// </summary>
        internal RegDef RegDefs_RfioRcv
        {
            get
            {
                return new RegDef(0, typeof(RfioRcvControlBF));
            }
        }

        internal RegDef RegDefs_RfioSrc
        {
            get
            {
                return new RegDef(0, typeof(RfioSrcControlBF));
            }
        }

        public enum RcvNFPath
        {
            NF1425_1560,
            NF1620_1820,
            NF1820_2030,
            NF2100_2200,
            NF2300_2500,
            NF2500_2700,
            NF3400_3620,
            NF4900_5150,
            NF5150_5400,
            NF5400_5650,
            Thru
        }

        /// <summary>
        /// Member order selects the bit definition, so reordering members moves them to other bits.
        /// Member names become the latch names that SetLatch matches.
        /// </summary>
        internal enum RfioRcvControlBF
        {
            NF8,
            NF3,
            NF4,
            NF5,
            NF6,
            RecPathSel1,
            RecPathSel2,
            NF7,
            RecPreampEn,
            RecRfAtten,
            NF80,
            NF30,
            NF40,
            NF20,
            NF10,
            NF50,
            NF60,
            NF70,
            RecRfio2En,
            RecLoopbackEn2,
            RecLoopbackEn,
            NF1,
            NF2,
            RecRfio2PinEn
        }

        /// <summary>
        /// As with the receive enum, order maps each member to an entry in BFdefs_RfRfioSrcControl,
        /// and each name is a latch name.
        /// </summary>
        public enum RfioSrcControlBF
        {
            SrcAttn2_2dB,
            SrcAttn2_4dB,
            SrcAttn2_8dB,
            SrcAttn2_16dB,
            SrcRfio1PortEn,
            SrcRfio2HiPwrEn,
            SrcRfio2LoPwrEn,
            SrcRfio2PortEn,
            SrcAttn2_1dB,
            SrcPathSel1,
            SrcPathSel2,
            SrcRfio1ThruEn,
            SrcRfio1LoPwrEn,
            SrcRfio1HiPwrEn,
            SrcAttn1_16dB,
            SrcAttn1_8dB,
            LoPwrEn,
            PllPwrEn,
            _49_6GSW1,
            VcoUnCon,
            _49_6GSW2,
            SrcAttn1_1dB,
            SrcAttn1_2dB,
            SrcAttn1_4dB
        }
    }
}
