/*
 * Runs the full RFIO loopback calibration procedure as operation 707, taking its settings from the
 * "Source" CSV row and saving the result as D:\C2RFIO_Source.sta.
 */
using Agilent.CalTest.ModuleCommon;
using Agilent.CalTest.Common;
using Agilent.CalTest.Common.BaseTypes;
using Agilent.TMFramework.ComponentModel;
using Agilent.TMDeveloper.ComponentModel;
using System.ComponentModel;

namespace Agilent.CalTest.Modules.M9430xPretest.Utilities
{
   [CalTestAlgorithm(707, "Cannon2 Cal NA for RFIO pretest source configuration", OperationTypeEnum.Cal, OperationRecoverTypeEnum.Continue)]
   [System.ComponentModel.DesignerCategory("Code")]
	class Cannon20CalNARFIOSourceConf : Cannon20CalNARFIOLoopback
   {
      protected override void UserSetup()
      {
         base.UserSetup();
         // Overrides the "Loopback" name set by base.UserSetup, so the order of these two lines
         // matters.
         CalsetName = "Source";
         return ;
      }
   }
}
