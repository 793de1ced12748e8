using System;

namespace Jalsano.TDS.BusinessObjects
{
    /// <summary>
    /// A challan of a batch (one CD record of its return file).
    /// </summary>
    public class BatchChallan
    {
        public int BATCHID { get; set; }
        public int CHALLANNO { get; set; }
        public string SECTIONCODE { get; set; }
        public string BSRCODE { get; set; }
        public string CHALLANSERIALNO { get; set; }
        public DateTime DEPOSITDATE { get; set; }
        public decimal INCOMETAX { get; set; }
        public decimal SURCHARGE { get; set; }
        public decimal CESS { get; set; }
        public decimal INTEREST { get; set; }
        public decimal OTHERS { get; set; }
        public decimal FEE { get; set; }
    }
}
