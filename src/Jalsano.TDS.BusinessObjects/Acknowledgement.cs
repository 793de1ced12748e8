using System;

namespace Jalsano.TDS.BusinessObjects
{
    /// <summary>
    /// The acknowledgement of a filed return (its RR number) for a branch, form and quarter.
    /// </summary>
    public class Acknowledgement
    {
        public int AckID { get; set; }
        public int BranchID { get; set; }
        public int FormID { get; set; }
        public int QuarterID { get; set; }
        public int FinYear { get; set; }
        public string RRNO { get; set; }
        public DateTime RRDate { get; set; }
        public DateTime EReturnGeneratedDate { get; set; }
        public bool IsUploaded { get; set; }
        public bool IsValid { get; set; }
        public bool IsRequestActive { get; set; }
        public bool IsNillReturn { get; set; }
    }
}
