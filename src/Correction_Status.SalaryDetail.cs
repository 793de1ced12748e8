/*
 * Turns caret-delimited salary-detail records into typed SalaryDetail objects and supplies small
 * key selectors for grouping and matching them. GetApplicable tells from a record's second field
 * whether it is a salary-detail row, and GetTDSSalaryDetails parses one such record, reading the
 * later fields only when the session financial year is recent enough to carry them. The remaining
 * static helpers wrap a PAN, a name/PAN/reference triple or a serial number in Tuple values. Tuple
 * equality is by value, so these can act as LINQ grouping or join keys, and MaxSR pairs a group
 * with its highest corrected deductee serial number.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Jalsano.TDS.BusinessObjects;
using Jalsano.TDS.Facade;
using Jalsano.Framework;
using System.Linq;


public partial class Correction_Status : BasePage, ICallbackEventHandler
{
    /// <summary>
    /// One parsed salary-detail record, built by GetTDSSalaryDetails from a caret-split string.
    /// Amounts mix decimal and double as the parser produces them, so a sum across those properties
    /// needs an explicit conversion.
    /// </summary>
    private sealed class SalaryDetail
    {
        public int CorrDeducteeSerialNo { get; set; }
        public string DeducteeName { get; set; }
        public string PAN { get; set; }
        public string PANREFERENCE { get; set; }
        /// <summary>
        /// 1 when position 9 of the record is "W" (case-insensitive, trimmed), otherwise 0.
        /// </summary>
        public int DRNCC { get; set; }
        /// <summary>
        /// Read from the same position 9 as DRNCC: "S" gives 1, "O" gives 2, anything else 0. A "W"
        /// row therefore has DRNCC 1 and TAXPaidByCode 0.
        /// </summary>
        public int TAXPaidByCode { get; set; }
        public decimal GrossSalDtly { get; set; }
        public double TDSDed { get; set; }
        /// <summary>
        /// Gross salary minus TDS, computed in decimal at parse time rather than read from the
        /// record.
        /// </summary>
        public decimal SalBal { get; set; }
        public double TDSDedSurchg { get; set; }
        public decimal TDSDedEdu { get; set; }
        public double TDSDedHe { get; set; }
        public double InDed1 { get; set; }
        public double InDed2 { get; set; }
        public double InDed3 { get; set; }
        public double InDed4 { get; set; }
        public double InDed5 { get; set; }
        public double InDed6 { get; set; }
        public double InDed7 { get; set; }
        public double InDed8 { get; set; }
        public double InDed9 { get; set; }
        public DateTime TDSDedDt { get; set; }
        public DateTime DeductionDate { get; set; }
        /// <summary>
        /// A space when position 30 is empty.
        /// </summary>
        public char DedctrType { get; set; }
        public int SrialNumberStatementEntry { get; set; }
        public double TDSDedOfchallan { get; set; }
        public double TaxDepositedOnChallanHe { get; set; }
        public double TaxDepositedOnChallanEd { get; set; }
        public double TaxDepositedOnChallanSurCharge { get; set; }
        /// <summary>
        /// 1 only for an exact trimmed "Y" at position 38, so "y" gives 0.
        /// </summary>
        public int Flag { get; set; }
        /// <summary>
        /// From here through FWC the values stay null, or 0 for the int properties, when the
        /// financial year is before 2016.
        /// </summary>
        public string SECTION20 { get; set; }
        public int SECTION21 { get; set; }
        public string SECTION22 { get; set; }
        public string SECTION23 { get; set; }
        public string SECTION24 { get; set; }
        public string SECTION25 { get; set; }
        public string SECTION26 { get; set; }
        public string SECTION27 { get; set; }
        public string SECTION28 { get; set; }
        public string SECTION29 { get; set; }
        public string SECTION30 { get; set; }
        public int SECTION31 { get; set; }
        public string SECTION32 { get; set; }
        public string SECTION33 { get; set; }
        public string SECTION34 { get; set; }
        public string SECTION35 { get; set; }
        public string DNHCOMB { get; set; }
        public string DMC { get; set; }
        public string CTAG { get; set; }
        public string FWC { get; set; }
        public string FNCITO { get; set; }
        public string FNAFO { get; set; }
        /// <summary>
        /// Both nullable dates hold whatever GetNullableDate("B") returns when the year is before
        /// 2013 or the field is empty.
        /// </summary>
        public DateTime? FNIODO { get; set; }
        public DateTime? FNCIIODO { get; set; }
        public double FNEBHO { get; set; }
        public double FNAD56HO { get; set; }
        public double FNOIO { get; set; }
        public double FNPIODCH { get; set; }
        /// <summary>
        /// From here down the values stay 0.0 when the financial year is before 2018.
        /// </summary>
        public double FSINPI { get; set; }
        public double FSHIDI { get; set; }
        public double FSTDOIS26A { get; set; }
        public double FSTODIFRD { get; set; }
        public double FSAD52HO { get; set; }
        public double FSOID28D { get; set; }
        public double FSTDOIA192ANF { get; set; }
        public double FSTODIA194ANSHI { get; set; }
        public double FSAHAD56G { get; set; }
        public double FSTDOTIP { get; set; }
        public double FSTDOPDADHADUOMBP { get; set; }
        public double FSTAAOVRIO { get; set; }
    }

     /// <summary>
     /// Wraps a DedDetails PAN in a one-item tuple. Two rows with the same PAN string then yield
     /// equal keys, which a Distinct or grouping can use.
     /// </summary>
     private static Tuple<string> GetDistinctPAN(DedDetails dedrows)
     {
         return new Tuple<string>(dedrows.PAN);
     }

    /// <summary>
    /// True only when position 1 is exactly "SD", with no trimming and with case counted. A string
    /// with no '^' has no position 1, and indexing it throws IndexOutOfRangeException.
    /// </summary>
    private static bool GetApplicable(string salary)
    {
        bool flag = false;
        if (salary.Split('^')[1] == "SD")
        {
            flag=true;
        }
        return flag;
    }
    /// <summary>
    /// Maps positions of the '^'-split record to SalaryDetail properties. Positions 16, 20, 32 and
    /// 33 are never read. How many fields the record needs depends on the session FinYear: before
    /// 2013 the highest position read is 38, from 2013 to 2015 it is 66, from 2016 to 2017 it is
    /// also 66, and from 2018 it is 78, so a shorter record throws IndexOutOfRangeException.
    /// </summary>
    private SalaryDetail GetTDSSalaryDetails(string salary)
    {
        // Convert.ToInt32 throws FormatException on an empty or non-numeric serial; no fallback is
        // applied here.
        var CorrDeducteeSerialNo = Convert.ToInt32(salary.Split('^')[3].Trim());
        var deducteeName = salary.Split('^')[8];
        var pan = salary.Split('^')[6];
        var panReference = salary.Split('^')[7];
        int DRNCC;
        if (salary.Split('^')[9].Trim().ToUpper() == "W")
        {
            DRNCC = 1;
        }
        else
        {
            DRNCC = 0;
        }
        int TAXPaidByCode;
        if (salary.Split('^')[9].Trim().ToUpper() == "S")
        {
            TAXPaidByCode = 1;
        }
        else if (salary.Split('^')[9].Trim().ToUpper() == "O")
        {
            TAXPaidByCode = 2;
        }
        else
        {
            TAXPaidByCode = 0;
        }

        var GrossSalDtly = salary.Split('^')[12].Trim() != "" ? Convert.ToDecimal(salary.Split('^')[12].Trim()) : Convert.ToDecimal(0.0);
        var TDSDed = salary.Split('^')[15].Trim() != "" ? Convert.ToDouble(salary.Split('^')[15].Trim()) : 0.0;
        // Position 12 and position 15 are parsed again as decimals only to compute SalBal exactly,
        // so the balance is free of double rounding.
        var GrossSalAsPerTDS = salary.Split('^')[12].Trim() != "" ? Convert.ToDecimal(salary.Split('^')[12].Trim()) : Convert.ToDecimal(0.0);
        var TDSDed1 = salary.Split('^')[15].Trim() != "" ? Convert.ToDecimal(salary.Split('^')[15].Trim()) : Convert.ToDecimal(0.0);
        // For example gross "50000" and TDS "5000" give SalBal 45000; with both fields empty it is
        // 0.
        var SalBal = GrossSalAsPerTDS - TDSDed1;
        var TDSDedSurchg = salary.Split('^')[17].Trim() != "" ? Convert.ToDouble(salary.Split('^')[17].Trim()) : 0.0;
        var TDSDedEdu = salary.Split('^')[18].Trim() != "" ? Convert.ToDecimal(salary.Split('^')[18].Trim()) : Convert.ToDecimal(0.0);
        var TDSDedHe = salary.Split('^')[19].Trim() != "" ? Convert.ToDouble(salary.Split('^')[19].Trim()) : 0.0;
        // Positions 21 to 29 map in order to InDed1 through InDed9.
        var InDed1 = salary.Split('^')[21].Trim() != "" ? Convert.ToDouble(salary.Split('^')[21].Trim()) : 0.0;
        var InDed2 = salary.Split('^')[22].Trim() != "" ? Convert.ToDouble(salary.Split('^')[22].Trim()) : 0.0;
        var InDed3 = salary.Split('^')[23].Trim() != "" ? Convert.ToDouble(salary.Split('^')[23].Trim()) : 0.0;
        var InDed4 = salary.Split('^')[24].Trim() != "" ? Convert.ToDouble(salary.Split('^')[24].Trim()) : 0.0;
        var InDed5 = salary.Split('^')[25].Trim() != "" ? Convert.ToDouble(salary.Split('^')[25].Trim()) : 0.0;
        var InDed6 = salary.Split('^')[26].Trim() != "" ? Convert.ToDouble(salary.Split('^')[26].Trim()) : 0.0;
        var InDed7 = salary.Split('^')[27].Trim() != "" ? Convert.ToDouble(salary.Split('^')[27].Trim()) : 0.0;
        var InDed8 = salary.Split('^')[28].Trim() != "" ? Convert.ToDouble(salary.Split('^')[28].Trim()) : 0.0;
        var InDed9 = salary.Split('^')[29].Trim() != "" ? Convert.ToDouble(salary.Split('^')[29].Trim()) : 0.0;
        // Position 10 is read as ddMMyyyy: the first two characters give the day, the next two the
        // month, and the rest the year, so "15062017" becomes 15 June 2017. An empty field falls
        // back to 1 April of the session financial year, the start of that year. A string shorter
        // than four characters throws in Substring.
        DateTime TDSDedDt = salary.Split('^')[10] != "" ? new DateTime(Convert.ToInt32(salary.Split('^')[10].Substring(4)), Convert.ToInt32(salary.Split('^')[10].Substring(2, 2)), Convert.ToInt32(salary.Split('^')[10].Substring(0, 2))) : new DateTime(Convert.ToInt16(SessionHelper.Current.FinYear), 4, 1);
        // Uses the same ddMMyyyy layout as field 10, read from field 11. An empty field falls back
        // to 31 March after the session financial year, the end of the year.
        DateTime DeductionDate = salary.Split('^')[11] != "" ? new DateTime(Convert.ToInt32(salary.Split('^')[11].Substring(4)), Convert.ToInt32(salary.Split('^')[11].Substring(2, 2)), Convert.ToInt32(salary.Split('^')[11].Substring(0, 2))) : new DateTime(Convert.ToInt16(SessionHelper.Current.FinYear) + 1, 3, 31);
        // Convert.ToChar on a string needs exactly one character, so a longer value throws
        // FormatException.
        var DedctrType = salary.Split('^')[30] != "" ? Convert.ToChar(salary.Split('^')[30]) : Convert.ToChar(' ');
        var SrialNumberStatementEntry = salary.Split('^')[31] != "" ? Convert.ToInt32(salary.Split('^')[31]) : 0;
        // Positions 34 to 37 go through Common.ConvertToDouble rather than the empty-check pattern
        // used above.
        var TDSDedOfchallan = Common.ConvertToDouble(salary.Split('^')[34]);
        var TaxDepositedOnChallanHe = Common.ConvertToDouble(salary.Split('^')[35]);
        var TaxDepositedOnChallanEd = Common.ConvertToDouble(salary.Split('^')[36]);
        var TaxDepositedOnChallanSurCharge = Common.ConvertToDouble(salary.Split('^')[37]);
        // Trimmed before the comparison, so " Y" also counts.
        int Flag = salary.Split('^')[38].Trim() == "Y" ? 1 : 0;
        // The ternary reads position 39 only when the year test fails. Before 2016 the position is
        // never touched, and a record of that era may end earlier. A non-empty year uses the raw
        // string, so an empty field stays an empty string rather than null.
        var SECTION20 = Convert.ToInt32(SessionHelper.Current.FinYear) < 2016 ? null : salary.Split('^')[39];
        // SECTION21 and SECTION31 are the only integers in this block. Empty text becomes 0, and
        // other text goes through Common.ConvertToInt.
        var SECTION21 = Convert.ToInt32(SessionHelper.Current.FinYear) < 2016 ? 0 : (salary.Split('^')[40] != string.Empty ? Common.ConvertToInt(salary.Split('^')[40]) : 0);
        var SECTION22 = Convert.ToInt32(SessionHelper.Current.FinYear) < 2016 ? null : salary.Split('^')[41];
        var SECTION23 = Convert.ToInt32(SessionHelper.Current.FinYear) < 2016 ? null : salary.Split('^')[42];
        var SECTION24 = Convert.ToInt32(SessionHelper.Current.FinYear) < 2016 ? null : salary.Split('^')[43];
        var SECTION25 = Convert.ToInt32(SessionHelper.Current.FinYear) < 2016 ? null : salary.Split('^')[44];
        var SECTION26 = Convert.ToInt32(SessionHelper.Current.FinYear) < 2016 ? null : salary.Split('^')[45];
        var SECTION27 = Convert.ToInt32(SessionHelper.Current.FinYear) < 2016 ? null : salary.Split('^')[46];
        var SECTION28 = Convert.ToInt32(SessionHelper.Current.FinYear) < 2016 ? null : salary.Split('^')[47];
        var SECTION29 = Convert.ToInt32(SessionHelper.Current.FinYear) < 2016 ? null : salary.Split('^')[48];
        var SECTION30 = Convert.ToInt32(SessionHelper.Current.FinYear) < 2016 ? null : salary.Split('^')[49];
        var SECTION31 = Convert.ToInt32(SessionHelper.Current.FinYear) < 2016 ? 0 : (salary.Split('^')[50] != string.Empty ? Common.ConvertToInt(salary.Split('^')[50]) : 0);
        var SECTION32 = Convert.ToInt32(SessionHelper.Current.FinYear) < 2016 ? null : salary.Split('^')[51];
        var SECTION33 = Convert.ToInt32(SessionHelper.Current.FinYear) < 2016 ? null : salary.Split('^')[52];
        var SECTION34 = Convert.ToInt32(SessionHelper.Current.FinYear) < 2016 ? null : salary.Split('^')[53];
        var SECTION35 = Convert.ToInt32(SessionHelper.Current.FinYear) < 2016 ? null : salary.Split('^')[54];
        var DNHCOMB = Convert.ToInt32(SessionHelper.Current.FinYear) < 2016 ? null : salary.Split('^')[55];
        var DMC = Convert.ToInt32(SessionHelper.Current.FinYear) < 2016 ? null : salary.Split('^')[56];
        var CTAG = Convert.ToInt32(SessionHelper.Current.FinYear) < 2016 ? null : salary.Split('^')[57];
        var FWC = Convert.ToInt32(SessionHelper.Current.FinYear) < 2016 ? null : salary.Split('^')[58];
        // Positions 59 to 66 use a 2013 threshold rather than 2016. A FinYear of 2014 therefore
        // reads these while leaving SECTION20 through FWC null.
        var FNCITO = Convert.ToInt32(SessionHelper.Current.FinYear) < 2013 ? null : salary.Split('^')[59];
        var FNAFO = Convert.ToInt32(SessionHelper.Current.FinYear) < 2013 ? null : salary.Split('^')[60];
        // Non-empty dates here go through Common.ConvertToDateTime rather than the fixed ddMMyyyy
        // slicing used for positions 10 and 11.
        var FNIODO = Convert.ToInt32(SessionHelper.Current.FinYear) < 2013 ? GetNullableDate("B") : (salary.Split('^')[61] != string.Empty ? Common.ConvertToDateTime(salary.Split('^')[61]) : GetNullableDate("B"));
        var FNCIIODO = Convert.ToInt32(SessionHelper.Current.FinYear) < 2013 ? GetNullableDate("B") : (salary.Split('^')[62] != string.Empty ? Common.ConvertToDateTime(salary.Split('^')[62]) : GetNullableDate("B"));
        var FNEBHO = Convert.ToInt32(SessionHelper.Current.FinYear) < 2013 ? 0.0 : (salary.Split('^')[63] != string.Empty ? Convert.ToDouble(salary.Split('^')[63]) : 0.0);
        var FNAD56HO = Convert.ToInt32(SessionHelper.Current.FinYear) < 2013 ? 0.0 : (salary.Split('^')[64] != string.Empty ? Convert.ToDouble(salary.Split('^')[64]) : 0.0);
        var FNOIO = Convert.ToInt32(SessionHelper.Current.FinYear) < 2013 ? 0.0 : (salary.Split('^')[65] != string.Empty ? Convert.ToDouble(salary.Split('^')[65]) : 0.0);
        var FNPIODCH = Convert.ToInt32(SessionHelper.Current.FinYear) < 2013 ? 0.0 : (salary.Split('^')[66] != string.Empty ? Convert.ToDouble(salary.Split('^')[66]) : 0.0);
        var FSINPI = Convert.ToInt32(SessionHelper.Current.FinYear) < 2018 ? 0.0 : (salary.Split('^')[67] != string.Empty ? Convert.ToDouble(salary.Split('^')[67]) : 0.0);
        var FSHIDI = Convert.ToInt32(SessionHelper.Current.FinYear) < 2018 ? 0.0 : (salary.Split('^')[68] != string.Empty ? Convert.ToDouble(salary.Split('^')[68]) : 0.0);
        var FSTDOIS26A = Convert.ToInt32(SessionHelper.Current.FinYear) < 2018 ? 0.0 : (salary.Split('^')[69] != string.Empty ? Convert.ToDouble(salary.Split('^')[69]) : 0.0);
        var FSTODIFRD = Convert.ToInt32(SessionHelper.Current.FinYear) < 2018 ? 0.0 : (salary.Split('^')[70] != string.Empty ? Convert.ToDouble(salary.Split('^')[70]) : 0.0);
        var FSAD52HO = Convert.ToInt32(SessionHelper.Current.FinYear) < 2018 ? 0.0 : (salary.Split('^')[71] != string.Empty ? Convert.ToDouble(salary.Split('^')[71]) : 0.0);
        var FSOID28D = Convert.ToInt32(SessionHelper.Current.FinYear) < 2018 ? 0.0 : (salary.Split('^')[72] != string.Empty ? Convert.ToDouble(salary.Split('^')[72]) : 0.0);
        var FSTDOIA192ANF = Convert.ToInt32(SessionHelper.Current.FinYear) < 2018 ? 0.0 : (salary.Split('^')[73] != string.Empty ? Convert.ToDouble(salary.Split('^')[73]) : 0.0);
        var FSTODIA194ANSHI = Convert.ToInt32(SessionHelper.Current.FinYear) < 2018 ? 0.0 : (salary.Split('^')[74] != string.Empty ? Convert.ToDouble(salary.Split('^')[74]) : 0.0);
        var FSAHAD56G = Convert.ToInt32(SessionHelper.Current.FinYear) < 2018 ? 0.0 : (salary.Split('^')[75] != string.Empty ? Convert.ToDouble(salary.Split('^')[75]) : 0.0);
        var FSTDOTIP = Convert.ToInt32(SessionHelper.Current.FinYear) < 2018 ? 0.0 : (salary.Split('^')[76] != string.Empty ? Convert.ToDouble(salary.Split('^')[76]) : 0.0);
        var FSTDOPDADHADUOMBP = Convert.ToInt32(SessionHelper.Current.FinYear) < 2018 ? 0.0 : (salary.Split('^')[77] != string.Empty ? Convert.ToDouble(salary.Split('^')[77]) : 0.0);
        var FSTAAOVRIO = Convert.ToInt32(SessionHelper.Current.FinYear) < 2018 ? 0.0 : (salary.Split('^')[78] != string.Empty ? Convert.ToDouble(salary.Split('^')[78]) : 0.0);
        // GrossSalAsPerTDS and TDSDed1 are not copied into the result; they exist only to feed
        // SalBal.
        return new SalaryDetail
        {
            CorrDeducteeSerialNo = CorrDeducteeSerialNo,
            DeducteeName = deducteeName,
            PAN = pan,
            PANREFERENCE = panReference,
            DRNCC = DRNCC,
            TAXPaidByCode = TAXPaidByCode,
            GrossSalDtly = GrossSalDtly,
            TDSDed = TDSDed,
            SalBal = SalBal,
            TDSDedSurchg = TDSDedSurchg,
            TDSDedEdu = TDSDedEdu,
            TDSDedHe = TDSDedHe,
            InDed1 = InDed1,
            InDed2 = InDed2,
            InDed3 = InDed3,
            InDed4 = InDed4,
            InDed5 = InDed5,
            InDed6 = InDed6,
            InDed7 = InDed7,
            InDed8 = InDed8,
            InDed9 = InDed9,
            TDSDedDt = TDSDedDt,
            DeductionDate = DeductionDate,
            DedctrType = DedctrType,
            SrialNumberStatementEntry = SrialNumberStatementEntry,
            TDSDedOfchallan = TDSDedOfchallan,
            TaxDepositedOnChallanHe = TaxDepositedOnChallanHe,
            TaxDepositedOnChallanEd = TaxDepositedOnChallanEd,
            TaxDepositedOnChallanSurCharge = TaxDepositedOnChallanSurCharge,
            Flag = Flag,
            SECTION20 = SECTION20,
            SECTION21 = SECTION21,
            SECTION22 = SECTION22,
            SECTION23 = SECTION23,
            SECTION24 = SECTION24,
            SECTION25 = SECTION25,
            SECTION26 = SECTION26,
            SECTION27 = SECTION27,
            SECTION28 = SECTION28,
            SECTION29 = SECTION29,
            SECTION30 = SECTION30,
            SECTION31 = SECTION31,
            SECTION32 = SECTION32,
            SECTION33 = SECTION33,
            SECTION34 = SECTION34,
            SECTION35 = SECTION35,
            DNHCOMB = DNHCOMB,
            DMC = DMC,
            CTAG = CTAG,
            FWC = FWC,
            FNCITO = FNCITO,
            FNAFO = FNAFO,
            FNIODO = FNIODO,
            FNCIIODO = FNCIIODO,
            FNEBHO = FNEBHO,
            FNAD56HO = FNAD56HO,
            FNOIO = FNOIO,
            FNPIODCH = FNPIODCH,
            FSINPI = FSINPI,
            FSHIDI = FSHIDI,
            FSTDOIS26A = FSTDOIS26A,
            FSTODIFRD = FSTODIFRD,
            FSAD52HO = FSAD52HO,
            FSOID28D = FSOID28D,
            FSTDOIA192ANF = FSTDOIA192ANF,
            FSTODIA194ANSHI = FSTODIA194ANSHI,
            FSAHAD56G = FSAHAD56G,
            FSTDOTIP = FSTDOTIP,
            FSTDOPDADHADUOMBP = FSTDOPDADHADUOMBP,
            FSTAAOVRIO = FSTAAOVRIO
        };
    }
    /// <summary>
    /// Key selector for grouping by deductee name, PAN and PAN reference together. The strings are
    /// compared with ordinal, case-sensitive equality, so "abc" and "ABC" land in different groups.
    /// </summary>
    private static Tuple<string, string, string> GetPanWise(SalaryDetail sal)
    {
        return new Tuple<string, string, string>(sal.DeducteeName, sal.PAN, sal.PANREFERENCE);
    }
    /// <summary>
    /// Pairs a group with its largest CorrDeducteeSerialNo. Rows with serials 3, 7 and 5 give 7. A
    /// GroupBy group always has at least one element, so Max does not throw on groups that come
    /// from GroupBy.
    /// </summary>
    private static Tuple<IGrouping<Tuple<string, string, string>, SalaryDetail>, int> MaxSR(IGrouping<Tuple<string, string, string>, SalaryDetail> g)
    {
        return new Tuple<IGrouping<Tuple<string, string, string>, SalaryDetail>, int>
        (g, g.Max(xc => xc.CorrDeducteeSerialNo));
    }
    /// <summary>
    /// Extracts the maximum serial from a MaxSR result as a one-item tuple. It is shaped like
    /// GetSrNoFromSalary's output, so the two can be compared as keys.
    /// </summary>
    private static Tuple<int> GetSrNo(Tuple<IGrouping<Tuple<string, string, string>, SalaryDetail>, int> c)
    {
        return new Tuple<int>(c.Item2);
    }
    /// <summary>
    /// Wraps a record's own serial number in the same Tuple&lt;int&gt; shape as GetSrNo, so equal
    /// serials give equal keys.
    /// </summary>
    private static Tuple<int> GetSrNoFromSalary(SalaryDetail salary)
    {
        return new Tuple<int>(salary.CorrDeducteeSerialNo);
    }

    /// <summary>
    /// Builds a new tuple holding the same serial. It compares equal to the input by value, not by
    /// reference.
    /// </summary>
    private static Tuple<int> GetSrNoFromDetails(Tuple<int> detail)
    {
        return new Tuple<int>(detail.Item1);
    }
}
