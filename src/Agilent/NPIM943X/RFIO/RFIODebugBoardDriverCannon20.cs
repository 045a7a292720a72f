/*
 * Drives an RF I/O debug board by keeping in-memory copies of two control registers: one written
 * to MyRegister.RFIOControlModulator_address for the source/downlink side, and one written to
 * MyRegister.RFIOControlDownconverter_address for the receive/uplink side. Each public setter
 * changes one or more bits in the matching copy through SetRegBitValue or SetReg2BitsValue. It
 * then writes the whole copy to the board as a hex string, so every call resends every bit of that
 * register, not only the ones it changed. The link, path and loopback methods are chains of these
 * setters, so the order of their calls is the order of hardware writes. Both copies start at zero
 * and this code never reads them back from the board. RFIOType, set through RFIOTypeString,
 * decides whether the half-duplex link methods also clear certain diode bits.
 */
#region Using Directives

using System;
using Agilent.NPIM943X.Debug;

#endregion





namespace Agilent.NPIM943X.RFIO
{
    /// <summary>
    /// One instance must own all writes to these two addresses. Each write sends the full bit image
    /// held here, so a change made by another instance or other code would be overwritten by the
    /// next call on this one.
    /// </summary>
    public class RFIODebugBoardDriverCannon20
    {
        #region Enums
        /// <summary>
        /// Two-bit codes written into modulator bits 0-1 by Source_Port_Selection_Sw_U10; of these
        /// members, only Tx (code 1) is used, by Set_TxCannon20.
        /// </summary>
        public enum Cannon20TxPortSel
        {
            GND = 0,
            Tx = 1,
            FD = 2,
            HD = 3
        }

        /// <summary>
        /// Two-bit codes for downconverter bits 0-1, written through Set_UpLinks_Sw_U20. FD and HD
        /// carry 3 and 2, the reverse of Cannon20TxPortSel, so a member of one enum cannot stand in
        /// for the same-named member of the other. Only Rx (code 1) is used, by Set_RxCannon20.
        /// </summary>
        public enum Cannon20RxPortSel
        {
            GND = 0,
            Rx = 1,
            FD = 3,
            HD = 2
        }

        /// <summary>
        /// Values copied into the per-diode int fields when a diode or link method runs; the
        /// register bits themselves come only from the bool handed to SetRegBitValue, not from
        /// these values.
        /// </summary>
        enum EnumDiode
        {
            DownOff = 0, DownOn, UpOff, UpOn, LeftOff, LeftOn, RightOff, RightOn
        }


        // Down link
        enum EnumSrcDiodeBitAddr
        {
            /// <summary>
            /// Modulator bit numbers counting up from 4: RFIO1/RFIO2 low-power at 4 and 5,
            /// high-power at 6 and 7, port enables at 8 and 9. They sit between the source enables
            /// at bits 2-3 and the first attenuator starting at bit 10.
            /// </summary>
            Src_RFIO1_LOPWR_EN = 4,
            Src_RFIO2_LOPWR_EN, //changed in Rev B broadbnad - line 1
            Src_RFIO1_HIPWR_EN,
            Src_RFIO2_HIPWR_EN,
            Src_RFIO1_PORT_EN,
            Src_RFIO2_PORT_EN  //changed in Rev B broadbnad - line 2
        }

        /// <summary>
        /// Port switch codes for modulator bits 0-1, not in member order: FullDupPrt1 is 2 and
        /// FullDupPrt2 is 0, so an image still at its reset value of zero already selects
        /// FullDupPrt2.
        /// </summary>
        enum EnumDLPorts
        {
            FullDupPrt1 = 2, //changed in Rev B broadbnad - line 3
            FullDupPrt2 = 0, //changed in Rev B broadbnad - line 4
            HalfDupPrt1 = 1, //changed in Rev B broadbnad - line 5
            HalfDupPrt2 = 3
        }
        /// <summary>
        /// Built by casting the int argument of Set_TxCannon20; any value other than 0, 1 or 2
        /// falls to that method's final branch, which turns all three path bits off.
        /// </summary>
        public enum Cannon20TxPath
        {
            HiPower = 0,
            Thru = 1,
            Att = 2
        }

        /// <summary>
        /// Downconverter bit numbers: the two path-select bits 0-1 are the ones Set_UpLinks_Sw_U20
        /// writes as a two-bit code, and the pin-diode enables are at bits 4 and 5.
        /// </summary>
        enum EnumRecDiodeBitAddr
        {
            REC_PATH_SEL_1 = 0,
            REC_PATH_SEL_2,
            REC_RFIO1_PIN_EN = (0 + 4),
            REC_RFIO2_PIN_EN = (1 + 4) //changed in Rev B broadbnad line 6

        }

        /// <summary>
        /// Uplink switch codes for downconverter bits 0-1: HalfDupPrt1 0, FullDupPrt2 1,
        /// HalfDupPrt2 2, FullDupPrt1 3; for example FullDupPrt1 sets both bit 0 and bit 1.
        /// </summary>
        enum EnumULPorts
        {
            HalfDupPrt1 = 0,
            FullDupPrt2,  //changed in Rev B broadbnad
            HalfDupPrt2,         //changed in Rev B broadbnad
            FullDupPrt1         //changed in Rev B broadbnad
        }
        /// <summary>
        /// Board variants; only FD2HD2 changes behaviour here, by adding extra diode clears in
        /// Set_Half_UpLink_1/2 and Set_Half_DnLink_1/2.
        /// </summary>
        enum EnumRFIOTypes
        {
            FD2HD2,
            FD4,
            C2FD1
        }
        #endregion
        #region tobe removed
        int man_att710_val;
        int mSrc_RFIO1_LOPWR_EN;	   
        int mSrc_RFIO1_HIPWR_EN;	   
        int mREC_RFIO1_PIN_EN;		  
        int mSrc_RFIO1_PORT_EN;		   
        int mSrc_RFIO2_LOPWR_EN;	   
        int mSrc_RFIO2_HIPWR_EN;	   
        int mREC_RFIO2_PIN_EN;		  
        int mSrc_RFIO2_PORT_EN;		   
        int mSRC_RFIO1_EN;			   
        int mSRC_RFIO2_EN;			  
        int mREC_RFIO2_EN;			  
        int mREC_RFIO1_EN;			   
        int mREC_PREAMP_EN;			  
        int mREC_LOOPBACK_EN_2;		   
        int mREC_LOOPBACK_EN;		   
        #endregion
        #region RFIOTYPESTRING
        /// <summary>
        /// Maps RFIOType to and from a part-number string. The getter returns null only for a value
        /// outside the three members. The setter matches whole strings exactly and throws a plain
        /// Exception for any other text, leaving RFIOType as it was. Setting it writes nothing to
        /// the board; it only changes what later half-duplex calls do.
        /// </summary>
        public string RFIOTypeString
        {
            get
            {
                switch (this.RFIOType)
                {
                    case EnumRFIOTypes.FD2HD2:
                        return "M9430-63009";
                    // 4FD
                    case EnumRFIOTypes.FD4:
                        return "M9430-63058";
                    // 4HD
                    case EnumRFIOTypes.C2FD1:
                        return "M9420-63002";
                    default:
                        return null;
                }
            }
            set
            {
                switch (value)
                {
                    case "M9430-63009":
                        this.RFIOType = EnumRFIOTypes.FD2HD2;
                        break;
                    // 4FD
                    case "M9430-63058":
                        this.RFIOType = EnumRFIOTypes.FD4;
                        break;
                    // 4HD
                    case "M9420-63002":
                        this.RFIOType = EnumRFIOTypes.C2FD1;
                        break;
                    default:
                        throw new Exception("Invalid RFIO Board P/N");
                }
            }
        }
        #endregion

