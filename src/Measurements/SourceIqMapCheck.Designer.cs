namespace Agilent.CalTest.Modules.M9430xPretest.Measurements {
    using System.ComponentModel;
    using Agilent.CalTest.ModuleCommon;
    using Agilent.TMFramework.ComponentModel;
    using Agilent.TMFramework.Core;
    using Agilent.TMFramework.TestExecutive;
    using Agilent.TMFramework.TMAutomation;
    using Agilent.TMFramework.UserInterface;
    using Agilent.TMDeveloper.ComponentModel;
    using Agilent.TMDeveloper.ComponentModel.Common;
    using Agilent.TMDeveloper.ComponentModel.Services;
    using Agilent.TMDeveloper.ComponentModel.SubmoduleParts;
    using Agilent.TMDeveloper.OperationModel;
    using System.Runtime.CompilerServices;

    [global::Agilent.CalTest.ModuleCommon.CalTestAlgorithmAttribute(104, "Source IqMap Check", OperationTypeEnum.Adjustment, OperationRecoverTypeEnum.DetectAndReturnToBeginning)]
    [DesignerCategory("Code")]
    internal partial class SourceIqMapCheck : Agilent.CalTest.Modules.M9430xPretest.Measurements.M9430xPretestBase {
    }
}
