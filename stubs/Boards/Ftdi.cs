// Stand-in for the FTDI (USB) link to the boards: open while a register driver uses it.
namespace Agilent.NPITestbase.FTDIoperation
{
    /// <summary>An open FTDI link to a board.</summary>
    public class FTDI
    {
        internal FTDI(string board) { Board = board; IsOpen = true; }
        public string Board { get; private set; }
        public bool IsOpen { get; private set; }
        public void FDTI_close() { IsOpen = false; }
    }
}
