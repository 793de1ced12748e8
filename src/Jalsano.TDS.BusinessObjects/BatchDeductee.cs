using System;

namespace Jalsano.TDS.BusinessObjects
{
    /// <summary>
    /// A deductee record of a batch (one DD record of its return file), under challan CHALLANNO.
    /// NEWPAN is the corrected PAN of a PAN-correction batch.
    /// </summary>
    public class BatchDeductee
    {
        public int BATCHID { get; set; }
        public int CHALLANNO { get; set; }
        public int DEDUCTEENO { get; set; }
        public int DEDUCTEECODE { get; set; }
        public string PAN { get; set; }
        public string NEWPAN { get; set; }
        public string NAME { get; set; }
        public string SECTIONCODE { get; set; }
        public decimal AMOUNTPAID { get; set; }
        public DateTime PAYMENTDATE { get; set; }
        public decimal INCOMETAX { get; set; }
        public decimal SURCHARGE { get; set; }
        public decimal CESS { get; set; }
        public int TRANSACTIONTYPE { get; set; }
    }
}
