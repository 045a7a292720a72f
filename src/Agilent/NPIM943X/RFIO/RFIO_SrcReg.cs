/*
 * Mirrors the modulator control register (address 3) as named latches built from RfioSrcControlBF
 * and BFdefs_RfRfioSrcControl, matched by position. SetLatch stages a value by name or enum
 * member. Apply packs every staged latch into the cached 32-bit value and writes it once. The
 * cached value starts at 0 and latch values persist between Apply calls.
 */
namespace Agilent.NPIM943X.RFIO
{
    using Agilent.NPIM943X.Debug;
    using System;
    using System.Collections;

    public class RFIO_SrcReg
    {
        private FTDIIO SrcIO;
        public System.Collections.ArrayList SrcRegLatches;


        internal RFIO_SrcReg(Register_Debug mFTDIIO)
        {
            // Any exception while building the latch list is caught and ignored, so SrcRegLatches
            // can be null or only partly filled afterward.
            try
            {
                RFIO_RegDefs registerDefs = new RFIO_RegDefs();
                this.SrcIO = new FTDIIO(mFTDIIO);
                this.SrcIO.RegAddress = registerDefs.RFIOControlModulator_address;
                Array values = Enum.GetValues(registerDefs.RegDefs_RfioSrc.BFenum);
                this.SrcRegLatches = new ArrayList();
                int num = 0;
                foreach (Enum enum2 in values)
                {
                    string name = Enum.GetName(registerDefs.RegDefs_RfioSrc.BFenum, enum2);
                    RFIOLatchCommon common = new RFIOLatchCommon(registerDefs.BFdefs_RfRfioSrcControl[num], 0, name);
                    this.SrcRegLatches.Add(common);
                    num++;
                }
            }
            catch
            {
            }
        }
                         
        public void Apply()
        {
            foreach (RFIOLatchCommon common in this.SrcRegLatches)
            {
                this.SetRegBitValue(common.value, common.StartBit, common.StopBit);
            }
            this.SrcIO.Apply();
        }

        /// <summary>
        /// Example for PllPwrEn (bit 13) with value 1: bit 13 is cleared (mask 0xFFFFDFFF) and
        /// 0x2000 is added. The value is not masked to the field width.
        /// </summary>
        private void SetRegBitValue(int value, int startbit, int stopbit)
        {
            long num = this.SrcIO.Value;
            long num2 = 0xFFFFFFFFL;
            for (int i = startbit; i <= stopbit; i++)
            {
                num2 -= ((long)1) << i;
            }
            num = num2 & num;
            num = (long)(num + ((long)value << startbit));
            this.SrcIO.Value = num;
        }

        /// <summary>
        /// Case-sensitive ordinal match. Every latch with that name is updated, and an unknown name
        /// changes nothing.
        /// </summary>
        public void SetLatch(string Latchname, int value)
        {
            int index = 0;
            foreach (RFIOLatchCommon common in this.SrcRegLatches)
            {
                string name = ((RFIOLatchCommon)this.SrcRegLatches[index]).name;
                if (string.Equals(name, Latchname))
                {
                    ((RFIOLatchCommon)this.SrcRegLatches[index]).value = value;
                }
                index++;
            }
        }

        /// <summary>
        /// Only the member name is used, so a member of any enum type whose name matches a latch
        /// will set it.
        /// </summary>
        public void SetLatch(Enum LatchID, int value)
        {
            string str = LatchID.ToString();
            this.SetLatch(str, value);
        }
    }
}