        /// <summary>
        /// Starting as FD2HD2 means the extra FD2HD2-only diode clears run unless RFIOTypeString is
        /// set to another part number before the half-duplex link methods are called.
        /// </summary>
        private EnumRFIOTypes RFIOType = EnumRFIOTypes.FD2HD2;//default is Q-note(FD2HD2)
        private Register_Debug MyRegister = null;
        /// <summary>
        /// Downconverter image: bits 0-1 uplink switch, 2-3 receive enables, 4-5 pin diodes, 6-10
        /// receive attenuator, 11 uplink PA, 12 limiting amp, 13 loopback. Because it starts at 0,
        /// the first write from any setter sends every bit it has not touched as 0.
        /// </summary>
        private Int64 mRFIO_RecRegValue = 0;
        /// <summary>
        /// Modulator image: bits 0-1 port switch, 2-3 source enables, 4-9 the diode enables of
        /// EnumSrcDiodeBitAddr, 10-14 first source attenuator, 15-19 second source attenuator; like
        /// the receive image it starts at 0.
        /// </summary>
        private Int64 mRFIO_SrcRegValue = 0;
        private bool man_att710 = false;

        #region constructor
        public RFIODebugBoardDriverCannon20(Register_Debug newReg)
        {
            // The argument is stored without a check; every method dereferences it, so a null
            // passed here surfaces as a NullReferenceException on the first call that uses it.
            MyRegister = newReg;
        }
        #endregion



        #region Debugboard driver function

        public void DebugboardPsOn()
        {
            // Only forwards to Ininitial_Debug; neither register image is changed, so the images
            // keep whatever earlier setters put in them.
            MyRegister.Ininitial_Debug();

        }
        //**************************************************************************
        public int DebugboardPsOn(bool returnstatus)
        {
            // Returns the int from Ininitial_Debug(true) unchanged; what that value means is
            // decided by Register_Debug.
            int retVal = MyRegister.Ininitial_Debug(true);
            return retVal;
        }
        public void CloseDebug()
        {
            // Only forwards to Close_Debug; the images keep their values, so a setter called
            // afterwards still sends the last state plus its own change.
            MyRegister.Close_Debug();
        }
        //******************************************************************           
        public void RFIODefaultSetting()
        {
            //*****debugboard default setting*******
            Set_First_Src_Attn(0);
            // With the first attenuator call above, this sequence makes nine separate register
            // writes. It leaves the switch codes, the low/high-power diodes, the RFIO2 receive pin
            // diode, the receive enables, the limiting amp and the loopback bit as they were.
            Set_Second_Src_Attn(0);
            Set_Rec_Attn(0);
            Set_UpLink_PA_On_Off(false);
            PB_Diode_REC_RFIO1Pin_EN(false);
            PB_Diode_SRC_RFIO1Port_EN(false);
            PB_Diode_SRC_RFIO2Port_EN(false);
            SourceRFIO1_En(false);
            SourceRFIO2_En(false);
        }
        public double ReadRFIOTemperature()
        {
            // Returns the reading from Register_Debug as is; no register image is involved.
            double tempSen = MyRegister.ReadRFIOTemp();
            return tempSen;
        }
        #endregion

        #region 
        /// <summary>
        /// Sction that set the bit register value
        /// </summary>
        /// <param name="mValue"></param>
        /// <param name="mBit"></param>
        /// <param name="mOnOff"></param>
        /// <returns></returns>
        long SetRegBitValue(long mValue, int mBit, bool mOnOff)
        {
            // Base for the clear mask: the 32 low bits set. Clearing bit 2 of 0x14 uses mask
            // 0xFFFFFFFB and gives 0x10; setting bit 3 of 0x14 gives 0x1C. The shift is done on
            // int, so mBit must stay below 31 (callers here use 0 to 19), and clearing also drops
            // any bits above bit 31 of the long.
            long MAX_32bit = 4294967295;
            if (mOnOff)
            {
                //set bit1
                mValue |= (1 << mBit);
            }
            else
            {
                long bit0 = MAX_32bit - (1 << mBit);
                //remove bit1
                mValue &= bit0;
            }
            return mValue;
        }

        /// <summary>
        /// Sction that set the bit register value
        /// </summary>
        /// <param name="mValue"></param>
        /// <param name="mBit"></param>
        /// <param name="mBitsValue"></param>
        /// <returns></returns>
        long SetReg2BitsValue(long mValue, int mBit, int mBitsValue)
        {

            // The low bit of the code goes to mBit and the high bit to mBit+1; code 2 at bit 0
            // clears bit 0 and sets bit 1. Codes outside 0-3 match no case and return mValue
            // unchanged, while the callers still write the register.
            switch (mBitsValue)
            {
                case 0:
                    mValue = SetRegBitValue(mValue, mBit, false);
                    mValue = SetRegBitValue(mValue, mBit + 1, false);
                    break;
                case 1:
                    mValue = SetRegBitValue(mValue, mBit, true);
                    mValue = SetRegBitValue(mValue, mBit + 1, false);
                    break;
                case 2:
                    mValue = SetRegBitValue(mValue, mBit, false);
                    mValue = SetRegBitValue(mValue, mBit + 1, true);
                    break;
                case 3:
                    mValue = SetRegBitValue(mValue, mBit, true);
                    mValue = SetRegBitValue(mValue, mBit + 1, true);
                    break;
            }
            return mValue;

        }

        /// <summary>
        /// Sction that set the full uplink 1
        /// </summary>
        public void Set_Full_UpLink_1()
        {

            // Two writes: receive enable bit 2 first, then uplink switch code 3, so the board
            // briefly has the enable with the old switch position. Starting from a zero image the
            // writes are "4" then "7".
            mREC_RFIO1_EN = 1;
            mRFIO_RecRegValue = SetRegBitValue(mRFIO_RecRegValue, 2, true);
            MyRegister.Write_Data(Convert.ToString(mRFIO_RecRegValue, 16), MyRegister.RFIOControlDownconverter_address);
            Set_UpLinks_Sw_U20((System.Enum)EnumULPorts.FullDupPrt1);
            this.man_att710_val = 2;	// Modified
            man_att710 = true;
            man_att710 = false;
        }

