// Stand-in for the executive's measurement result codes, which operations return cast to their
// outcome.
using Agilent.TMFramework.ComponentModel;

namespace Agilent.TMFramework.AgtExec.TmDevInterface
{
    public enum MeasurementResultCodes
    {
        /// <summary>A measurement that gives no verdict of its own: it stands as passed.</summary>
        NA_Measurement = PrimaryOutcome.Pass,
    }
}
