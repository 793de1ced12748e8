    /*
     * Builds rows for the CORRDEDUCTIONDETAIL table from uploaded correction deduction records,
     * each of which is a '^'-delimited string. A record is kept only if it meets three conditions:
     * its challan serial appears in the challan list, its name, PAN, code and PAN reference match
     * a correction deductee row for the session branch and the page's form and quarter, and it
     * matches an existing Deduction. Records that fail any of these are silently dropped. The
     * matched records are projected into column values, turned into a DataTable and bulk inserted.
     * The session financial year and the page's _formType decide which record fields are read, and
     * progress is appended to a log file.
     */
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.OleDb;
    using System.Linq;
    using System.Web;
    using System.Web.Caching;
    using System.Web.Configuration;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using Jalsano.Framework;
    using Jalsano.Security;
    using Jalsano.TDS.BusinessLayer.Facade;
    using Jalsano.TDS.BusinessObjects;
    using Jalsano.TDS.DataLayer.DataObjects;
    using Jalsano.TDS.Facade;
    
    
    public partial class Correction_Status : BasePage, System.Web.SessionState.IRequiresSessionState, System.Web.UI.ICallbackEventHandler {
        /// <summary>
        /// Returns true only when the bulk insert reports success. Field 3 of both remainDeduction
        /// and challanList strings holds the challan serial. The dontMatchNamepan flag blanks name,
        /// PAN, code and reference out of the Deduction match key, and ShouldMatch adds the return
        /// ID to that key. The sections list is passed on to GetSectionID.
        /// </summary>
        public bool CreateDeductionList(IEnumerable<string> remainDeduction, List<Deduction> deductionList, DateTime currentDate, bool IsNonemployee, IEnumerable<string> challanList, bool ShouldMatch, bool dontMatchNamepan, string allPan, List<TaxSections> sections) {
            // The log goes to LogCorrUpload.txt in the application root, and every WriteLogFile
            // call below uses this path.
            string logPath = Server.MapPath("~");
            logPath = logPath + "\\" + "LogCorrUpload.txt";
            WriteLogFile("*******Inside CreateDeductionList functions********", logPath);
            // A financial year above 2012, for example "2013", turns this on. The section then
            // comes from deduction field 33 instead of challan field 20, and the alternate
            // deductee fields 34 to 38 are read.
            bool _newFVU = Common.ConvertToInt(SessionHelper.Current.FinYear) > 2012;
            BankFacade facade = new BankFacade();
            facade.GetBanksDetail();
            CorrectionFacade corrFacade = new CorrectionFacade();
            // These correction deductee rows are the inner side of the second join and supply
            // DEDUCTEESERIALNO for each output row.
            System.Data.DataTable corrDeducteeTable = corrFacade.GetCorrDeducteeDetail(SessionHelper.Current.SelectedBranchID, ((int)(this._formType)), ((int)(this._quarter)), IsNonemployee, false, allPan);
            // Collects challan serials whose challan field 5 is "Y". Deduction records on these
            // challans use challan serial 0 in the Deduction match key, so they pair with
            // Deductions stored with ChallanSrNo 0.
            List<string> NilChallanNo = new List<string>();
            // FindIndex returns -1 when no challan is flagged "Y", which leaves the list empty. A
            // challan string with fewer than six fields throws IndexOutOfRangeException here.
            if ((challanList.ToList().FindIndex(delegate (string item) {
                return ((item.Split(new char[] {
                            '^'})[5] == "Y"));
            }) != -1)) {
                foreach (string OChallanNo in challanList.Where(delegate (string item) {
                    return ((item.Split(new char[] {
                                '^'})[5] == "Y"));
                }).ToList().ToArray()) {
                    // The serial is kept as text and later compared to deduction field 3 with
                    // Contains, so the text must match exactly; "01" and "1" are different.
                    NilChallanNo.Add(OChallanNo.Split(new char[] {
                                '^'})[3]);
                }
            }
			// All three joins are inner joins. A record unmatched at any step yields no row, and a
			// record matching several rows yields one row per combination. The keys are anonymous
			// types compared property by property with Equals. Strings therefore match
			// case-sensitively after trimming, with only PAN and reference upper-cased, and
			// amounts must be exactly equal doubles.
			WriteLogFile("*******var corrDeduction Linq ********", logPath);
            // Form24 uses code 0 on both sides of the deductee and Deduction keys. Dates in fields
            // 22 and 23 are read as ddMMyyyy, so "15062016" gives day 15, month 6, year 2016, and
            // an empty field gives currentDate. The Deduction key also compares the section from
            // GetSectionID and fields 13 to 16 and 21 against IncomeTax, Surcharge, EducationCess,
            // TaxDeducted and PaymentMade.
            var corrDeduction = remainDeduction.Join(challanList, remain => remain.Split(new char[] {
                            '^'})[3], challans => challans.Split(new char[] {
                            '^'})[3], (remain, challans) => new { 
                    remain = remain, 
                    challans = challans}).Join(corrDeducteeTable.AsEnumerable(), c => new { 
                    Name = c.remain.Split(new char[] {
                            '^'})[12].Trim(), 
                    PAN = c.remain.Split(new char[] {
                            '^'})[9].Trim().ToUpper(), 
                    Code = ((_formType != FormType.Form24) ? Convert.ToInt32(c.remain.Split(new char[] {
                            '^'})[7]) : 0), 
                    PANRef = c.remain.Split(new char[] {
                            '^'})[11].Trim().ToUpper()}, deductee => new { 
                    Name = deductee.Field<string>("NAME").Trim(), 
                    PAN = deductee.Field<string>("PAN").Trim().ToUpper(), 
                    Code = ((_formType != FormType.Form24) ? deductee.Field<int>("CODE") : 0), 
                    PANRef = deductee.Field<string>("PANREFERENCE").Trim().ToUpper()}, (c, deductee) => new { 
                    c = c, 
                    deductee = deductee}).Join(deductionList.AsEnumerable(), c => new { 
                    DedName = (!dontMatchNamepan ? c.c.remain.Split(new char[] {
                            '^'})[12].Trim() : ""), 
                    DedPan = (!dontMatchNamepan ? c.c.remain.Split(new char[] {
                            '^'})[9].Trim().ToUpper() : ""), 
                    DedCode = (!dontMatchNamepan ? ((_formType == FormType.Form24) ? 0 : Convert.ToInt32(c.c.remain.Split(new char[] {
                            '^'})[7])) : 0), 
                    DedPRef = (!dontMatchNamepan ? c.c.remain.Split(new char[] {
                            '^'})[11].Trim().ToUpper() : ""), 
                    CSrNo = ((!NilChallanNo.Contains(c.c.remain.Split(new char[] {
                            '^'})[3])) ? Common.ConvertToInt(c.c.remain.Split(new char[] {
                            '^'})[3]) : 0), 
                    ReturnID = (ShouldMatch ? Common.ConvertToInt(c.c.remain.Split(new char[] {
                            '^'})[4]) : 0), 
                    SectionId = GetSectionID(_newFVU ? c.c.remain.Split(new char[] {
                            '^'})[33] : c.c.challans.Split(new char[] {
                            '^'})[20], ((int)(this._formType)), false, sections), 
                    IncomeTax = Common.ConvertToDouble(c.c.remain.Split(new char[] {
                            '^'})[13]), 
                    Surcharge = Common.ConvertToDouble(c.c.remain.Split(new char[] {
                            '^'})[14]), 
                    EducationCess = Common.ConvertToDouble(c.c.remain.Split(new char[] {
                            '^'})[15]), 
                    TaxDeducted = Common.ConvertToDouble(c.c.remain.Split(new char[] {
                            '^'})[16]), 
                    PaymentAmt = Common.ConvertToDouble(c.c.remain.Split(new char[] {
                            '^'})[21]), 
                    PaymentDate = ((c.c.remain.Split(new char[] {
                            '^'})[22] != "") ? new DateTime(System.Convert.ToInt32(c.c.remain.Split(new char[] {
                            '^'})[22].Substring(4)), System.Convert.ToInt32(c.c.remain.Split(new char[] {
                            '^'})[22].Substring(2, 2)), System.Convert.ToInt32(c.c.remain.Split(new char[] {
                            '^'})[22].Substring(0, 2))) : currentDate)}, (ded => new { 
                    DedName = (!dontMatchNamepan ? ded.DeducteeName.Trim() : ""), 
                    DedPan = (!dontMatchNamepan ? ded.DeducteePAN.Trim().ToUpper() : ""), 
                    DedCode = (!dontMatchNamepan ? ((_formType != FormType.Form24) ? ded.DeducteeCode : 0) : 0), 
                    DedPRef = (!dontMatchNamepan ? ded.DeducteePANReference.Trim().ToUpper() : ""), 
                    CSrNo = ded.ChallanSrNo, 
                    ReturnID = (ShouldMatch ? ded.EReturnID : 0), 
                    SectionId = ded.SectionID, 
                    IncomeTax = ded.IncomeTax, 
                    Surcharge = ded.Surcharge, 
                    EducationCess = ded.EducationCess, 
                    TaxDeducted = ded.TaxDeducted, 
                    PaymentAmt = ded.PaymentMade, 
                    PaymentDate = ded.PaymentDate}), (c, ded) => new { 
                    BranchId = SessionHelper.Current.SelectedBranchID, 
                    FormType = ((int)(this._formType)), 
                    Quarter = ((int)(this._quarter)), 
                    DeductionSerialNo = ded.DeductionSerialNo, 
                    DeductionId = ded.DeductionID, 
                    DeducteeSerialNo = c.deductee.Field<int>("DEDUCTEESERIALNO"), 
                    ChallanSerialNo = Convert.ToInt32(c.c.remain.Split(new char[] {
                            '^'})[3]), 
                    ReturnId = Convert.ToInt32(c.c.remain.Split(new char[] {
                            '^'})[4]), 
                    SectionId = ded.SectionID, 
                    DeductionBased = "", 
                    PaymentAmount = Convert.ToDecimal((c.c.remain.Split(new char[] {
                            '^'})[21].Trim() != string.Empty) ? c.c.remain.Split(new char[] {
                            '^'})[21].Trim() : "0"), 
                    PaymentDate = ((c.c.remain.Split(new char[] {
                            '^'})[22].Trim() != "") ? new DateTime(System.Convert.ToInt32(c.c.remain.Split(new char[] {
                            '^'})[22].Substring(4)), System.Convert.ToInt32(c.c.remain.Split(new char[] {
                            '^'})[22].Substring(2, 2)), System.Convert.ToInt32(c.c.remain.Split(new char[] {
                            '^'})[22].Substring(0, 2))) : currentDate), 
                    IncomeTax = Convert.ToDecimal((c.c.remain.Split(new char[] {
                            '^'})[25].Trim() != string.Empty) ? c.c.remain.Split(new char[] {
                            '^'})[25].Trim() : "0"), 
                    Surcharge = Convert.ToDecimal((c.c.remain.Split(new char[] {
                            '^'})[13].Trim() != string.Empty) ? c.c.remain.Split(new char[] {
                            '^'})[13].Trim() : "0"), 
                    IncomeTaxSurchargeStatus = 0, 
                    IncomeTaxEducationStatus = 0, 
                    EducationCess = Convert.ToDecimal((c.c.remain.Split(new char[] {
                            '^'})[14].Trim() != string.Empty) ? c.c.remain.Split(new char[] {
                            '^'})[14].Trim() : "0"), 
                    SurchargeEducationStatus = 0, 
                    SurchargeStatus = 0, 
                    CessSurchargeStatus = 0, 
                    CessSurcharge = Convert.ToDecimal((c.c.remain.Split(new char[] {
                            '^'})[15].Trim() != string.Empty) ? c.c.remain.Split(new char[] {
                            '^'})[15].Trim() : "0"), 
                    TaxDeducted = 0, 
                    FlagPayment = 1, 
                    TDSONpAYMENT = Convert.ToDecimal((c.c.remain.Split(new char[] {
                            '^'})[25].Trim() != string.Empty) ? c.c.remain.Split(new char[] {
                            '^'})[25].Trim() : "0"), 
                    Interest = Convert.ToDecimal((c.c.remain.Split(new char[] {
                            '^'})[16].Trim() != string.Empty) ? c.c.remain.Split(new char[] {
                            '^'})[16].Trim() : "0"), 
                    PenaltyAmount = 0, 
                    PenaltyDate = ((Convert.ToDecimal((c.c.remain.Split(new char[] {
                            '^'})[13].Trim() != string.Empty) ? c.c.remain.Split(new char[] {
                            '^'})[13].Trim() : "0") > 0) ? ((DateTime?)(((c.c.remain.Split(new char[] {
                            '^'})[23].Trim() != "") ? new DateTime(System.Convert.ToInt32(c.c.remain.Split(new char[] {
                            '^'})[23].Substring(4)), System.Convert.ToInt32(c.c.remain.Split(new char[] {
                            '^'})[23].Substring(2, 2)), System.Convert.ToInt32(c.c.remain.Split(new char[] {
                            '^'})[23].Substring(0, 2))) : currentDate))) : null), 
                    CertificateType = ((c.c.remain.Split(new char[] {
                            '^'})[27].Trim() == "Y") ? 1 : 0), 
                    RemarkCategory = ((c.c.remain.Split(new char[] {
                            '^'})[29].Trim().ToUpper() == "A") ? 1 : ((c.c.remain.Split(new char[] {
                            '^'})[29].Trim().ToUpper() == "B") ? 2 : ((c.c.remain.Split(new char[] {
                            '^'})[29].Trim().ToUpper() == "C") ? 3 : ((c.c.remain.Split(new char[] {
                            '^'})[29].Trim().ToUpper() == "T") ? 4 : ((c.c.remain.Split(new char[] {
                            '^'})[29].Trim().ToUpper() == "Y") ? 5 : ((c.c.remain.Split(new char[] {
                            '^'})[29].Trim().ToUpper() == "Z") ? 7 : ((c.c.remain.Split(new char[] {
                            '^'})[29].Trim().ToUpper() == "S") ? 6 : ((c.c.remain.Split(new char[] {
                            '^'})[29].Trim().ToUpper() == "Z") ? 7 : ((c.c.remain.Split(new char[] {
                            '^'})[29].Trim().ToUpper() == "R") ? 8 : 0))))))))), 
                    IsPanVerified = ((c.c.remain.Split(new char[] {
                            '^'})[26].Trim() == "Y") ? 1 : 0), 
                    PANverifiedThrough = "", 
                    LowerTDSRateId = 0, 
                    IsDeducteeDetailMatched = 1, 
                    ConstFormId = GetNullableInt(null), 
                    AssesFormId = GetNullableInt(null), 
                    AlterDeducteePan = (_newFVU ? c.c.remain.Split(new char[] {
                            '^'})[34].Trim() : string.Empty), 
                    AlterDeducteePanRef = ((_newFVU && (_formType == FormType.Form27)) ? ((c.c.remain.Split(new char[] {
                            '^'})[35].Trim().Length > 0) ? System.Convert.ToChar(c.c.remain.Split(new char[] {
                            '^'})[35].Trim()) : ' ') : ' '), 
                    AlterDeducteeName = ((_newFVU && (_formType == FormType.Form27)) ? c.c.remain.Split(new char[] {
                            '^'})[37].Trim() : string.Empty), 
                    AlterDeducteeType = ((_newFVU && (_formType == FormType.Form27)) ? Common.ConvertToInt(c.c.remain.Split(new char[] {
                            '^'})[36].Trim()) : -1), 
                    AlterDeducteeStatu = ((_newFVU && (_formType == FormType.Form27)) ? Common.ConvertToInt(c.c.remain.Split(new char[] {
                            '^'})[38].Trim()) : -1), 
                    countryPaidTax = ((Common.ConvertToInt(SessionHelper.Current.FinYear) >= 2016) && (_formType == FormType.Form27)) ? c.c.remain.Split(new char[] {
                            '^'})[39].Trim() : string.Empty, 
                    countryTaxReason = ((Common.ConvertToInt(SessionHelper.Current.FinYear) >= 2016) && (_formType == FormType.Form27)) ? c.c.remain.Split(new char[] {
                            '^'})[40].Trim() : string.Empty, 
                    countryRemittance = ((Common.ConvertToInt(SessionHelper.Current.FinYear) >= 2016) && (_formType == FormType.Form27)) ? c.c.remain.Split(new char[] {
                            '^'})[41].Trim() : string.Empty, 
                    agreementCountry = ((Common.ConvertToInt(SessionHelper.Current.FinYear) >= 2016) && (_formType == FormType.Form27)) ? c.c.remain.Split(new char[] {
                            '^'})[42].Trim() : string.Empty}).ToList();
            // The projected list becomes the table passed to BulkInsert; the anonymous-type
            // properties above supply the row values.
            System.Data.DataTable deductionTable = ToNullDataTable(corrDeduction);
            WriteLogFile("*******Bulk Insert CORRDEDUCTIONDETAIL********", logPath);
            // The method's return value depends only on this call's result.
            if (DB.BulkInsert(deductionTable, "CORRDEDUCTIONDETAIL")) {
                WriteLogFile("*******Bulk Insert Done********", logPath);
                // Clears the local reference before returning, the same as on the failure path.
                deductionTable = null;
                return true;
            }
            else {
                // A failed insert is recorded in the log and reported to the caller as false.
                WriteLogFile("*******Bulk Insert Failed********", logPath);
                deductionTable = null;
                return false;
            }
        }
    }
