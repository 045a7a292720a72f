using System;
using Agilent.NPIM943X.Debug;
using System.Diagnostics;
using System.Windows.Forms;



namespace Agilent.CalTest.Modules.M9430xPretest.Utilities
{
  public class RFIODebugBoardDriver
  {
       /// <summary>
       /// Board variant chosen through RFIOTypeString; only FD2HD2 makes Set_Half_UpLink_1/2 also
       /// clear the low-power source bit and Set_Half_DnLink_1/2 also clear the receive pin bit.
       /// </summary>
       private enum EnumRFIOTypes    //base RFIO this pin strap locates to GND connects to the RFIO D0 register Bit0
       {
           FD2HD2 = 0,           //01 = M9420-60009 (H1): Ful DUP 1 and 2&Half DUP 1 and 2
           FD4 = 1               //10 = M9420-60058 (H2): Ful DUP 4~1
       }
       /// <summary>
       /// Maps the variant to a part-number string and back; the setter accepts only the two exact
       /// strings (case-sensitive, untrimmed) and throws a plain Exception for anything else,
       /// including null, leaving RFIOType unchanged.
       /// </summary>
       public string RFIOTypeString
       {
           get 
           {
               switch (this.RFIOType)
               {
                   case EnumRFIOTypes.FD2HD2:            //01 = M9420-60009 (H1): Ful DUP 1 and 2&Half DUP 1 and 2
                       return "M9430-63009";
                   case EnumRFIOTypes.FD4:  //10 = M9430-60058 (H2): Ful DUP 4~1
                       return "M9430-63058";
                   default:
                       return null;
               }
           }
           set
           {
               switch(value)
               {
                   case "M9430-63009":
                       this.RFIOType  = EnumRFIOTypes.FD2HD2;
                       return;
                   case "M9430-63058":
                       this.RFIOType  = EnumRFIOTypes.FD4;
                       return;

               }
               throw new Exception("Invalid RFIO Board P/N");
           }
   }
 
   /// <summary>
   /// Codes stored into the diode state fields by the PB_Diode methods; the register bit itself
   /// comes from the bool argument, so for example LeftOn stores 5 while the port bit written is 1.
   /// </summary>
   private enum EnumDiode             //Diodes Control
       {
           DownOff = 0,            //D0=Downlink Path Break Start
           DownOn = 1,
           UpOff = 2,
           UpOn = 3,
           LeftOff = 4,
           LeftOn = 5,
           RightOff = 6,
           RightOn = 7              //D7=Uplink Path Break Start
       } 
       /// <summary>
       /// Bit positions in the source (modulator) register, numbered on from 4: bits 4 and 5 are
       /// the RFIO1/RFIO2 low-power enables, 6 and 7 high power, and 8 and 9 the port enables.
       /// Elsewhere bits 0–1 hold the U10 port code, 2–3 the source RFIO enables, 10–14 and 15–19
       /// the two source attenuators.
       /// </summary>
       private enum EnumSrcDiodeBitAddr
       {
           Src_RFIO1_LOPWR_EN = 4, //Src_RFIO1_LOPWR_EN
           Src_RFIO2_LOPWR_EN,     //Src_RFIO2_LOPWR_EN
           Src_RFIO1_HIPWR_EN,     //Src_RFIO1_HIPWR_EN
           Src_RFIO2_HIPWR_EN,     //Src_RFIO2_HIPWR_EN
           Src_RFIO1_PORT_EN,      //Src_RFIO1_PORT_EN
           Src_RFIO2_PORT_EN,
       }
       /// <summary>
       /// Bit positions in the receive (downconverter) register; only the pin enables at bits 4 and
       /// 5 are used through this enum. Elsewhere bits 0–1 hold the U20 port code, 2–3 the receive
       /// RFIO enables, 6–10 the receive attenuator, 11 the preamp, 12 the limiting amp and 13
       /// loopback (0 selects loopback).
       /// </summary>
       private enum EnumRecDiodeBitAddr
       {
           REC_PATH_SEL_1 = 0x0,       //REC_PATH_SEL_1
           REC_PATH_SEL_2 = 0x1,       //REC_PATH_SEL_2
           REC_RFIO1_PIN_EN = 0x4,     //REC_RFIO1_PIN_EN
           REC_RFIO2_PIN_EN = 0x5      //REC_RFIO2_PIN_EN
       }
       /// <summary>
       /// Two-bit codes written to source bits 0–1 by Source_Port_Selection_Sw_U10; HalfDupPrt2 = 3
       /// sets both bits, FullDupPrt2 = 0 clears both.
       /// </summary>
       private enum EnumDLPorts            //Downlink RFIO To Modulator module
       {
           FullDupPrt1 = 2,            //full duplex port 1
           FullDupPrt2 = 0,            //full duplex port 2
           HalfDupPrt1 = 1,            //half duplex port 1
           HalfDupPrt2 = 3             //half duplex port 2
       }
       /// <summary>
       /// Two-bit codes for receive bits 0–1 written by Set_UpLinks_Sw_U20; the same port name has
       /// a different code than in EnumDLPorts, e.g. HalfDupPrt1 is 0 here and 1 there.
       /// </summary>
       private enum EnumULPorts            //Uplink RFIO To Downconverter module
       {
           FullDupPrt1 = 3,            //full duplex port 1
           FullDupPrt2 = 1,            //full duplex port 2
           HalfDupPrt1 = 0,            //half duplex port 1
           HalfDupPrt2 = 2             //half duplex port 2
       }
 




        /// <summary>
        /// Defaults to FD2HD2, so the extra clears in the half-duplex routines happen unless
        /// RFIOTypeString is set to the other part number.
        /// </summary>
        private EnumRFIOTypes RFIOType= EnumRFIOTypes.FD2HD2;