        /// <summary>
        /// Sction that set the full uplink 2
        /// </summary>
        public void Set_Full_UpLink_2()
        {

            // Same two-step pattern as Set_Full_UpLink_1 on bit 3 with switch code 1; from a zero
            // image the writes are "8" then "9".
            mREC_RFIO2_EN = 1;
            mRFIO_RecRegValue = SetRegBitValue(mRFIO_RecRegValue, 3, true);
            MyRegister.Write_Data(Convert.ToString(mRFIO_RecRegValue, 16), MyRegister.RFIOControlDownconverter_address);
            Set_UpLinks_Sw_U20((System.Enum)EnumULPorts.FullDupPrt2);
            this.man_att710_val = 2;	// Modified
            man_att710 = true;
            man_att710 = false;
        }

        /// <summary>
        /// For RFIO1 IP
        /// </summary>
        /// <param name="IsEnable"></param>
        public void Rec_RFIO1_En(bool IsEnable)
        {
            // Convert.ToInt16 of a bool gives 1 or 0 for the bookkeeping field; the register bit
            // follows IsEnable directly.
            mREC_RFIO1_EN = Convert.ToInt16(IsEnable);
            mRFIO_RecRegValue = SetRegBitValue(mRFIO_RecRegValue, 2, IsEnable);
            MyRegister.Write_Data(Convert.ToString(mRFIO_RecRegValue, 16), MyRegister.RFIOControlDownconverter_address);
        }
        /// <summary>
        /// For RFIO2 Op
        /// </summary>
        /// <param name="IsEnable"></param>
        public void Rec_RFIO2_En(bool IsEnable)
        {
            // Bit 3 is the RFIO2 counterpart of bit 2; Set_Full_UpLink_2 and Set_RxCannon20 set it
            // the same way.
            mREC_RFIO2_EN = Convert.ToInt16(IsEnable);
            mRFIO_RecRegValue = SetRegBitValue(mRFIO_RecRegValue, 3, IsEnable);
            MyRegister.Write_Data(Convert.ToString(mRFIO_RecRegValue, 16), MyRegister.RFIOControlDownconverter_address);
        }
        /// <summary>
        /// Sction that set the half UPlink 2
        /// </summary>
        public void Set_Half_UpLink_2()
        {

            // Enables the source port 2 diode (modulator bit 9) and the receive pin 2 diode
            // (downconverter bit 5). It then clears high-power bit 7, and on FD2HD2 boards
            // low-power bit 5, before moving the uplink switch to code 2 and finally clearing
            // receive enable bit 2.
            mSrc_RFIO2_PORT_EN = Convert.ToInt16(EnumDiode.LeftOn);
            mRFIO_SrcRegValue = SetRegBitValue(mRFIO_SrcRegValue, Convert.ToInt32(EnumSrcDiodeBitAddr.Src_RFIO2_PORT_EN), true);
            MyRegister.Write_Data(Convert.ToString(mRFIO_SrcRegValue, 16), MyRegister.RFIOControlModulator_address);

            mREC_RFIO2_PIN_EN = Convert.ToInt16(EnumDiode.DownOn);
            mRFIO_RecRegValue = SetRegBitValue(mRFIO_RecRegValue, Convert.ToInt32(EnumRecDiodeBitAddr.REC_RFIO2_PIN_EN), true);
            MyRegister.Write_Data(Convert.ToString(mRFIO_RecRegValue, 16), MyRegister.RFIOControlDownconverter_address);

            mSrc_RFIO2_HIPWR_EN = Convert.ToInt16(EnumDiode.UpOff);
            mRFIO_SrcRegValue = SetRegBitValue(mRFIO_SrcRegValue, Convert.ToInt32(EnumSrcDiodeBitAddr.Src_RFIO2_HIPWR_EN), false);
            MyRegister.Write_Data(Convert.ToString(mRFIO_SrcRegValue, 16), MyRegister.RFIOControlModulator_address);

            if (RFIOType == EnumRFIOTypes.FD2HD2)//if Q-note(FD2HD2), do the setting
            {
                mSrc_RFIO2_LOPWR_EN = Convert.ToInt16(EnumDiode.RightOff);
                mRFIO_SrcRegValue = SetRegBitValue(mRFIO_SrcRegValue, Convert.ToInt32(EnumSrcDiodeBitAddr.Src_RFIO2_LOPWR_EN), false);
            }
            // This write runs for every board type; on non-FD2HD2 boards it resends the value from
            // the previous write unchanged.
            MyRegister.Write_Data(Convert.ToString(mRFIO_SrcRegValue, 16), MyRegister.RFIOControlModulator_address);

            //uplink
            Set_UpLinks_Sw_U20((System.Enum)EnumULPorts.HalfDupPrt2);
            this.man_att710_val = 2;//changed by hardware
            man_att710 = true;
            man_att710 = false;
            // Receive enable bit 2 is cleared only after the switch has moved; Set_Half_UpLink_1
            // has no matching step, so there bit 2 keeps whatever an earlier call left.
            Rec_RFIO1_En(false);
        }
        /// <summary>
        /// Sction that set the half UPlink1
        /// </summary>
        public void Set_Half_UpLink_1()
        {
            // Mirror of Set_Half_UpLink_2 for port 1: modulator bit 8 on, downconverter bit 4 on,
            // bit 6 off, bit 4 off on FD2HD2 only, then switch code 0. On FD2HD2 from zero images,
            // the modulator writes are all "100" and the downconverter write is "10" both before
            // and after the switch step.
            mSrc_RFIO1_PORT_EN = Convert.ToInt16(EnumDiode.LeftOn);
            mRFIO_SrcRegValue = SetRegBitValue(mRFIO_SrcRegValue, Convert.ToInt32(EnumSrcDiodeBitAddr.Src_RFIO1_PORT_EN), true);
            MyRegister.Write_Data(Convert.ToString(mRFIO_SrcRegValue, 16), MyRegister.RFIOControlModulator_address);

            mREC_RFIO1_PIN_EN = Convert.ToInt16(EnumDiode.DownOn);
            mRFIO_RecRegValue = SetRegBitValue(mRFIO_RecRegValue, Convert.ToInt32(EnumRecDiodeBitAddr.REC_RFIO1_PIN_EN), true);
            MyRegister.Write_Data(Convert.ToString(mRFIO_RecRegValue, 16), MyRegister.RFIOControlDownconverter_address);

            mSrc_RFIO1_HIPWR_EN = Convert.ToInt16(EnumDiode.UpOff);
            mRFIO_SrcRegValue = SetRegBitValue(mRFIO_SrcRegValue, Convert.ToInt32(EnumSrcDiodeBitAddr.Src_RFIO1_HIPWR_EN), false);
            MyRegister.Write_Data(Convert.ToString(mRFIO_SrcRegValue, 16), MyRegister.RFIOControlModulator_address);

            if (RFIOType == EnumRFIOTypes.FD2HD2)//if Q-note(FD2HD2), do the setting
            {
                mSrc_RFIO1_LOPWR_EN = Convert.ToInt16(EnumDiode.RightOff);
                mRFIO_SrcRegValue = SetRegBitValue(mRFIO_SrcRegValue, Convert.ToInt32(EnumSrcDiodeBitAddr.Src_RFIO1_LOPWR_EN), false);
            }
            MyRegister.Write_Data(Convert.ToString(mRFIO_SrcRegValue, 16), MyRegister.RFIOControlModulator_address);

            Set_UpLinks_Sw_U20((System.Enum)EnumULPorts.HalfDupPrt1);
            this.man_att710_val = 2;
            man_att710 = true;
            man_att710 = false;
        }
        /// <summary>
        /// Sction that set the RxCannon20
        /// </summary>
        public void Set_RxCannon20()
        {
            // Enables receive bit 3, sets the switch to code 1 from Cannon20RxPortSel.Rx, then
            // clears bit 2; from a zero image the downconverter writes are "8", "9", "9".
            Rec_RFIO2_En(true);
            Set_UpLinks_Sw_U20((System.Enum)Cannon20RxPortSel.Rx);
            this.man_att710_val = 2;
            man_att710 = true;
            man_att710 = false;
            Rec_RFIO1_En(false);

        }
        // BB_RFIO_PCBA_Control_Register_U20
        public void Set_UpLinks_Sw_U20(System.Enum EnumULPorts)
        {
            // Accepts any enum and takes its underlying value through Convert.ToInt16, so callers
            // pass EnumULPorts or Cannon20RxPortSel members. Inside this method the parameter name
            // hides the EnumULPorts type. A value outside 0-3 leaves bits 0-1 alone, but the
            // register is still rewritten.
            mRFIO_RecRegValue = SetReg2BitsValue(mRFIO_RecRegValue, 0, Convert.ToInt16(EnumULPorts));
            MyRegister.Write_Data(Convert.ToString(mRFIO_RecRegValue, 16), MyRegister.RFIOControlDownconverter_address);
        }

