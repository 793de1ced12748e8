using Jalsano.Framework;

namespace Jalsano.TDS.BusinessObjects
{
    /// <summary>
    /// One changed record of a correction statement: what changed (TransactionType CHALLAN, DEDUCTION, PANUPDATE, PANSALARY) and how.
    /// </summary>
    public class CorrectionSummary
    {
        public CorrectionStatus CorrectionStatus { get; set; }
        public string TransactionType { get; set; }
    }
}
