/*
 * Turns caret-separated challan text lines into rows for the CORRCHALLANDETAIL table and
 * bulk-inserts them. Each of the two loaders matches each line three ways: to a tax section by
 * section name, to a known challan record by section, amounts, paid date, transfer voucher and
 * padded bank challan number, and to a bank by bank code. It then projects one wide anonymous row
 * per match. ToNullDataTable turns those rows into a DataTable whose columns follow the anonymous
 * type's properties, and DB.BulkInsert writes it. Every row is stamped with the session's selected
 * branch and the page's _formType and _quarter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Jalsano.TDS.BusinessLayer.Facade;
using Jalsano.TDS.BusinessObjects;
using Jalsano.TDS.Facade;
using Jalsano.Framework;
using Jalsano.TDS.DataLayer.DataObjects;
using System.Reflection;
using System.Web.Services;
using System.Collections;

public partial class Correction_Status : BasePage, System.Web.SessionState.IRequiresSessionState, System.Web.UI.ICallbackEventHandler
{
    /// <summary>
    /// Resolves a section id for a tax name. An exact TaxName match in sections wins. Failing that,
    /// formID 1 yields 2, and any other formID yields the first section whose FormType equals
    /// formID.
    /// </summary>
    int GetSectionID(string taxName, int formID,bool IsChallan, List<TaxSections> sections)
    {
        int sectionId = 0;
        TaxSections section = null;

        if (IsChallan)
        {
            // With IsChallan set, this changes SectionId to 15 on the 4IA and 4IB entries of the
            // caller's own list. The change lasts beyond this call and comes before the lookup
            // below, so those names resolve to 15.
            sections.Where(sec => sec.TaxName == "4IA" || sec.TaxName == "4IB").ToList().ForEach(
                trade => { trade.SectionId = 15; }
            );
        }

        if (sections.FindIndex(item => item.TaxName == taxName) > -1)
        {
            // FindIndex runs a second time here. When names repeat, the first entry with the name
            // supplies the id.
            sectionId = sections[sections.FindIndex(item => item.TaxName == taxName)].SectionId;
        }
        else if (formID == 1)
        {
            sectionId = 2;
        }
        else
        {
            // First throws InvalidOperationException when no section has this form type, so an
            // unknown formID other than 1 fails rather than returning 0.
            section = sections.Where(item => item.FormType == (FormType)formID).First();
            sectionId = section.SectionId;

        }

        return sectionId;
    }

    /// <summary>
    /// Builds one column per public instance property and one row per item, in the order
    /// GetProperties returns them. Here T is the loaders' anonymous row type, so the columns take
    /// its property names.
    /// </summary>
    private static DataTable ToNullDataTable<T>(IEnumerable<T> items)
    {
        // Rows typed only as object (or dynamic) take their columns from the first row's type.
        Type type = typeof(T) == typeof(object) && items.Any() ? items.First().GetType() : typeof(T);
        var tb = new DataTable(type.Name);
        PropertyInfo[] props = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);

        foreach (var prop in props)
        {
            var t = prop.PropertyType;
            // Nullable<X> properties become plain X columns, because DataTable columns cannot be
            // typed Nullable<>. A DateTime? property, for example, becomes a DateTime column.
            if (t.IsGenericType && t.GetGenericTypeDefinition().Equals(typeof(Nullable<>)))
            {
                t = new NullableConverter(t).UnderlyingType;
            }
            tb.Columns.Add(prop.Name, t);
        }

        foreach (var item in items)
        {
            var values = new object[props.Length];
            for (var i = 0; i < props.Length; i++)
            {
                // A fresh array is filled for each item, so rows never share a values buffer.
                values[i] = props[i].GetValue(item, null);
            }

            tb.Rows.Add(values);
        }

        return tb;
    }

    /// <summary>
    /// Yields null when date equals currentDate and the date itself otherwise. Both loaders pass
    /// currentDate twice, so CREATEDDATE and LASTMODIFIEDBY are null in every row.
    /// </summary>
    private DateTime? GetNullableDate(DateTime date, DateTime currentDate)
    {
        if (date != currentDate)
        {
            return date;
        }
        else { return null; }
    }

    /// <summary>
    /// Only the exact string "B" maps to null. Any other input, including an empty string, returns
    /// the current time; the input's value is never parsed.
    /// </summary>
    private DateTime? GetNullableDate(string date)
    {
        if (date != "B")
        {
            return DateTime.Now;
        }
        else { return null; }
    }

    /// <summary>
    /// Treats -1 as the "no value" marker and maps it to null. Every other int, including 0, passes
    /// through.
    /// </summary>
    public int? GetNullableValue(int value)
    {
        if (value != -1)
        {
            return value;
        }
        else { return null; }
    }

    /// <summary>
    /// Unlike ToNullDataTable, this takes columns from TypeDescriptor using the declared property
    /// types as they are, without unwrapping Nullable&lt;&gt;.
    /// </summary>
    public static System.Data.DataTable GetTableFromList<T>(IList<T> data)
    {
        var prop = System.ComponentModel.TypeDescriptor.GetProperties(typeof(T));
        var table = new System.Data.DataTable();

        for (int i = 0; i < prop.Count; i++)
        {
            var property = prop[i];
            table.Columns.Add(property.Name, property.PropertyType);
        }

        // One values array is reused for every item and overwritten in full before each Rows.Add.
        object[] values = new object[prop.Count];
        foreach (T item in data)
        {
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = prop[i].GetValue(item);
            }
            table.Rows.Add(values);
        }

        return table;
    }

    public bool GetChallanListForRemainingChallans(IEnumerable<string> remainChallans, IEnumerable<challan> remainingChallans, DateTime currentDate)
    {
        // Section rows are matched by TaxName against field 20 of each line, after trimming.
        var sections = (new TaxSectionFacade()).GetTaxSections();

        var Banks = (new BankFacade()).GetBanksDetail();
        // This extra bank has an empty code, so a line whose field 15 is empty still joins and
        // gets BankId -1 instead of being dropped.
        Banks.Add(new Bank() { BankId = -1, BankCode = "" });
        // serialNo is handed out counting up from the highest stored one by ++serialNo as rows are
        // enumerated, and only for matched rows whose ChallanSerialNo is 0. The values are fixed
        // once by the ToList below.
        // A row whose BANKCHALLANNO is "-1" gets serial 0 instead.
        int serialNo = new CorrectionFacade().GetCorrChallanSNo(SessionHelper.Current.SelectedBranchID, (int)_formType, (int)_quarter);

        // Each line is split on '^' and read by index up to field 39, so it needs at least 40
        // fields or indexing throws. An inner join drops a line with no matching section, challan
        // or bank. A line that matches several entries yields one row per combination. Paid and
        // voucher dates come from field 17, read as two-digit day, two-digit month, then the year
        // from position 4. MINORHEAD is 1 only when field 6 is non-empty and not "0".
        // MODEOFPAYMENT is Transfer when field 11 is empty, else Challan when field 35 is "0",
        // else E_Banking.
        var challanDetailList = (from remain in remainChallans
                                 join section in sections on remain.Split('^')[20].Trim() equals section.TaxName
                                 join remaining in remainingChallans on
                                 new
                                 {
                                     SectionID = section.SectionId,
                                     INCOMETAX = remain.Split('^')[21] == "" ? 0 : Convert.ToDouble(remain.Split('^')[21]),
                                     SURCHARGE = remain.Split('^')[22] == "" ? 0 : Convert.ToDouble(remain.Split('^')[22]),
                                     EDUCATIONCESS = remain.Split('^')[23] == "" ? 0 : Convert.ToDouble(remain.Split('^')[23]),
                                     INTEREST = remain.Split('^')[24] == "" ? 0 : Convert.ToDouble(remain.Split('^')[24]),
                                     PENALTY = Convert.ToDouble(0),
                                     OTHERS = remain.Split('^')[25] == "" ? 0 : Convert.ToDouble(remain.Split('^')[25]),
                                     CHALLANTOTAL = remain.Split('^')[26] == "" ? 0 : Convert.ToDouble(remain.Split('^')[26]),
                                     ChallanPaidDate = new DateTime(Convert.ToInt32(remain.Split('^')[17].Substring(4)), Convert.ToInt32(remain.Split('^')[17].Substring(2, 2)), Convert.ToInt32(remain.Split('^')[17].Substring(0, 2))),
                                     Transfer = "",
                                     BankChallanNumber = remain.Split('^')[11].PadLeft(5, '0')
                                 }
                                equals new
                                {
                                    // Transfer is "" on the text side, so only stored challans
                                    // whose TRNVOUCHERNO is an empty string can match; null does
                                    // not equal "". Both bank challan numbers are left-padded to
                                    // five digits, so "123" and "00123" match. CHALLANPAIDDATE is
                                    // compared as a full DateTime, so a stored time of day other
                                    // than midnight prevents a match.
                                    SectionID = remaining.SECTIONID,
                                    INCOMETAX = remaining.INCOMETAX,
                                    SURCHARGE = remaining.SURCHARGE,
                                    EDUCATIONCESS = remaining.EDUCATIONCESS,
                                    INTEREST = remaining.INTEREST,
                                    PENALTY = remaining.PENALTY,
                                    OTHERS = remaining.OTHERS,
                                    CHALLANTOTAL = remaining.CHALLANTOTAL,
                                    ChallanPaidDate = remaining.CHALLANPAIDDATE,
                                    Transfer = remaining.TRNVOUCHERNO,
                                    BankChallanNumber = remaining.BANKCHALLANNO.PadLeft(5, '0')
                                }

                                join bank in Banks on remain.Split('^')[15] equals bank.BankCode
                                select new
                                {
                                    // STATUS comes from field 35, as in GetChallanList. Field 35
                                    // also decides between Challan and E_Banking.
                                    SelectedBranchID = SessionHelper.Current.SelectedBranchID,
                                    Form = (int)_formType,
                                    Quater = (int)_quarter,
                                    ChallanSerialNo = (remaining.BANKCHALLANNO == "-1") ? 0 : remaining.ChallanSerialNo == 0 ? ++serialNo : remaining.ChallanSerialNo,
                                    ChallanID = remaining.CHALLANID,
                                    SectionID = section.SectionId,
                                    INCOMETAX = remain.Split('^')[21] == "" ? 0 : Convert.ToDouble(remain.Split('^')[21]),
                                    SURCHARGE = remain.Split('^')[22] == "" ? 0 : Convert.ToDouble(remain.Split('^')[22]),
                                    EDUCATIONCESS = remain.Split('^')[23] == "" ? 0 : Convert.ToDouble(remain.Split('^')[23]),
                                    INTEREST = remain.Split('^')[24] == "" ? 0 : Convert.ToDouble(remain.Split('^')[24]),
                                    PENALITY = Convert.ToDouble(0),
                                    OTHERS = remain.Split('^')[25] == "" ? 0 : Convert.ToDouble(remain.Split('^')[25]),
                                    CHALLANTOTAL = remain.Split('^')[26] == "" ? 0 : Convert.ToDouble(remain.Split('^')[26]),
                                    FEE = remain.Split('^')[27] == "" ? 0 : Convert.ToDouble(remain.Split('^')[27]),
                                    ASSESSMENTYEAR = Convert.ToInt32(remain.Split('^')[3]),
                                    FINANCIALYEAR = remain.Split('^')[4],
                                    MAJORHEAD = remain.Split('^')[5],
                                    MINORHEAD = remain.Split('^')[6] != "" ? (remain.Split('^')[6] == "0" ? 0 : 1) : 0,
                                    MODEOFPAYMENT = remain.Split('^')[11] != "" ? (remain.Split('^')[35] == "0" ? ModeOfPayment.Challan : ModeOfPayment.E_Banking) : ModeOfPayment.Transfer,
                                    BANKCHALLANNO = remain.Split('^')[11].PadLeft(5, '0'),
                                    BANKBRANCHNAME = remain.Split('^')[10],
                                    BSRCODE = remain.Split('^')[14],
                                    DDORTRNVOUCHERNO = remain.Split('^')[13],
                                    BANKID = bank.BankId,
                                    TRNVOUCHERBANKID = bank.BankId,
                                    TRNVOUCHERDATE = new DateTime(Convert.ToInt32(remain.Split('^')[17].Substring(4)), Convert.ToInt32(remain.Split('^')[17].Substring(2, 2)), Convert.ToInt32(remain.Split('^')[17].Substring(0, 2))),
                                    CHALLANPAIDDATE = new DateTime(Convert.ToInt32(remain.Split('^')[17].Substring(4)), Convert.ToInt32(remain.Split('^')[17].Substring(2, 2)), Convert.ToInt32(remain.Split('^')[17].Substring(0, 2))),
                                    CREATEDDATE = GetNullableDate(currentDate, currentDate),
                                    CREATEDBY = 0,
                                    STATUS = remain.Split('^')[35],
                                    LASTMODIFIEDBY = GetNullableDate(currentDate, currentDate),
                                    BSRCODE1 = "",
                                    MODIFIEDBY = "",
                                    REMARKS = "",
                                    SMUFINO = 1,
                                    CONNO = GetNullableInt(null),
                                    M = remain.Split('^')[7] == "" ? 0 : Convert.ToInt32(remain.Split('^')[7]),
                                    Name = remain.Split('^')[8],
                                    IncomenTaxDemand = remain.Split('^')[37] == "" ? 0 : Convert.ToDouble((remain.Split('^')[37])),
                                    SurchargeDemand = Common.ConvertToDouble(remain.Split('^')[38]),
                                    CredRefund = Common.ConvertToDouble(remain.Split('^')[39])
                                }
                              ).ToList();

        // The anonymous projection's property names and order set the table's columns, and this
        // DataTable is what is handed to DB.BulkInsert for CORRCHALLANDETAIL. Renaming or
        // reordering projection properties changes that table.
        var tableToBulkCorrChallan = new { tableName = "CORRCHALLANDETAIL", dataTable = ToNullDataTable(challanDetailList) };

        // The method's result is just BulkInsert's result. If no line matched, an empty table is
        // still passed to it.
        if (DB.BulkInsert(tableToBulkCorrChallan.dataTable, tableToBulkCorrChallan.tableName))
        {
            tableToBulkCorrChallan = null;
            return true;
        }
        
        tableToBulkCorrChallan = null;
        return false;
    }

    public bool GetChallanList(IEnumerable<string> existingChallans, List<Challan> challanList, DateTime currentDate)
    {
        

        // Same section lookup as above, except field 20 is compared without trimming, so padded
        // names find no section.
        var sections = (new TaxSectionFacade()).GetTaxSections();

        // No empty-code bank is added here, so a line whose field 15 matches no bank code is
        // dropped by the bank join.
        var Banks = (new BankFacade()).GetBanksDetail();

        // The line parsing and the projected columns mirror GetChallanListForRemainingChallans.
        // Here ChallanSerialNo and SectionID come from the matched Challan as they are, and no new
        // serial numbers are issued.
        var challanDetailList = (from exist in existingChallans
                                 join section in sections on exist.Split('^')[20] equals section.TaxName
                                 join challans in challanList on
                                 new
                                 {
                                     // The paid date is compared as a "dd/MM/yyyy" string on both
                                     // sides, so the time of day in the stored ChallanPaidDate is
                                     // ignored. Amounts are still compared as exact doubles.
                                     SectionID = section.SectionId,
                                     INCOMETAX = exist.Split('^')[21] == "" ? 0 : Convert.ToDouble(exist.Split('^')[21]),
                                     SURCHARGE = exist.Split('^')[22] == "" ? 0 : Convert.ToDouble(exist.Split('^')[22]),
                                     EDUCATIONCESS = exist.Split('^')[23] == "" ? 0 : Convert.ToDouble(exist.Split('^')[23]),
                                     INTEREST = exist.Split('^')[24] == "" ? 0 : Convert.ToDouble(exist.Split('^')[24]),
                                     PENALTY = Convert.ToDouble(0),
                                     OTHERS = exist.Split('^')[25] == "" ? 0 : Convert.ToDouble(exist.Split('^')[25]),
                                     CHALLANTOTAL = exist.Split('^')[26] == "" ? 0 : Convert.ToDouble(exist.Split('^')[26]),
                                     ChallanPaidDate = new DateTime(Convert.ToInt32(exist.Split('^')[17].Substring(4)), Convert.ToInt32(exist.Split('^')[17].Substring(2, 2)), Convert.ToInt32(exist.Split('^')[17].Substring(0, 2))).ToString("dd/MM/yyyy"),
                                     Transfer = "",
                                     BankChallanNumber = exist.Split('^')[11].PadLeft(5, '0')
                                 }
                                equals new
                                {
                                    // TransferVoucherNumber must equal "" for a match, and
                                    // BankChallanNumber is padded to five digits with zeros, as on
                                    // the text side.
                                    SectionID = challans.SectionID,
                                    INCOMETAX = challans.IncomeTax,
                                    SURCHARGE = challans.Surcharge,
                                    EDUCATIONCESS = challans.EducationCess,
                                    INTEREST = challans.Interest,
                                    PENALTY = challans.Penalty,
                                    OTHERS = challans.Others,
                                    CHALLANTOTAL = challans.TotalChallanAmount,
                                    ChallanPaidDate = challans.ChallanPaidDate.ToString("dd/MM/yyyy"),
                                    Transfer = challans.TransferVoucherNumber,
                                    BankChallanNumber = challans.BankChallanNumber.PadLeft(5, '0')
                                }

                                join bank in Banks on exist.Split('^')[15] equals bank.BankCode
                                select new
                                {
                                    SelectedBranchID = SessionHelper.Current.SelectedBranchID,
                                    Form = (int)_formType,
                                    Quater = (int)_quarter,
                                    ChallanSerialNo = challans.ChallanSerialNo,
                                    ChallanID = challans.ChallanID,
                                    SectionID = challans.SectionID,
                                    INCOMETAX = exist.Split('^')[21] == "" ? 0 : Convert.ToDouble(exist.Split('^')[21]),
                                    SURCHARGE = exist.Split('^')[22] == "" ? 0 : Convert.ToDouble(exist.Split('^')[22]),
                                    EDUCATIONCESS = exist.Split('^')[23] == "" ? 0 : Convert.ToDouble(exist.Split('^')[23]),
                                    INTEREST = exist.Split('^')[24] == "" ? 0 : Convert.ToDouble(exist.Split('^')[24]),
                                    PENALITY = Convert.ToDouble(0),
                                    OTHERS = exist.Split('^')[25] == "" ? 0 : Convert.ToDouble(exist.Split('^')[25]),
                                    CHALLANTOTAL = exist.Split('^')[26] == "" ? 0 : Convert.ToDouble(exist.Split('^')[26]),
                                    FEE = exist.Split('^')[27] == "" ? 0 : Convert.ToDouble(exist.Split('^')[27]),
                                    ASSESSMENTYEAR = Convert.ToInt32(exist.Split('^')[3]),
                                    FINANCIALYEAR = exist.Split('^')[4],
                                    MAJORHEAD = exist.Split('^')[5],
                                    MINORHEAD = exist.Split('^')[6] != "" ? (exist.Split('^')[6] == "0" ? 0 : 1) : 0,
                                    MODEOFPAYMENT = exist.Split('^')[11] != "" ? (exist.Split('^')[35] == "0" ? ModeOfPayment.Challan : ModeOfPayment.E_Banking) : ModeOfPayment.Transfer,
                                    BANKCHALLANNO = exist.Split('^')[11].PadLeft(5, '0'),
                                    BANKBRANCHNAME = exist.Split('^')[10],
                                    BSRCODE = exist.Split('^')[14],
                                    DDORTRNVOUCHERNO = exist.Split('^')[13],
                                    BANKID = bank.BankId,
                                    TRNVOUCHERBANKID = bank.BankId,
                                    TRNVOUCHERDATE = new DateTime(Convert.ToInt32(exist.Split('^')[17].Substring(4)), Convert.ToInt32(exist.Split('^')[17].Substring(2, 2)), Convert.ToInt32(exist.Split('^')[17].Substring(0, 2))),
                                    CHALLANPAIDDATE = new DateTime(Convert.ToInt32(exist.Split('^')[17].Substring(4)), Convert.ToInt32(exist.Split('^')[17].Substring(2, 2)), Convert.ToInt32(exist.Split('^')[17].Substring(0, 2))),
                                    CREATEDDATE = GetNullableDate(currentDate, currentDate),
                                    CREATEDBY = 0,
                                    STATUS = exist.Split('^')[35],
                                    LASTMODIFIEDBY = GetNullableDate(currentDate, currentDate),
                                    BSRCODE1 = "",
                                    MODIFIEDBY = "",
                                    REMARKS = "",
                                    SMUFINO = 1,
                                    CONNO = GetNullableInt(null),
                                    M = exist.Split('^')[7] == "" ? 0 : Convert.ToInt32(exist.Split('^')[7]),
                                    Name = exist.Split('^')[8],
                                    IncomenTaxDemand = exist.Split('^')[37] == "" ? 0 : Convert.ToDouble((exist.Split('^')[37])),
                                    SurchargeDemand = Common.ConvertToDouble(exist.Split('^')[38]),
                                    CredRefund = Common.ConvertToDouble(exist.Split('^')[39])
                                }
                              ).ToList();

        var tableToBulkCorrChallan = new { tableName = "CORRCHALLANDETAIL", dataTable = ToNullDataTable(challanDetailList) };

        // Returns whatever DB.BulkInsert reports for the CORRCHALLANDETAIL insert.
        if (DB.BulkInsert(tableToBulkCorrChallan.dataTable, tableToBulkCorrChallan.tableName))
        {
            tableToBulkCorrChallan = null;
            return true;
        }
        else
        {
            tableToBulkCorrChallan = null;
            return false;
        }
    }
}