        //debug pin for RFIO in downconvert
        /// <summary>
        /// Sction that set the Uplink PA
        /// </summary>
        /// <param name="IsULPAOn"></param>
        public void Set_UpLink_PA_On_Off(bool IsULPAOn)
        {
            if (IsULPAOn)
            {
                mREC_PREAMP_EN = 1;
            }
            else
            {
                mREC_PREAMP_EN = 0;
            }
            // Uplink PA enable is downconverter bit 11; the int field mirrors the same choice as 1
            // or 0.
            mRFIO_RecRegValue = SetRegBitValue(mRFIO_RecRegValue, 11, IsULPAOn);
            MyRegister.Write_Data(Convert.ToString(mRFIO_RecRegValue, 16), MyRegister.RFIOControlDownconverter_address);
        }
        /// <summary>
        /// Sction that set the Rec Attn
        /// </summary>
        /// <param name="Att710Value"></param>
        public void Set_Rec_Attn(int Att710Value)
        {
            // Receive attenuator in downconverter bits 6-10, least significant at bit 6. For
            // example 5 gives "101", padded to "00101", which sets bits 6 and 8 and clears 7, 9
            // and 10. Values of 32 or more, and negatives, whose base-2 string is 32 characters
            // long, match no case, so AttnBinary stays "00000" and all five bits are cleared.
            int AttnValue = Att710Value;
            string mBinString, mBit0, mBit1, mBit2, mBit3, mBit4;
            string AttnBinary = "00000";
            mBinString = Convert.ToString(AttnValue, 2);

            switch (5 - mBinString.Length)
            {
                case 0:
                    AttnBinary = mBinString;
                    break;
                case 1:
                    AttnBinary = mBinString.Insert(0, "0");
                    break;
                case 2:
                    AttnBinary = mBinString.Insert(0, "00");
                    break;
                case 3:
                    AttnBinary = mBinString.Insert(0, "000");
                    break;
                case 4:
                    AttnBinary = mBinString.Insert(0, "0000");
                    break;
            }

            // Index 4 is the rightmost, least significant character, so mBit0 is the LSB and mBit4
            // the MSB of the padded value.
            mBit0 = AttnBinary.Substring(4, 1);
            mBit1 = AttnBinary.Substring(3, 1);
            mBit2 = AttnBinary.Substring(2, 1);
            mBit3 = AttnBinary.Substring(1, 1);
            mBit4 = AttnBinary.Substring(0, 1);

            if (mBit0 == "0")
            {
                mRFIO_RecRegValue = SetRegBitValue(mRFIO_RecRegValue, 6, false);
            }
            else
            {
                mRFIO_RecRegValue = SetRegBitValue(mRFIO_RecRegValue, 6, true);
            }

            if (mBit1 == "0")
            {
                mRFIO_RecRegValue = SetRegBitValue(mRFIO_RecRegValue, 7, false);
            }
            else
            {
                mRFIO_RecRegValue = SetRegBitValue(mRFIO_RecRegValue, 7, true);
            }

            if (mBit2 == "0")
            {
                mRFIO_RecRegValue = SetRegBitValue(mRFIO_RecRegValue, 8, false);
            }
            else
            {
                mRFIO_RecRegValue = SetRegBitValue(mRFIO_RecRegValue, 8, true);
            }

            if (mBit3 == "0")
            {
                mRFIO_RecRegValue = SetRegBitValue(mRFIO_RecRegValue, 9, false);
            }
            else
            {
                mRFIO_RecRegValue = SetRegBitValue(mRFIO_RecRegValue, 9, true);
            }

            if (mBit4 == "0")
            {
                mRFIO_RecRegValue = SetRegBitValue(mRFIO_RecRegValue, 10, false);
            }
            else
            {
                mRFIO_RecRegValue = SetRegBitValue(mRFIO_RecRegValue, 10, true);
            }

            MyRegister.Write_Data(Convert.ToString(mRFIO_RecRegValue, 16), MyRegister.RFIOControlDownconverter_address);
        }


        public void Limiting_Amp_OnOff(bool IsLimitAmpOn)
        {
            // Bit 12 simply follows the argument: false clears it and true sets it, then the full
            // downconverter image is written.
            if (!IsLimitAmpOn)
            {
                mREC_LOOPBACK_EN = 0;
                mRFIO_RecRegValue = SetRegBitValue(mRFIO_RecRegValue, 12, false);
            }
            else if (IsLimitAmpOn)
            {
                mREC_LOOPBACK_EN = 1;
                mRFIO_RecRegValue = SetRegBitValue(mRFIO_RecRegValue, 12, true);
            }
            MyRegister.Write_Data(Convert.ToString(mRFIO_RecRegValue, 16), MyRegister.RFIOControlDownconverter_address);
        }
        /// <summary>
        /// added by hardware
        /// </summary>
        /// <param name="IsSoureLPB"></param>
        public void Src_LOOPBACK_EN(bool IsSoureLPB)
        {
            // The sense is inverted: true clears bit 13 and false sets it. Source_LPB passes false
            // and so sets the bit.
            if (IsSoureLPB)
            {
                mREC_LOOPBACK_EN_2 = 0;
                mRFIO_RecRegValue = SetRegBitValue(mRFIO_RecRegValue, 13, false);
            }
            else
            {
                mREC_LOOPBACK_EN_2 = 1;
                mRFIO_RecRegValue = SetRegBitValue(mRFIO_RecRegValue, 13, true);
            }
            MyRegister.Write_Data(Convert.ToString(mRFIO_RecRegValue, 16), MyRegister.RFIOControlDownconverter_address);
        }

