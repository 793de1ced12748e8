namespace Jalsano.TDS.BusinessObjects
{
    /// <summary>
    /// The deductor of a return: its TAN and the RR numbers of its filed statements.
    /// </summary>
    public class Deductor
    {
        public int BranchID { get; set; }
        public string TAN { get; set; }
        public string DeductorName { get; set; }
        public string OriginalRRRNo { get; set; }
        public string PreviousRRRNo { get; set; }
    }
}
