/*
 * Mirrors the downconverter control register (address 2) as a list of named latches. The
 * constructor pairs each RfioRcvControlBF member with the bit range at the same index in
 * BFdefs_RfRfioRcvControl. Callers set latch values by name or by enum member, then call Apply,
 * which packs every latch into the cached register value and writes it in one transfer. Latch
 * values persist between Apply calls, and the cached register starts at 0.
 */
using System;
using Agilent.NPIM943X.Debug;
using System.Collections;

namespace Agilent.NPIM943X.RFIO
{
    // All classes here and below are used for the register control of the RFIO Board.
    public class RFIO_RcvReg
    {
      private FTDIIO RcvIO;
      public ArrayList RcvRegLatches;

      internal RFIO_RcvReg(Register_Debug mFTDIIO)
      {
         // Any exception during construction is caught and ignored. RcvRegLatches may then be null
         // or only partly filled, and later SetLatch or Apply calls would run against that state.
         try
         {
            RFIO_RegDefs rfRcvRegdefs = new RFIO_RegDefs();
            RcvIO = new FTDIIO(mFTDIIO);
            RcvIO.RegAddress = rfRcvRegdefs.RFIOControlDownconverter_address;

            Array enumValues = Enum.GetValues(rfRcvRegdefs.RegDefs_RfioRcv.BFenum);
            this.RcvRegLatches = new ArrayList();
            int i = 0;
            // Enum members and bit definitions are matched by position, so the enum order and the
            // array order must stay aligned.
            foreach (Enum value in enumValues)
            {
               String name = Enum.GetName(rfRcvRegdefs.RegDefs_RfioRcv.BFenum, value);
               RFIOLatchCommon B = new RFIOLatchCommon(
                  rfRcvRegdefs.BFdefs_RfRfioRcvControl[i],
                  0,
                  name);
               this.RcvRegLatches.Add(B);
               i++;
            }
         }
         catch
         {
         }
      }

      /// <summary>
      /// Names are compared ordinally and case-sensitively. Every latch with a matching name is
      /// updated, and an unknown name changes nothing. The value is not checked against the field
      /// width.
      /// </summary>
      public void SetLatch(String Latchname, int value)
      {
         int i = 0;
         foreach (RFIOLatchCommon b in RcvRegLatches)
         {
            String lname = ((RFIOLatchCommon)(RcvRegLatches[i])).name;
            if (String.Equals(lname, Latchname))
            {
               ((RFIOLatchCommon)(RcvRegLatches[i])).value = value;
            }
            i++;
         }
      }

      public void SetLatch(Enum LatchID, int value)
      {
         // why did we need this string conversion?  Because we can't index by
         // enumeration.  so we index by string.  Not a big deal.
         String latchname = LatchID.ToString();
         this.SetLatch(latchname, value);
      }

      public void Apply()
      {
         foreach (RFIOLatchCommon b in RcvRegLatches)
         {
            SetRegBitValue(b.value, b.StartBit, b.StopBit);
         }
         RcvIO.Apply();
      }

      /// <summary>
      /// Clears bits startbit..stopbit in the cached value, then adds value shifted to startbit.
      /// For the field at bits 18–22 with value 5, those five bits are cleared and 0x140000 is
      /// added. value must fit in stopbit-startbit+1 bits, because it is added without masking. The
      /// 0xffffffff mask also clears any bits above bit 31.
      /// </summary>
      private void SetRegBitValue( int value, int startbit, int stopbit )
      {
         long oldvalue = RcvIO.Value;
         long bitmask = 0xffffffff;
         for (int i = startbit; i <= stopbit; i++)
         {
            bitmask = bitmask - (0x1L << i);
         }
         oldvalue = bitmask & oldvalue;
         oldvalue = (long)(oldvalue + ((long)value << startbit));
            RcvIO.Value = oldvalue;            
      }
   }
   
 }