        private void LOOPBACK_EN(bool IsSoureLPB)
        {
            // Same inverted bit-13 logic as Src_LOOPBACK_EN, kept private; both HIPWR loopback
            // methods pass true and so clear bit 13.
            if (IsSoureLPB)
            {
                mREC_LOOPBACK_EN_2 = 0;
                mRFIO_RecRegValue = SetRegBitValue(mRFIO_RecRegValue, 13, false);

            }
            else
            {
                mREC_LOOPBACK_EN_2 = 1;
                mRFIO_RecRegValue = SetRegBitValue(mRFIO_RecRegValue, 13, true);
            }
            MyRegister.Write_Data(Convert.ToString(mRFIO_RecRegValue, 16), MyRegister.RFIOControlDownconverter_address);
        }

        /// <summary>
        /// Sction that set the Source LBP
        /// </summary>
        public void Source_LPB()
        {
            // Sets loopback bit 13 through the inverted argument, clears limiting amp bit 12, and
            // zeroes all three attenuators. That is five writes, three to the downconverter and
            // two to the modulator, with no switch or enable bits changed.
            Src_LOOPBACK_EN(false);
            Limiting_Amp_OnOff(false);
            Set_First_Src_Attn(0);
            Set_Second_Src_Attn(0);
            Set_Rec_Attn(0);

        }
        /// <summary>
        /// Sction that set the HIPWR_Port_1_LPB
        /// </summary>
        public void HIPWR_Port_1_LPB()
        {
            // Eight separate writes in order: limiting amp off, modulator switch code 1, source
            // high-power bit 6 on, receive pin bit 4 on, uplink switch code 0, loopback bit 13
            // cleared, receive attenuator 0, uplink PA off.
            Limiting_Amp_OnOff(false);
            Source_Port_Selection_Sw_U10((System.Enum)EnumDLPorts.HalfDupPrt1);
            PB_Diode_SRC_RFIO1HIPwr_EN(true);//added by hardware
            PB_Diode_REC_RFIO1Pin_EN(true);
            Set_UpLinks_Sw_U20((System.Enum)EnumULPorts.HalfDupPrt1);
            LOOPBACK_EN(true);
            Set_Rec_Attn(0);
            Set_UpLink_PA_On_Off(false);
        }

        /// <summary>
        /// Sction that set the HIPWR_Port_2_LPB
        /// </summary>
        public void HIPWR_Port_2_LPB()
        {
            // Port 2 version of HIPWR_Port_1_LPB: modulator switch code 3, high-power bit 7,
            // receive pin bit 5 and uplink switch code 2, with the same order and write count.
            Limiting_Amp_OnOff(false);
            Source_Port_Selection_Sw_U10((System.Enum)EnumDLPorts.HalfDupPrt2);
            PB_Diode_SRC_RFIO2HIPwr_EN(true);//added by hardware
            PB_Diode_REC_RFIO2Pin_EN(true);
            Set_UpLinks_Sw_U20((System.Enum)EnumULPorts.HalfDupPrt2);
            LOOPBACK_EN(true);
            Set_Rec_Attn(0);
            Set_UpLink_PA_On_Off(false);
        }

        /// <summary>
        /// added by hardware
        /// </summary>
        /// <param name="IsHiPwrEn"></param>
        public void PB_Diode_SRC_RFIO1HIPwr_EN(bool IsHiPwrEn)
        {
            // The field gets EnumDiode.UpOn (3) or UpOff (2); only IsHiPwrEn decides modulator bit
            // 6.
            if (IsHiPwrEn)
            {
                mSrc_RFIO1_HIPWR_EN = Convert.ToInt16(EnumDiode.UpOn);
            }
            else
            {
                mSrc_RFIO1_HIPWR_EN = Convert.ToInt16(EnumDiode.UpOff);
            }
            mRFIO_SrcRegValue = SetRegBitValue(mRFIO_SrcRegValue, Convert.ToInt32(EnumSrcDiodeBitAddr.Src_RFIO1_HIPWR_EN), IsHiPwrEn);
            MyRegister.Write_Data(Convert.ToString(mRFIO_SrcRegValue, 16), MyRegister.RFIOControlModulator_address);
        }

        /// <summary>
        /// Sction that set the Src RFIO1 Port EN
        /// </summary>
        /// <param name="IsRFIO1PortEn"></param>
        public void PB_Diode_SRC_RFIO1Port_EN(bool IsRFIO1PortEn)
        {
            // Drives modulator bit 8; the half-downlink methods clear it before changing the power
            // diodes and set it again afterwards.
            if (IsRFIO1PortEn)
            {
                mSrc_RFIO1_PORT_EN = Convert.ToInt16(EnumDiode.LeftOn);
            }
            else
            {
                mSrc_RFIO1_PORT_EN = Convert.ToInt16(EnumDiode.LeftOff);
            }
            mRFIO_SrcRegValue = SetRegBitValue(mRFIO_SrcRegValue, Convert.ToInt32(EnumSrcDiodeBitAddr.Src_RFIO1_PORT_EN), IsRFIO1PortEn);
            MyRegister.Write_Data(Convert.ToString(mRFIO_SrcRegValue, 16), MyRegister.RFIOControlModulator_address);
        }

        /// <summary>
        /// Sction that set the REC RFIO1 Pin EN
        /// </summary>
        /// <param name="IsRFIO1PinDiodeEn"></param>
        public void PB_Diode_REC_RFIO1Pin_EN(bool IsRFIO1PinDiodeEn)
        {
            // Drives downconverter bit 4; Set_Half_DnLink_1 clears it on FD2HD2 boards and
            // Set_Half_UpLink_1 sets it.
            if (IsRFIO1PinDiodeEn)
            {
                mREC_RFIO1_PIN_EN = Convert.ToInt16(EnumDiode.DownOn);
            }
            else
            {
                mREC_RFIO1_PIN_EN = Convert.ToInt16(EnumDiode.DownOff);
            }
            mRFIO_RecRegValue = SetRegBitValue(mRFIO_RecRegValue, Convert.ToInt32(EnumRecDiodeBitAddr.REC_RFIO1_PIN_EN), IsRFIO1PinDiodeEn);
            MyRegister.Write_Data(Convert.ToString(mRFIO_RecRegValue, 16), MyRegister.RFIOControlDownconverter_address);
        }