       /// <summary>
       /// Each uplink routine sets the value to 2 and sets man_att710 true then false, so the flag
       /// ends false.
       /// </summary>
       private int man_att710_val;               //manual attenuator
       private bool man_att710 = false;




   private Agilent.NPIM943X.Debug.Register_Debug MyRegister = null;
   /// <summary>
   /// Last requested state of each control: the *_EN fields set from bools hold 0 or 1, while the
   /// diode fields hold EnumDiode codes; register writes are built from the shadow values, not from
   /// these fields.
   /// </summary>
   private int mSrc_RFIO1_LOPWR_EN, mSrc_RFIO1_HIPWR_EN, mREC_RFIO1_PIN_EN, mSrc_RFIO1_PORT_EN,
       mSrc_RFIO2_LOPWR_EN, mSrc_RFIO2_HIPWR_EN, mREC_RFIO2_PIN_EN, mSrc_RFIO2_PORT_EN,
       mSRC_RFIO1_EN, mSRC_RFIO2_EN, mREC_RFIO2_EN, mREC_RFIO1_EN;
   /// <summary>
   /// Mirror receive bits 11, 13 and 12 in that order as 0/1; mREC_LOOPBACK_EN_2 is 1 when bit 13
   /// is set, which is loopback off.
   /// </summary>
   private int mREC_PREAMP_EN, mREC_LOOPBACK_EN_2, mREC_LOOPBACK_EN;
   /// <summary>
   /// Shadow of the receive register; every receive-side method edits it and writes the full value,
   /// so untouched bits are rewritten with whatever this copy holds. Starts at 0.
   /// </summary>
   private long mRFIO_RecRegValue = 0x0;                   //Recevived register (SRC_BIT1 =1)
   /// <summary>
   /// Shadow of the source register with the same pattern; the value goes to
   /// RFIOControlModulator_address as lowercase hex without a prefix.
   /// </summary>
   private long mRFIO_SrcRegValue = 0x0;                   //this value is used for write number only NOT Include the ALC




   
   /// <summary>
   /// Only stores the register object; nothing is written, so the first setter call writes 0 into
   /// every bit of that register not yet set in its shadow.
   /// </summary>
   public RFIODebugBoardDriver(Agilent.NPIM943X.Debug.Register_Debug newReg)
   {
        MyRegister = newReg;
      
   }


   public void DebugboardPsOn()
   {
        MyRegister.Ininitial_Debug();
   }

   /// <summary>
   /// Closes the FTDI link held statically on Register_Debug, not anything owned by MyRegister, so
   /// every Register_Debug sharing that link is affected.
   /// </summary>
   public void CloseDebug()
   {
       Register_Debug.myFTDI.FDTI_close();

   }
   

   public void RFIODefaultSetting()
   {
       // Sets both source attenuators and the receive attenuator to 0, turns the preamp off,
       // clears the RFIO1 receive pin, both source port enables and both source RFIO enables, with
       // one write per call (nine writes). Port codes, power-path bits, the RFIO2 receive pin,
       // receive enables and the loopback and limiting-amp bits keep their shadow values.
       Set_First_Src_Attn(0);  //the first source attenuation 610
       Set_Second_Src_Attn(0); //the second source Attenuation 640
       Set_Rec_Attn(0);
       Set_UpLink_PA_On_Off(false);
       PB_Diode_REC_RFIO1Pin_EN(false);
       PB_Diode_SRC_RFIO1Port_EN(false);
       PB_Diode_SRC_RFIO2Port_EN(false);
       SourceRFIO1_En(false);
       SourceRFIO2_En(false);
   }






    //Register , BIT, 
   private long SetRegBitValue(long mValue, int mBit, bool mOnOff)
   {
       // Clearing subtracts the bit from a 32-bit all-ones mask, e.g. bit 2: 0xFFFFFFFF - 4 =
       // 0xFFFFFFFB, so the AND clears bit 2 and drops anything above bit 31; setting ORs the bit
       // in. This class uses bits up to 19.
       long mFFfff = 0xffffffff;
       if (mOnOff == true)  //1
       {
           mValue = (mValue | (1 << mBit));
       }
       else
       {
           long mTemp = (mFFfff - (1 << mBit));
           mValue = (mValue & mTemp);
       }
       return mValue;
   }


    //Register , BIT, 
   private long SetReg2BitsValue(long mValue, int mBit,int mBitsValue)
   {
       // Writes a 2-bit field with mBit as the low bit and mBit+1 as the high bit, e.g. value 2
       // clears mBit and sets mBit+1. Values outside 0–3 match no case, and mValue returns
       // unchanged.
       switch (mBitsValue)
       {
           case 0x0:
               mValue = SetRegBitValue(mValue, mBit, false);
               mValue = SetRegBitValue(mValue, (mBit + 1), false);
               break;
           case 0x1:
               mValue = SetRegBitValue(mValue, mBit, true);
               mValue = SetRegBitValue(mValue, (mBit + 1), false);
               break;
           case 0x2:
               mValue = SetRegBitValue(mValue, mBit, false);
               mValue = SetRegBitValue(mValue, (mBit + 1), true);
               break;
           case 0x3:
               mValue = SetRegBitValue(mValue, mBit, true);
               mValue = SetRegBitValue(mValue, (mBit + 1), true);
               break;

       }

       return mValue;
   }


   ////////////////---------------- RFIO Basic Function API

