namespace Jalsano.TDS.BusinessObjects.EReturn
{
    /// <summary>
    /// A deductee as the matching of file and stored deductees compares it: name, PAN, PAN reference and code.
    /// </summary>
    public class eReturnDeductees
    {
        public string DeducteeName { get; set; }
        public string PAN { get; set; }
        public int DeducteeCode { get; set; }
        public string PanReference { get; set; }
    }
}
