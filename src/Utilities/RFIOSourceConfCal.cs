/*
 * Repeats the RFIO ECal run from the loopback class using the "Source" row of the calset CSV, so
 * the ports, sweep settings and the saved file D:\B2RFIO_Source.sta all come from that row.
 */
namespace Agilent.CalTest.Modules.M9430xPretest.Utilities
{
    using System.ComponentModel;
    using System.Windows.Forms;
    using Agilent.TMDeveloper.ComponentModel;
    using Agilent.TMFramework.ComponentModel;
    using Agilent.CalTest.ModuleCommon;
    using Agilent.CalTest.Common.BaseTypes;
    using Agilent.CalTest.Common.Algorithms;
    using Agilent.Etms.Drivers;
    using Agilent.Etms.Drivers.Interfaces;
    using Agilent.Etms.MeasurementDrivers.Interfaces;
    using Agilent.Apa.MfgTools.MfgUtils;
    using Agilent.SAFaultDetectives.TestLib;


    [DesignerCategory("Code")]
    [CalTestAlgorithmAttribute(703, "Cal NA for RFIO pretest source configuration", OperationTypeEnum.Performance, OperationRecoverTypeEnum.CalculateLimits)]
    class RFIOSourceConfCal : RFIOLoopbackConfCal
    {
        protected override void UserSetup()
        {
            // Base setup must run first, because it loads the CSV and sets CalsetName to
            // "Loopback", which is replaced here.
            base.UserSetup();
            CalsetName = "Source";
        }

    }

}
