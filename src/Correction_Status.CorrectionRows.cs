/*
 * Turns '^'-delimited correction lines into deduction objects and into anonymous objects that set
 * a parsed line beside a stored deduction record. It also builds new deductee and bank challan
 * records and splits salary section 16 amounts into slots. Most methods come in pairs. One reads a
 * line (c.rows or c.ded, plus c.challans), and its counterpart projects a stored deduction into
 * the same property names, order and intended types. The line layout is shared by all readers:
 * field 3 is the challan id, 4 the return id, 13 to 16 and 21 the amounts, and 22 a day-month-year
 * date. The section code comes from field 33 when _newFVU is set, or from field 20 of the challan
 * line. The serialNo and deducteeSNo counters advance once per record built, and salarySections
 * must be loaded before any section 16 split.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Jalsano.Framework;
using Jalsano.TDS.BusinessObjects;
using Jalsano.TDS.BusinessObjects.EReturn;
using System.Linq;


public partial class Correction_Status : BasePage, ICallbackEventHandler
{
    /// <summary>
    /// This holds the row number from the most recent GetSalaryRowNo call; it is 0 before any call.
    /// </summary>
    private int lastSalaryRowNo;
    /// <summary>
    /// Holds the row number from the most recent GetRowNo call; it is 0 before any call.
    /// </summary>
    private int lastrowno;
    /// <summary>
    /// Supplies SERIALNO for GetBankChallanDetails and is post-incremented on each call, so
    /// consecutive challans get consecutive numbers starting from its current value.
    /// </summary>
    private int serialNo;
    /// <summary>
    /// Lookup list that GetSalarySection16Amounts searches by SectionName to find a SectionID; it
    /// must be filled before that method runs.
    /// </summary>
    private List<SalarySections> salarySections;

    #region "CertificateCorrection"
    /// <summary>
    /// Builds a deduction from one line, reading DEDUCTEECODE from field 7 except on Form24, where
    /// it is 0. The line needs at least 23 fields, or 34 when _newFVU is set; otherwise the challan
    /// line needs at least 21, or indexing throws.
    /// </summary>
    private deduction GetEachDeductionCert(string rows, string challans)
    {
        deduction _deduction = new deduction();
        _deduction.NAME = rows.Split('^')[12].Trim();
        _deduction.PAN = rows.Split('^')[9].Trim().ToUpper();
        _deduction.DEDUCTEECODE = (_formType == Jalsano.Framework.FormType.Form24) ? 0 : Jalsano.Framework.Common.ConvertToInt(rows.Split('^')[7]);
        _deduction.PANREFERENCE = rows.Split('^')[11].Trim().ToUpper();
        // Field 3 becomes 0 when it appears in NilChallanNos; otherwise it is converted to an int.
        _deduction.CHALLANERETURNID = ((NilChallanNos.Contains(rows.Split('^')[3])) ? 0 : (Common.ConvertToInt(rows.Split('^')[3])));
        _deduction.ERETURNID = Common.ConvertToInt(rows.Split('^')[4]);
        // With _newFVU the section code is taken from the deduction line itself (field 33);
        // without it, from field 20 of the challan line.
        _deduction.SECTIONID = GetSectionID(((_newFVU) ? (rows.Split('^')[33]) : (challans.Split('^')[20])), Convert.ToInt32(_formType), false, sections);
        _deduction.INCOMETAX = Common.ConvertToDouble(rows.Split('^')[13]);
        _deduction.SURCHARGE = Common.ConvertToDouble(rows.Split('^')[14]);
        _deduction.EDUCATIONCESS = Common.ConvertToDouble(rows.Split('^')[15]);
        _deduction.TOTALDEDUCTED = Common.ConvertToDouble(rows.Split('^').GetValue(16));
        _deduction.PAYMENTMADE = Common.ConvertToDouble(rows.Split('^')[21]);
        // Field 22 is read as two day digits, two month digits and the year from position 4
        // onward, so a value "ddMMyyyy" yields new DateTime(yyyy, MM, dd). A value shorter than 4
        // characters or an out-of-range day or month throws; an empty field falls back to
        // currentDate.
        _deduction.PAYMENTDATE = ((rows.Split('^')[22]) != "") ? (new DateTime(Convert.ToInt32(rows.Split('^')[22].Substring(4)), Convert.ToInt32(rows.Split('^')[22].Substring(2, 2)), Convert.ToInt32(rows.Split('^')[22].Substring(0, 2)))) : currentDate;
        return _deduction;
    }

    /// <summary>
    /// Projects only the amount, section and id fields of a line into an anonymous object whose
    /// property names and order match ReturnExistingDedCert. C# treats two anonymous objects as
    /// equal by value only when names, order and property types all match, so both methods must
    /// change together.
    /// </summary>
    private object ReturnDedCert(dynamic c)
    {
        int section_id = GetSectionID(((_newFVU) ? (c.rows.Split('^')[33]) : (c.challans.Split('^')[20])), Convert.ToInt32(_formType), false, sections);
        int challanerid = ((NilChallanNos.Contains(c.rows.Split('^')[3])) ? 0 : (Common.ConvertToInt(c.rows.Split('^')[3])));
        int returnid = Common.ConvertToInt(c.rows.Split('^')[4]);
        double incometax = Common.ConvertToDouble(c.rows.Split('^')[13]);
        double surcharge = Common.ConvertToDouble(c.rows.Split('^')[14]);
        double educationcess = Common.ConvertToDouble(c.rows.Split('^')[15]);
        double totaldeducted = Common.ConvertToDouble(c.rows.Split('^').GetValue(16));
        double paymentmade = Common.ConvertToDouble(c.rows.Split('^')[21]);
        // An empty date field falls back to currentDate through GetNullableDate, the same call
        // ReturnExistingDedCert uses, so both sides carry a nullable date.
        DateTime? paymentdate =((c.rows.Split('^')[22]) != "") ? (new DateTime(Convert.ToInt32(c.rows.Split('^')[22].Substring(4)), Convert.ToInt32(c.rows.Split('^')[22].Substring(2, 2)), Convert.ToInt32(c.rows.Split('^')[22].Substring(0, 2)))) : GetNullableDate(currentDate, currentDate);
        return new { SECTIONID = section_id, CHALLANERETURNID = challanerid, ERETURNID = returnid, INCOMETAX = incometax, SURCHARGE = surcharge, EDUCATIONCESS = educationcess, TOTALDEDUCTED = totaldeducted, PAYMENTMADE = paymentmade, PAYMENTDATE = paymentdate };
    }

    /// <summary>
    /// Stored-side counterpart of ReturnDedCert; the PAYMENTDATE goes through GetNullableDate with
    /// currentDate, matching the fallback of the line side.
    /// </summary>
    private object ReturnExistingDedCert(deduction exist)
    {
        return new { exist.SECTIONID, exist.CHALLANERETURNID, exist.ERETURNID, exist.INCOMETAX, exist.SURCHARGE, exist.EDUCATIONCESS, exist.TOTALDEDUCTED, exist.PAYMENTMADE, PAYMENTDATE = (GetNullableDate((exist.PAYMENTDATE), currentDate)) };
    }

    /// <summary>
    /// Same parsing as GetEachDeductionCert, except DEDUCTEECODE is copied from the existing
    /// deduction instead of field 7.
    /// </summary>
    private deduction GetEach(dynamic c, deduction exist)
    {
        deduction _deduction = new deduction();
        _deduction.NAME = c.rows.Split('^')[12].Trim();
        _deduction.PAN = c.rows.Split('^')[9].Trim().ToUpper();
        // On Form24 the code is forced to 0 whatever exist holds.
        _deduction.DEDUCTEECODE = (_formType == Jalsano.Framework.FormType.Form24) ? 0 : exist.DEDUCTEECODE;
        _deduction.PANREFERENCE = c.rows.Split('^')[11].Trim().ToUpper();
        _deduction.CHALLANERETURNID = ((NilChallanNos.Contains(c.rows.Split('^')[3])) ? 0 : (Common.ConvertToInt(c.rows.Split('^')[3])));
        _deduction.ERETURNID = Common.ConvertToInt(c.rows.Split('^')[4]);
        _deduction.SECTIONID = GetSectionID(((_newFVU) ? (c.rows.Split('^')[33]) : (c.challans.Split('^')[20])), Convert.ToInt32(_formType), false, sections);
        _deduction.INCOMETAX = Common.ConvertToDouble(c.rows.Split('^')[13]);
        _deduction.SURCHARGE = Common.ConvertToDouble(c.rows.Split('^')[14]);
        _deduction.EDUCATIONCESS = Common.ConvertToDouble(c.rows.Split('^')[15]);
        _deduction.TOTALDEDUCTED = Common.ConvertToDouble(c.rows.Split('^').GetValue(16));
        _deduction.PAYMENTMADE = Common.ConvertToDouble(c.rows.Split('^')[21]);
        _deduction.PAYMENTDATE = ((c.rows.Split('^')[22]) != "") ? (new DateTime(Convert.ToInt32(c.rows.Split('^')[22].Substring(4)), Convert.ToInt32(c.rows.Split('^')[22].Substring(2, 2)), Convert.ToInt32(c.rows.Split('^')[22].Substring(0, 2)))) : currentDate;
        return _deduction;
    }
    #endregion

    #region "StaticCorrectionReturn"
    /// <summary>
    /// Reads every field from c.ded rather than c.rows and returns the full set, name and PAN
    /// included, in the order ReturnDedData mirrors.
    /// </summary>
    private object ReturnDedLineData(dynamic c)
    {
        string name = c.ded.Split('^')[12].Trim();
        string pan = c.ded.Split('^')[9].Trim().ToUpper();
        int deducteecode = ((_formType == FormType.Form24) ? 0 : (Common.ConvertToInt(c.ded.Split('^').GetValue(7))));
        string panReference = c.ded.Split('^')[11].Trim().ToUpper();
        int challslno = ((NilChallanNos.Contains(c.ded.Split('^')[3])) ? 0 : (Common.ConvertToInt(c.ded.Split('^')[3])));
        int deducteslno = Common.ConvertToInt(c.ded.Split('^')[4]);
        int sectionid = GetSectionID(((_newFVU) ? (c.ded.Split('^')[33]) : (c.challans.Split('^')[20])), Convert.ToInt32(_formType), false, sections);

        double incometax = (c.ded.Split('^')[13] == "") ? 0 : Convert.ToDouble(c.ded.Split('^').GetValue(13));
        double surcharge = (c.ded.Split('^')[14] == "") ? 0 : Convert.ToDouble(c.ded.Split('^').GetValue(14));
        double educationcess = (c.ded.Split('^')[15] == "") ? 0 : Convert.ToDouble(c.ded.Split('^').GetValue(15));
        double paymentmade = (c.ded.Split('^')[21] == "") ? 0 : Convert.ToDouble(c.ded.Split('^').GetValue(21));
        // Total deducted uses the same rule by substituting "0" for an empty field, so "" gives 0
        // and "250" gives 250.
        double totaldeducted = Convert.ToDouble((c.ded.Split('^')[16] != "") ? (c.ded.Split('^')[16]) : "0");
        DateTime? paymentdate =((c.ded.Split('^')[22]) != "") ? (new DateTime(Convert.ToInt32(c.ded.Split('^')[22].Substring(4)), Convert.ToInt32(c.ded.Split('^')[22].Substring(2, 2)), Convert.ToInt32(c.ded.Split('^')[22].Substring(0, 2)))) : GetNullableDate(currentDate, currentDate);
        return new { NAME = name, PAN = pan, DEDUCTEECODE = deducteecode, PANREFERENCE = panReference, CHALLANERETURNID = challslno, ERETURNID = deducteslno, SECTIONID = sectionid, INCOMETAX = incometax, SURCHARGE = surcharge, EDUCATIONCESS = educationcess, PAYMENTMADE = paymentmade, TOTALDEDUCTED = totaldeducted, PAYMENTDATE = paymentdate };
    }

    private object ReturnDedData(deduction remain)
    {
        // This is the stored-side counterpart of ReturnDedLineData; keep the order NAME through
        // TOTALDEDUCTED, then PAYMENTDATE.
        return new { remain.NAME, remain.PAN, remain.DEDUCTEECODE, remain.PANREFERENCE, remain.CHALLANERETURNID, remain.ERETURNID, remain.SECTIONID, remain.INCOMETAX, remain.SURCHARGE, remain.EDUCATIONCESS, remain.PAYMENTMADE, remain.TOTALDEDUCTED, PAYMENTDATE = GetNullableDate((remain.PAYMENTDATE), currentDate) };
    }

    /// <summary>
    /// Same projection as ReturnDedCert, paired here with ReturnDedExistingData.
    /// </summary>
    private object ReturnDedAmountData(dynamic c)
    {
        int section_id = GetSectionID(((_newFVU) ? (c.rows.Split('^')[33]) : (c.challans.Split('^')[20])), Convert.ToInt32(_formType), false, sections);
        int challanerid = ((NilChallanNos.Contains(c.rows.Split('^')[3])) ? 0 : (Common.ConvertToInt(c.rows.Split('^')[3])));
        int returnid = Common.ConvertToInt(c.rows.Split('^')[4]);
        double incometax = Common.ConvertToDouble(c.rows.Split('^')[13]);
        double surcharge = Common.ConvertToDouble(c.rows.Split('^')[14]);
        double educationcess = Common.ConvertToDouble(c.rows.Split('^')[15]);
        double totaldeducted = Common.ConvertToDouble(c.rows.Split('^').GetValue(16));
        double paymentmade = Common.ConvertToDouble(c.rows.Split('^')[21]);
        DateTime? paymentdate =((c.rows.Split('^')[22]) != "") ? (new DateTime(Convert.ToInt32(c.rows.Split('^')[22].Substring(4)), Convert.ToInt32(c.rows.Split('^')[22].Substring(2, 2)), Convert.ToInt32(c.rows.Split('^')[22].Substring(0, 2)))) : GetNullableDate(currentDate, currentDate);
        return new { SECTIONID = section_id, CHALLANERETURNID = challanerid, ERETURNID = returnid, INCOMETAX = incometax, SURCHARGE = surcharge, EDUCATIONCESS = educationcess, TOTALDEDUCTED = totaldeducted, PAYMENTMADE = paymentmade, PAYMENTDATE = paymentdate };
    }

    private object ReturnDedExistingData(deduction exist)
    {
        // This is the stored-side counterpart of ReturnDedAmountData.
        return new { exist.SECTIONID, exist.CHALLANERETURNID, exist.ERETURNID, exist.INCOMETAX, exist.SURCHARGE, exist.EDUCATIONCESS, exist.TOTALDEDUCTED, exist.PAYMENTMADE, PAYMENTDATE = (GetNullableDate((exist.PAYMENTDATE), currentDate)) };
    }

    /// <summary>
    /// Builds a deduction carrying only ids, section, amounts and date. NAME, PAN and PANREFERENCE
    /// are empty strings and DEDUCTEECODE is 0; exist is not read.
    /// </summary>
    private deduction GetEachDeducteeData(dynamic c, deduction exist)
    {
        deduction _deduction = new deduction();
        _deduction.NAME = "";
        _deduction.PAN = "";
        _deduction.DEDUCTEECODE = 0;
        _deduction.PANREFERENCE = "";
        _deduction.CHALLANERETURNID = ((NilChallanNos.Contains(c.rows.Split('^')[3])) ? 0 : (Common.ConvertToInt(c.rows.Split('^')[3])));
        _deduction.ERETURNID = Common.ConvertToInt(c.rows.Split('^')[4]);
        _deduction.SECTIONID = GetSectionID(((_newFVU) ? (c.rows.Split('^')[33]) : (c.challans.Split('^')[20])), Convert.ToInt32(_formType), false, sections);
        _deduction.INCOMETAX = Common.ConvertToDouble(c.rows.Split('^')[13]);
        _deduction.SURCHARGE = Common.ConvertToDouble(c.rows.Split('^')[14]);
        _deduction.EDUCATIONCESS = Common.ConvertToDouble(c.rows.Split('^')[15]);
        _deduction.TOTALDEDUCTED = Common.ConvertToDouble(c.rows.Split('^').GetValue(16));
        _deduction.PAYMENTMADE = Common.ConvertToDouble(c.rows.Split('^')[21]);
        _deduction.PAYMENTDATE = ((c.rows.Split('^')[22]) != "") ? (new DateTime(Convert.ToInt32(c.rows.Split('^')[22].Substring(4)), Convert.ToInt32(c.rows.Split('^')[22].Substring(2, 2)), Convert.ToInt32(c.rows.Split('^')[22].Substring(0, 2)))) : currentDate;
        return _deduction;
    }

    /// <summary>
    /// Builds a new deductee record from the stored name, PAN and PAN reference in remain.
    /// Senior-citizen, employment-period and PAN flag values come from rows, and the remaining
    /// fields take fixed defaults.
    /// </summary>
    private object GetReworkedDeducteeDetails(dynamic rows, eReturnDeductees remain)
    {
        // DEDUCTEEID is -1 and SERIALNO takes deducteeSNo before incrementing it, so a counter at
        // 5 gives serial 5 and leaves 6 for the next record.
        return new { BRANCHID = SessionHelper.Current.SelectedBranchID, FORMTYPE = (int)_formType, QUARTER = (int)_quarter, SERIALNO = (deducteeSNo++), DEDUCTEEID = -1, EMPLOYEEID = 0, NAME = remain.DeducteeName, FATHERNAME = "", ADDRESS1 = "", ADDRESS2 = "", ADDRESS3 = "", CITY = "", STATEID = stateID, PINCODE = "", DEDUCTEECODE = 0, ISSENIORCITIZEN = rows.ISSENIORCITIZEN, DESIGNATION = "", EMPLOYEMENTFROM = rows.EMPLOYEMENTFROM, EMPLOYEMENTTO = rows.EMPLOYEMENTTO, EMAIL = "", PHONE = "", PAN = remain.PAN, PANREFERENCE = remain.PanReference, EMPLOYEEREFERENCE = "", REMARKS = "", ISACTIVE = 1, STATUS = 1, PANFLAG = (rows.PANFLAG), PANCOUNTER = rows.PANCOUNTER };
    }

    /// <summary>
    /// Produces the same record shape and values as GetReworkedDeducteeDetails, and it also
    /// advances deducteeSNo.
    /// </summary>
    private object GetAddedDeducteeDetails(dynamic rows, eReturnDeductees remain)
    {
        return new { BRANCHID = SessionHelper.Current.SelectedBranchID, FORMTYPE = (int)_formType, QUARTER = (int)_quarter, SERIALNO = (deducteeSNo++), DEDUCTEEID = -1, EMPLOYEEID = 0, NAME = remain.DeducteeName, FATHERNAME = "", ADDRESS1 = "", ADDRESS2 = "", ADDRESS3 = "", CITY = "", STATEID = stateID, PINCODE = "", DEDUCTEECODE = 0, ISSENIORCITIZEN = rows.ISSENIORCITIZEN, DESIGNATION = "", EMPLOYEMENTFROM = rows.EMPLOYEMENTFROM, EMPLOYEMENTTO = rows.EMPLOYEMENTTO, EMAIL = "", PHONE = "", PAN = remain.PAN, PANREFERENCE = remain.PanReference, EMPLOYEEREFERENCE = "", REMARKS = "", ISACTIVE = 1, STATUS = 1, PANFLAG = (rows.PANFLAG), PANCOUNTER = rows.PANCOUNTER };
    }
    #endregion

    #region "SalaryCorrection"
    /// <summary>
    /// Parses the leading field of a salary line as the row number and records it in
    /// lastSalaryRowNo; "7^..." gives 7. An empty or non-numeric first field makes Convert.ToInt32
    /// throw.
    /// </summary>
    private object GetSalaryRowNo(string lines)
    {
        int rowno = Convert.ToInt32(lines.Split('^')[0].Trim());
        lastSalaryRowNo = rowno;
        return new { rowno };
    }

    /// <summary>
    /// Same as GetSalaryRowNo but records the value in lastrowno.
    /// </summary>
    private object GetRowNo(string lines)
    {
        int rowno = Convert.ToInt32(lines.Split('^')[0].Trim());
        lastrowno = rowno;
        return new { rowno };
    }
    #endregion

    #region "ChallanCorrection"
    /// <summary>
    /// bank may be null. The bank ids then become 0 rather than throwing.
    /// </summary>
    private object GetBankChallanDetails(dynamic lines, Bank bank)
    {
        // The CORR fields start as copies of the originals (challan number, voucher, bank, paid
        // date). TOTALDEPOSITED equals CHALLANTOTAL and PENALTY is 0, while ENTRYDATE and
        // CHEQUEDATE come from currentDate. CHALLANID and PARENTID are empty nullable ints, and
        // FEE and MINORHEAD are taken from lines only when _newFVU is set, otherwise 0. SERIALNO
        // post-increments serialNo.
        return new
        {
            BRANCHID = SessionHelper.Current.SelectedBranchID,
            FORMTYPE = (int)_formType,
            QUARTER = (int)_quarter,
            SERIALNO = (serialNo++),
            CHALLANID = GetNullableInt(default(int?)),
            SECTIONID = lines.SECTIONID,
            INCOMETAX = lines.INCOMETAX,
            SURCHARGE = lines.SURCHARGE,
            EDUCATIONCESS = lines.EDUCATIONCESS,
            INTEREST = lines.INTEREST,
            PENALTY = 0d,
            OTHERS = lines.OTHERS,
            CHALLANTOTAL = lines.CHALLANTOTAL,
            TOTALDEPOSITED = lines.CHALLANTOTAL,
            CHALLANERETURNID = lines.CHALLANERETURNID,
            LINKEDCOUNT = lines.LINKEDCOUNT,
            ISNILCHALLAN = lines.ISNILCHALLAN,
            ISUPDATEDCHALLAN = lines.ISUPDATEDCHALLAN,
            MODEOFPAYMENT = lines.MODEOFPAYMENT,
            BANKCHALLANO = lines.BANKCHALLANO,
            CORRBANKCHALLANO = lines.BANKCHALLANO,
            TRNVOUCHERNO = lines.TRNVOUCHERNO,
            CORRTRNVOUCHERNO = lines.TRNVOUCHERNO,
            BANKID = (bank != null) ? bank.BankId : 0,
            CORRBANKID = (bank != null) ? bank.BankId : 0,
            CHALLANPAIDDATE = lines.CHALLANPAIDDATE,
            CORRCHALLANPAIDDATE = lines.CHALLANPAIDDATE,
            ENTRYDATE = GetNullableDate(currentDate, currentDate),
            ISBOOKENTRY = 0,
            CHEQUENO = lines.CHEQUENO,
            CHEQUEDATE = GetNullableDate(currentDate, currentDate),
            REMARKS = "",
            NARRATION = "",
            TVRECEIPTNUMBER = lines.TVRECEIPTNUMBER,
            STATUS = 1,
            PARENTID = GetNullableInt(default(int?)),
            EXPECTEDID = lines.EXPECTEDID,
            CHALLANEDITMODE = lines.CHALLANEDITMODE,
            PENDINGAMOUNT = lines.PENDINGAMOUNT,
            FEE = (_newFVU) ? lines.FEE : 0d,
            MINORHEAD = (_newFVU) ? lines.MINORHEAD : 0d
        };
    }
    #endregion
    #region "BankCorrection"
    /// <summary>
    /// This is the bank-correction form of ReturnDedLineData, without the name, PAN and code fields.
    /// </summary>
    private object GetEachBankDetails(dynamic c)
    {
        // Field 3 is zeroed for nil challans exactly as in the deduction readers.
        int challslno = ((NilChallanNos.Contains(c.ded.Split('^')[3])) ? 0 : (Common.ConvertToInt(c.ded.Split('^')[3])));
        int deducteslno = Common.ConvertToInt(c.ded.Split('^')[4]);
        int sectionid = GetSectionID(((_newFVU) ? (c.ded.Split('^')[33]) : (c.challans.Split('^')[20])), Convert.ToInt32(_formType), false, sections);

        double incometax = (c.ded.Split('^')[13] == "") ? 0 : Convert.ToDouble(c.ded.Split('^').GetValue(13));
        double surcharge = (c.ded.Split('^')[14] == "") ? 0 : Convert.ToDouble(c.ded.Split('^').GetValue(14));
        double educationcess = (c.ded.Split('^')[15] == "") ? 0 : Convert.ToDouble(c.ded.Split('^').GetValue(15));
        double paymentmade = (c.ded.Split('^')[21] == "") ? 0 : Convert.ToDouble(c.ded.Split('^').GetValue(21));
        // An empty total becomes "0" before conversion.
        double totaldeducted = Convert.ToDouble((c.ded.Split('^')[16] != "") ? (c.ded.Split('^')[16]) : "0");
        // Uses the same date layout and currentDate fallback as the other readers.
        DateTime? paymentdate =((c.ded.Split('^')[22]) != "") ? (new DateTime(Convert.ToInt32(c.ded.Split('^')[22].Substring(4)), Convert.ToInt32(c.ded.Split('^')[22].Substring(2, 2)), Convert.ToInt32(c.ded.Split('^')[22].Substring(0, 2)))) : GetNullableDate(currentDate, currentDate);
        return new { CHALLANERETURNID = challslno, ERETURNID = deducteslno, SECTIONID = sectionid, INCOMETAX = incometax, SURCHARGE = surcharge, EDUCATIONCESS = educationcess, PAYMENTMADE = paymentmade, TOTALDEDUCTED = totaldeducted, PAYMENTDATE = paymentdate };
    }

    /// <summary>
    /// Stored-side counterpart of GetEachBankDetails, with the same names and order, ending in
    /// PAYMENTDATE.
    /// </summary>
    private object ReturnDedBankData(deduction remain)
    {
        return new { remain.CHALLANERETURNID, remain.ERETURNID, remain.SECTIONID, remain.INCOMETAX, remain.SURCHARGE, remain.EDUCATIONCESS, remain.PAYMENTMADE, remain.TOTALDEDUCTED, PAYMENTDATE = GetNullableDate((remain.PAYMENTDATE), currentDate) };
    }

    /// <summary>
    /// Reads the same fields as GetEachBankDetails into the same names and order, so its result
    /// lines up with ReturnDedBankExistingData.
    /// </summary>
    private object ReturnDedBankWithSameData(dynamic c)
    {
        int challanerid = ((NilChallanNos.Contains(c.ded.Split('^')[3])) ? 0 : (Common.ConvertToInt(c.ded.Split('^')[3])));
        int returnid = Common.ConvertToInt(c.ded.Split('^')[4]);
        int section_id = GetSectionID(((_newFVU) ? (c.ded.Split('^')[33]) : (c.challans.Split('^')[20])), Convert.ToInt32(_formType), false, sections);
        // Indexes the split array directly instead of through GetValue; the empty-to-zero rule is
        // unchanged.
        double incometax = (c.ded.Split('^')[13] == "") ? 0 : Convert.ToDouble(c.ded.Split('^')[13]);
        double surcharge = (c.ded.Split('^')[14] == "") ? 0 : Convert.ToDouble(c.ded.Split('^')[14]);
        double educationcess = (c.ded.Split('^')[15] == "") ? 0 : Convert.ToDouble(c.ded.Split('^')[15]);
        double paymentmade = (c.ded.Split('^')[21] == "") ? 0 : Convert.ToDouble(c.ded.Split('^')[21]);
        double totaldeducted = Convert.ToDouble((c.ded.Split('^')[16] != "") ? (c.ded.Split('^')[16]) : "0");
        DateTime? paymentdate =((c.ded.Split('^')[22]) != "") ? (new DateTime(Convert.ToInt32(c.ded.Split('^')[22].Substring(4)), Convert.ToInt32(c.ded.Split('^')[22].Substring(2, 2)), Convert.ToInt32(c.ded.Split('^')[22].Substring(0, 2)))) : GetNullableDate(currentDate, currentDate);
        return new { CHALLANERETURNID = challanerid, ERETURNID = returnid, SECTIONID = section_id, INCOMETAX = incometax, SURCHARGE = surcharge, EDUCATIONCESS = educationcess, PAYMENTMADE = paymentmade, TOTALDEDUCTED = totaldeducted, PAYMENTDATE = paymentdate };
    }

    private object ReturnDedBankExistingData(deduction exist)
    {
        // Matches the order of ReturnDedBankWithSameData, with PAYMENTMADE before TOTALDEDUCTED.
        return new { exist.CHALLANERETURNID, exist.ERETURNID, exist.SECTIONID, exist.INCOMETAX, exist.SURCHARGE, exist.EDUCATIONCESS, exist.PAYMENTMADE, exist.TOTALDEDUCTED, PAYMENTDATE = (GetNullableDate((exist.PAYMENTDATE), currentDate)) };
    }

    /// <summary>
    /// Returns the deductee serial number and three amount slots, for SectionID 1, 2 and 24 in that
    /// order. Field 5 of section16 names the section and field 6 holds the amount.
    /// </summary>
    private Tuple<int, double, double, double> GetSalarySection16Amounts(dynamic c, string section16)
    {
        // Only the slot whose SectionID matches gets the amount, so at most one slot is non-zero:
        // a section with SectionID 2 and amount "1500" gives (serial, 0, 1500, 0). A null
        // section16 gives three zeros, and an empty amount gives 0. A name missing from
        // salarySections makes FindIndex return -1, and the indexer then throws.
        return new Tuple<int, double, double, double>(c.salary.CorrDeducteeSerialNo, (section16 != null ? salarySections[salarySections.FindIndex(item => item.SectionName == section16.Split('^')[5].Trim())].SectionID == 1 ? (section16.Split('^')[6].Trim() == "" ? 0.0 : Convert.ToDouble(section16.Split('^')[6].Trim())) : 0.0 : 0.0), (section16 != null ? salarySections[salarySections.FindIndex(item => item.SectionName == section16.Split('^')[5].Trim())].SectionID == 2 ? (section16.Split('^')[6].Trim() == "" ? 0.0 : Convert.ToDouble(section16.Split('^')[6].Trim())) : 0.0 : 0.0), (section16 != null ? salarySections[salarySections.FindIndex(item => item.SectionName == section16.Split('^')[5].Trim())].SectionID == 24 ? (section16.Split('^')[6].Trim() == "" ? 0.0 : Convert.ToDouble(section16.Split('^')[6].Trim())) : 0.0 : 0.0));
    }
    #endregion
}
