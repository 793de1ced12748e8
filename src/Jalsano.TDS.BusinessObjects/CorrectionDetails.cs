using System;

namespace Jalsano.TDS.BusinessObjects
{
    /// <summary>
    /// The correction in progress (or last finished) for a branch, form and quarter.
    /// </summary>
    public class CorrectionDetails
    {
        public int BranchID { get; set; }
        public int FormID { get; set; }
        public int Quarter { get; set; }
        public int ReviseNumber { get; set; }
        public bool IsValidCorrEReturn { get; set; }
        public string ReviseRRNo { get; set; }
        public string AcknowledgementNo { get; set; }
        public DateTime AcknowledgeFiledDate { get; set; }
        public bool IsFinalUpdate { get; set; }
        public bool IsCancelled { get; set; }
        public DateTime FiledDate { get; set; }
    }
}
