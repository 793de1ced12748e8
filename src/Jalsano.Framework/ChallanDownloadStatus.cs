namespace Jalsano.Framework
{
    /// <summary>
    /// A challan or deductee download of a form and quarter, as the master page records it.
    /// </summary>
    public class ChallanDownloadStatus
    {
        public string FinancialYear { get; set; }
        public Quarter Quarter { get; set; }
        public bool IsChallan { get; set; }
        public FormType TanSType { get; set; }
        public bool NSDLBatchMode { get; set; }
    }
}
