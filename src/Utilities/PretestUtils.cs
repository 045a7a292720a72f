/*
 * Stores a DUT driver in a private static field, set through the write-only Dut property.
 */
using Agilent.Etms.MeasurementDrivers.Interfaces;

namespace Agilent.CalTest.Modules.M9430xPretest.Utilities
{
    static class PretestUtils
    {
        static IM9430xDutDriver sDut;

        public static IM9430xDutDriver Dut
        {
            set { sDut = value; }
        }


    }
}