   /********Full Upling 1***********************/
   public void Set_Full_UpLink_1()
   {
       // Sets receive bit 2 directly and writes, then sets the U20 field to FullDupPrt1 (3, both
       // bits on), which writes again.
       mREC_RFIO1_EN = 1;
       mRFIO_RecRegValue = SetRegBitValue(mRFIO_RecRegValue, 2, true);
       MyRegister.Write_Data(Convert.ToString(mRFIO_RecRegValue, 16), MyRegister.RFIOControlDownconverter_address);
       Set_UpLinks_Sw_U20(EnumULPorts.FullDupPrt1);
       this.man_att710_val = 2;
       this.man_att710 = true;
       this.man_att710 = false;
   }
   /********Full Upling 2***********************/
   public void Set_Full_UpLink_2()
   {
       // RFIO2 counterpart: receive bit 3, then U20 code 1 (bit 0 set, bit 1 cleared).
       mREC_RFIO2_EN = 1;
       mRFIO_RecRegValue = SetRegBitValue(mRFIO_RecRegValue, 3, true);
       MyRegister.Write_Data(Convert.ToString(mRFIO_RecRegValue, 16), MyRegister.RFIOControlDownconverter_address);
       Set_UpLinks_Sw_U20(EnumULPorts.FullDupPrt2);
       this.man_att710_val = 2;
       this.man_att710 = true;
       this.man_att710 = false;
   }


   /// <summary>
   /// Sets or clears receive bit 2 and writes the downconverter register; Convert.ToInt16 stores 1
   /// or 0 in the field.
   /// </summary>
   public void Rec_RFIO1_En(bool IsEnable)
   {
       mREC_RFIO1_EN = Convert.ToInt16(IsEnable);
       mRFIO_RecRegValue = SetRegBitValue(mRFIO_RecRegValue, 2, IsEnable);  //default = the attenuation path
       MyRegister.Write_Data(Convert.ToString(mRFIO_RecRegValue, 16), MyRegister.RFIOControlDownconverter_address);
   }
   /// <summary>
   /// Same for receive bit 3.
   /// </summary>
   public void Rec_RFIO2_En(bool IsEnable)
   {
       mREC_RFIO2_EN = Convert.ToInt16(IsEnable);
       mRFIO_RecRegValue = SetRegBitValue(mRFIO_RecRegValue, 3, IsEnable);
       MyRegister.Write_Data(Convert.ToString(mRFIO_RecRegValue, 16), MyRegister.RFIOControlDownconverter_address);
   }

   //Half Uplink 2
   public void Set_Half_UpLink_2()
   {
       // Writes in order: source bit 9 (RFIO2 port) on, receive bit 5 (RFIO2 pin) on, source bit 7
       // (RFIO2 high power) off, for FD2HD2 also source bit 5 (RFIO2 low power) off, then U20 code
       // HalfDupPrt2 = 2. Each step writes immediately, so the hardware passes through each
       // intermediate state in this order.
       mSrc_RFIO2_PORT_EN = Convert.ToInt16(EnumDiode.LeftOn);  //D8=1
       mRFIO_SrcRegValue = SetRegBitValue(mRFIO_SrcRegValue, Convert.ToInt32(EnumSrcDiodeBitAddr.Src_RFIO2_PORT_EN), true);
       MyRegister.Write_Data(Convert.ToString(mRFIO_SrcRegValue, 16), MyRegister.RFIOControlModulator_address);

       mREC_RFIO2_PIN_EN = Convert.ToInt16(EnumDiode.DownOn);           //D5
       mRFIO_RecRegValue = SetRegBitValue(mRFIO_RecRegValue, Convert.ToInt32(EnumRecDiodeBitAddr.REC_RFIO2_PIN_EN), true);   //D5=1
       MyRegister.Write_Data(Convert.ToString(mRFIO_RecRegValue, 16), MyRegister.RFIOControlDownconverter_address);

       mSrc_RFIO2_HIPWR_EN = Convert.ToInt16(EnumDiode.UpOff);           //D7=0
       mRFIO_SrcRegValue = SetRegBitValue(mRFIO_SrcRegValue, Convert.ToInt32(EnumSrcDiodeBitAddr.Src_RFIO2_HIPWR_EN), false);
       MyRegister.Write_Data(Convert.ToString(mRFIO_SrcRegValue, 16), MyRegister.RFIOControlModulator_address);
       
       if (RFIOType == EnumRFIOTypes.FD2HD2)
       {
           mSrc_RFIO2_LOPWR_EN = Convert.ToInt16(EnumDiode.RightOff);    //D6=0
           mRFIO_SrcRegValue = SetRegBitValue(mRFIO_SrcRegValue, Convert.ToInt32(EnumSrcDiodeBitAddr.Src_RFIO2_LOPWR_EN), false);
       }
       // Runs for both variants; with FD4 it repeats the value the previous write already sent.
       MyRegister.Write_Data(Convert.ToString(mRFIO_SrcRegValue, 16), MyRegister.RFIOControlModulator_address);

       Set_UpLinks_Sw_U20(EnumULPorts.HalfDupPrt2);

       this.man_att710_val = 2;
       this.man_att710 = true;
       this.man_att710 = false;
   }

