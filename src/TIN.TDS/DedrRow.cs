namespace TIN.TDS
{
    /// <summary>
    /// A deductee as read from a deduction line.
    /// </summary>
    public class DedrRow
    {
        public string DeducteeName { get; set; }
        public string PAN { get; set; }
        public string PanReference { get; set; }
        public int DeducteeCode { get; set; }
    }
}
