/*
 * Carries the data of one BH record. It inherits the deductor's fields from Deductor and adds the
 * batch, period, address, contact and government details, with the batch's challans and salary
 * details as child lists. Every member is a plain auto-property, so nothing is derived or checked
 * here. LastTAN stands beside the inherited TAN, and LastDeductorType beside DeductorType.
 */
using System.Collections.Generic;
using Jalsano.Framework;

namespace Jalsano.TDS.BusinessObjects.EReturn
{
    /// <summary>
    /// The BH record of an e-return file: the deductor, its responsible person and the challans and salary details of the batch.
    /// </summary>
    public class eReturnBatchHeader : Deductor
    {
        /// <summary>
        /// BatchNumber also appears on eReturnChallan, eReturnDeductee and eReturnChapterVIA,
        /// giving the records of one batch a shared number.
        /// </summary>
        public int BatchNumber { get; set; }
        public int ChallanCount { get; set; }
        public FormType FormNumber { get; set; }
        public string TransactionType { get; set; }
        public string BatchUpdationIndicator { get; set; }
        public string RRRNo { get; set; }
        public string RRRDate { get; set; }
        public string LastTAN { get; set; }
        public string Filler1 { get; set; }
        public string PAN { get; set; }
        public int AssesmentYear { get; set; }
        public int FinancialYear { get; set; }
        public Quarter Period { get; set; }
        public string DeductorBranch { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string Address3 { get; set; }
        public string Address4 { get; set; }
        public string Address5 { get; set; }
        public int StateID { get; set; }
        public string PinCode { get; set; }
        public string EmailAddress { get; set; }
        public string STDCode { get; set; }
        public string PhoneNumber { get; set; }
        public bool AddressChange { get; set; }
        public string AlternateSTDCode { get; set; }
        public string AlternatePhoneNumber { get; set; }
        public string AlternateEmailAddress { get; set; }
        public string DeductorType { get; set; }
        public int DeductorTypeID { get; set; }
        public int StatusID { get; set; }
        public ResponsiblePerson ResponsiblePersons { get; set; }
        public string remarks { get; set; }
        /// <summary>
        /// This total is a long, while eReturnChallan.TotalChallanAmount is a double. Summing the
        /// challans into it needs a conversion, and the converting code decides how any fraction is
        /// handled.
        /// </summary>
        public long TotalChallanAmount { get; set; }
        public string TDSCircle { get; set; }
        public int SalaryCount { get; set; }
        public double TotalSalaryAmount { get; set; }
        public bool IsAOApproved { get; set; }
        public string AOApprovalNumber { get; set; }
        public string LastDeductorType { get; set; }
        public int GovtAddStateID { get; set; }
        public string GovtAddPAOCode { get; set; }
        public string GovtAddDDOCode { get; set; }
        public int GovtAddMinistry { get; set; }
        public string GovtAddOtherName { get; set; }
        public string Filler2 { get; set; }
        public string GovtAddPAORegnNo { get; set; }
        public string GovtAddDDORegnNo { get; set; }
        public string GovtAddAIN { get; set; }
        public string GSTIN { get; set; }
        public string RecordHash { get; set; }
        public CorrectionStatus CorrectionStatus { get; set; }
        /// <summary>
        /// LinkedChallans and SalaryDetails start null, having no initializer. Nothing in the class
        /// ties ChallanCount or SalaryCount to the size of these lists.
        /// </summary>
        public List<eReturnChallan> LinkedChallans { get; set; }
        public List<eReturnSalaryDetail> SalaryDetails { get; set; }
    }
}