   //set half uplink1
   public void Set_Half_UpLink_1()
   {
       // RFIO1 counterpart: source bit 8 on, receive bit 4 on, source bit 6 off, source bit 4 off
       // for FD2HD2, then U20 code HalfDupPrt1 = 0, which clears receive bits 0 and 1.
       mSrc_RFIO1_PORT_EN = Convert.ToInt16(EnumDiode.LeftOn);
       mRFIO_SrcRegValue = SetRegBitValue(mRFIO_SrcRegValue, Convert.ToInt32(EnumSrcDiodeBitAddr.Src_RFIO1_PORT_EN), true);
       MyRegister.Write_Data(Convert.ToString(mRFIO_SrcRegValue, 16), MyRegister.RFIOControlModulator_address);

       mREC_RFIO1_PIN_EN = Convert.ToInt16(EnumDiode.DownOn);
       mRFIO_RecRegValue = SetRegBitValue(mRFIO_RecRegValue, Convert.ToInt32(EnumRecDiodeBitAddr.REC_RFIO1_PIN_EN), true);   //D4=1
       MyRegister.Write_Data(Convert.ToString(mRFIO_RecRegValue, 16), MyRegister.RFIOControlDownconverter_address);

       mSrc_RFIO1_HIPWR_EN = Convert.ToInt16(EnumDiode.UpOff);           //D6=0
       mRFIO_SrcRegValue = SetRegBitValue(mRFIO_SrcRegValue, Convert.ToInt32(EnumSrcDiodeBitAddr.Src_RFIO1_HIPWR_EN), false);
       MyRegister.Write_Data(Convert.ToString(mRFIO_SrcRegValue, 16), MyRegister.RFIOControlModulator_address);
       if (RFIOType == EnumRFIOTypes.FD2HD2)
       {
           mSrc_RFIO1_LOPWR_EN = Convert.ToInt16(EnumDiode.RightOff);
           mRFIO_SrcRegValue = SetRegBitValue(mRFIO_SrcRegValue, Convert.ToInt32(EnumSrcDiodeBitAddr.Src_RFIO1_LOPWR_EN), false);
       }
       MyRegister.Write_Data(Convert.ToString(mRFIO_SrcRegValue, 16), MyRegister.RFIOControlModulator_address);

       Set_UpLinks_Sw_U20(EnumULPorts.HalfDupPrt1);

       this.man_att710_val = 2;
       this.man_att710 = true;
       this.man_att710 = false;
   }
   //Set the Uplink Port   no control on PA
   public void Set_UpLinks_Sw_U20(System.Enum EnumULPorts)
   {
       // Takes any enum; Convert.ToInt16 gives its underlying number, which becomes the code in
       // receive bits 0–1. A number outside 0–3 leaves those bits unchanged, but the register is
       // still written. An EnumDLPorts member would be written with its downlink numbering.
       mRFIO_RecRegValue = SetReg2BitsValue(mRFIO_RecRegValue, 0, Convert.ToInt16(EnumULPorts));
       MyRegister.Write_Data(Convert.ToString(mRFIO_RecRegValue, 16), MyRegister.RFIOControlDownconverter_address);
   }

   //set Uplink pa1 on /off
   public void Set_UpLink_PA_On_Off(bool IsULPAOn)
   {
       // Receive bit 11; mREC_PREAMP_EN mirrors it as 1 or 0.
       if (IsULPAOn == true)
       {
           mREC_PREAMP_EN = 1;
       }
       else
       {
           mREC_PREAMP_EN = 0;
       }
       mRFIO_RecRegValue = SetRegBitValue(mRFIO_RecRegValue, 11, IsULPAOn);
       MyRegister.Write_Data(Convert.ToString(mRFIO_RecRegValue, 16), MyRegister.RFIOControlDownconverter_address);
   }

   //set 710 attenuation
   public void Set_Rec_Attn(int Att710Value) // Att710Value max is 32
   {

       // Encodes 0–31 into receive bits 6–10, least significant bit at bit 6, through a
       // zero-padded 5-character binary string. Example: 5 -> "101" -> "00101"; index 4 '1' sets
       // bit 6, index 3 '0' clears bit 7, index 2 '1' sets bit 8, and the rest clear, giving 0x140
       // in that field.
       const string PadString = "00000";
       int n = Att710Value;
       string sBinary, mStrCurrentSettingDiode;
       sBinary = Convert.ToString(n, 2);  //convert decimal to binary
       switch (PadString.Length - sBinary.Length)
       {
           case 0:
               mStrCurrentSettingDiode = sBinary;
               break;
           case 1:
               mStrCurrentSettingDiode = sBinary.Insert(0, "0");
               break;
           case 2:
               mStrCurrentSettingDiode = sBinary.Insert(0, "00");
               break;
           case 3:
               mStrCurrentSettingDiode = sBinary.Insert(0, "000");
               break;
           case 4:
               mStrCurrentSettingDiode = sBinary.Insert(0, "0000");
               break;
           // Strings longer than five characters land here: 32 gives "100000" and a negative value
           // a 32-character two's-complement string, so both set all five bits to 0.
           default:
               mStrCurrentSettingDiode = "00000";
               break;
       }
       // Index 0 is the most significant character, so s710b4 carries the value's bit 0 and s710b0
       // its bit 4.
       string s710b4 = mStrCurrentSettingDiode.Substring(4, 1);
       string s710b3 = mStrCurrentSettingDiode.Substring(3, 1);
       string s710b2 = mStrCurrentSettingDiode.Substring(2, 1);
       string s710b1 = mStrCurrentSettingDiode.Substring(1, 1);
       string s710b0 = mStrCurrentSettingDiode.Substring(0, 1);

       if (s710b4 == "0")
       {
           mRFIO_RecRegValue = SetRegBitValue(mRFIO_RecRegValue, 6, false);
       }
       else
       {
           mRFIO_RecRegValue = SetRegBitValue(mRFIO_RecRegValue, 6, true);
       }

       if (s710b3 == "0")
       {
           mRFIO_RecRegValue = SetRegBitValue(mRFIO_RecRegValue, 7, false);
       }
       else
       {
           mRFIO_RecRegValue = SetRegBitValue(mRFIO_RecRegValue, 7, true);
       }

       if (s710b2 == "0")
       {
           mRFIO_RecRegValue = SetRegBitValue(mRFIO_RecRegValue, 8, false);
       }
       else
       {
           mRFIO_RecRegValue = SetRegBitValue(mRFIO_RecRegValue, 8, true);
       }

       if (s710b1 == "0")
       {
           mRFIO_RecRegValue = SetRegBitValue(mRFIO_RecRegValue, 9, false);
       }
       else
       {
           mRFIO_RecRegValue = SetRegBitValue(mRFIO_RecRegValue, 9, true);
       }

       if (s710b0 == "0")
       {
           mRFIO_RecRegValue = SetRegBitValue(mRFIO_RecRegValue, 10, false);
       }
       else
       {
           mRFIO_RecRegValue = SetRegBitValue(mRFIO_RecRegValue, 10, true);
       }
       // A single write after all five bits are updated, so the attenuator changes in one register
       // update.
       MyRegister.Write_Data(Convert.ToString(mRFIO_RecRegValue, 16), MyRegister.RFIOControlDownconverter_address);

   }
 

