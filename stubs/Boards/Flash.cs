// Stand-in for the boards' serial flash drivers (header pages of the downconverter, modulator,
// debug and RFIO boards) and the header coding. The flash (a bench device) keeps what is
// programmed; unprogrammed pages hold what bench.txt gives as "<FLASH>.0x<address> = text" (the
// board as delivered), else 0xFF. The device ID bytes come from "<FLASH>.DeviceID = 1F 89 ...".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using StandIn;

namespace Agilent.NPIM943X.Flash
{
    public class Board
    {
        public enum FlashType { PBF, S25FL127S, SPANSION, SST, W25Q128FV, GD25, M25P16 }
        public enum Flash_Select { Flash0, Flash1, DualFlash }

        readonly string mName;
        object mLink;

        protected Board(string benchName) { mName = benchName; }

        public FlashType Type { get; private set; }
        public Flash_Select Flash_Selected { get; set; }

        public void SetFlashType(FlashType type) { Type = type; }

        /// <summary>Opens the flash over the board's register link.</summary>
        public void Ininitial(object link)
        {
            if (link == null) throw new InvalidOperationException(mName + ": the board link is not open");
            mLink = link;
        }

        void CheckOpen()
        {
            if (mLink == null) throw new InvalidOperationException(mName + ": flash used before Ininitial");
        }

        Dictionary<long, byte> Memory { get { return BenchDevice.Named(mName).Memory; } }

        public void Flash_DeviceID(long count, ref byte[] information)
        {
            CheckOpen();
            byte[] id = Bench.Get(mName + ".DeviceID").Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(h => byte.Parse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture)).ToArray();
            for (int i = 0; i < count && i < information.Length; i++) information[i] = i < id.Length ? id[i] : (byte)0;
        }

        public void Flash_ContinueArraryRead(int address, long count, ref byte[] destination)
        {
            CheckOpen();
            for (long i = 0; i < count && i < destination.Length; i++) destination[i] = ReadByte(address + i);
        }

        /// <summary>Programs length bytes of data at sector + offset.</summary>
        public void Flash_PageProgramThroughBuffer(int sectorAddress, int offset, byte[] data, long length)
        {
            CheckOpen();
            var m = Memory;
            lock (m)
                for (long i = 0; i < length && i < data.Length; i++) m[sectorAddress + offset + i] = data[i];
        }

        byte ReadByte(long address)
        {
            var m = Memory;
            lock (m)
            {
                byte b;
                if (m.TryGetValue(address, out b)) return b;
            }
            foreach (long page in new[] { address & ~0xFFFL, address & ~0xFFL })
            {
                string text;
                if (Bench.TryGet(string.Format("{0}.0x{1:X}", mName, page), null, out text))
                {
                    byte[] plain = Encoding.ASCII.GetBytes(text);
                    byte[] coded = new byte[plain.Length];
                    HeaderCoding.HeaderEncode(plain, ref coded);
                    long i = address - page;
                    return i < coded.Length ? coded[i] : (byte)0;
                }
            }
            return 0xFF;
        }
    }

    public class DownconveterBoardFlash : Board
    {
        public DownconveterBoardFlash(int command, int addressBits) : base("DNCFLASH") { }
    }

    public class ModualtorBoardFlash : Board
    {
        public ModualtorBoardFlash(int command, int addressBits) : base("MSOFLASH") { }
    }

    public class RFIOBoardFlash : Board
    {
        public RFIOBoardFlash() : base("RFIOFLASH") { }
        public RFIOBoardFlash(int command, int addressBits) : base("RFIOFLASH") { }
    }

    /// <summary>The coding of the header text as it is stored in flash (stored as written).</summary>
    public static class HeaderCoding
    {
        public static void HeaderEncode(byte[] plain, ref byte[] coded)
        {
            Array.Clear(coded, 0, coded.Length);
            Array.Copy(plain, coded, Math.Min(plain.Length, coded.Length));
        }

        public static void HeaderDecode(byte[] coded, ref byte[] plain)
        {
            Array.Clear(plain, 0, plain.Length);
            for (int i = 0; i < coded.Length && i < plain.Length; i++) plain[i] = coded[i] == 0xFF ? (byte)0 : coded[i];
        }
    }
}

namespace Agilent.NPIM943X.Debug
{
    public class DebugBoardFlash : Agilent.NPIM943X.Flash.Board
    {
        public DebugBoardFlash() : base("DEBUGFLASH") { }
    }
}
