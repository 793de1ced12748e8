using Jalsano.Framework;

namespace Jalsano.TDS.BusinessObjects
{
    /// <summary>
    /// The return the batch-management page chose to file: batch, form, quarter and status.
    /// </summary>
    public class TDSReturnFilingCriteria
    {
        public int BatchID { get; set; }
        public FormType Form { get; set; }
        public Quarter Quarter { get; set; }
        public BatchStatusTypes BatchStatus { get; set; }
        public bool IsKeralaBuilding { get; set; }
    }
}
