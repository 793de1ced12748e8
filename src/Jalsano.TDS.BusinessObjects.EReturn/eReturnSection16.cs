namespace Jalsano.TDS.BusinessObjects.EReturn
{
    /// <summary>
    /// The S16 record of a salary detail: one deduction under section 16.
    /// </summary>
    public class eReturnSection16
    {
        public string RecordType { get; set; }
        public int BatchNumber { get; set; }
        public int SalaryDetailNo { get; set; }
        public int Salary16Number { get; set; }
        public string Section16SectionName { get; set; }
        public double DeductionAmount { get; set; }
        public string RecordHash { get; set; }
        public int Section16SectionID { get; set; }
    }
}
