/*
 * Builds correction deduction rows from caret-delimited deduction records and bulk-inserts them
 * into the CORRDEDUCTIONDETAIL table. Each record is paired with its challan record by the challan
 * number in field 3. It is then paired with a deductee row, loaded for the session's branch and
 * the page's _formType and _quarter, by name, PAN, code and PAN reference.
 * CreateDeductionListForOthers also needs an exact match with an existing Deduction object and
 * takes its serial number, ID and section. GetDeductionListForRemainingDeduction instead numbers
 * new rows upward from the serial number stored for the branch. Both write progress lines to
 * LogCorrUpload.txt under the site root, and a record that finds no partner at any join stage
 * yields no row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using Jalsano.Framework;
using Jalsano.TDS.BusinessLayer.Facade;
using Jalsano.TDS.BusinessObjects;
using Jalsano.TDS.DataLayer.DataObjects;

public partial class Correction_Status : BasePage, System.Web.SessionState.IRequiresSessionState, ICallbackEventHandler
{
    #region Function used For OLTAS
    /// <summary>
    /// Returns the result of the bulk insert. The query result is passed on even when it holds no
    /// rows. ShouldMatch adds the e-return ID from field 4 to the match key; otherwise both sides
    /// use 0. dontMatchNamepan blanks the name, PAN, code and PAN reference on both sides. Matching
    /// then rests only on challan, e-return, section, amounts and payment date.
    /// </summary>
    public Boolean CreateDeductionListForOthers(IEnumerable<string> remainDeduction, List<Deduction> deductionList, DateTime currentDate, Boolean IsNonemployee, IEnumerable<string> challanList, Boolean ShouldMatch, Boolean dontMatchNamepan, string allPan, List<TaxSections> sections)
    {

        // The log file is the site root path with "\LogCorrUpload.txt" appended, and each
        // WriteLogFile call below writes to it.
        string LogFilePath = Server.MapPath("~");
        LogFilePath += "\\LogCorrUpload.txt";
        WriteLogFile("*******Inside CreateDeductionList functions********", LogFilePath);

        // A financial year above 2012 selects the newer record layout. The section code then comes
        // from field 33 of the deduction record instead of field 20 of the challan record, and
        // fields 34 to 38 are read. For example, FinYear "2013" gives true and "2012" gives false.
        Boolean _newFVU = Common.ConvertToInt(SessionHelper.Current.FinYear) > 2012;
        BankFacade bankFacade = new BankFacade();
        List<Bank> banks = bankFacade.GetBanksDetail();
        // Deductee rows are filtered by branch, form type, quarter, the non-employee flag and
        // allPan. Their NAME, PAN, CODE and PANREFERENCE columns form the second join key.
        DataTable deductees = new CorrectionFacade().GetCorrDeducteeDetail(SessionHelper.Current.SelectedBranchID, (int)_formType, (int)_quarter, IsNonemployee, false, allPan);


        // Challans whose field 5 is "Y" are nil challans, and their field 3 numbers are collected
        // here. A deduction record on one of these challans is then keyed with challan number 0,
        // so it pairs with stored deductions whose ChallanSrNo is 0.
        List<string> NilChallanNo = new List<string>();
        // When no challan has "Y" in field 5, the check skips the loop and the list stays empty.
        if (challanList.ToList().FindIndex(item => ((item.Split(Convert.ToChar("^")))[5] == "Y")) != -1)
        {
            foreach (string s in (from item in challanList.ToList() where (item.Split(Convert.ToChar("^"))[5] == "Y") select item).ToArray())
            {
                NilChallanNo.Add((s.Split(Convert.ToChar("^")))[3]);
            }

        }
        WriteLogFile("*******var corrDeduction Linq ********", LogFilePath);
        // The query runs three inner joins in turn: record to challan by the field 3 text, then to
        // deductee, then to existing deduction. Several matches at any stage yield several output
        // rows. Every field is read with a fresh Split, so a record shorter than the highest index
        // read throws IndexOutOfRangeException when ToList runs the query.
        var corrDeduction = (from c in
                                 from remain in remainDeduction.AsEnumerable()
                                 join challans in challanList
                                 on remain.Split(Convert.ToChar("^"))[3] equals challans.Split(Convert.ToChar("^"))[3]
                                 select new { remain, challans }
                             join deductee in deductees.AsEnumerable()
                               on new
                               {
                                   // For Form24 the code part is 0 on both sides, so the deductee
                                   // code plays no part. For other forms field 7 goes through
                                   // Convert.ToInt32, which throws on non-numeric text.
                                   name = c.remain.Split(Convert.ToChar("^"))[12].Trim().ToUpper(),
                                   reference = c.remain.Split(Convert.ToChar("^"))[9].Trim().ToUpper(),
                                   code = _formType != FormType.Form24 ? Convert.ToInt32(c.remain.Split(Convert.ToChar("^"))[7]) : 0,
                                   panref = c.remain.Split(Convert.ToChar("^"))[11].Trim().ToUpper()
                               }
                               equals new { name = deductee.Field<string>("NAME").Trim().ToUpper(), reference = deductee.Field<string>("PAN").Trim().ToUpper(), code = _formType != FormType.Form24 ? deductee.Field<int>("CODE") : 0, panref = deductee.Field<string>("PANREFERENCE").Trim().ToUpper() }
            join ded in deductionList.AsEnumerable()
              on new
              {
                  // Anonymous-type keys are equal only when every member is equal, and the amount
                  // members are doubles, so they must match the stored values exactly. The payment
                  // date in field 22 is read as ddMMyyyy, so "05042015" gives 5 April 2015. A
                  // blank field falls back to currentDate, and then it matches only a deduction
                  // whose PaymentDate equals currentDate.
                  name = dontMatchNamepan ? "" : c.remain.Split(Convert.ToChar("^"))[12].Trim().ToUpper(),
                  reference = dontMatchNamepan ? "" : c.remain.Split(Convert.ToChar("^"))[9].Trim().ToUpper(),
                  code = dontMatchNamepan ? 0 : _formType != FormType.Form24 ? Convert.ToInt32(c.remain.Split(Convert.ToChar("^"))[7]) : 0,
                  panref = dontMatchNamepan ? "" : c.remain.Split(Convert.ToChar("^"))[11].Trim().ToUpper(),
                  challanNo = NilChallanNo.Contains(c.remain.Split(Convert.ToChar("^"))[3]) ? 0 : Common.ConvertToInt(c.remain.Split(Convert.ToChar("^"))[3]),
                  ereturn = ShouldMatch ? Common.ConvertToInt(c.remain.Split(Convert.ToChar("^"))[4]) : 0,
                  section = GetSectionID(_newFVU ? c.remain.Split(Convert.ToChar("^"))[33] : c.challans.Split(Convert.ToChar("^"))[20], (int)_formType, false, sections),
                  incTax = Common.ConvertToDouble(c.remain.Split(Convert.ToChar("^"))[13]),
                  surCharge = Common.ConvertToDouble(c.remain.Split(Convert.ToChar("^"))[14]),
                  eduCess = Common.ConvertToDouble(c.remain.Split(Convert.ToChar("^"))[15]),
                  tds = Common.ConvertToDouble(c.remain.Split(Convert.ToChar("^"))[16]),
                  payMade = Common.ConvertToDouble(c.remain.Split(Convert.ToChar("^"))[21]),
                  payDate = c.remain.Split(Convert.ToChar("^"))[22] != "" ? new DateTime(Convert.ToInt32(c.remain.Split(Convert.ToChar("^"))[22].Substring(4)), Convert.ToInt32(c.remain.Split(Convert.ToChar("^"))[22].Substring(2, 2)), Convert.ToInt32(c.remain.Split(Convert.ToChar("^"))[22].Substring(0, 2))) : currentDate
              }
              equals new
              {
                  // This key must declare the same member names, in the same order and with the
                  // same types, as the left-hand key, or the join will not compile. The stored
                  // SectionID is compared with the GetSectionID result from the record.
                  name = dontMatchNamepan ? "" : ded.DeducteeName.Trim().ToUpper(),
                  reference = dontMatchNamepan ? "" : ded.DeducteePAN.Trim().ToUpper(),
                  code = dontMatchNamepan ? 0 : _formType != FormType.Form24 ? ded.DeducteeCode : 0,
                  panref = dontMatchNamepan ? "" : ded.DeducteePANReference.Trim().ToUpper(),
                  challanNo = ded.ChallanSrNo,
                  ereturn = ShouldMatch ? ded.EReturnID : 0,
                  section = ded.SectionID,
                  incTax = ded.IncomeTax,
                  surCharge = ded.Surcharge,
                  eduCess = ded.EducationCess,
                  tds = ded.TaxDeducted,
                  payMade = ded.PaymentMade,
                  payDate = ded.PaymentDate
              }
            select new
            {
                // The serial number, deduction ID and section are taken from the matched
                // deduction. Amounts are parsed from the record, where a blank field reads as "0"
                // and Convert.ToDecimal throws on other non-numeric text. Status letters map as
                // A=1, B=2, C=3, T=4, Y=5, S=6, Z=7, R=8, and anything else gives 0. The deposit
                // date is set only when field 13 reads as above zero, and it falls back to
                // currentDate when field 23 is blank. Fields 35 to 38 apply only to the new layout
                // on Form26, and fields 39 to 42 only to Form26 from FinYear 2016.
                branchID = SessionHelper.Current.SelectedBranchID,
                formType = _formType,
                quarter = _quarter,
                deductionSerialNo = ded.DeductionSerialNo,
                deductionID = ded.DeductionID,
                deducteeSerialNo = deductee.Field<int>("DEDUCTEESERIALNO"),
                challanNo = Convert.ToInt32(c.remain.Split(Convert.ToChar("^"))[3]),
                ereturnID = Convert.ToInt32(c.remain.Split(Convert.ToChar("^"))[4]),
                sectionID = ded.SectionID,
                contractNo = "",
                paymentAmount = Convert.ToDecimal((c.remain.Split(Convert.ToChar("^"))[21].Trim()) == string.Empty ? "0" : c.remain.Split(Convert.ToChar("^"))[21].Trim()),
                paymentDate = c.remain.Split(Convert.ToChar("^"))[22].Trim() != "" ? new DateTime(Convert.ToInt32(c.remain.Split(Convert.ToChar("^"))[22].Substring(4)), Convert.ToInt32(c.remain.Split(Convert.ToChar("^"))[22].Substring(2, 2)), Convert.ToInt32(c.remain.Split(Convert.ToChar("^"))[22].Substring(0, 2))) : currentDate,
                totalTax = Convert.ToDecimal((c.remain.Split(Convert.ToChar("^"))[25].Trim()) == string.Empty ? "0" : c.remain.Split(Convert.ToChar("^"))[25].Trim()),
                taxDeducted = Convert.ToDecimal((c.remain.Split(Convert.ToChar("^"))[13].Trim()) == string.Empty ? "0" : c.remain.Split(Convert.ToChar("^"))[13].Trim()),
                incomeTax = 0,
                incomeTaxExpences = 0,
                infoIncomeTax = Convert.ToDecimal((c.remain.Split(Convert.ToChar("^"))[14].Trim()) == string.Empty ? "0" : c.remain.Split(Convert.ToChar("^"))[14].Trim()),
                surcharge = 0,
                surchargeExpences = 0,
                infoSurcharge = Convert.ToDecimal((c.remain.Split(Convert.ToChar("^"))[15].Trim()) == string.Empty ? "0" : c.remain.Split(Convert.ToChar("^"))[15].Trim()),
                educationCess = 0,
                deductionCess = 1,
                infoEductionCess = Convert.ToDecimal((c.remain.Split(Convert.ToChar("^"))[25].Trim()) == string.Empty ? "0" : c.remain.Split(Convert.ToChar("^"))[25].Trim()),
                infoTotalTax = Convert.ToDecimal((c.remain.Split(Convert.ToChar("^"))[16].Trim()) == string.Empty ? "0" : c.remain.Split(Convert.ToChar("^"))[16].Trim()),
                deductionStatus = 0,
                dateOfTDSDeposited = (Common.ConvertToDouble(c.remain.Split(Convert.ToChar("^"))[13]) > 0) ? (c.remain.Split(Convert.ToChar("^"))[23].Trim() != "" ? new DateTime(Convert.ToInt32(c.remain.Split(Convert.ToChar("^"))[23].Substring(4)), Convert.ToInt32(c.remain.Split(Convert.ToChar("^"))[23].Substring(2, 2)), Convert.ToInt32(c.remain.Split(Convert.ToChar("^"))[23].Substring(0, 2))) : currentDate) : (Nullable<DateTime>)null,
                fileAcknowledgement = c.remain.Split(Convert.ToChar("^"))[27].Trim() == "Y" ? 1 : 0,
                status = c.remain.Split(Convert.ToChar("^"))[29].Trim().ToUpper() == "A" ? 1 : c.remain.Split(Convert.ToChar("^"))[29].Trim().ToUpper() == "B" ? 2 : c.remain.Split(Convert.ToChar("^"))[29].Trim().ToUpper() == "C" ? 3 : c.remain.Split(Convert.ToChar("^"))[29].Trim().ToUpper() == "T" ? 4 : c.remain.Split(Convert.ToChar("^"))[29].Trim().ToUpper() == "Y" ? 5 : c.remain.Split(Convert.ToChar("^"))[29].Trim().ToUpper() == "Z" ? 7 : c.remain.Split(Convert.ToChar("^"))[29].Trim().ToUpper() == "S" ? 6 : c.remain.Split(Convert.ToChar("^"))[29].Trim().ToUpper() == "R" ? 8 : 0,
                lowerTax = c.remain.Split(Convert.ToChar("^"))[26].Trim() == "Y" ? 1 : 0,
                explanation = "",
                rectified = 0,
                regimeID = 1,
                quarterTotalAmt = GetNullableInt(null),
                challanAmount = GetNullableInt(null),
                natureofPayment = _newFVU ? c.remain.Split(Convert.ToChar("^"))[34].Trim() : string.Empty,
                stateremitted = _newFVU && _formType == FormType.Form26 ? (c.remain.Split(Convert.ToChar("^"))[35].Trim().Length > 0 ? Convert.ToChar(c.remain.Split(Convert.ToChar("^"))[35].Trim()) : ' ') : ' ',
                timecode = _newFVU && _formType == FormType.Form26 ? c.remain.Split(Convert.ToChar("^"))[37].Trim() : string.Empty,
                taxregimeforAY = _newFVU && _formType == FormType.Form26 ? Common.ConvertToInt(c.remain.Split(Convert.ToChar("^"))[36].Trim()) : -1,
                bookentry = _newFVU && _formType == FormType.Form26 ? Common.ConvertToInt(c.remain.Split(Convert.ToChar("^"))[38].Trim()) : -1,
                grossTaxSeqNo = Common.ConvertToInt(SessionHelper.Current.FinYear) >= 2016 && _formType == FormType.Form26 ? c.remain.Split(Convert.ToChar("^"))[39].Trim() : string.Empty,
                grossSoChargeTaxSeqNo = Common.ConvertToInt(SessionHelper.Current.FinYear) >= 2016 && _formType == FormType.Form26 ? c.remain.Split(Convert.ToChar("^"))[40].Trim() : string.Empty,
                grossTaxCessSeqNo = Common.ConvertToInt(SessionHelper.Current.FinYear) >= 2016 && _formType == FormType.Form26 ? c.remain.Split(Convert.ToChar("^"))[41].Trim() : string.Empty,
                grossTotalTaxSeqNo = Common.ConvertToInt(SessionHelper.Current.FinYear) >= 2016 && _formType == FormType.Form26 ? c.remain.Split(Convert.ToChar("^"))[42].Trim() : string.Empty

            }).ToList();

        {
            // ToNullDataTable turns the list of anonymous rows into a DataTable for DB.BulkInsert.
            // The boolean from BulkInsert decides both the log line and the method's return value.
            DataTable corrDeductionDetail = ToNullDataTable(corrDeduction);
            WriteLogFile("*******Bulk Insert CORRDEDUCTIONDETAIL********", LogFilePath);
            if (DB.BulkInsert(corrDeductionDetail, "CORRDEDUCTIONDETAIL"))
            {
                WriteLogFile("*******Bulk Insert Done********", LogFilePath);
                corrDeductionDetail = null;
                return true;
            }

            WriteLogFile("*******Bulk Insert Failed********", LogFilePath);
            corrDeductionDetail = null;
            return false;
        }
    }

    /// <summary>
    /// Returns its argument as int?. Called with null, it gives quarterTotalAmt and challanAmount a
    /// nullable int type, because an anonymous-type member cannot be set from a bare null literal.
    /// </summary>
    private int? GetNullableInt(int? value)
    {
        return value.HasValue ? Convert.ToInt32(value) : (int?)null;
    }
    /// <summary>
    /// Returns its argument as double?, with null passing through unchanged.
    /// </summary>
    private double? GetNullableDouble(double? value)
    {
        return value.HasValue ? Convert.ToDouble(value) : (double?)null;
    }
    /// <summary>
    /// Wraps a DateTime in DateTime?; the result is never null.
    /// </summary>
    private DateTime? GetNullableDate(DateTime date)
    {
        return date;
    }

    /// <summary>
    /// Inserts rows for deduction records that need new deduction rows, with no match against
    /// existing deductions. It returns the bulk insert result. Records are still paired with their
    /// challan and deductee, and any record lacking either one is dropped.
    /// </summary>
    public Boolean GetDeductionListForRemainingDeduction(IEnumerable<string> remainDeductions, DateTime currentDate, Boolean IsNonemployee, IEnumerable<string> challanList, string allPan, List<TaxSections> sections)
    {

        // The log file path is built the same way as in CreateDeductionListForOthers.
        string LogFilePath = Server.MapPath("~");
        LogFilePath += "\\LogCorrUpload.txt";
        WriteLogFile("*******Inside GetDeductionListForRemainingDeduction function********", LogFilePath);

        // A financial year above 2012 chooses the same newer-layout fields as in
        // CreateDeductionListForOthers.
        Boolean _newFVU = Common.ConvertToInt(SessionHelper.Current.FinYear) > 2012;
        BankFacade bankFacade = new BankFacade();
        List<Bank> banks = bankFacade.GetBanksDetail();
        // This is the starting serial number for the branch, form type and quarter. The select
        // runs ++serialNo once for each output row while ToList enumerates. So if 40 is returned,
        // three rows get 41, 42 and 43, in the order of remainDeductions after the joins.
        var serialNo = new CorrectionFacade().GetCorrDeductionSNo(SessionHelper.Current.SelectedBranchID, (int)_formType, (int)_quarter);
        WriteLogFile("*******Before GetCorrDeducteeDetail function********", LogFilePath);
        // Deductee rows are filtered by branch, form type, quarter, the non-employee flag and
        // allPan, as in CreateDeductionListForOthers.
        DataTable deductees = new CorrectionFacade().GetCorrDeducteeDetail(SessionHelper.Current.SelectedBranchID, (int)_formType, (int)_quarter, IsNonemployee, false, allPan);
        WriteLogFile("*******After GetCorrDeducteeDetail function********", LogFilePath);
        WriteLogFile("*******corrDeduction linq********", LogFilePath);
        // There are two join stages only: challan by the field 3 text, then deductee by name, PAN,
        // code and PAN reference. No nil-challan substitution takes place here. For Form24 the
        // code part is 0 on both sides, and for other forms field 7 goes through Convert.ToInt32,
        // which throws on non-numeric text.
        var corrDeduction = (from c in
                                 from remain in remainDeductions.AsEnumerable()
                                 join challans in challanList
                                 on remain.Split(Convert.ToChar("^"))[3] equals challans.Split(Convert.ToChar("^"))[3]
                                 select new { remain, challans }
                             join deductee in deductees.AsEnumerable()
                               on new
                               {
                                   // The deductee name, PAN and PAN reference are trimmed and
                                   // upper-cased on both sides before comparing.
                                   name = c.remain.Split(Convert.ToChar("^"))[12].Trim().ToUpper(),
                                   reference = c.remain.Split(Convert.ToChar("^"))[9].Trim().ToUpper(),
                                   code = _formType != FormType.Form24 ? Convert.ToInt32(c.remain.Split(Convert.ToChar("^"))[7]) : 0,
                                 panref = c.remain.Split(Convert.ToChar("^"))[11].Trim().ToUpper()
                                 }
                                 equals new { name = deductee.Field<string>("NAME").Trim().ToUpper(), reference = deductee.Field<string>("PAN").Trim().ToUpper(), code = _formType != FormType.Form24 ? deductee.Field<int>("CODE") : 0, panref = deductee.Field<string>("PANREFERENCE").Trim().ToUpper() }
                             select new
                             {
                                 // New rows get deduction ID 0 and the next serial number. The
                                 // section is resolved by GetSectionID from field 33 of the record
                                 // on the new layout, or field 20 of the challan otherwise. The
                                 // other columns are derived from the record fields in the same
                                 // way as in CreateDeductionListForOthers.
                                 branchID = SessionHelper.Current.SelectedBranchID,
                                 formType = _formType,
                                 quarter = _quarter,
                                 deductionSerialNo = ++serialNo,
                                 deductionID = 0,
                                 deducteeSerialNo = deductee.Field<int>("DEDUCTEESERIALNO"),
                                 challanNo = Convert.ToInt32(c.remain.Split(Convert.ToChar("^"))[3]),
                                 ereturnID = Convert.ToInt32(c.remain.Split(Convert.ToChar("^"))[4]),
                                 sectionID = GetSectionID(_newFVU ? c.remain.Split(Convert.ToChar("^"))[33] : c.challans.Split(Convert.ToChar("^"))[20], (int)_formType, false, sections),
                                 contractNo = "",
                                 paymentAmount = Convert.ToDecimal((c.remain.Split(Convert.ToChar("^"))[21].Trim()) == string.Empty ? "0" : c.remain.Split(Convert.ToChar("^"))[21].Trim()),
                                 paymentDate = c.remain.Split(Convert.ToChar("^"))[22].Trim() != "" ? new DateTime(Convert.ToInt32(c.remain.Split(Convert.ToChar("^"))[22].Substring(4)), Convert.ToInt32(c.remain.Split(Convert.ToChar("^"))[22].Substring(2, 2)), Convert.ToInt32(c.remain.Split(Convert.ToChar("^"))[22].Substring(0, 2))) : currentDate,
                                 totalTax = Convert.ToDecimal((c.remain.Split(Convert.ToChar("^"))[25].Trim()) == string.Empty ? "0" : c.remain.Split(Convert.ToChar("^"))[25].Trim()),
                                 taxDeducted = Convert.ToDecimal((c.remain.Split(Convert.ToChar("^"))[13].Trim()) == string.Empty ? "0" : c.remain.Split(Convert.ToChar("^"))[13].Trim()),
                                 incomeTax = 0,
                                 incomeTaxExpences = 0,
                                 infoIncomeTax = Convert.ToDecimal((c.remain.Split(Convert.ToChar("^"))[14].Trim()) == string.Empty ? "0" : c.remain.Split(Convert.ToChar("^"))[14].Trim()),
                                 surcharge = 0,
                                 surchargeExpences = 0,
                                 infoSurcharge = Convert.ToDecimal((c.remain.Split(Convert.ToChar("^"))[15].Trim()) == string.Empty ? "0" : c.remain.Split(Convert.ToChar("^"))[15].Trim()),
                                 educationCess = 0,
                                 deductionCess = 1,
                                 infoEductionCess = Convert.ToDecimal((c.remain.Split(Convert.ToChar("^"))[25].Trim()) == string.Empty ? "0" : c.remain.Split(Convert.ToChar("^"))[25].Trim()),
                                 infoTotalTax = Convert.ToDecimal((c.remain.Split(Convert.ToChar("^"))[16].Trim()) == string.Empty ? "0" : c.remain.Split(Convert.ToChar("^"))[16].Trim()),
                                 deductionStatus = 0,
                                 dateOfTDSDeposited = (Common.ConvertToDouble(c.remain.Split(Convert.ToChar("^"))[13]) > 0) ? (c.remain.Split(Convert.ToChar("^"))[23].Trim() != "" ? new DateTime(Convert.ToInt32(c.remain.Split(Convert.ToChar("^"))[23].Substring(4)), Convert.ToInt32(c.remain.Split(Convert.ToChar("^"))[23].Substring(2, 2)), Convert.ToInt32(c.remain.Split(Convert.ToChar("^"))[23].Substring(0, 2))) : currentDate) : (Nullable<DateTime>)null,
                                 fileAcknowledgement = c.remain.Split(Convert.ToChar("^"))[27].Trim() == "Y" ? 1 : 0,
                                 status = c.remain.Split(Convert.ToChar("^"))[29].Trim().ToUpper() == "A" ? 1 : c.remain.Split(Convert.ToChar("^"))[29].Trim().ToUpper() == "B" ? 2 : c.remain.Split(Convert.ToChar("^"))[29].Trim().ToUpper() == "C" ? 3 : c.remain.Split(Convert.ToChar("^"))[29].Trim().ToUpper() == "T" ? 4 : c.remain.Split(Convert.ToChar("^"))[29].Trim().ToUpper() == "Y" ? 5 : c.remain.Split(Convert.ToChar("^"))[29].Trim().ToUpper() == "Z" ? 7 : c.remain.Split(Convert.ToChar("^"))[29].Trim().ToUpper() == "S" ? 6 : c.remain.Split(Convert.ToChar("^"))[29].Trim().ToUpper() == "R" ? 8 : 0,
                                 lowerTax = c.remain.Split(Convert.ToChar("^"))[26].Trim() == "Y" ? 1 : 0,
                                 explanation = "",
                                 rectified = 0,
                                 regimeID = 1,
                                 quarterTotalAmt = GetNullableInt(null),
                                 challanAmount = GetNullableInt(null),
                                 natureofPayment = _newFVU ? c.remain.Split(Convert.ToChar("^"))[34].Trim() : string.Empty,
                                 stateremitted = _newFVU && _formType == FormType.Form26 ? (c.remain.Split(Convert.ToChar("^"))[35].Trim().Length > 0 ? Convert.ToChar(c.remain.Split(Convert.ToChar("^"))[35].Trim()) : ' ') : ' ',
                                 timecode = _newFVU && _formType == FormType.Form26 ? c.remain.Split(Convert.ToChar("^"))[37].Trim() : string.Empty,
                                 taxregimeforAY = _newFVU && _formType == FormType.Form26 ? Common.ConvertToInt(c.remain.Split(Convert.ToChar("^"))[36].Trim()) : -1,
                                 bookentry = _newFVU && _formType == FormType.Form26 ? Common.ConvertToInt(c.remain.Split(Convert.ToChar("^"))[38].Trim()) : -1,
                                 grossTaxSeqNo = Common.ConvertToInt(SessionHelper.Current.FinYear) >= 2016 && _formType == FormType.Form26 ? c.remain.Split(Convert.ToChar("^"))[39].Trim() : string.Empty,
                                 grossSoChargeTaxSeqNo = Common.ConvertToInt(SessionHelper.Current.FinYear) >= 2016 && _formType == FormType.Form26 ? c.remain.Split(Convert.ToChar("^"))[40].Trim() : string.Empty,
                                 grossTaxCessSeqNo = Common.ConvertToInt(SessionHelper.Current.FinYear) >= 2016 && _formType == FormType.Form26 ? c.remain.Split(Convert.ToChar("^"))[41].Trim() : string.Empty,
                                 grossTotalTaxSeqNo = Common.ConvertToInt(SessionHelper.Current.FinYear) >= 2016 && _formType == FormType.Form26 ? c.remain.Split(Convert.ToChar("^"))[42].Trim() : string.Empty
                             }).ToList();

        // The rows go through the same conversion and bulk insert into CORRDEDUCTIONDETAIL as in
        // CreateDeductionListForOthers. The BulkInsert result picks the log line and becomes the
        // return value.
        DataTable corrDeductionDetail = ToNullDataTable(corrDeduction);
        WriteLogFile("*******Before Bulk Insert CORRDEDUCTIONDETAIL********", LogFilePath);
        if (DB.BulkInsert(corrDeductionDetail, "CORRDEDUCTIONDETAIL"))
        {
            WriteLogFile("*******Bulk Insert CORRDEDUCTIONDETAIL Done********", LogFilePath);
            corrDeductionDetail = null;
            return true;
        }

        WriteLogFile("*******Bulk Insert CORRDEDUCTIONDETAIL Failed********", LogFilePath);
        corrDeductionDetail = null;
        return false;
    }

    #endregion
}