        /// <summary>
        /// Sction that set the Src RFIO1 LO PWR EN
        /// </summary>
        /// <param name="IsLowPwrDiodeEn"></param>
        public void PB_Diode_Src_RFIO1LOPwr_EN(bool IsLowPwrDiodeEn)
        {
            // Drives modulator bit 4; Set_TxCannon20 sets it only for the Att path.
            if (IsLowPwrDiodeEn)
            {
                mSrc_RFIO1_LOPWR_EN = Convert.ToInt16(EnumDiode.RightOn);
            }
            else
            {
                mSrc_RFIO1_LOPWR_EN = Convert.ToInt16(EnumDiode.RightOff);
            }
            mRFIO_SrcRegValue = SetRegBitValue(mRFIO_SrcRegValue, Convert.ToInt32(EnumSrcDiodeBitAddr.Src_RFIO1_LOPWR_EN), IsLowPwrDiodeEn);
            MyRegister.Write_Data(Convert.ToString(mRFIO_SrcRegValue, 16), MyRegister.RFIOControlModulator_address);
        }

        /// <summary>
        /// Sction that set the SRC_RFIO_2_HIPWR
        /// </summary>
        /// <param name="IsHiPwrEn"></param>
        public void PB_Diode_SRC_RFIO2HIPwr_EN(bool IsHiPwrEn)
        {
            // Drives modulator bit 7, the port 2 counterpart of bit 6.
            if (IsHiPwrEn)
            {
                mSrc_RFIO2_HIPWR_EN = Convert.ToInt16(EnumDiode.UpOn);
            }
            else
            {
                mSrc_RFIO2_HIPWR_EN = Convert.ToInt16(EnumDiode.UpOff);
            }
            mRFIO_SrcRegValue = SetRegBitValue(mRFIO_SrcRegValue, Convert.ToInt32(EnumSrcDiodeBitAddr.Src_RFIO2_HIPWR_EN), IsHiPwrEn);
            MyRegister.Write_Data(Convert.ToString(mRFIO_SrcRegValue, 16), MyRegister.RFIOControlModulator_address);
        }

        /// <summary>
        /// Sction that set the Src RFIO2 Port EN
        /// </summary>
        /// <param name="IsRFIO2PortEn"></param>
        public void PB_Diode_SRC_RFIO2Port_EN(bool IsRFIO2PortEn)
        {
            // Drives modulator bit 9; Set_TxCannon20 always clears it.
            if (IsRFIO2PortEn)
            {
                mSrc_RFIO2_PORT_EN = Convert.ToInt16(EnumDiode.LeftOn);
            }
            else
            {
                mSrc_RFIO2_PORT_EN = Convert.ToInt16(EnumDiode.LeftOff);
            }
            mRFIO_SrcRegValue = SetRegBitValue(mRFIO_SrcRegValue, Convert.ToInt32(EnumSrcDiodeBitAddr.Src_RFIO2_PORT_EN), IsRFIO2PortEn);
            MyRegister.Write_Data(Convert.ToString(mRFIO_SrcRegValue, 16), MyRegister.RFIOControlModulator_address);
        }

        /// <summary>
        /// Sction that set the REC RFIO2 Pin EN
        /// </summary>
        /// <param name="IsRFIO2PinDiodeEn"></param>
        public void PB_Diode_REC_RFIO2Pin_EN(bool IsRFIO2PinDiodeEn)
        {
            // Drives downconverter bit 5, the port 2 counterpart of bit 4.
            if (IsRFIO2PinDiodeEn)
            {
                mREC_RFIO2_PIN_EN = Convert.ToInt16(EnumDiode.DownOn);
            }
            else
            {
                mREC_RFIO2_PIN_EN = Convert.ToInt16(EnumDiode.DownOff);
            }
            mRFIO_RecRegValue = SetRegBitValue(mRFIO_RecRegValue, Convert.ToInt32(EnumRecDiodeBitAddr.REC_RFIO2_PIN_EN), IsRFIO2PinDiodeEn);
            MyRegister.Write_Data(Convert.ToString(mRFIO_RecRegValue, 16), MyRegister.RFIOControlDownconverter_address);
        }

        /// <summary>
        /// Sction that set the Src RFIO 2 LO PWR EN
        /// </summary>
        /// <param name="IsLowPwrDiodeEn"></param>
        public void PB_Diode_Src_RFIO2LOPwr_EN(bool IsLowPwrDiodeEn)
        {
            // Drives modulator bit 5, the port 2 counterpart of low-power bit 4.
            if (IsLowPwrDiodeEn)
            {
                mSrc_RFIO2_LOPWR_EN = Convert.ToInt16(EnumDiode.RightOn);
            }
            else
            {
                mSrc_RFIO2_LOPWR_EN = Convert.ToInt16(EnumDiode.RightOff);
            }
            mRFIO_SrcRegValue = SetRegBitValue(mRFIO_SrcRegValue, Convert.ToInt32(EnumSrcDiodeBitAddr.Src_RFIO2_LOPWR_EN), IsLowPwrDiodeEn);
            MyRegister.Write_Data(Convert.ToString(mRFIO_SrcRegValue, 16), MyRegister.RFIOControlModulator_address);
        }

        public void Source_Port_Selection_Sw_U10(System.Enum EnumDLPorts)
        {
            // Same two-bit rule as Set_UpLinks_Sw_U20 but on modulator bits 0-1; callers pass
            // EnumDLPorts or Cannon20TxPortSel members. For example EnumDLPorts.HalfDupPrt2 (3)
            // sets both bits.
            mRFIO_SrcRegValue = SetReg2BitsValue(mRFIO_SrcRegValue, 0, Convert.ToInt16(EnumDLPorts));
            MyRegister.Write_Data(Convert.ToString(mRFIO_SrcRegValue, 16), MyRegister.RFIOControlModulator_address);
        }

        /// <summary>
        /// Sction that set the First Src Attn
        /// </summary>
        /// <param name="Att610Value"></param>
        public void Set_First_Src_Attn(int Att610Value)
        {
            // First source attenuator in modulator bits 10-14. For example 12 gives "1100", padded
            // to "01100", which sets bits 12 and 13 and clears 10, 11 and 14. The same 0-31 range
            // rule as Set_Rec_Attn applies.
            int AttnValue = Att610Value;
            string mBinString, mBit0, mBit1, mBit2, mBit3, mBit4;
            string AttnBinary = "00000";
            mBinString = Convert.ToString(AttnValue, 2);

            switch (5 - mBinString.Length)
            {
                case 0:
                    AttnBinary = mBinString;
                    break;
                case 1:
                    AttnBinary = mBinString.Insert(0, "0");
                    break;
                case 2:
                    AttnBinary = mBinString.Insert(0, "00");
                    break;
                case 3:
                    AttnBinary = mBinString.Insert(0, "000");
                    break;
                case 4:
                    AttnBinary = mBinString.Insert(0, "0000");
                    break;
            }

            mBit0 = AttnBinary.Substring(4, 1);
            mBit1 = AttnBinary.Substring(3, 1);
            mBit2 = AttnBinary.Substring(2, 1);
            mBit3 = AttnBinary.Substring(1, 1);
            mBit4 = AttnBinary.Substring(0, 1);

            if (mBit0 == "0")
            {
                mRFIO_SrcRegValue = SetRegBitValue(mRFIO_SrcRegValue, 10, false);
            }
            else
            {

                mRFIO_SrcRegValue = SetRegBitValue(mRFIO_SrcRegValue, 10, true);
            }

            if (mBit1 == "0")
            {
                mRFIO_SrcRegValue = SetRegBitValue(mRFIO_SrcRegValue, 11, false);
            }
            else
            {
                mRFIO_SrcRegValue = SetRegBitValue(mRFIO_SrcRegValue, 11, true);
            }

            if (mBit2 == "0")
            {
                mRFIO_SrcRegValue = SetRegBitValue(mRFIO_SrcRegValue, 12, false);
            }
            else
            {
                mRFIO_SrcRegValue = SetRegBitValue(mRFIO_SrcRegValue, 12, true);
            }

            if (mBit3 == "0")
            {
                mRFIO_SrcRegValue = SetRegBitValue(mRFIO_SrcRegValue, 13, false);
            }
            else
            {
                mRFIO_SrcRegValue = SetRegBitValue(mRFIO_SrcRegValue, 13, true);
            }

            if (mBit4 == "0")
            {
                mRFIO_SrcRegValue = SetRegBitValue(mRFIO_SrcRegValue, 14, false);
            }
            else
            {
                mRFIO_SrcRegValue = SetRegBitValue(mRFIO_SrcRegValue, 14, true);
            }
            MyRegister.Write_Data(Convert.ToString(mRFIO_SrcRegValue, 16), MyRegister.RFIOControlModulator_address);
        }

