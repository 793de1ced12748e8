/*
 * Holds one deduction's DD data: the deductee's code, PAN and name, the tax split and totals, the
 * payment, deduction and deposit dates, and the entry's flags. BranchId, FormType and Quarter name
 * the statement it belongs to. LastDeducteePAN, LastDeducteePANReference, LastTaxDeducted and
 * LastTotalTaxDeposited each pair with the property of the same name without Last. Every member is
 * a plain auto-property.
 */
using System;
using Jalsano.Framework;

namespace Jalsano.TDS.BusinessObjects.EReturn
{
    /// <summary>
    /// The DD record of an e-return file: one deduction of a deductee under a challan.
    /// </summary>
    public class eReturnDeductee
    {
        public int BatchNumber { get; set; }
        public int EreturnChallanNo { get; set; }
        public int DeductionSerialNo { get; set; }
        public int EReturnID { get; set; }
        public string Mode { get; set; }
        public int DeducteeSerialNo { get; set; }
        public string DeducteeCode { get; set; }
        public string LastDeducteePAN { get; set; }
        public string DeducteePAN { get; set; }
        public string LastDeducteePANReference { get; set; }
        public string DeducteePANReference { get; set; }
        public string DeducteeName { get; set; }
        public double IncomeTax { get; set; }
        public double Surcharge { get; set; }
        public double EducationCess { get; set; }
        public double TaxDeducted { get; set; }
        public double LastTaxDeducted { get; set; }
        public double TotalTaxDeposited { get; set; }
        public double LastTotalTaxDeposited { get; set; }
        public double TotalValueofPurchase { get; set; }
        public double PaymentMade { get; set; }
        public DateTime PaymentDate { get; set; }
        public DateTime TaxDeductedDate { get; set; }
        public DateTime DateOfDeposit { get; set; }
        public double TaxDeductedRate { get; set; }
        /// <summary>
        /// GrossingUpIndicator beside GrossingUp, and EntryMode beside BookEntry, are each a string
        /// next to a bool. Nothing here keeps either pair in agreement.
        /// </summary>
        public string GrossingUpIndicator { get; set; }
        public bool GrossingUp { get; set; }
        public string EntryMode { get; set; }
        public bool BookEntry { get; set; }
        public string TaxDeductionCertificate { get; set; }
        public string Remarks1 { get; set; }
        public int NonDeductionReason { get; set; }
        /// <summary>
        /// PanFlag is a char, so an unset flag is '\0', not a blank.
        /// </summary>
        public char PanFlag { get; set; }
        public int PanCounter { get; set; }
        public string RecordHash { get; set; }
        public bool IsTaxInfoEditable { get; set; }
        public int BranchId { get; set; }
        public FormType FormType { get; set; }
        public Quarter Quarter { get; set; }
    }
}
