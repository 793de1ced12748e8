namespace Jalsano.TDS.BusinessObjects
{
    /// <summary>
    /// The RR number of one revision of a correction.
    /// </summary>
    public class AcknowledgementDetails
    {
        public int BranchID { get; set; }
        public int FormID { get; set; }
        public int QuarterID { get; set; }
        public int ReviseNumber { get; set; }
        public string RevRRNO { get; set; }
    }
}
