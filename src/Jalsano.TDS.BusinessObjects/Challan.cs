/*
 * Carries one stored challan of a correction statement as plain properties, with its amounts as
 * double and its statement given by EReturnID.
 */
using System;

namespace Jalsano.TDS.BusinessObjects
{
    /// <summary>
    /// A challan stored for a correction statement.
    /// </summary>
    public class Challan
    {
        public int EReturnID { get; set; }
        public int SectionID { get; set; }
        public int ChallanSerialNo { get; set; }
        public int ChallanID { get; set; }
        public double IncomeTax { get; set; }
        public double Surcharge { get; set; }
        public double EducationCess { get; set; }
        public double Interest { get; set; }
        public double Penalty { get; set; }
        public double Others { get; set; }
        /// <summary>
        /// Stored as given, because nothing here sums the tax, surcharge, cess, interest, penalty
        /// and others into it.
        /// </summary>
        public double TotalChallanAmount { get; set; }
        public DateTime ChallanPaidDate { get; set; }
        public string TransferVoucherNumber { get; set; }
        public string BankChallanNumber { get; set; }
        public string TVReceiptNo { get; set; }
    }
}