        /// <summary>
        /// Sction that set the Second Src Attn
        /// </summary>
        /// <param name="Att640Value"></param>
        public void Set_Second_Src_Attn(int Att640Value)
        {
            // Second source attenuator in modulator bits 15-19. 31 gives "11111", which needs no
            // padding and sets all five bits; 32 gives six characters, so all five bits are
            // cleared.
            int AttnValue = Att640Value;
            string mBinString, mBit0, mBit1, mBit2, mBit3, mBit4;
            string AttnBinary = "00000";
            mBinString = Convert.ToString(AttnValue, 2);

            switch (5 - mBinString.Length)
            {
                case 0:
                    AttnBinary = mBinString;
                    break;
                case 1:
                    AttnBinary = mBinString.Insert(0, "0");
                    break;
                case 2:
                    AttnBinary = mBinString.Insert(0, "00");
                    break;
                case 3:
                    AttnBinary = mBinString.Insert(0, "000");
                    break;
                case 4:
                    AttnBinary = mBinString.Insert(0, "0000");
                    break;
            }

            mBit0 = AttnBinary.Substring(4, 1);
            mBit1 = AttnBinary.Substring(3, 1);
            mBit2 = AttnBinary.Substring(2, 1);
            mBit3 = AttnBinary.Substring(1, 1);
            mBit4 = AttnBinary.Substring(0, 1);

            if (mBit0 == "0")
            {
                mRFIO_SrcRegValue = SetRegBitValue(mRFIO_SrcRegValue, 15, false);
            }
            else
            {
                mRFIO_SrcRegValue = SetRegBitValue(mRFIO_SrcRegValue, 15, true);
            }

            if (mBit1 == "0")
            {
                mRFIO_SrcRegValue = SetRegBitValue(mRFIO_SrcRegValue, 16, false);
            }
            else
            {
                mRFIO_SrcRegValue = SetRegBitValue(mRFIO_SrcRegValue, 16, true);
            }

            if (mBit2 == "0")
            {
                mRFIO_SrcRegValue = SetRegBitValue(mRFIO_SrcRegValue, 17, false);
            }
            else
            {
                mRFIO_SrcRegValue = SetRegBitValue(mRFIO_SrcRegValue, 17, true);
            }

            if (mBit3 == "0")
            {
                mRFIO_SrcRegValue = SetRegBitValue(mRFIO_SrcRegValue, 18, false);
            }
            else
            {
                mRFIO_SrcRegValue = SetRegBitValue(mRFIO_SrcRegValue, 18, true);
            }

            if (mBit4 == "0")
            {
                mRFIO_SrcRegValue = SetRegBitValue(mRFIO_SrcRegValue, 19, false);
            }
            else
            {
                mRFIO_SrcRegValue = SetRegBitValue(mRFIO_SrcRegValue, 19, true);
            }
            MyRegister.Write_Data(Convert.ToString(mRFIO_SrcRegValue, 16), MyRegister.RFIOControlModulator_address);
        }

        /// <summary>
        /// Sction that set the Full Dnlink 1
        /// </summary>
        public void Set_Full_Dnlink_1()
        {
            // FullDupPrt1 is switch code 2. The method makes three writes: the switch code, source
            // enable bit 2, then the same switch code again. From a zero image they are "2", "6",
            // "6".
            Source_Port_Selection_Sw_U10((System.Enum)EnumDLPorts.FullDupPrt1);
            //S1,S2,S0
            SourceRFIO1_En(true);
            // The literal 2 equals EnumDLPorts.FullDupPrt1; if the enum value changes without this
            // literal, the two switch writes disagree and this later one is what stays on the
            // board.
            mRFIO_SrcRegValue = SetReg2BitsValue(mRFIO_SrcRegValue, 0, 2);
            MyRegister.Write_Data(Convert.ToString(mRFIO_SrcRegValue, 16), MyRegister.RFIOControlModulator_address);
        }
        /// <summary>
        /// Sction that set the Full Down Link
        /// </summary>
        public void Set_Full_DnLink_2()
        {
            // FullDupPrt2 is code 0, so bits 0-1 are cleared, and source enable bit 3 is set; from
            // a zero image the writes are "0", "8", "8".
            Source_Port_Selection_Sw_U10((System.Enum)EnumDLPorts.FullDupPrt2);
            //S1,S2,S0
            SourceRFIO2_En(true);
            // Rewrites bits 0-1 with the full-duplex port 2 switch code, leaving the source
            // enables as they are.
            mRFIO_SrcRegValue = SetReg2BitsValue(mRFIO_SrcRegValue, 0, Convert.ToInt32(EnumDLPorts.FullDupPrt2));
            MyRegister.Write_Data(Convert.ToString(mRFIO_SrcRegValue, 16), MyRegister.RFIOControlModulator_address);
        }

        /// <summary>
        /// Sction that set the Source RFIO 1 Enable
        /// </summary>
        /// <param name="IsEnable"></param>
        public void SourceRFIO1_En(bool IsEnable)
        {
            // Source RFIO1 enable is modulator bit 2; Set_Half_DnLink_2 and Set_TxCannon20 clear
            // it as their last step.
            mSRC_RFIO1_EN = Convert.ToInt32(IsEnable);
            mRFIO_SrcRegValue = SetRegBitValue(mRFIO_SrcRegValue, 2, IsEnable);
            MyRegister.Write_Data(Convert.ToString(mRFIO_SrcRegValue, 16), MyRegister.RFIOControlModulator_address);
        }

