/*
 * Sets up the RFIO uplink attenuator test as an RFIOPretestBase subclass whose own work is in
 * UserSetup. That method loads RFIOUplinkAttenTest.csv from the working directory's csv folder
 * into mDrivingData and keeps its row keys in mSubTests. It then registers the Preamp, Attenuation
 * and Frequency(MHz) fields and prints them. The class declares no UserRun, so execution follows
 * the base class; assembly and cleanup only defer to it.
 */
using System.ComponentModel;

using System.Windows.Forms;


using Agilent.TMFramework.TestOperations.Automation;
using Agilent.TMFramework.InstrumentIO;
using Agilent.TMFramework.ErrorLogging;
using Agilent.TMFramework.TestOperations.Framework;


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
    [CalTestAlgorithmAttribute(305,
        "RFIO Uplink Attenuator Test",
        Agilent.CalTest.ModuleCommon.OperationTypeEnum.Characterization,
        OperationRecoverTypeEnum.None)]
    [DesignerCategory("Code")]
    internal class RFIOUplinkAttenTest : RFIOPretestBase
    {

        /// <summary>
        /// Constructor
        /// </summary>
        public RFIOUplinkAttenTest(IContainer container) : base(container)
        {
        }

        /// <summary>
        /// Parameterless constructor beside the container one; both only call the base constructor.
        /// </summary>
        public RFIOUplinkAttenTest()
            : base()
        {
        }

        /// <summary>
        /// Assemble this algorithm for execution
        /// </summary>
        protected override void UserAssemble()
        {
            // Adds nothing to the base assembly, so this class binds no instruments of its own.
            base.UserAssemble();
        }

        /// <summary>
        /// Setup this algorithm for execution
        /// </summary>
        protected override void UserSetup()
        {
            // base.UserSetup runs first, so mDrivingData and mSubTests are assigned after anything
            // the base setup does.
            base.UserSetup();
            mDrivingData = new Agilent.SAFaultDetectives.TestLib.CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\RFIOUplinkAttenTest.csv");
            mSubTests = mDrivingData.GetKeyDataList();
            // The names are added after the table is loaded and before PrintDrivingDataFields, so
            // the print includes all three.
            DrivingDataFields.Add("Preamp");
            DrivingDataFields.Add("Attenuation");
            DrivingDataFields.Add("Frequency(MHz)");
            PrintDrivingDataFields();
        }


        /// <summary>
        /// Cleanup this algorithm after execution
        /// </summary>
        protected override void UserCleanup()
        {
            // Only the base cleanup runs; this class holds no resources of its own.
            base.UserCleanup();
        }



    }


}
