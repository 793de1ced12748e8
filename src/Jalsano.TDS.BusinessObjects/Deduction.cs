/*
 * Carries one stored deduction of a correction statement, with the deductee it was made to
 * flattened into the same object instead of referenced.
 */
using System;

namespace Jalsano.TDS.BusinessObjects
{
    /// <summary>
    /// A deduction stored for a correction statement, with its deductee.
    /// </summary>
    public class Deduction
    {
        public string DeducteeName { get; set; }
        public string DeducteePAN { get; set; }
        public string DeducteePANReference { get; set; }
        public int DeducteeCode { get; set; }
        public int ChallanSrNo { get; set; }
        public int EReturnID { get; set; }
        public int SectionID { get; set; }
        public int DeductionSerialNo { get; set; }
        public int DeductionID { get; set; }
        public double IncomeTax { get; set; }
        public double Surcharge { get; set; }
        public double EducationCess { get; set; }
        /// <summary>
        /// Kept as its own value, because this class does not derive it from IncomeTax, Surcharge
        /// and EducationCess.
        /// </summary>
        public double TaxDeducted { get; set; }
        public double PaymentMade { get; set; }
        public DateTime PaymentDate { get; set; }
    }
}