   //truned limit amplifer on or off
   public void Limiting_Amp_OnOff(bool IsLimitAmpOn)
   {

       // Receive bit 12, mirrored in mREC_LOOPBACK_EN; the else-if test is always true when
       // reached.
       if (IsLimitAmpOn == false) //set bit 12 =0
       {
           mREC_LOOPBACK_EN = 0;
           mRFIO_RecRegValue = SetRegBitValue(mRFIO_RecRegValue, 12, false);
       }
       else if (IsLimitAmpOn == true)  //set bit 12 = 1
       {
           mREC_LOOPBACK_EN = 1;
           mRFIO_RecRegValue = SetRegBitValue(mRFIO_RecRegValue, 12, true);
       }
       MyRegister.Write_Data(Convert.ToString(mRFIO_RecRegValue, 16), MyRegister.RFIOControlDownconverter_address);

   }

   //turned uplink source loppback on or off
   public void Src_LOOPBACK_EN(bool IsSoureLPB)
   {
       // Inverted: true clears receive bit 13 and stores 0, false sets it and stores 1.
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

   //turned uplink source loppback on or off
   private void LOOPBACK_EN(bool IsSoureLPB)
   {
       // Private twin of Src_LOOPBACK_EN with the same bit handling, called by the HIPWR_*_LPB
       // routines.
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



   //set the RFIO in the source source loop back test
   public void Source_LPB()
   {
       // Five writes: receive bit 13 cleared, receive bit 12 cleared, source attenuator bits 10–19
       // cleared in two writes, receive attenuator bits 6–10 cleared. Port codes, enables and
       // power-path bits stay as they were.
       Src_LOOPBACK_EN(true); //true: bit 13=0 (low = loop back mode)
       Limiting_Amp_OnOff(false);
       Set_First_Src_Attn(0);  //the first source attenuation 610
       Set_Second_Src_Attn(0); //the second source Attenuation 640
       Set_Rec_Attn(0);
   }

   //The input of source on port one 
   public void HIPWR_Port_1_LPB()
   {
       // Eight writes in order: receive bit 12 off, U10 code HalfDupPrt1 = 1, source bit 6 (RFIO1
       // high power) on, receive bit 4 (RFIO1 pin) on, U20 code HalfDupPrt1 = 0, receive bit 13
       // cleared for loopback, receive attenuator 0, receive bit 11 off. Low-power and port-enable
       // bits are left alone.
       Limiting_Amp_OnOff(false);
       Source_Port_Selection_Sw_U10(EnumDLPorts.HalfDupPrt1);
       PB_Diode_SRC_RFIO1HIPwr_EN(true);                //This will write two diode control
       PB_Diode_REC_RFIO1Pin_EN(true);                  //in one command one at a time
       Set_UpLinks_Sw_U20(EnumULPorts.HalfDupPrt1);
       LOOPBACK_EN(true);                               // Low = loop back mode
       Set_Rec_Attn(0);                                 // zero attenuation for rec atten..
       Set_UpLink_PA_On_Off(false);
   }

   //The input of source on port two
   public void HIPWR_Port_2_LPB()
   {
       // Port-2 counterpart: U10 code HalfDupPrt2 = 3, source bit 7, receive bit 5 and U20 code
       // HalfDupPrt2 = 2; the other steps match HIPWR_Port_1_LPB.
       Limiting_Amp_OnOff(false);
       Source_Port_Selection_Sw_U10(EnumDLPorts.HalfDupPrt2);
       PB_Diode_SRC_RFIO2HIPwr_EN(true);                //This will write two diode control
       PB_Diode_REC_RFIO2Pin_EN(true);                  //in one command one at a time
       Set_UpLinks_Sw_U20(EnumULPorts.HalfDupPrt2);
       LOOPBACK_EN(true);                               // Low = loop back mode
       Set_Rec_Attn(0);                                 // zero attenuation for rec atten..
       Set_UpLink_PA_On_Off(false);
   }

   /***********All Diode Control Block*/

   //D7= HIGH POWER SWITCH Blocked
   public void PB_Diode_SRC_RFIO1HIPwr_EN(bool IsHiPwrEn)
   {
       // Source bit 6; the field stores UpOn (3) or UpOff (2), and the bit follows IsHiPwrEn.
       if (IsHiPwrEn)
       {
           mSrc_RFIO1_HIPWR_EN = Convert.ToInt16(EnumDiode.UpOn);
       }
       else
       {
           mSrc_RFIO1_HIPWR_EN = Convert.ToInt16(EnumDiode.UpOff);
       }
       mRFIO_SrcRegValue = SetRegBitValue(mRFIO_SrcRegValue, Convert.ToInt32(EnumSrcDiodeBitAddr.Src_RFIO1_HIPWR_EN), IsHiPwrEn); // Bit set On or Off
       MyRegister.Write_Data(Convert.ToString(mRFIO_SrcRegValue, 16), MyRegister.RFIOControlModulator_address);

   }
   //D8= PORT ON D8=1 AND MODULE SPDT AS WELL
   public void PB_Diode_SRC_RFIO1Port_EN(bool IsRFIO1PortEn)
   {
       // Source bit 8 (RFIO1 port enable); the field holds LeftOn (5) or LeftOff (4).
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


   //D5= PORT ON
   public void PB_Diode_REC_RFIO1Pin_EN(bool IsRFIO1PinDiodeEn)
   {
       // Receive bit 4 (RFIO1 pin), written to the downconverter address, unlike the source-side
       // diode methods; the field holds DownOn (1) or DownOff (0).
       if (IsRFIO1PinDiodeEn)
       {
           mREC_RFIO1_PIN_EN = Convert.ToInt16(EnumDiode.DownOn);
       }
       else
       {
           mREC_RFIO1_PIN_EN = Convert.ToInt16(EnumDiode.DownOff);
       }
       mRFIO_RecRegValue = SetRegBitValue(mRFIO_RecRegValue, Convert.ToInt32(EnumRecDiodeBitAddr.REC_RFIO1_PIN_EN), IsRFIO1PinDiodeEn);   //D4=1
       MyRegister.Write_Data(Convert.ToString(mRFIO_RecRegValue, 16), MyRegister.RFIOControlDownconverter_address);


   }


   //D6= LOW POWER SWITCH
   public void PB_Diode_Src_RFIO1LOPwr_EN(bool IsLowPwrDiodeEn)
   {
       // Source bit 4 (RFIO1 low power); the field holds RightOn (7) or RightOff (6).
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

   //D8= HIGH POWER SWITCH FOR SOURCE ON PORT RFIO 2
   public void PB_Diode_SRC_RFIO2HIPwr_EN(bool IsHiPwrEn)
   {
       // Source bit 7 (RFIO2 high power), same pattern as the RFIO1 version.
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
   //RFIO2 PORT ON
   public void PB_Diode_SRC_RFIO2Port_EN(bool IsRFIO2PortEn)
   {
       // Source bit 9 (RFIO2 port enable).
       if (IsRFIO2PortEn)
       {
           mSrc_RFIO2_PORT_EN = Convert.ToInt16(EnumDiode.LeftOn);  //D8=1
       }
       else
       {
           mSrc_RFIO2_PORT_EN = Convert.ToInt16(EnumDiode.LeftOff);  //D8=0
       }
       mRFIO_SrcRegValue = SetRegBitValue(mRFIO_SrcRegValue, Convert.ToInt32(EnumSrcDiodeBitAddr.Src_RFIO2_PORT_EN), IsRFIO2PortEn);
       MyRegister.Write_Data(Convert.ToString(mRFIO_SrcRegValue, 16), MyRegister.RFIOControlModulator_address);


   }


   /// <summary>
   /// Receive bit 5 (RFIO2 pin), on the downconverter address.
   /// </summary>
   public void PB_Diode_REC_RFIO2Pin_EN(bool IsRFIO2PinDiodeEn)
   {
       if (IsRFIO2PinDiodeEn)
       {
           mREC_RFIO2_PIN_EN = Convert.ToInt16(EnumDiode.DownOn);    //D5==1
       }
       else
       {
           mREC_RFIO2_PIN_EN = Convert.ToInt16(EnumDiode.DownOff);   //D5=0
       }
       mRFIO_RecRegValue = SetRegBitValue(mRFIO_RecRegValue, Convert.ToInt32(EnumRecDiodeBitAddr.REC_RFIO2_PIN_EN), IsRFIO2PinDiodeEn);
       MyRegister.Write_Data(Convert.ToString(mRFIO_RecRegValue, 16), MyRegister.RFIOControlDownconverter_address);

   }

   /// <summary>
   /// Source bit 5 (RFIO2 low power).
   /// </summary>
   public void PB_Diode_Src_RFIO2LOPwr_EN(bool IsLowPwrDiodeEn)
   {
       if (IsLowPwrDiodeEn)
       {
           mSrc_RFIO2_LOPWR_EN = Convert.ToInt16(EnumDiode.RightOn);    //D6==1
       }
       else
       {
           mSrc_RFIO2_LOPWR_EN = Convert.ToInt16(EnumDiode.RightOff);    //D6==0
       }
       mRFIO_SrcRegValue = SetRegBitValue(mRFIO_SrcRegValue, Convert.ToInt32(EnumSrcDiodeBitAddr.Src_RFIO2_LOPWR_EN), IsLowPwrDiodeEn);
       MyRegister.Write_Data(Convert.ToString(mRFIO_SrcRegValue, 16), MyRegister.RFIOControlModulator_address);

   }

   /***********End of All Diode Control*********************************/

   //Set the Downlink Port 
   public void Source_Port_Selection_Sw_U10(System.Enum EnumDLPorts)
   {
       // Writes any enum's underlying number as the code in source bits 0–1, e.g. FullDupPrt1 = 2
       // sets bit 1 and clears bit 0; outside 0–3 the bits stay, but the register is still
       // written.
       mRFIO_SrcRegValue = SetReg2BitsValue(mRFIO_SrcRegValue, 0, Convert.ToInt16(EnumDLPorts));
       MyRegister.Write_Data(Convert.ToString(mRFIO_SrcRegValue, 16), MyRegister.RFIOControlModulator_address);
   }

   //Set the First Source Attenuation
   public void Set_First_Src_Attn(int Att610Value) // Att610Value max is 32
   {
       // Same padded-binary scheme as Set_Rec_Attn, into source bits 10–14 with the least
       // significant bit at 10. Example: 3 -> "00011" sets bits 10 and 11 (0xC00) and clears
       // 12–14; values of 32 or more and negative values clear all five bits.
       const string PadString = "00000";
       int n = Att610Value;
       string sBinary, mStrCurrentSettingDiode;
       sBinary = Convert.ToString(n, 2);  //convert decimal to binary

       switch (PadString.Length - sBinary.Length)
       {
           case 0:
               mStrCurrentSettingDiode = sBinary;
               break;
           case 1:
               mStrCurrentSettingDiode = sBinary.Insert(0, "0");
               break;
           case 2:
               mStrCurrentSettingDiode = sBinary.Insert(0, "00");
               break;
           case 3:
               mStrCurrentSettingDiode = sBinary.Insert(0, "000");
               break;
           case 4:
               mStrCurrentSettingDiode = sBinary.Insert(0, "0000");
               break;
           default:
               mStrCurrentSettingDiode = "00000";
               break;
       }
       string s610b4 = mStrCurrentSettingDiode.Substring(4, 1);
       string s610b3 = mStrCurrentSettingDiode.Substring(3, 1);
       string s610b2 = mStrCurrentSettingDiode.Substring(2, 1);
       string s610b1 = mStrCurrentSettingDiode.Substring(1, 1);
       string s610b0 = mStrCurrentSettingDiode.Substring(0, 1);

       if (s610b4 == "0")
       {
           mRFIO_SrcRegValue = SetRegBitValue(mRFIO_SrcRegValue, 10, false);
       }
       else
       {
           mRFIO_SrcRegValue = SetRegBitValue(mRFIO_SrcRegValue, 10, true);
       }

       if (s610b3 == "0")
       {
           mRFIO_SrcRegValue = SetRegBitValue(mRFIO_SrcRegValue, 11, false);
       }
       else
       {
           mRFIO_SrcRegValue = SetRegBitValue(mRFIO_SrcRegValue, 11, true);
       }

       if (s610b2 == "0")
       {
           mRFIO_SrcRegValue = SetRegBitValue(mRFIO_SrcRegValue, 12, false);
       }
       else
       {
           mRFIO_SrcRegValue = SetRegBitValue(mRFIO_SrcRegValue, 12, true);
       }

       if (s610b1 == "0")
       {
           mRFIO_SrcRegValue = SetRegBitValue(mRFIO_SrcRegValue, 13, false);
       }
       else
       {
           mRFIO_SrcRegValue = SetRegBitValue(mRFIO_SrcRegValue, 13, true);
       }

       if (s610b0 == "0")
       {
           mRFIO_SrcRegValue = SetRegBitValue(mRFIO_SrcRegValue, 14, false);
       }
       else
       {
           mRFIO_SrcRegValue = SetRegBitValue(mRFIO_SrcRegValue, 14, true);
       }
       MyRegister.Write_Data(Convert.ToString(mRFIO_SrcRegValue, 16), MyRegister.RFIOControlModulator_address);

   }

   //Set the Second Source Attenuation
   public void Set_Second_Src_Attn(int Att640Value) // Att640Value max is 32
   {
       // Same scheme into source bits 15–19, least significant bit at 15: 1 -> "00001" sets only
       // bit 15 (0x8000), and 31 sets bits 15–19 (0xF8000).
       const string PadString = "00000";
       int n = Att640Value;
       string sBinary, mStrCurrentSettingDiode;
       sBinary = Convert.ToString(n, 2);  //convert decimal to binary

       switch (PadString.Length - sBinary.Length)
       {
           case 0:
               mStrCurrentSettingDiode = sBinary;
               break;
           case 1:
               mStrCurrentSettingDiode = sBinary.Insert(0, "0");
               break;
           case 2:
               mStrCurrentSettingDiode = sBinary.Insert(0, "00");
               break;
           case 3:
               mStrCurrentSettingDiode = sBinary.Insert(0, "000");
               break;
           case 4:
               mStrCurrentSettingDiode = sBinary.Insert(0, "0000");
               break;
           default:
               mStrCurrentSettingDiode = "00000";
               break;
       }
       string s640b4 = mStrCurrentSettingDiode.Substring(4, 1);
       string s640b3 = mStrCurrentSettingDiode.Substring(3, 1);
       string s640b2 = mStrCurrentSettingDiode.Substring(2, 1);
       string s640b1 = mStrCurrentSettingDiode.Substring(1, 1);
       string s640b0 = mStrCurrentSettingDiode.Substring(0, 1);

       if (s640b4 == "0")
       {
           mRFIO_SrcRegValue = SetRegBitValue(mRFIO_SrcRegValue, 15, false);
       }
       else
       {
           mRFIO_SrcRegValue = SetRegBitValue(mRFIO_SrcRegValue, 15, true);
       }

       if (s640b3 == "0")
       {
           mRFIO_SrcRegValue = SetRegBitValue(mRFIO_SrcRegValue, 16, false);
       }
       else
       {
           mRFIO_SrcRegValue = SetRegBitValue(mRFIO_SrcRegValue, 16, true);
       }

       if (s640b2 == "0")
       {
           mRFIO_SrcRegValue = SetRegBitValue(mRFIO_SrcRegValue, 17, false);
       }
       else
       {
           mRFIO_SrcRegValue = SetRegBitValue(mRFIO_SrcRegValue, 17, true);
       }

       if (s640b1 == "0")
       {
           mRFIO_SrcRegValue = SetRegBitValue(mRFIO_SrcRegValue, 18, false);
       }
       else
       {
           mRFIO_SrcRegValue = SetRegBitValue(mRFIO_SrcRegValue, 18, true);
       }

       if (s640b0 == "0")
       {
           mRFIO_SrcRegValue = SetRegBitValue(mRFIO_SrcRegValue, 19, false);
       }
       else
       {
           mRFIO_SrcRegValue = SetRegBitValue(mRFIO_SrcRegValue, 19, true);
       }
       MyRegister.Write_Data(Convert.ToString(mRFIO_SrcRegValue, 16), MyRegister.RFIOControlModulator_address);

   }

   

   //Full source on m port 1
   public void Set_Full_Dnlink_1()
   {
       // Three writes: U10 code FullDupPrt1 (2), source bit 2 on, then code 2 again, so the last
       // write sends the same value as the one before it.
       Source_Port_Selection_Sw_U10(EnumDLPorts.FullDupPrt1);
       SourceRFIO1_En(true);  //should be disable if not use RFIO and could not use for the spy toll.
       mRFIO_SrcRegValue = SetReg2BitsValue(mRFIO_SrcRegValue, 0, 2);
       MyRegister.Write_Data(Convert.ToString(mRFIO_SrcRegValue, 16), MyRegister.RFIOControlModulator_address);
   }

   //Full source on port 2
   public void Set_Full_DnLink_2()
   {
       // Port-2 counterpart: U10 code FullDupPrt2 = 0 (bits 0–1 cleared), source bit 3 on, then
       // code 0 written again.
       Source_Port_Selection_Sw_U10(EnumDLPorts.FullDupPrt2);
       SourceRFIO2_En(true);  //should be disable if not use RFIO and could not use for the spy toll.
       mRFIO_SrcRegValue = SetReg2BitsValue(mRFIO_SrcRegValue, 0, Convert.ToInt16(EnumDLPorts.FullDupPrt2));
       MyRegister.Write_Data(Convert.ToString(mRFIO_SrcRegValue, 16), MyRegister.RFIOControlModulator_address);
   }

   //Forbid the RFIO 1 for various purpose
   public void SourceRFIO1_En(bool IsEnable)
   {

       // Source bit 2; the field is 1 or 0.
       mSRC_RFIO1_EN = Convert.ToInt32(IsEnable);
       mRFIO_SrcRegValue = SetRegBitValue(mRFIO_SrcRegValue, 2, IsEnable);  //FOR RFIO 1 default = the attenuation path
       MyRegister.Write_Data(Convert.ToString(mRFIO_SrcRegValue, 16), MyRegister.RFIOControlModulator_address);
   }

   //Forbid the RFIO 2 for vaiours purpose
   public void SourceRFIO2_En(bool IsEnable)
   {

       // Source bit 3; the field is 1 or 0.
       mSRC_RFIO2_EN = Convert.ToInt32(IsEnable);
       mRFIO_SrcRegValue = SetRegBitValue(mRFIO_SrcRegValue, 3, IsEnable);  //FOR RFIO 2 default = the attenuation path
       MyRegister.Write_Data(Convert.ToString(mRFIO_SrcRegValue, 16), MyRegister.RFIOControlModulator_address);
   }

   //Half source and power on for port 1
   public void Set_Half_DnLink_1(bool IsHiPwr)
   {

       // Order: U10 code HalfDupPrt1 = 1, RFIO1 port bit 8 cleared, receive pin bit 4 cleared for
       // FD2HD2, then the power path, then port bit 8 set again. The power-path writes therefore
       // happen with the port bit at 0.
       Source_Port_Selection_Sw_U10(EnumDLPorts.HalfDupPrt1);
       PB_Diode_SRC_RFIO1Port_EN(false);
       if (RFIOType == EnumRFIOTypes.FD2HD2)
           PB_Diode_REC_RFIO1Pin_EN(false);

       // The path being turned off is cleared in its own write before the other is set, so neither
       // of these two writes has both source bits 4 and 6 set. High power clears bit 4 then sets
       // bit 6; low power clears bit 6 then sets bit 4.
       if (IsHiPwr)
       {
           PB_Diode_Src_RFIO1LOPwr_EN(false);
           PB_Diode_SRC_RFIO1HIPwr_EN(true);
       }
       else
       {

           PB_Diode_SRC_RFIO1HIPwr_EN(false);
           PB_Diode_Src_RFIO1LOPwr_EN(true);
       }

       PB_Diode_SRC_RFIO1Port_EN(true);
   }

   //Half source and power on for port 2
   public void Set_Half_DnLink_2(bool IsHiPwr)
   {
       // RFIO2 counterpart: U10 code 3, port bit 9 cleared, receive pin bit 5 cleared for FD2HD2,
       // low-power bit 5 and high-power bit 7 switched with the off one first, and port bit 9 set
       // last.
       Source_Port_Selection_Sw_U10(EnumDLPorts.HalfDupPrt2);
       PB_Diode_SRC_RFIO2Port_EN(false);
       if (RFIOType == EnumRFIOTypes.FD2HD2)
           PB_Diode_REC_RFIO2Pin_EN(false);

       if (IsHiPwr)
       {
           PB_Diode_Src_RFIO2LOPwr_EN(false);
           PB_Diode_SRC_RFIO2HIPwr_EN(true);
       }
       else
       {
           PB_Diode_SRC_RFIO2HIPwr_EN(false);
           PB_Diode_Src_RFIO2LOPwr_EN(true);
       }


       PB_Diode_SRC_RFIO2Port_EN(true);

   }
  }
}
