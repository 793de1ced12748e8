/*
 * Reads caret-delimited lines from a return file and supplies the helper methods that LINQ queries
 * elsewhere in the page use to compare those records with stored return data. Field 1 of each line
 * is the record type: "DD" and "SD" mark deductee lines and "CD" marks challan lines. The file
 * side yields TradDeducteeNorms and the stored side yields eReturnDeductees or DataRows. Both
 * sides project to anonymous keys built from trimmed, upper-cased name, PAN, code and PAN
 * reference, so matching rows compare equal in joins. Other helpers build group-join and
 * left-outer-join shapes for challans and banks, and rows to insert.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Jalsano.Framework;
using Jalsano.TDS.BusinessObjects;
using Jalsano.TDS.BusinessObjects.EReturn;
using Jalsano.TDS.Facade;
using TIN.TDS;
using Ionic.Zip;

public partial class Correction_Status : BasePage, ICallbackEventHandler
{
    #region File Norms

    #region Deductee File Processing

    /// <summary>
    /// Builds a new eReturnDeductees from a DedrRow with name, PAN and PAN reference trimmed and
    /// upper-cased, so it compares equal to records from the parsers below. The code is copied as
    /// it is.
    /// </summary>
    private static eReturnDeductees Traditional_Deductee_Norms(DedrRow lines)
    {
        return new eReturnDeductees
               {
                   DeducteeName = lines.DeducteeName.Trim().ToUpper(),
                   PAN = lines.PAN.Trim().ToUpper(),
                   DeducteeCode = lines.DeducteeCode,
                   PanReference = lines.PanReference.Trim().ToUpper()
               };
    }

    /// <summary>
    /// Reads the CODE column only for forms other than Form24. Form24 always gets 0, the same value
    /// the file parsers give Form24 lines, so the keys still match.
    /// </summary>
    private eReturnDeductees Traditional_eReturnDeducteeSelector(DataRow deductee)
    {
        return new eReturnDeductees
        {
            DeducteeName = deductee.Field<string>("NAME").Trim().ToUpper(),
            PAN = deductee.Field<string>("PAN").Trim().ToUpper(),
            DeducteeCode = _formType != FormType.Form24 ? deductee.Field<int>("CODE") : 0,
            PanReference = deductee.Field<string>("PANREFERENCE").Trim().ToUpper()
        };
    }

    /// <summary>
    /// Field 1 is the record type, so a line with no '^' throws IndexOutOfRangeException. Matches
    /// "DD" exactly, with no trimming or case folding.
    /// </summary>
    private static bool IsDeductee(string lines)
    {
        var recType = lines.Split('^')[1];
        return (recType == "DD");
    }

    //Valid only for traditional forms
    private TradDeducteeNorms Get_DeducteeFileNorms_26q_27q(string lines)
    {
        // Each field is found by splitting the line again, and the line must have at least 32
        // fields (indices 0 to 31). Fields used: 0 row number, 7 code, 9 PAN, 11 PAN reference, 12
        // name, 30 PAN flag, 31 PAN counter.
        var _rowno = Common.ConvertToInt(lines.Split('^')[0]);
        string _deducteeName = lines.Split('^')[12].Trim().ToUpper();
        string _pan = lines.Split('^')[9].Trim().ToUpper();
        int _deducteeCode;
        if (_formType == FormType.Form24)
        {
            _deducteeCode = 0;
        }
        else
        {

            // Convert.ToInt32 throws FormatException when field 7 is empty or not numeric, so
            // every non-Form24 "DD" line needs a numeric code.
            _deducteeCode = Convert.ToInt32(lines.Split('^')[7].Trim());
        }
        string _pr = lines.Split('^')[11].Trim().ToUpper();
        char _panFlag;
        // A field 30 of only spaces counts as empty.
        if (lines.Split('^')[30].Trim() != "")
        { _panFlag = Convert.ToChar(lines.Split('^')[30].Trim()); }
        else { _panFlag = ' '; }


        int _panCounter;
        // Only a truly empty field 31 defaults the counter to 0. Any other value is trimmed and
        // parsed as an integer.
        if (lines.Split('^')[31] != "")
        { _panCounter = Convert.ToInt32(lines.Split('^')[31].Trim()); }
        else { _panCounter = 0; }

        return new TradDeducteeNorms(_rowno, _deducteeName, _pan, _deducteeCode, _pr, _panFlag, _panCounter);
    }

    /// <summary>
    /// Same type test as IsDeductee, but for "SD" lines, which use the layout read by
    /// Get_DeducteeFileNorms_24q.
    /// </summary>
    private static bool IsDeductee_NonTraditional(string lines)
    {
        var recType = lines.Split('^')[1];
        return (recType == "SD");
    }

    /// <summary>
    /// Field positions for "SD" lines: 6 PAN, 7 PAN reference, 8 name. Fields 30 and 31 are read as
    /// for "DD" lines. The code is fixed at 0, which keeps these keys equal to Form24 keys from
    /// Traditional_eReturnDeducteeSelector.
    /// </summary>
    private static TradDeducteeNorms Get_DeducteeFileNorms_24q(string lines)
    {
        var _rowno = Common.ConvertToInt(lines.Split('^')[0]);
        string _deducteeName = lines.Split('^')[8].Trim().ToUpper();
        string _pan = lines.Split('^')[6].Trim().ToUpper();
        int _deducteeCode = 0;
        string _pr = lines.Split('^')[7].Trim().ToUpper();
        char _panFlag;
        if (lines.Split('^')[30].Trim() != "")
        { _panFlag = Convert.ToChar(lines.Split('^')[30].Trim()); }
        else { _panFlag = ' '; }

        int _panCounter;
        if (lines.Split('^')[31] != "")
        { _panCounter = Convert.ToInt32(lines.Split('^')[31].Trim()); }
        else { _panCounter = 0; }


        return new TradDeducteeNorms(_rowno, _deducteeName, _pan, _deducteeCode, _pr, _panFlag, _panCounter);
    }

    /// <summary>
    /// Group key for file deductees. Lines with the same name, code, PAN and PAN reference fall
    /// into one group, because anonymous types compare by value.
    /// </summary>
    private static dynamic Get_DeducteeGroupKey(TradDeducteeNorms c)
    {
        return new { c.NAME, c.DEDUCTEECODE, c.PAN, c.PANREFERENCE };
    }

    private static dynamic Get_DeducteeGroupBySelector(IGrouping<dynamic, TradDeducteeNorms> g)
    {
        // Keeps each group with the highest row number in it. Example: rows 4 and 9 share a key,
        // so Sno is 9.
        return new { g = g, Sno = g.Max(xc => xc.RowNo) };
    }

    /// <summary>
    /// Turns a group from Get_DeducteeGroupBySelector into one record holding the key fields and
    /// that highest row number. PAN flag and counter are not carried over.
    /// </summary>
    private static TradDeducteeNorms Get_ExtractedDeducteeSelector(dynamic c)
    {
        IGrouping<dynamic, TradDeducteeNorms> g = c.g;
        return new TradDeducteeNorms
        {
            NAME = g.Key.NAME,
            PAN = g.Key.PAN,
            DEDUCTEECODE = g.Key.DEDUCTEECODE,
            PANREFERENCE = g.Key.PANREFERENCE,
            Sno = c.Sno
        };
    }

    /// <summary>
    /// These two projections share the property name RowNo, so row numbers from raw lines and Sno
    /// values from grouped records compare as the same anonymous type.
    /// </summary>
    private static dynamic Get_DeducteeGrp_Select_RowNo(TradDeducteeNorms s)
    {
        return new { RowNo = s.RowNo };
    }

    private static dynamic Get_DeducteeGrp_Select_Sno(TradDeducteeNorms k)
    {
        return new { RowNo = k.Sno };
    }

    #endregion

    #region eTDS Deductee Processing

    /// <summary>
    /// Result selector for a join: returns a new record built from the file side s only, carrying
    /// the PAN flag and counter but no row number.
    /// </summary>
    private static TradDeducteeNorms Get_ExtractedDeducteeSelector(TradDeducteeNorms s,
                                                                               TradDeducteeNorms k)
    {
        return new TradDeducteeNorms
        {
            NAME = s.NAME,
            PAN = s.PAN,
            DEDUCTEECODE = s.DEDUCTEECODE,
            PANREFERENCE = s.PANREFERENCE,
            PANFLAG = s.PANFLAG,
            PANCOUNTER = s.PANCOUNTER
        };
    }

    /// <summary>
    /// Returns a normalized copy; the input object is not modified.
    /// </summary>
    private static eReturnDeductees EReturn_Deductee_Norms(eReturnDeductees lines)
    {
        return new eReturnDeductees
               {
                   DeducteeName = lines.DeducteeName.Trim().ToUpper(),
                   PAN = lines.PAN.Trim().ToUpper(),
                   DeducteeCode = lines.DeducteeCode,
                   PanReference = lines.PanReference.Trim().ToUpper()
               };
    }

    /// <summary>
    /// Unlike Traditional_eReturnDeducteeSelector, this reads the DEDUCTEECODE column for every
    /// form type.
    /// </summary>
    private static eReturnDeductees eReturn_eReturnDeducteeSelector(DataRow deductee)
    {
        return new eReturnDeductees
        {
            DeducteeName = deductee.Field<string>("NAME").Trim().ToUpper(),
            PAN = deductee.Field<string>("PAN").Trim().ToUpper(),
            DeducteeCode = deductee.Field<int>("DEDUCTEECODE"),
            PanReference = deductee.Field<string>("PANREFERENCE").Trim().ToUpper()
        };
    }

    /// <summary>
    /// Key for joining file deductees to stored ones. It has the same property names and order as
    /// Get_EReturnDeducteeSelector_1, which anonymous-type equality requires for a match.
    /// </summary>
    private static dynamic Get_ExtractedDeducteeSelector1(TradDeducteeNorms deductee)
    {
        return new
        {
            Name = deductee.NAME.Trim().ToUpper(),
            Pan = deductee.PAN.Trim().ToUpper(),
            Code = deductee.DEDUCTEECODE,
            PanReference = deductee.PANREFERENCE.Trim().ToUpper()
        };
    }

    private static dynamic Get_EReturnDeducteeSelector_1(eReturnDeductees existing)
    {
        return new
        {
            Name = existing.DeducteeName.Trim().ToUpper(),
            Pan = existing.PAN.Trim().ToUpper(),
            Code = existing.DeducteeCode,
            PanReference = existing.PanReference.Trim().ToUpper()
        };
    }

    /// <summary>
    /// Pairs the matched file and stored records so later selectors can reach c.deductee and
    /// c.existing.
    /// </summary>
    private static dynamic Get_DeducteeWithJoin_Selector(TradDeducteeNorms deductee,
                                                      eReturnDeductees existing)
    {
        return new { deductee = deductee, existing = existing };
    }

    /// <summary>
    /// Rebuilds the four-part key from the stored side of a joined pair, using the same property
    /// names as Get_DeducteeSelector so pairs can be matched against DataRows.
    /// </summary>
    private static dynamic Get_DeducteeWithJoin_Selector_1(dynamic c)
    {
        var e = (eReturnDeductees)c.existing;
        return new
        {
            Name = e.DeducteeName.Trim().ToUpper(),
            Pan = c.existing.PAN.Trim().ToUpper(),
            Code = c.existing.DeducteeCode,
            PanReference = c.existing.PanReference.Trim().ToUpper()
        };
    }

    /// <summary>
    /// DataRow form of the same key. Field&lt;int&gt; throws when DEDUCTEECODE is DBNull.
    /// </summary>
    private static dynamic Get_DeducteeSelector(DataRow ded)
    {
        return new
        {
            Name = ded.Field<string>("NAME").Trim().ToUpper(),
            Pan = ded.Field<string>("PAN").Trim().ToUpper(),
            Code = ded.Field<int>("DEDUCTEECODE"),
            PanReference = ded.Field<string>("PANREFERENCE").Trim().ToUpper()
        };
    }

    /// <summary>
    /// c must expose a deductee with PAN, PANFLAG and PANCOUNTER. PAN and the error PAN come from
    /// the file record, and the PAN reference, address and code come from the database row. The
    /// status and type ids are fixed at 1.
    /// </summary>
    private dynamic Get_Deductee_Insert_Selector_1(dynamic c, DataRow ded)
    {
        return new
        {
            BranchID = SessionHelper.Current.SelectedBranchID,
            FormTypeID = (int)_formType,
            FinancialYearID = (int)_quarter,
            SerialNo = ded.Field<int>("DEDUCTEESERIALNO"),
            DeducteeID = ded.Field<int>("DEDUCTEEID"),
            Salutation = ded.Field<byte>("SALUTATION"),
            ErrorName = ded.Field<string>("NAME"),
            Address1 = ded.Field<string>("ADDRESS1"),
            Address2 = ded.Field<string>("ADDRESS2"),
            Address3 = ded.Field<string>("ADDRESS3"),
            Address4 = ded.Field<string>("ADDRESS4"),
            Address5 = ded.Field<string>("ADDRESS5"),
            StateID = ded.Field<byte>("STATEID"),
            Pincode = ded.Field<string>("PINCODE"),
            ResidentialStatusID = 1,
            DeducteeTypeID = 1,
            PhoneNo = ded.Field<string>("PHONENO"),
            EmailAddress = ded.Field<string>("EMAILADDRESS"),
            ErrorPAN = c.deductee.PAN.Trim(),
            ErrorPANReference = ded.Field<string>("PANREFERENCE"),
            PAN = c.deductee.PAN.Trim(),
            PANReference = ded.Field<string>("PANREFERENCE"),
            DeducteeCode = ded.Field<int>("DEDUCTEECODE"),
            IsLowerDeduction = 0,
            Deductee_Status_ID = 1,
            Record_Status_ID = 1,
            ChallanErrorReturnID = GetNullableInt(null),
            c.deductee.PANFLAG,
            c.deductee.PANCOUNTER
        };
    }

    /// <summary>
    /// Same shape as Get_Deductee_Insert_Selector_1 without the code, residential, type and
    /// lower-deduction fields. It adds gender, senior-citizen, designation and employment dates,
    /// and takes the error name from the file record. Field&lt;DateTime&gt; throws on a DBNull
    /// employment date.
    /// </summary>
    private dynamic Get_Deductee_Insert_Selector(dynamic c, DataRow ded)
    {
        return new
        {
            BranchID = SessionHelper.Current.SelectedBranchID,
            FormTypeID = (int)_formType,
            FinancialYearID = (int)_quarter,
            SerialNo = ded.Field<int>("DEDUCTEESERIALNO"),
            DeducteeID = ded.Field<int>("DEDUCTEEID"),
            Salutation = ded.Field<byte>("SALUTATION"),
            ErrorName = c.deductee.NAME.Trim(),
            Address1 = ded.Field<string>("ADDRESS1"),
            Address2 = ded.Field<string>("ADDRESS2"),
            Address3 = ded.Field<string>("ADDRESS3"),
            Address4 = ded.Field<string>("ADDRESS4"),
            Address5 = ded.Field<string>("ADDRESS5"),
            StateID = ded.Field<byte>("STATEID"),
            Pincode = ded.Field<string>("PINCODE"),
            Gender = ded.Field<string>("GENDER"),
            IsSeniorCitizen = ded.Field<short>("ISSENIORCITIZEN"),
            Designation = ded.Field<string>("DESIGNATION"),
            EmploymentFrom = ded.Field<DateTime>("EMPLOYMENTFROM"),
            EmploymentTo = ded.Field<DateTime>("EMPLOYMENTTO"),
            PhoneNo = ded.Field<string>("PHONENO"),
            EmailAddress = ded.Field<string>("EMAILADDRESS"),
            ErrorPAN = c.deductee.PAN.Trim(),
            ErrorPANReference = ded.Field<string>("PANREFERENCE"),
            PAN = c.deductee.PAN.Trim(),
            PANReference = ded.Field<string>("PANREFERENCE"),
            Deductee_Status_ID = 1,
            Record_Status_ID = 1,
            ChallanErrorReturnID = GetNullableInt(null),
            c.deductee.PANFLAG,
            c.deductee.PANCOUNTER
        };
    }

    #endregion

    #region Deductee File Processing

    /// <summary>
    /// Key for file records in a join against records still unmatched. It uses the property name
    /// PAN, so its partner must be Get_EReturnDeducteeSelector_2 or _3, not the "Pan" selectors.
    /// </summary>
    private static dynamic Get_TemporaryDeducteeSelector_1(TradDeducteeNorms remaining)
    {
        return new
        {
            Name = remaining.NAME.Trim().ToUpper(),
            PAN = remaining.PAN.Trim().ToUpper(),
            Code = remaining.DEDUCTEECODE,
            PanReference = remaining.PANREFERENCE.Trim().ToUpper()
        };
    }

    private static dynamic Get_EReturnDeducteeSelector_2(eReturnDeductees remaining)
    {
        return new
        {
            Name = remaining.DeducteeName.Trim().ToUpper(),
            PAN = remaining.PAN.Trim().ToUpper(),
            Code = remaining.DeducteeCode,
            PanReference = remaining.PanReference.Trim().ToUpper()
        };
    }

    /// <summary>
    /// Join result selector that keeps only the file record, giving the file deductees that have a
    /// match.
    /// </summary>
    private static dynamic Get_MatchedFileDeductee(TradDeducteeNorms deductee,
                                                                         eReturnDeductees remaining)
    {
        return deductee;
    }

    /// <summary>
    /// Same key shape as Get_TemporaryDeducteeSelector_1, paired with
    /// Get_EReturnDeducteeSelector_3.
    /// </summary>
    private static dynamic Get_TemporaryDeducteeSelector_2(TradDeducteeNorms deductee)
    {
        return new
        {
            Name = deductee.NAME.Trim().ToUpper(),
            PAN = deductee.PAN.Trim().ToUpper(),
            Code = deductee.DEDUCTEECODE,
            PanReference = deductee.PANREFERENCE.Trim().ToUpper()
        };
    }

    private static dynamic Get_EReturnDeducteeSelector_3(eReturnDeductees remaining)
    {
        return new
        {
            Name = remaining.DeducteeName.Trim().ToUpper(),
            PAN = remaining.PAN.Trim().ToUpper(),
            Code = remaining.DeducteeCode,
            PanReference = remaining.PanReference.Trim().ToUpper()
        };
    }

    /// <summary>
    /// Keeps both sides of the match for later selectors that read c.deductee.
    /// </summary>
    private static dynamic Get_DeducteeWithRemaining(TradDeducteeNorms deductee,
                                                                         eReturnDeductees remaining)
    {
        return new { deductee = deductee, remaining = remaining};
    }

    #endregion

    #region Branch Code

    /// <summary>
    /// Projects just the BRANCHCODE column so rows can be compared or made distinct by branch code.
    /// </summary>
    private static dynamic Get_BranchCode_Selector(DataRow PanRef)
    {
        return new { BRANCHCODE = PanRef.Field<string>("BRANCHCODE") };
    }

    /// <summary>
    /// Three-part key without the code, so records match on name, PAN and PAN reference even when
    /// their codes differ.
    /// </summary>
    private static dynamic Get_TemporaryDeducteeSelector_3(TradDeducteeNorms deductee)
    {
        return new
        {
            Name = deductee.NAME.Trim().ToUpper(),
            Pan =  deductee.PAN.Trim().ToUpper(),
            PanReference = deductee.PANREFERENCE.Trim().ToUpper()
        };
    }

    private static dynamic Get_EReturnDeducteeSelector_4(eReturnDeductees existing)
    {
        return new
        {
            Name = existing.DeducteeName.Trim().ToUpper(),
            Pan = existing.PAN.Trim().ToUpper(),
            PanReference = existing.PanReference.Trim().ToUpper()
        };
    }

    /// <summary>
    /// Pairs both sides of the three-part join. Property names come from the parameter names.
    /// </summary>
    private static dynamic Get_TempDeducteeWithJoin_Selector_3(TradDeducteeNorms deductee, eReturnDeductees existing)
    {
        return new { deductee, existing};
    }

    /// <summary>
    /// Builds the three-part key from the stored side of a pair, the same shape as
    /// Get_TempDeducteeSelector for a later DataRow join.
    /// </summary>
    private static dynamic Get_TempDeducteeWithJoin_Selector_1(dynamic c)
    {
        var e = (eReturnDeductees)c.existing;
        return new
        {
            Name = e.DeducteeName.Trim().ToUpper(),
            Pan = c.existing.PAN.Trim().ToUpper(),
            PanReference = c.existing.PanReference.Trim().ToUpper()
        };
    }

    /// <summary>
    /// DataRow form of the three-part key. Only string columns are read, so no code is needed in
    /// the row.
    /// </summary>
    private static dynamic Get_TempDeducteeSelector(DataRow ded)
    {
        return new
        {
            Name = ded.Field<string>("NAME").Trim().ToUpper(),
            Pan = ded.Field<string>("PAN").Trim().ToUpper(),
            PanReference = ded.Field<string>("PANREFERENCE").Trim().ToUpper()
        };
    }

    /// <summary>
    /// Same key as Get_TemporaryDeducteeSelector_3, paired with Get_EReturnDeducteeSelector_5.
    /// </summary>
    private static dynamic Get_TemporaryDeducteeSelector_4(TradDeducteeNorms deductee)
    {
        return new
        {
            Name = deductee.NAME.Trim().ToUpper(),
            Pan = deductee.PAN.Trim().ToUpper(),
            PanReference = deductee.PANREFERENCE.Trim().ToUpper()
        };
    }

    private static dynamic Get_EReturnDeducteeSelector_5(eReturnDeductees existing)
    {
        return new
        {
            Name = existing.DeducteeName.Trim().ToUpper(),
            Pan = existing.PAN.Trim().ToUpper(),
            PanReference = existing.PanReference.Trim().ToUpper()
        };
    }

    #endregion
    #endregion

    #region Challan File Norms

    #region Challan File Selectors
    /// <summary>
    /// Challan lines carry "CD" in field 1. IsChallanRecord below applies the same test.
    /// </summary>
    private static bool IsChallan(string rows)
    {
        var recType = rows.Split('^')[1];
        return (recType == "CD");
    }

    /// <summary>
    /// Field 3 is trimmed here, so keys from this selector and from _1 and _2 below, which do not
    /// trim, differ when the field is padded.
    /// </summary>
    private static dynamic Challan_eReturnSelector(string crows)
    {
        return new { eReturnID = crows.Split('^')[3].Trim() };
    }
    #endregion

    #region Deduction File Selectors
    /// <summary>
    /// Same "DD" test as IsDeductee and IsDeduction; any of the three gives the same result.
    /// </summary>
    private static bool IsDeductionRecord(string rows)
    {
        var recType = rows.Split('^')[1];
        return (recType == "DD");
    }
    #endregion
    #endregion

    #region Deduction File Traditional Selectors
    private static bool IsDeduction(string rows)
    {
        var recType = rows.Split('^')[1];
        return (recType == "DD");
    }

    private static bool IsChallanRecord(string rows)
    {
        var recType = rows.Split('^')[1];
        return (recType == "CD");
    }

    private static dynamic Deduction_Grp(DedrRow lines)
    {
        return new { PAN = lines.PAN };
    }

    /// <summary>
    /// The line needs at least six fields, or indexing throws.
    /// </summary>
    private static bool IsNilChallanLine(string item)
    {
        // Field 5 must be exactly "Y": lower case or padded values count as not nil.
        return (item.Split('^')[5] == "Y");
    }

    /// <summary>
    /// Tests the same field and value as IsNilChallanLine, so both return the same result for any
    /// line.
    /// </summary>
    private static bool DefPanPenaltyTakenFlag(string item)
    {
        return (item.Split('^')[5] == "Y");
    }

    private static dynamic Challan_eReturnSelector_2(string rows)
    {
        return new { eReturnID = rows.Split('^')[3] };
    }

    private static dynamic Challan_eReturnSelector_1(string challans)
    {
        return new { eReturnID = challans.Split('^')[3] };
    }
    #endregion

    #region Challan File Selectors
    /// <summary>
    /// First stage of the challan chain. Challan_Join wraps this pair as bzr, and
    /// Get_Challan_BankCode then reads c.bzr.lines.BANKCODE, so the property names here must not
    /// change.
    /// </summary>
    private static dynamic Get_Challan_Select(ChallanNorms lines, challan exist)
    {
        return new
               {
                   lines = lines,
                   exist = exist
               };
    }

    private static dynamic Challan_Join(dynamic c, Jalsano.TDS.BusinessObjects.Challan chall)
    {
        return new { bzr = c, chal = chall };
    }

    private static dynamic Get_Challan_BankCode(dynamic c)
    {
        return c.bzr.lines.BANKCODE;
    }

    /// <summary>
    /// Bank side of the group join. Its key must have the same type as the BANKCODE value read from
    /// the challan side.
    /// </summary>
    private static dynamic Get_Challan_GrpKey(Bank bank)
    {
        return bank.BankCode;
    }

    private static dynamic Get_Challan_Group_Selector(dynamic c, IEnumerable<Bank> gg)
    {
        return new { c = c, gg = gg };
    }

    /// <summary>
    /// DefaultIfEmpty turns the group join into a left outer join: a challan with no bank still
    /// yields one row, with a null bank.
    /// </summary>
    private static dynamic Get_Challan_Group_DefaultIfEmpty(dynamic c)
    {
        return (c.gg as IEnumerable<Bank>).DefaultIfEmpty();
    }

    /// <summary>
    /// Second chain for challans not yet matched. Get_Challan_Rem_BankCode reads c.lines directly,
    /// because there is no bzr wrapper here.
    /// </summary>
    private static dynamic Challan_Remaining_Select(ChallanNorms lines, challan remain)
    {
        return new { lines = lines, remain = remain };
    }

    private static dynamic Get_Challan_Rem_BankCode(dynamic c)
    {
        return c.lines.BANKCODE;
    }

    private static dynamic Get_Challan_Rem_GrpKey(Bank bank)
    {
        return bank.BankCode;
    }

    private static dynamic Get_Challan_Rem_Group_Selector(dynamic c, IEnumerable<Bank> grp)
    {
        return new { remain = c, grp = grp };
    }

    /// <summary>
    /// As in Get_Challan_Group_DefaultIfEmpty, an unmatched challan gets a single null bank.
    /// </summary>
    private static dynamic Get_Challan_Rem_Group_DefaultIfEmpty(dynamic c)
    {
        return (c.grp as IEnumerable<Bank>).DefaultIfEmpty();
    }
    #endregion

    #region Data Helper Custom IQueryable Selectors

    private static dynamic EReturnIDHelper(dynamic fil)
    {
        return fil.eReturnID;
    }

    /// <summary>
    /// Collapses each eReturnID group to its lowest SectionID. Example: sections 3 and 1 under one
    /// id give SectionID 1.
    /// </summary>
    private static dynamic EReturnMGrpIDHelper(IGrouping<string, dynamic> r)
    {
        return new
        {
            SectionID = r.Min(item => item.SectionID),
            eReturnID = r.Key
        };
    }

    private static dynamic eReturnMGrpIDHelper(string lines)
    {
        return new { eReturnID = lines.Split('^')[3] };
    }

    /// <summary>
    /// The cast makes the property a string, not dynamic. Without it, the anonymous type would
    /// differ from the one in eReturnMGrpIDHelper and no key would match.
    /// </summary>
    private static dynamic eReturnMGrp2IDHelper(dynamic all)
    {
        return new { eReturnID = (string)all.eReturnID };
    }

    /// <summary>
    /// Group-join result pairing each line with its matches. DefaultIfEmptySelector then yields one
    /// null entry when a line has none.
    /// </summary>
    private static dynamic DefaultIfEmptyHelper(string lines, IEnumerable<dynamic> defGrp)
    {
        return new
        {
            lines,
            defGrp
        };
    }

    private static dynamic DefaultIfEmptySelector(dynamic c)
    {
        return (c.defGrp as IEnumerable<dynamic>).DefaultIfEmpty();
    }
    #endregion

    #region Data Helper for LINQ to SQL Queries

    /// <summary>
    /// Maps a stored Deduction to a deduction row. Name, PAN and PAN reference are normalized like
    /// the deductee keys above, ChallanSrNo goes into CHALLANERETURNID, and the amounts are copied
    /// as they are.
    /// </summary>
    private static deduction Deductee_Select(Jalsano.TDS.BusinessObjects.Deduction list)
    {
        return new deduction
               {
                   NAME = list.DeducteeName.Trim().ToUpper(),
                   PAN = list.DeducteePAN.Trim().ToUpper(),
                   DEDUCTEECODE = list.DeducteeCode,
                   PANREFERENCE = list.DeducteePANReference.Trim().ToUpper(),
                   CHALLANERETURNID = list.ChallanSrNo,
                   ERETURNID = list.EReturnID,
                   SECTIONID = list.SectionID,
                   INCOMETAX = list.IncomeTax,
                   SURCHARGE = list.Surcharge,
                   EDUCATIONCESS = list.EducationCess,
                   TOTALDEDUCTED = list.TaxDeducted,
                   PAYMENTMADE = list.PaymentMade,
                   PAYMENTDATE = list.PaymentDate
               };
    }

    #endregion
}
