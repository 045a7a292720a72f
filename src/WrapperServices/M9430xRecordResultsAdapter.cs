/*
 * Turns published test-point results into pass or fail condition status updates. ResultsStarted
 * resets the per-point state when a TestPoint field opens. Limit fields published while a point is
 * open set its upper and lower limits. Publishing the test point itself builds a condition string
 * and a datum from its children, checks the datum against the limits and reports the outcome to
 * the status service.
 */
namespace Agilent.CalTest.Modules.M9430xPretest.WrapperServices
{
    using System;
    using Agilent.TMDeveloper.ComponentModel;
    using Agilent.TMDeveloper.ComponentModel.Services;
    using Agilent.TMDeveloper.ComponentModel.Services.Runtime;

    using Agilent.CalTest.ModuleCommon;
    using Agilent.CalTest.Common.Services;
    using Agilent.Apa.MfgTools.MfgUtils;


    public class M9430xRecordResultsAdapter : TmrResultsAdapter
    {
        #region Member Variables
        /// <summary>
        /// The limits default to negative and positive infinity until a Limit field for the open
        /// point supplies values.
        /// </summary>
        private bool mTestPointStarted = false;
        private double mDatum = 0;
        private double mUpperLimit = Double.PositiveInfinity;
        private double mLowerLimit = Double.NegativeInfinity;
        private string mDatumUnits = "";
        private string mConditionString = "";
        #endregion
        #region Constructors
        public M9430xRecordResultsAdapter(IStatusService status)
            : base(status)
        {
        }
        #endregion Constructors

        public override void ResultsStarted(ResultsManager resultsManager, string resultsFieldPath)
        {
            base.ResultsStarted(resultsManager, resultsFieldPath);

            if (resultsManager.CurrentField.IsKind("TestPoint"))
            {
                this.mTestPointStarted = true;
                this.mDatum = 0;
                this.mUpperLimit = Double.PositiveInfinity;
                this.mLowerLimit = Double.NegativeInfinity;
                this.mDatumUnits = "";
                this.mConditionString = "";
            }
        }

        public override void ResultsPublished(ResultsManager resultsManager, string resultsFieldPath, ResultField resultsField)
        {
            // Rewinds the child collection before it is walked.
            resultsField.ChildFields.Reset();
            if (resultsField.IsTestPoint)
            {
                foreach (ResultField childField in resultsField.ChildFields)
                {
                    // Parametric children are joined with ';' in order, e.g. values 1 and "A" give
                    // "1;A". Each non-parametric child overwrites the datum and units, so the last
                    // one wins.
                    if (childField.Parametric == Parametric.Yes)
                        this.mConditionString += String.Format("{0};", childField.Value);
                    else
                    {
                        this.mDatum = Convert.ToDouble(childField.Value);
                        this.mDatumUnits = childField.Units;
                    }
                }
                this.mConditionString = this.mConditionString.TrimEnd(new char[] { ';' });
                // The status is Pass when MiscUtils.CheckLimits accepts the datum against the
                // lower and upper limits, otherwise Fail. The point is then closed, so Limit
                // fields are ignored until the next TestPoint starts.
                this.mStatus.UpdateConditionStatus(this.Module, this.mConditionString, this.mDatum, this.mUpperLimit, this.mLowerLimit,
                    (Agilent.Apa.MfgTools.MfgUtils.MiscUtils.CheckLimits(this.mDatum, this.mLowerLimit, this.mUpperLimit)) ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);
                this.mTestPointStarted = false;
            }
            else if (resultsField.IsKind("Limit"))
            {
                if (this.mTestPointStarted)
                {
                    foreach (ResultField child in resultsField.ChildFields)
                    {
                        // A child whose name contains an upper-case U sets the upper limit; every
                        // other child sets the lower limit.
                        if (child.Name.Contains("U"))
                            this.mUpperLimit = Convert.ToDouble(child.Value);
                        else
                            this.mLowerLimit = Convert.ToDouble(child.Value);
                    }
                }
            }
        }
    }
}
