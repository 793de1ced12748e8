namespace Jalsano.TDS.BusinessObjects
{
    /// <summary>
    /// A deduction line reduced to the deductee's PAN.
    /// </summary>
    public class DedDetails
    {
        public string PAN { get; set; }
    }
}
