// Stand-in for the FTDI (USB) link to the boards: open while a register driver uses it. The board
// (a bench device) keeps "Link" as open or closed, so a reading can depend on which board is in use.
using StandIn;

namespace Agilent.NPITestbase.FTDIoperation
{
    /// <summary>An open FTDI link to a board.</summary>
    public class FTDI
    {
        internal FTDI(string board)
        {
            Board = board;
            IsOpen = true;
            BenchDevice.Named(board).Keep("Link", "open");
        }

        public string Board { get; private set; }
        public bool IsOpen { get; private set; }

        public void FDTI_close()
        {
            IsOpen = false;
            BenchDevice.Named(Board).Keep("Link", "closed");
        }
    }
}
