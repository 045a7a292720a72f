using System.ComponentModel;
using Agilent.TMDeveloper.ComponentModel;
using Agilent.TMFramework.ComponentModel;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.TMFramework.ModuleFramework;
using Agilent.CalTest.ModuleCommon;
using Agilent.SAFaultDetectives.TestLib;
using Agilent.Apa.MfgTools.MfgUtils; // To access configuration tags

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements
{
    [DesignerCategory("Code")]
    [CalTestAlgorithmAttribute(832, "Cannon25RFIODownlinkPortTest", OperationTypeEnum.Unknown)]
    internal class Cannon25DownlinkPortTest : RFIOPretestBaseCannon25
    {
        /// <summary>
        /// constructor
        /// </summary>
        public Cannon25DownlinkPortTest(System.ComponentModel.IContainer container)
            : base(container) { }
        public Cannon25DownlinkPortTest()
        { }

        protected override void UserAssemble()
        {
            //Get resources being AUTOMATICALLY loaded by CalTest into the Arbitrator
            base.UserAssemble();
        }

        protected override void UserSetup() 
        {           
            base.UserSetup();

            //Build port list to send to drivingdata object
            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\Cannon25\RFIODnlinkPortTestCannon25.csv");
            // One subtest per row key in the CSV file.
            mSubTests = mDrivingData.GetKeyDataList();

            //User defined section 1.
            DrivingDataFields.Add("Port");
            DrivingDataFields.Add("High power path");
            DrivingDataFields.Add("Use LO Channel");
            DrivingDataFields.Add("Tx Path");
            DrivingDataFields.Add("S-Parameter");
            DrivingDataFields.Add("Frequency(MHz)");
            //User defined section 2.
            PrintDrivingDataFields();
        }
        ///// <summary>
        ///// Deinitialize anything initialized in UserSetup
        ///// </summary>
        protected override void UserCleanup()
        {
            base.UserCleanup();
        }
    }
}
