/*
 * Holds RFIO port names and board identifier strings as constants in two abstract classes. Neither
 * class can be instantiated, so their members are reached only through the class names.
 */
using System.Windows.Forms;




using System.Xml.Serialization;






using Agilent.CalTest.ModuleCommon;


using Agilent.NPIM943X.Modulator_and_Source;


using System.Reflection; // For outputting execution info


using Agilent.ATAC.Shared;     // Shared algorithm library
using Agilent.ATAC.Shared.Measurement.Spectrum;
using Agilent.ATAC.Shared.Measurement.Spectrum.Fusion.CSAC;

using Newtonsoft.Json.Linq;


using Agilent.SAFaultDetectives.TestLib;

using Agilent.PGRC;

using Agilent.Etms.Drivers.Interfaces;
using Agilent.Etms.Drivers.Standalone;
using Agilent.Etms.DutDrivers.MBO.Standalone;
using Agilent.Etms.DutDrivers.MBO.Interfaces;
using Agilent.Apa.Padb;
using PADBTEST;

using Agilent.NPITestbase.CSVreadwrite;

using Agilent.Apa.MfgTools.MfgUtils;

using Agilent.PGRC.Common;


namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    /// <summary>
    /// Six port names: four numbered RFIO ports plus SRC and RCVR, each constant's value equal to
    /// its own name.
    /// </summary>
    public abstract class RFIOPortNames
    {
        public const string RFIO1 = "RFIO1";
        public const string RFIO2 = "RFIO2";
        public const string RFIO3 = "RFIO3";
        public const string RFIO4 = "RFIO4";
        public const string SRC = "SRC";
        public const string RCVR = "RCVR";
    }

    /// <summary>
    /// Three board identifiers kept as plain strings; as const values they are copied into each
    /// compiled caller, so changing one requires rebuilding every assembly that uses it.
    /// </summary>
    public abstract class RFIOBoardType
    {
        public const string FD2HD2 = "M9430-63009";
        public const string FD4 = "M9430-63058";
        public const string C2FD1 = "M9420-63002";
    }


}
