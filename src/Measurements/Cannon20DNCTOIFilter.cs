/*
 * Registers operation 828 as a DCTOIFilter that keeps the base class's measurement and only swaps
 * in the Cannon20 driving data, read from the csv\Cannon20 folder under the configured working
 * directory.
 */
using System.ComponentModel;

using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.NPIM943X.Flash;
using Agilent.NPIM943X.Flash.FlashFile;
using Agilent.NPITestbase.FTDIoperation;
using Agilent.TMDeveloper.ComponentModel;
using Agilent.TMDeveloper.ComponentModel.Common;
using Agilent.NPITestbase.CSVreadwrite;
using Agilent.NPIM943X.DCLOnullingNewCalibration;
using Agilent.CalTest.Common;
using Agilent.CalTest.ModuleCommon;
using Agilent.CalTest.Modules.M9430xPretest.Measurements;
using Agilent.SAFaultDetectives.TestLib;

namespace Agilent.CalTest.Modules.M9430xPretest.Measurements {
	[CalTestAlgorithmAttribute(828, "Cannon20DNCTOIFilter", OperationTypeEnum.M9430xPretest, OperationRecoverTypeEnum.Repeat)]
	[DesignerCategory("Code")]
	class Cannon20DNCTOIFilter : DCTOIFilter {



		public Cannon20DNCTOIFilter ( System.ComponentModel.IContainer container ) : base(container) {
		}

		public Cannon20DNCTOIFilter ( ) : base()
		{
		}

		protected override void UserSetup()
		{
			base.UserSetup();
			// Assigned after base.UserSetup, so the Cannon20 table is what mDrivingData and
			// mSubTests hold, whatever the base setup left in them.
			mDrivingData = new CSVDrivingData(this.ConfigurationService.WorkingDirectory + @"\csv\Cannon20\DCTOIFilterCannon20.csv");
			mSubTests = mDrivingData.GetKeyDataList();
		}
	}
}
