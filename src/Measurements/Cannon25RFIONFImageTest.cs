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
    [CalTestAlgorithmAttribute(843, "Cannon25RFIONFImageTest", OperationTypeEnum.Unknown)]
    internal class Cannon25RFIONFImageTest : RFIOPretestBaseCannon25
    {

        /// <summary>
        /// Same path list as in the noise-figure step. Both enums must be kept in the same order if
        /// they are meant to match.
        /// </summary>
        public enum RcvNFPath
        {
            // RFIO Receiver path, for calculated NF,  tweak from CCBH31 LTE Noise FIGURE
            NF1425_1560,
            NF1620_1820,
            NF1820_2030,
            NF2100_2200,
            NF2300_2500,
            NF2500_2700,
            NF3400_3620,
            NF4900_5150,
            NF5150_5400,
            NF5400_5650,
            Thru,
        }
        
        public Cannon25RFIONFImageTest(System.ComponentModel.IContainer container)
            : base(container)
        {}
        public Cannon25RFIONFImageTest()
        {}

        protected override void UserAssemble()
        {
            //Get resources being AUTOMATICALLY loaded by CalTest into the Arbitrator
            base.UserAssemble();
        }

        protected override void UserSetup()
        {            
            base.UserSetup();

            // Each row key in this file is one subtest.
            mDrivingData = new CSVDrivingData(ConfigurationService.WorkingDirectory + @"\csv\Cannon25\RFIONFImageTestCannon25.csv");
            mSubTests = mDrivingData.GetKeyDataList();

            //User defined section 1.
            DrivingDataFields.Add("Port");
            DrivingDataFields.Add("S-Parameter");
            DrivingDataFields.Add("Frequency(MHz)");
            DrivingDataFields.Add("NFChannel");
            //User defined section 2.
            PrintDrivingDataFields();

            //If necessary, open and configure instrument drivers in UserSetup().

        }

        /// <summary>
        /// Deinitialize anything initialized in UserSetup
        /// </summary>
        protected override void UserCleanup()
        {
            base.UserCleanup();
        }  

    }
}
