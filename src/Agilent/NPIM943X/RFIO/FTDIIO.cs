/*
 * Bit-field definitions and a buffered register accessor for the RFIO board. BitFieldDefBase
 * records a latch index and an inclusive bit range. RFIOLatchCommon copies that range and adds a
 * latch name and a value that callers can change. FTDIIO holds one register address and a cached
 * value. Apply writes the cached value to that address through Register_Debug, and Read returns
 * what the address currently holds.
 */
using Agilent.NPIM943X.Debug;
using System;

namespace Agilent.NPIM943X.RFIO
{
   class BitFieldDefBase
   {
      internal int Latch; // type is enum
      internal int StartBit;
      internal int StopBit;

      internal BitFieldDefBase(int iLatch, int iStartBit, int iStopBit)
      {
         Latch = iLatch;
         StartBit = iStartBit;
         StopBit = iStopBit;
      }
      /// <summary>
      /// Single-bit field: StopBit is set equal to StartBit, so the range covers exactly one bit.
      /// </summary>
      internal BitFieldDefBase(int iLatch, int iStartBit)
      {
         Latch = iLatch;
         StartBit = iStartBit;
         StopBit = iStartBit;
      }
   }
   class RevNFChannelDef
   {
      internal int NFchannel;
      internal double startfreq;
      internal double stopfreq;

      internal RevNFChannelDef(int iChannel, Double dstartfreq, Double dstopfreq)
      {
         NFchannel = iChannel;
         startfreq = dstartfreq;
         stopfreq = dstopfreq;
      }
   }

   class FTDIIO
   {
      internal Register_Debug sFTDIIO;
      private int iRegAddress = 0;
      public int RegAddress { get { return iRegAddress; } set { iRegAddress = value; } }
      private long ivalue;
      internal FTDIIO(Register_Debug mFTDIIO)
      {
         sFTDIIO = mFTDIIO;
      }
      public long Value { get { return ivalue; } set { ivalue = value; } }
      public void Apply()
      {
          
         // The value is sent as lowercase hex text with no prefix; for example 0x1F00 is written
         // as "1f00".
         sFTDIIO.Write_Data(Convert.ToString(ivalue, 16), RegAddress);
      }

      public long Read()
      {
          string val = sFTDIIO.Read_Data(RegAddress);
          // The reply is parsed as hex into a UInt32, so text longer than eight hex digits or
          // containing non-hex characters throws. The cached Value is left unchanged.
          return Convert.ToUInt32(val, 16);
      }
   }

   class RFIOLatchCommon
   {
      public int value;     //this guy is "read/writable"
      internal string name;
      internal int Latch; // type is enum
      internal int StartBit;
      internal int StopBit;

      internal RFIOLatchCommon(BitFieldDefBase obj, int ivalue, string sname)
      {
         this.Latch = obj.Latch;
         this.StartBit = obj.StartBit;
         this.StopBit = obj.StopBit;
         this.value = ivalue;
         this.name = sname;
      }
   }
}
