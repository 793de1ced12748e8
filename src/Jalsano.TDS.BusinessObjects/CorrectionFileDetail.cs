using System;

namespace Jalsano.TDS.BusinessObjects
{
    /// <summary>
    /// The facts of the imported statement file: its date, TAN, RR numbers and record counts.
    /// </summary>
    public class CorrectionFileDetail
    {
        public DateTime FiledDate { get; set; }
        public string TAN { get; set; }
        public string OriginalRRNo { get; set; }
        public string ReviseRRNo { get; set; }
        public int TotalChallanCount { get; set; }
        public int TotalDeductionCount { get; set; }
    }
}
