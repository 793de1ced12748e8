/*
 * Holds one challan's CD data: bank and voucher details, the tax split into income tax, surcharge,
 * cess, interest and others, and the sums of the deductions booked against it. The deductions
 * themselves sit in LinkedDeductees. Each Last* property pairs with the property of the same name
 * without the prefix: bank challan number, transfer voucher number, BSR code, bank ID, paid date
 * and total amount. All members are plain auto-properties, so no total is computed or checked
 * here.
 */
using System;
using System.Collections.Generic;
using Jalsano.Framework;

namespace Jalsano.TDS.BusinessObjects.EReturn
{
    /// <summary>
    /// The CD record of an e-return file: one challan and the deductions booked against it.
    /// </summary>
    public class eReturnChallan
    {
        public int BatchNumber { get; set; }
        public int EReturnID { get; set; }
        public int DeducteeCount { get; set; }
        public string IsNillChallan { get; set; }
        public short IsUpdateChallan { get; set; }
        public string Filler3 { get; set; }
        public string Filler4 { get; set; }
        public string Filler5 { get; set; }
        public string LastBankChallanNumber { get; set; }
        public string BankChallanNumber { get; set; }
        public string LastTransferVoucherNumber { get; set; }
        public string TransferVoucherNumber { get; set; }
        public string LastBankBSRCode { get; set; }
        public int LastBankID { get; set; }
        public string BankBSRCode { get; set; }
        public int BankID { get; set; }
        public string TVReceiptNo { get; set; }
        /// <summary>
        /// DateTime is a value type, so an unset date reads as DateTime.MinValue, not null.
        /// </summary>
        public DateTime LastChallanPaidDate { get; set; }
        public DateTime ChallanPaidDate { get; set; }
        public string Filler6 { get; set; }
        public string Filler7 { get; set; }
        public string SectionName { get; set; }
        public int SectionID { get; set; }
        public double IncomeTax { get; set; }
        public double Surcharge { get; set; }
        public double EducationCess { get; set; }
        public double Interest { get; set; }
        public double Others { get; set; }
        public double TotalChallanAmount { get; set; }
        public double LastTotalChallanAmount { get; set; }
        /// <summary>
        /// The ChallanDeductee* amounts are properties separate from IncomeTax, Surcharge and the
        /// other challan amounts; the class does not relate the two sets.
        /// </summary>
        public double ChallanDeducteeTaxDeductedAmount { get; set; }
        public double ChallanDeducteeIncomeTaxAmount { get; set; }
        public double ChallanDeducteeSurchargeAmount { get; set; }
        public double ChallanDeducteeCessAmount { get; set; }
        public double ChallanDeducteeInterestAmount { get; set; }
        public double ChallanDeducteeOtherAmount { get; set; }
        public string ChequeNumber { get; set; }
        public string EntryType { get; set; }
        public double PendingAmount { get; set; }
        public string RecordHash { get; set; }
        public int BranchID { get; set; }
        public FormType FormType { get; set; }
        public Quarter Quarter { get; set; }
        public ModeOfPayment ModeOfPayment { get; set; }
        /// <summary>
        /// Starts null, and nothing here keeps DeducteeCount equal to its size.
        /// </summary>
        public List<eReturnDeductee> LinkedDeductees { get; set; }
    }
}
