namespace Jalsano.TDS.BusinessObjects.EReturn
{
    /// <summary>
    /// The C6A record of a salary detail: one deduction under chapter VI-A.
    /// </summary>
    public class eReturnChapterVIA
    {
        public string RecordType { get; set; }
        public int BatchNumber { get; set; }
        public int SalaryDetailNo { get; set; }
        public int SalaryVIANumber { get; set; }
        public string SectionVIASectionName { get; set; }
        public double DeductionAmount { get; set; }
        public string RecordHash { get; set; }
    }
}