        /// <summary>
        /// Sction that set the Source RFIO 2 Enable
        /// </summary>
        /// <param name="IsEnable"></param>
        public void SourceRFIO2_En(bool IsEnable)
        {
            mSRC_RFIO2_EN = Convert.ToInt32(IsEnable);
            // Source RFIO2 enable is modulator bit 3; Set_TxCannon20 sets it only for the Thru
            // path.
            mRFIO_SrcRegValue = SetRegBitValue(mRFIO_SrcRegValue, 3, IsEnable);
            MyRegister.Write_Data(Convert.ToString(mRFIO_SrcRegValue, 16), MyRegister.RFIOControlModulator_address);
        }

        /// <summary>
        /// Sction that set the Source RFIO 2 Enable
        /// </summary>
        /// <param name="IsEnable"></param>
        public void Cannon20Rx_En(bool IsEnable)
        {
            mREC_RFIO2_EN = Convert.ToInt32(IsEnable);
            // Writes modulator bit 3, the same bit SourceRFIO2_En drives, not a downconverter bit;
            // whichever of the two methods runs last decides that bit.
            mRFIO_SrcRegValue = SetRegBitValue(mRFIO_SrcRegValue, 3, IsEnable);
            MyRegister.Write_Data(Convert.ToString(mRFIO_SrcRegValue, 16), MyRegister.RFIOControlModulator_address);
        }
        /// <summary>
        /// Sction that set the Half Dnlink 1
        /// </summary>
        public void Set_Half_DnLink_1(bool IsHiPwr)
        {
            // Sequence: switch code 1, port enable bit 8 off, receive pin bit 4 off on FD2HD2
            // only, the two power diodes, then bit 8 back on. In each branch the diode being
            // turned off is written before the one being turned on, so from the first diode write
            // onward bits 4 and 6 are never both set.
            Source_Port_Selection_Sw_U10((System.Enum)EnumDLPorts.HalfDupPrt1);
            //S1,S2,S0
            PB_Diode_SRC_RFIO1Port_EN(false);
            //if Q-note(FD2HD2), set it low
            if (RFIOType == EnumRFIOTypes.FD2HD2)
            {
                PB_Diode_REC_RFIO1Pin_EN(false);
            }

            if (IsHiPwr)
            {
                PB_Diode_Src_RFIO1LOPwr_EN(false);
                PB_Diode_SRC_RFIO1HIPwr_EN(true);
            }
            else
            {//bug fix lo and hi power switch positions reversed
                PB_Diode_SRC_RFIO1HIPwr_EN(false);
                PB_Diode_Src_RFIO1LOPwr_EN(true);
            }
            PB_Diode_SRC_RFIO1Port_EN(true);
        }

        /// <summary>
        /// Sction that set the Half Dnlink 2
        /// </summary>
        public void Set_Half_DnLink_2(bool IsHiPwr)
        {
            // Port 2 version of Set_Half_DnLink_1: switch code 3, port bit 9, receive pin bit 5,
            // low-power bit 5 and high-power bit 7. It also clears source enable bit 2 at the end,
            // which the port 1 method does not do.
            Source_Port_Selection_Sw_U10((System.Enum)EnumDLPorts.HalfDupPrt2);
            //S0,S1,S2
            PB_Diode_SRC_RFIO2Port_EN(false);

            //if Q-note(FD2HD2), set it low
            if (RFIOType == EnumRFIOTypes.FD2HD2)
            {
                PB_Diode_REC_RFIO2Pin_EN(false);
            }

            if (IsHiPwr)
            {
                PB_Diode_Src_RFIO2LOPwr_EN(false);
                PB_Diode_SRC_RFIO2HIPwr_EN(true);
            }
            else
            {//bug fix lo and hi power switch positions reversed
                PB_Diode_SRC_RFIO2HIPwr_EN(false);
                PB_Diode_Src_RFIO2LOPwr_EN(true);
            }
            PB_Diode_SRC_RFIO2Port_EN(true);
            SourceRFIO1_En(false);
        }

        /// <summary>
        /// Sction that set the Tx Cannon 20
        /// </summary>
        /// <param name="EnumTxPath"></param>
        public void Set_TxCannon20(int EnumTxPath)
        {
            // Switch code 1 comes from Cannon20TxPortSel.Tx. The int cast that follows does no
            // range check, so a value such as 3 or -1 becomes an unnamed enum value and takes the
            // final else branch.
            Source_Port_Selection_Sw_U10((System.Enum)Cannon20TxPortSel.Tx);
            bool RFIO1LOPwr_EN = false;
            bool RFIO2_EN = false;
            bool RFIO1HIPwr_EN = false;
            Cannon20TxPath enumPath = (Cannon20TxPath)EnumTxPath;
            if (enumPath == Cannon20TxPath.HiPower)
            {
                //Cardio_RFIO_PCB_Pre_Test @ IC
                RFIO1LOPwr_EN = false;	//LOW 49
                RFIO2_EN = false; //changed										 
                RFIO1HIPwr_EN = true;
                mSrc_RFIO1_LOPWR_EN = 0;
                mSRC_RFIO2_EN = 0;
                mSrc_RFIO1_HIPWR_EN = 1;

            }
            else if (enumPath == Cannon20TxPath.Thru)
            {
                RFIO1LOPwr_EN = false;
                RFIO2_EN = true;
                RFIO1HIPwr_EN = false;
                mSrc_RFIO1_LOPWR_EN = 0;
                mSRC_RFIO2_EN = 1;
                mSrc_RFIO1_HIPWR_EN = 0;
            }
            else if (enumPath == Cannon20TxPath.Att)
            {
                //hi-less default HiPower off,
                RFIO1LOPwr_EN = true;  //HIGH SWR
                RFIO2_EN = false;
                RFIO1HIPwr_EN = false;
                mSrc_RFIO1_LOPWR_EN = 1;
                mSRC_RFIO2_EN = 0;
                mSrc_RFIO1_HIPWR_EN = 0;


            }
            else
            {
                // Fallback for unknown path values: all three path bits go off, as in a fully
                // disabled path.
                RFIO1LOPwr_EN = false;
                RFIO2_EN = false;
                RFIO1HIPwr_EN = false;
                mSrc_RFIO1_LOPWR_EN = 0;
                mSRC_RFIO2_EN = 0;
                mSrc_RFIO1_HIPWR_EN = 0;
            }
            //S0,S1,S2
            PB_Diode_Src_RFIO1LOPwr_EN(RFIO1LOPwr_EN);
            // With the low-power write above, six separate writes follow the switch write: bit 4,
            // bit 3, bit 6, port 2 enable bit 9 off, port 1 enable bit 8 on, and source enable bit
            // 2 off. For the Att path from a zero image the final modulator value written is
            // "111".
            SourceRFIO2_En(RFIO2_EN);
            PB_Diode_SRC_RFIO1HIPwr_EN(RFIO1HIPwr_EN);
            PB_Diode_SRC_RFIO2Port_EN(false);
            PB_Diode_SRC_RFIO1Port_EN(true);
            SourceRFIO1_En(false);
        }
        #endregion


    }//end class
}//end namespace
