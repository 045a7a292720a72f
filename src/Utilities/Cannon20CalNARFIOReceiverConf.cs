/*
 * Runs the full RFIO loopback calibration procedure as operation 706, taking its settings from the
 * "Receiver" CSV row and saving the result as D:\C2RFIO_Receiver.sta.
 */
using Agilent.CalTest.ModuleCommon;
using Agilent.CalTest.Common;
using Agilent.CalTest.Common.BaseTypes;
using Agilent.TMFramework.ComponentModel;
using Agilent.TMDeveloper.ComponentModel;
using System.ComponentModel;

namespace Agilent.CalTest.Modules.M9430xPretest.Utilities
{
   [CalTestAlgorithm(706, "Cannon2 Cal NA for RFIO pretest receiver configuration", OperationTypeEnum.Cal, OperationRecoverTypeEnum.Continue)]
   [System.ComponentModel.DesignerCategory("Code")]
	class Cannon20CalNARFIOReceiverConf : Cannon20CalNARFIOLoopback
   {
      protected override void UserSetup()
      {
         base.UserSetup();
         // This must come after base.UserSetup, which sets CalsetName to "Loopback".
         CalsetName = "Receiver";
      }


   }
}
