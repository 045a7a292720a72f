/*
 * Wraps the register at HMC704RegAddress (7). Callers set the public mDatum, and nothing reaches
 * the hardware until Apply copies mDatum into the FTDIIO cache and writes it.
 */
using Agilent.NPIM943X.Debug;

namespace Agilent.NPIM943X.RFIO
{
   public class RFIOLOReg
   {
      private FTDIIO LOIO;
      public long mDatum = 0x0;
      //Constructor
      internal RFIOLOReg(Register_Debug mFTDIIO)
      {
          RFIO_RegDefs RFIO_RegDefs = new RFIO_RegDefs();
          LOIO = new FTDIIO(mFTDIIO);
          LOIO.RegAddress = RFIO_RegDefs.HMC704RegAddress;
          LOIO.Value = this.mDatum;
      }

      public void Apply()
      {
        
         LOIO.Value = this.mDatum;
         LOIO.Apply();
      }
   }
}
