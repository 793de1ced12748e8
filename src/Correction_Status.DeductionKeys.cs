/*
 * Builds the page's deduction objects and pulls fields out of caret-separated text records. Three
 * converters build a deduction from a business-layer Deduction, each treating the name, PAN and
 * code fields differently. A fourth copies an existing deduction and reads the page's _formType. A
 * family of small static helpers returns the fourth caret field of a record as a one-item tuple,
 * pairs two record strings into a tuple, or returns the first of such a pair, shaped like key and
 * result selectors for matching records with challan records. ParseSalary turns one caret record
 * into a SalaryRecord and uses SessionHelper.Current.FinYear both for default dates and to decide
 * which trailing fields are read at all.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Jalsano.Framework;
using Jalsano.TDS.BusinessObjects;

public partial class Correction_Status : BasePage, System.Web.UI.ICallbackEventHandler
{
    /// <summary>
    /// Copies an existing deduction field by field into a new object. When the form type is
    /// Form24, DEDUCTEECODE is set to 0. Every other value is carried over unchanged.
    /// </summary>
    private deduction ToDeduction(deduction exist)
    {
        // A null exist throws NullReferenceException on the first property read. The result is a
        // new instance, so setting properties on it later leaves exist unchanged.
        return new deduction
        {
            NAME = exist.NAME,
            PAN = exist.PAN,
            DEDUCTEECODE = (_formType == FormType.Form24) ? 0 : exist.DEDUCTEECODE,
            PANREFERENCE = exist.PANREFERENCE,
            SECTIONID = exist.SECTIONID,
            CHALLANERETURNID = exist.CHALLANERETURNID,
            ERETURNID = exist.ERETURNID,
            INCOMETAX = exist.INCOMETAX,
            SURCHARGE = exist.SURCHARGE,
            EDUCATIONCESS = exist.EDUCATIONCESS,
            TOTALDEDUCTED = exist.TOTALDEDUCTED,
            PAYMENTMADE = exist.PAYMENTMADE,
            PAYMENTDATE = exist.PAYMENTDATE
        };
    }

    /// <summary>
    /// Returns the fourth caret-separated field, untrimmed and with its case kept, as a one-item
    /// tuple: "a^b^c^42" gives ("42"). A record with fewer than four fields throws
    /// IndexOutOfRangeException. Tuples compare by value, so two records whose fourth fields are
    /// the same string produce equal keys.
    /// </summary>
    private static Tuple<string> DeductionKey(string ded)
    {
        return Tuple.Create(ded.Split('^')[3]);
    }

    /// <summary>
    /// Uses the same extraction as DeductionKey on challan records, so both sides yield
    /// Tuple&lt;string&gt; keys that match only when their fourth fields are identical text,
    /// including spaces and case.
    /// </summary>
    private static Tuple<string> ChallanKey(string challans)
    {
        return Tuple.Create(challans.Split('^')[3]);
    }

    /// <summary>
    /// Keeps the matched deduction string in Item1 and the challan string in Item2, both unchanged.
    /// </summary>
    private static Tuple<string, string> PairDeductionChallan(string ded, string challans)
    {
        return Tuple.Create(ded, challans);
    }

    /// <summary>
    /// Yields the deduction string stored in Item1 of a pair built by PairDeductionChallan.
    /// </summary>
    private static string SelectDeduction(Tuple<string, string> pair, deduction exist)
    {
        return pair.Item1;
    }

    /// <summary>
    /// Fourth-field key for row records, computed as in DeductionKey.
    /// </summary>
    private static Tuple<string> RowKey(string rows)
    {
        return Tuple.Create(rows.Split('^')[3]);
    }

    /// <summary>
    /// Challan-side key identical to ChallanKey, so it lines up with RowKey.
    /// </summary>
    private static Tuple<string> ChallanKey2(string challans)
    {
        return Tuple.Create(challans.Split('^')[3]);
    }

    /// <summary>
    /// Trims name, PAN and PAN reference, and upper-cases the last two, so " ab12 " is stored as
    /// "AB12". ChallanSrNo feeds CHALLANERETURNID and TaxDeducted feeds TOTALDEDUCTED. A null
    /// DeducteeName, DeducteePAN or DeducteePANReference throws NullReferenceException at Trim.
    /// </summary>
    private static deduction ToDeduction(Jalsano.TDS.BusinessObjects.Deduction list)
    {
        return new deduction
        {
            NAME = list.DeducteeName.Trim(),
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

    /// <summary>
    /// Row-side key, the fourth caret field in a one-item tuple.
    /// </summary>
    private static Tuple<string> RowKey2(string rows)
    {
        return Tuple.Create(rows.Split('^')[3]);
    }

    /// <summary>
    /// Challan-side key matching RowKey2.
    /// </summary>
    private static Tuple<string> ChallanKey3(string challans)
    {
        return Tuple.Create(challans.Split('^')[3]);
    }

    /// <summary>
    /// Pairs a row string (Item1) with its challan string (Item2) without altering either.
    /// </summary>
    private static Tuple<string, string> PairRowChallan(string rows, string challans)
    {
        return Tuple.Create(rows, challans);
    }

    /// <summary>
    /// Same mapping as ToDeduction(Deduction), except that name, PAN and PAN reference are copied
    /// as they are, with no trimming or upper-casing. Null values therefore pass through instead of
    /// throwing.
    /// </summary>
    private static deduction ToDeduction15CB(Jalsano.TDS.BusinessObjects.Deduction list)
    {
        return new deduction
        {
            NAME = list.DeducteeName,
            PAN = list.DeducteePAN,
            DEDUCTEECODE = list.DeducteeCode,
            PANREFERENCE = list.DeducteePANReference,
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

    /// <summary>
    /// Fourth caret field as key; a record with fewer than four fields throws
    /// IndexOutOfRangeException.
    /// </summary>
    private static Tuple<string> DeductionKey2(string ded)
    {
        return Tuple.Create(ded.Split('^')[3]);
    }

    /// <summary>
    /// Challan-side counterpart of DeductionKey2 with the same extraction.
    /// </summary>
    private static Tuple<string> ChallanKey4(string challans)
    {
        return Tuple.Create(challans.Split('^')[3]);
    }

    /// <summary>
    /// Pair with the deduction string first and the challan string second.
    /// </summary>
    private static Tuple<string, string> PairDeductionChallan2(string ded, string challans)
    {
        return Tuple.Create(ded, challans);
    }

    /// <summary>
    /// Returns the deduction string from Item1 of the pair.
    /// </summary>
    private static string SelectDeduction2(Tuple<string, string> pair, deduction remain)
    {
        return pair.Item1;
    }

    /// <summary>
    /// Row key taken from the fourth caret field.
    /// </summary>
    private static Tuple<string> RowKey3(string rows)
    {
        return Tuple.Create(rows.Split('^')[3]);
    }

    /// <summary>
    /// Challan key built the same way as RowKey3, so equal fourth fields match.
    /// </summary>
    private static Tuple<string> ChallanKey5(string challans)
    {
        return Tuple.Create(challans.Split('^')[3]);
    }

    /// <summary>
    /// Row string in Item1, challan string in Item2.
    /// </summary>
    private static Tuple<string, string> PairRowChallan2(string rows, string challans)
    {
        return Tuple.Create(rows, challans);
    }

    /// <summary>
    /// Keeps only the amount, section, challan and return fields of the source. Name, PAN and PAN
    /// reference become empty strings and DEDUCTEECODE becomes 0 whatever list holds, so no
    /// deductee identity property of list is read.
    /// </summary>
    private static deduction ToDeduction16A(Jalsano.TDS.BusinessObjects.Deduction list)
    {
        return new deduction
        {
            NAME = "",
            PAN = "",
            DEDUCTEECODE = 0,
            PANREFERENCE = "",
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

    /// <summary>
    /// Fourth-field key, as in the other deduction key helpers.
    /// </summary>
    private static Tuple<string> DeductionKey3(string ded)
    {
        return Tuple.Create(ded.Split('^')[3]);
    }

    /// <summary>
    /// Challan key with the same extraction as DeductionKey3.
    /// </summary>
    private static Tuple<string> ChallanKey6(string challans)
    {
        return Tuple.Create(challans.Split('^')[3]);
    }

    /// <summary>
    /// Deduction string first, challan string second.
    /// </summary>
    private static Tuple<string, string> PairDeductionChallan3(string ded, string challans)
    {
        return Tuple.Create(ded, challans);
    }

    /// <summary>
    /// Picks Item1, the deduction string, from the pair.
    /// </summary>
    private static string SelectDeduction3(Tuple<string, string> pair, deduction remain)
    {
        return pair.Item1;
    }

    /// <summary>
    /// Fourth-field key for deductions, again untrimmed.
    /// </summary>
    private static Tuple<string> DeductionKey4(string ded)
    {
        return Tuple.Create(ded.Split('^')[3]);
    }

    /// <summary>
    /// Matching challan key for DeductionKey4.
    /// </summary>
    private static Tuple<string> ChallanKey7(string challans)
    {
        return Tuple.Create(challans.Split('^')[3]);
    }

    /// <summary>
    /// Pairs deduction and challan strings unchanged.
    /// </summary>
    private static Tuple<string, string> PairDeductionChallan4(string ded, string challans)
    {
        return Tuple.Create(ded, challans);
    }

    /// <summary>
    /// Returns the deduction string held in Item1.
    /// </summary>
    private static string SelectDeduction4(Tuple<string, string> pair, deduction remain)
    {
        return pair.Item1;
    }

    /// <summary>
    /// Keeps only the first item of a four-item record as a one-item tuple. Records that differ
    /// only in Item2 to Item4 give equal keys.
    /// </summary>
    private static Tuple<string> SelectPan(Tuple<string, string, int, string> dedrows)
    {
        return Tuple.Create(dedrows.Item1);
    }

    /// <summary>
    /// Compares the second caret field with the exact text "SD", with no trimming or case folding,
    /// so " SD" and "sd" return false. A string without a caret throws IndexOutOfRangeException.
    /// </summary>
    private static bool IsSalaryDetail(string salary)
    {
        return salary.Split('^')[1] == "SD";
    }

    /// <summary>
    /// Maps one caret-separated salary record onto a SalaryRecord by position, splitting the string
    /// again for every field read. Indexes up to 38 are read for every FinYear, so any record needs
    /// at least 39 fields. Fields 59 to 66 are read from FinYear 2013, fields 39 to 58 from 2016
    /// and fields 67 to 78 from 2018. A record for FinYear 2018 or later therefore needs 79 fields.
    /// </summary>
    private SalaryRecord ParseSalary(string salary)
    {
        // Field 3 is trimmed and must parse as an Int32. An empty field throws FormatException
        // here, unlike the amount fields below, which fall back to 0.
        int salaryid = Convert.ToInt32(salary.Split('^')[3].Trim());
        string tan = salary.Split('^')[8];
        string name2 = salary.Split('^')[6];
        string name3 = salary.Split('^')[7];
        // Field 9 is trimmed and upper-cased, then split into two flags. "W" gives TaxStatus1 = 1,
        // "S" gives TaxStatus2 = 1 and "O" gives TaxStatus2 = 2. Any other value leaves both at 0,
        // and "w" counts as "W".
        int taxStatus1 = (salary.Split('^')[9].Trim().ToUpper() == "W") ? 1 : 0;
        int taxStatus2 = (salary.Split('^')[9].Trim().ToUpper() == "S") ? 1 : (salary.Split('^')[9].Trim().ToUpper() == "O") ? 2 : 0;
        // Amounts are trimmed and become 0 only when empty. Non-numeric text throws
        // FormatException, and parsing follows the current culture's number format.
        decimal IncomeSalaryFromCurrentEmployer = (salary.Split('^')[12].Trim() != "") ? Convert.ToDecimal(salary.Split('^')[12].Trim()) : Convert.ToDecimal(0);
        double IncomeSalaryFromOtherEmployer = (salary.Split('^')[15].Trim() != "") ? Convert.ToDouble(salary.Split('^')[15].Trim()) : 0;
        // Fields 12 and 15 are re-read as decimals only to subtract them. Field 12 = "500000" and
        // field 15 = "120000" give IncomeSalaryTotal2 = 380000, and that difference is what
        // SalaryRecord.IncomeSalaryTotal receives.
        decimal IncomeSalaryTotal = (salary.Split('^')[12].Trim() != "") ? Convert.ToDecimal(salary.Split('^')[12].Trim()) : Convert.ToDecimal(0);
        decimal IncomeSalaryTotal1 = (salary.Split('^')[15].Trim() != "") ? Convert.ToDecimal(salary.Split('^')[15].Trim()) : Convert.ToDecimal(0);
        decimal IncomeSalaryTotal2 = IncomeSalaryTotal - IncomeSalaryTotal1;

        double DeductionSalarySec16IA = (salary.Split('^')[17].Trim() != "") ? Convert.ToDouble(salary.Split('^')[17].Trim()) : 0;
        // Field 18 is read as decimal here and field 19 as double on the next line, each 0 when
        // empty.
        decimal DeductionSalarySec16IAEntertainmentAllow = (salary.Split('^')[18].Trim() != "") ? Convert.ToDecimal(salary.Split('^')[18].Trim()) : Convert.ToDecimal(0);
        double DeductionSalarySec16IB = (salary.Split('^')[19].Trim() != "") ? Convert.ToDouble(salary.Split('^')[19].Trim()) : 0;

        // Fields 21 to 29 follow the same rule of trimming, with empty meaning 0. Fields 13, 14,
        // 16 and 20 are not read anywhere in this method.
        double HousepropertyIncome = (salary.Split('^')[21].Trim() != "") ? Convert.ToDouble(salary.Split('^')[21].Trim()) : 0;

        double SchedIncome5Sec192A = (salary.Split('^')[22].Trim() != "") ? Convert.ToDouble(salary.Split('^')[22].Trim()) : 0;

        double SchedIncome5Sec194N = (salary.Split('^')[23].Trim() != "") ? Convert.ToDouble(salary.Split('^')[23].Trim()) : 0;

        double SchedIncome13A = (salary.Split('^')[24].Trim() != "") ? Convert.ToDouble(salary.Split('^')[24].Trim()) : 0;

        double SchedIncome13B = (salary.Split('^')[25].Trim() != "") ? Convert.ToDouble(salary.Split('^')[25].Trim()) : 0;

        double SchedIncome13C = (salary.Split('^')[26].Trim() != "") ? Convert.ToDouble(salary.Split('^')[26].Trim()) : 0;

        double SchedIncome13D = (salary.Split('^')[27].Trim() != "") ? Convert.ToDouble(salary.Split('^')[27].Trim()) : 0;

        double SchedIncome15 = (salary.Split('^')[28].Trim() != "") ? Convert.ToDouble(salary.Split('^')[28].Trim()) : 0;

        double SchedIncome16 = (salary.Split('^')[29].Trim() != "") ? Convert.ToDouble(salary.Split('^')[29].Trim()) : 0;

        // Field 10 is sliced by position as ddMMyyyy, so "01042019" gives 1 April 2019. Only an
        // exactly empty field falls back to 1 April of FinYear. The field is not trimmed, and text
        // of another length is cut at the same offsets, where Substring or Convert.ToInt32 can
        // throw.
        DateTime datefrom = (salary.Split('^')[10] == "") ? new DateTime(Convert.ToInt16(SessionHelper.Current.FinYear), 4, 1) : new DateTime(Convert.ToInt32(salary.Split('^')[10].Substring(4)), Convert.ToInt32(salary.Split('^')[10].Substring(2, 2)), Convert.ToInt32(salary.Split('^')[10].Substring(0, 2)));
        // This uses the same ddMMyyyy layout as field 10. An empty field falls back to 31 March
        // after FinYear, the end of the year.
        DateTime dateto = (salary.Split('^')[11] == "") ? new DateTime(Convert.ToInt16(SessionHelper.Current.FinYear) + 1, 3, 31) : new DateTime(Convert.ToInt32(salary.Split('^')[11].Substring(4)), Convert.ToInt32(salary.Split('^')[11].Substring(2, 2)), Convert.ToInt32(salary.Split('^')[11].Substring(0, 2)));
        // Convert.ToChar(string) needs exactly one character, so a field of two or more characters
        // throws FormatException. An empty field becomes a space.
        char revisedstatus = (salary.Split('^')[30] == "") ? Convert.ToChar(' ') : Convert.ToChar(salary.Split('^')[30]);
        // An empty field gives 0. Otherwise the text must parse as an Int32 or FormatException is
        // thrown.
        int originalsalaryid = (salary.Split('^')[31] == "") ? 0 : Convert.ToInt32(salary.Split('^')[31]);

        // Fields 34 to 37 go through Common.ConvertToDouble with no empty check here and are read
        // for every FinYear.
        double deductionhousepropertysec24sec1 = Common.ConvertToDouble(salary.Split('^')[34]);
        double deductionhousepropertysec24sec2 = Common.ConvertToDouble(salary.Split('^')[35]);
        double deductionhousepropertysec24sec3 = Common.ConvertToDouble(salary.Split('^')[36]);
        double deductionhousepropertysec24sec4 = Common.ConvertToDouble(salary.Split('^')[37]);
        // Becomes 1 only for trimmed "Y" in upper case; "y" or any other text gives 0.
        int calculonaccruedincome = salary.Split('^')[38].Trim() == "Y" ? 1 : 0;
        // From here on, each read is guarded by a FinYear test that is evaluated before the index.
        // For earlier years the field is never accessed, so shorter records parse without
        // IndexOutOfRangeException. Most values in the 2016 group are kept as raw, untrimmed
        // strings.
        string incomeunderbusinessasPerForm26 = (Convert.ToInt32(SessionHelper.Current.FinYear) < 2016) ? null : salary.Split('^')[39];
        // Gives 0 before 2016 or when field 40 is exactly empty; otherwise Common.ConvertToInt
        // converts it. Field 50 below uses the same two guards.
        int deduchouseincomesec24sec3 = ((Convert.ToInt32(SessionHelper.Current.FinYear) < 2016) || (salary.Split('^')[40] == string.Empty)) ? 0 : Common.ConvertToInt(salary.Split('^')[40]);
        string deduchouseincomesec24sec3s = (Convert.ToInt32(SessionHelper.Current.FinYear) < 2016) ? null : salary.Split('^')[41];
        string deductionUnderClause1 = (Convert.ToInt32(SessionHelper.Current.FinYear) < 2016) ? null : salary.Split('^')[42];
        string deductionUnderClause2 = (Convert.ToInt32(SessionHelper.Current.FinYear) < 2016) ? null : salary.Split('^')[43];
        string deductionUnderClause3 = (Convert.ToInt32(SessionHelper.Current.FinYear) < 2016) ? null : salary.Split('^')[44];
        string deductionUnderClause4 = (Convert.ToInt32(SessionHelper.Current.FinYear) < 2016) ? null : salary.Split('^')[45];
        string deductionUnderClause5 = (Convert.ToInt32(SessionHelper.Current.FinYear) < 2016) ? null : salary.Split('^')[46];
        string deductionUnderClause6 = (Convert.ToInt32(SessionHelper.Current.FinYear) < 2016) ? null : salary.Split('^')[47];
        string deductionUnderClause7 = (Convert.ToInt32(SessionHelper.Current.FinYear) < 2016) ? null : salary.Split('^')[48];
        string deductionUnderClause8 = (Convert.ToInt32(SessionHelper.Current.FinYear) < 2016) ? null : salary.Split('^')[49];
        int deduchouseincomesec24sec32 = ((Convert.ToInt32(SessionHelper.Current.FinYear) < 2016) || (salary.Split('^')[50] == string.Empty)) ? 0 : Common.ConvertToInt(salary.Split('^')[50]);
        string deduchouseincomesec24sec4 = (Convert.ToInt32(SessionHelper.Current.FinYear) < 2016) ? null : salary.Split('^')[51];
        string deduchouseincomesec24sec4s = (Convert.ToInt32(SessionHelper.Current.FinYear) < 2016) ? null : salary.Split('^')[52];
        string deductionUnderClause1a = (Convert.ToInt32(SessionHelper.Current.FinYear) < 2016) ? null : salary.Split('^')[53];
        string deductionUnderClause2a = (Convert.ToInt32(SessionHelper.Current.FinYear) < 2016) ? null : salary.Split('^')[54];
        string deductionUnderClause3a = (Convert.ToInt32(SessionHelper.Current.FinYear) < 2016) ? null : salary.Split('^')[55];
        string deductionUnderClause4a = (Convert.ToInt32(SessionHelper.Current.FinYear) < 2016) ? null : salary.Split('^')[56];
        string deductionUnderClause5a = (Convert.ToInt32(SessionHelper.Current.FinYear) < 2016) ? null : salary.Split('^')[57];
        string deductionUnderClause6a = (Convert.ToInt32(SessionHelper.Current.FinYear) < 2016) ? null : salary.Split('^')[58];
        // Fields 59 to 66 have a lower bound of 2013. For FinYear 2013 to 2015 they are read while
        // fields 39 to 58 are not, so the record still needs 67 fields.
        string incomeunderbusinessasPerForm26a = (Convert.ToInt32(SessionHelper.Current.FinYear) < 2013) ? null : salary.Split('^')[59];
        string nameofPrevEmployer = (Convert.ToInt32(SessionHelper.Current.FinYear) < 2013) ? null : salary.Split('^')[60];
        // Before 2013, or when field 61 is empty, the value comes from GetNullableDate("B").
        // Otherwise Common.ConvertToDateTime parses it rather than the Substring slicing used for
        // fields 10 and 11.
        DateTime? fromdate = (Convert.ToInt32(SessionHelper.Current.FinYear) < 2013) ? GetNullableDate("B") : ((salary.Split('^')[61] == string.Empty) ? GetNullableDate("B") : Common.ConvertToDateTime(salary.Split('^')[61]));
        DateTime? todate = (Convert.ToInt32(SessionHelper.Current.FinYear) < 2013) ? GetNullableDate("B") : ((salary.Split('^')[62] == string.Empty) ? GetNullableDate("B") : Common.ConvertToDateTime(salary.Split('^')[62]));
        double allowOtherEmp = (Convert.ToInt32(SessionHelper.Current.FinYear) < 2013) ? 0 : ((salary.Split('^')[63] == string.Empty) ? 0 : Convert.ToDouble(salary.Split('^')[63]));
        double perquiOtherEmp = (Convert.ToInt32(SessionHelper.Current.FinYear) < 2013) ? 0 : ((salary.Split('^')[64] == string.Empty) ? 0 : Convert.ToDouble(salary.Split('^')[64]));
        double salaryPayPrevEmp = (Convert.ToInt32(SessionHelper.Current.FinYear) < 2013) ? 0 : ((salary.Split('^')[65] == string.Empty) ? 0 : Convert.ToDouble(salary.Split('^')[65]));
        double tpadvtax = (Convert.ToInt32(SessionHelper.Current.FinYear) < 2013) ? 0 : ((salary.Split('^')[66] == string.Empty) ? 0 : Convert.ToDouble(salary.Split('^')[66]));
        // Fields 67 to 78 are read only from FinYear 2018. With FinYear 2017 all twelve of these
        // values are 0, whatever the record holds.
        double balfrompre26a = (Convert.ToInt32(SessionHelper.Current.FinYear) < 2018) ? 0 : ((salary.Split('^')[67] == string.Empty) ? 0 : Convert.ToDouble(salary.Split('^')[67]));
        double deducests = (Convert.ToInt32(SessionHelper.Current.FinYear) < 2018) ? 0 : ((salary.Split('^')[68] == string.Empty) ? 0 : Convert.ToDouble(salary.Split('^')[68]));
        double dedulta = (Convert.ToInt32(SessionHelper.Current.FinYear) < 2018) ? 0 : ((salary.Split('^')[69] == string.Empty) ? 0 : Convert.ToDouble(salary.Split('^')[69]));
        double dedudat = (Convert.ToInt32(SessionHelper.Current.FinYear) < 2018) ? 0 : ((salary.Split('^')[70] == string.Empty) ? 0 : Convert.ToDouble(salary.Split('^')[70]));
        double healthEduCess = (Convert.ToInt32(SessionHelper.Current.FinYear) < 2018) ? 0 : ((salary.Split('^')[71] == string.Empty) ? 0 : Convert.ToDouble(salary.Split('^')[71]));
        double balfrompre26aState2 = (Convert.ToInt32(SessionHelper.Current.FinYear) < 2018) ? 0 : ((salary.Split('^')[72] == string.Empty) ? 0 : Convert.ToDouble(salary.Split('^')[72]));
        double balfrompre26aState3 = (Convert.ToInt32(SessionHelper.Current.FinYear) < 2018) ? 0 : ((salary.Split('^')[73] == string.Empty) ? 0 : Convert.ToDouble(salary.Split('^')[73]));
        double balfrompre26aState5 = (Convert.ToInt32(SessionHelper.Current.FinYear) < 2018) ? 0 : ((salary.Split('^')[74] == string.Empty) ? 0 : Convert.ToDouble(salary.Split('^')[74]));
        double balfrompre26aState6 = (Convert.ToInt32(SessionHelper.Current.FinYear) < 2018) ? 0 : ((salary.Split('^')[75] == string.Empty) ? 0 : Convert.ToDouble(salary.Split('^')[75]));
        double balfrompre26aState7 = (Convert.ToInt32(SessionHelper.Current.FinYear) < 2018) ? 0 : ((salary.Split('^')[76] == string.Empty) ? 0 : Convert.ToDouble(salary.Split('^')[76]));
        double balfrompre26aState8 = (Convert.ToInt32(SessionHelper.Current.FinYear) < 2018) ? 0 : ((salary.Split('^')[77] == string.Empty) ? 0 : Convert.ToDouble(salary.Split('^')[77]));
        double balfrompre26aState10 = (Convert.ToInt32(SessionHelper.Current.FinYear) < 2018) ? 0 : ((salary.Split('^')[78] == string.Empty) ? 0 : Convert.ToDouble(salary.Split('^')[78]));

        // Each local goes into its matching property except IncomeSalaryTotal, which takes the
        // difference IncomeSalaryTotal2. The decimal locals IncomeSalaryTotal and
        // IncomeSalaryTotal1 serve only that subtraction.
        var salrows = new SalaryRecord
        {
            SalaryId = salaryid,
            Tan = tan,
            Name2 = name2,
            Name3 = name3,
            TaxStatus1 = taxStatus1,
            TaxStatus2 = taxStatus2,
            IncomeSalaryFromCurrentEmployer = IncomeSalaryFromCurrentEmployer,
            IncomeSalaryFromOtherEmployer = IncomeSalaryFromOtherEmployer,
            IncomeSalaryTotal = IncomeSalaryTotal2,
            DeductionSalarySec16IA = DeductionSalarySec16IA,
            DeductionSalarySec16IAEntertainmentAllow = DeductionSalarySec16IAEntertainmentAllow,
            DeductionSalarySec16IB = DeductionSalarySec16IB,
            HousepropertyIncome = HousepropertyIncome,
            SchedIncome5Sec192A = SchedIncome5Sec192A,
            SchedIncome5Sec194N = SchedIncome5Sec194N,
            SchedIncome13A = SchedIncome13A,
            SchedIncome13B = SchedIncome13B,
            SchedIncome13C = SchedIncome13C,
            SchedIncome13D = SchedIncome13D,
            SchedIncome15 = SchedIncome15,
            SchedIncome16 = SchedIncome16,
            DateFrom = datefrom,
            DateTo = dateto,
            RevisedStatus = revisedstatus,
            OriginalSalaryId = originalsalaryid,
            DeductionHousePropertySec24Sec1 = deductionhousepropertysec24sec1,
            DeductionHousePropertySec24Sec2 = deductionhousepropertysec24sec2,
            DeductionHousePropertySec24Sec3 = deductionhousepropertysec24sec3,
            DeductionHousePropertySec24Sec4 = deductionhousepropertysec24sec4,
            CalculOnAccruedIncome = calculonaccruedincome,
            IncomeUnderBusinessAsPerForm26 = incomeunderbusinessasPerForm26,
            DeducHouseIncomeSec24Sec3 = deduchouseincomesec24sec3,
            DeducHouseIncomeSec24Sec3s = deduchouseincomesec24sec3s,
            DeductionUnderClause1 = deductionUnderClause1,
            DeductionUnderClause2 = deductionUnderClause2,
            DeductionUnderClause3 = deductionUnderClause3,
            DeductionUnderClause4 = deductionUnderClause4,
            DeductionUnderClause5 = deductionUnderClause5,
            DeductionUnderClause6 = deductionUnderClause6,
            DeductionUnderClause7 = deductionUnderClause7,
            DeductionUnderClause8 = deductionUnderClause8,
            DeducHouseIncomeSec24Sec32 = deduchouseincomesec24sec32,
            DeducHouseIncomeSec24Sec4 = deduchouseincomesec24sec4,
            DeducHouseIncomeSec24Sec4s = deduchouseincomesec24sec4s,
            DeductionUnderClause1a = deductionUnderClause1a,
            DeductionUnderClause2a = deductionUnderClause2a,
            DeductionUnderClause3a = deductionUnderClause3a,
            DeductionUnderClause4a = deductionUnderClause4a,
            DeductionUnderClause5a = deductionUnderClause5a,
            DeductionUnderClause6a = deductionUnderClause6a,
            IncomeUnderBusinessAsPerForm26a = incomeunderbusinessasPerForm26a,
            NameOfPrevEmployer = nameofPrevEmployer,
            FromDate = fromdate,
            ToDate = todate,
            AllowOtherEmp = allowOtherEmp,
            PerquiOtherEmp = perquiOtherEmp,
            SalaryPayPrevEmp = salaryPayPrevEmp,
            TpAdvTax = tpadvtax,
            BalFromPre26a = balfrompre26a,
            DeducEsts = deducests,
            DeduLta = dedulta,
            DeduDat = dedudat,
            HealthEduCess = healthEduCess,
            BalFromPre26aState2 = balfrompre26aState2,
            BalFromPre26aState3 = balfrompre26aState3,
            BalFromPre26aState5 = balfrompre26aState5,
            BalFromPre26aState6 = balfrompre26aState6,
            BalFromPre26aState7 = balfrompre26aState7,
            BalFromPre26aState8 = balfrompre26aState8,
            BalFromPre26aState10 = balfrompre26aState10
        };

        return salrows;
    }

    /// <summary>
    /// Holder for one parsed salary record. The numeric types mirror the parsing in ParseSalary:
    /// the current-employer income, the total and the entertainment allowance are decimal, most
    /// other amounts are double, and the dates read from 2013 onward are nullable.
    /// </summary>
    private class SalaryRecord
    {
        public int SalaryId { get; set; }
        public string Tan { get; set; }
        public string Name2 { get; set; }
        public string Name3 { get; set; }
        /// <summary>
        /// 1 when trimmed field 9 is W in either case, otherwise 0.
        /// </summary>
        public int TaxStatus1 { get; set; }
        /// <summary>
        /// 1 for S, 2 for O, 0 for anything else in field 9.
        /// </summary>
        public int TaxStatus2 { get; set; }
        public decimal IncomeSalaryFromCurrentEmployer { get; set; }
        public double IncomeSalaryFromOtherEmployer { get; set; }
        /// <summary>
        /// Field 12 minus field 15, not their sum.
        /// </summary>
        public decimal IncomeSalaryTotal { get; set; }
        public double DeductionSalarySec16IA { get; set; }
        public decimal DeductionSalarySec16IAEntertainmentAllow { get; set; }
        public double DeductionSalarySec16IB { get; set; }
        public double HousepropertyIncome { get; set; }
        public double SchedIncome5Sec192A { get; set; }
        public double SchedIncome5Sec194N { get; set; }
        public double SchedIncome13A { get; set; }
        public double SchedIncome13B { get; set; }
        public double SchedIncome13C { get; set; }
        public double SchedIncome13D { get; set; }
        public double SchedIncome15 { get; set; }
        public double SchedIncome16 { get; set; }
        /// <summary>
        /// Parsed from field 10, or 1 April of FinYear when that field is empty.
        /// </summary>
        public DateTime DateFrom { get; set; }
        public DateTime DateTo { get; set; }
        /// <summary>
        /// A space when field 30 is empty.
        /// </summary>
        public char RevisedStatus { get; set; }
        public int OriginalSalaryId { get; set; }
        public double DeductionHousePropertySec24Sec1 { get; set; }
        public double DeductionHousePropertySec24Sec2 { get; set; }
        public double DeductionHousePropertySec24Sec3 { get; set; }
        public double DeductionHousePropertySec24Sec4 { get; set; }
        public int CalculOnAccruedIncome { get; set; }
        /// <summary>
        /// Null whenever FinYear is below 2016.
        /// </summary>
        public string IncomeUnderBusinessAsPerForm26 { get; set; }
        public int DeducHouseIncomeSec24Sec3 { get; set; }
        public string DeducHouseIncomeSec24Sec3s { get; set; }
        public string DeductionUnderClause1 { get; set; }
        public string DeductionUnderClause2 { get; set; }
        public string DeductionUnderClause3 { get; set; }
        public string DeductionUnderClause4 { get; set; }
        public string DeductionUnderClause5 { get; set; }
        public string DeductionUnderClause6 { get; set; }
        public string DeductionUnderClause7 { get; set; }
        public string DeductionUnderClause8 { get; set; }
        public int DeducHouseIncomeSec24Sec32 { get; set; }
        public string DeducHouseIncomeSec24Sec4 { get; set; }
        public string DeducHouseIncomeSec24Sec4s { get; set; }
        public string DeductionUnderClause1a { get; set; }
        public string DeductionUnderClause2a { get; set; }
        public string DeductionUnderClause3a { get; set; }
        public string DeductionUnderClause4a { get; set; }
        public string DeductionUnderClause5a { get; set; }
        public string DeductionUnderClause6a { get; set; }
        public string IncomeUnderBusinessAsPerForm26a { get; set; }
        public string NameOfPrevEmployer { get; set; }
        /// <summary>
        /// Holds the GetNullableDate("B") result before 2013 or when field 61 is empty.
        /// </summary>
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }
        public double AllowOtherEmp { get; set; }
        public double PerquiOtherEmp { get; set; }
        public double SalaryPayPrevEmp { get; set; }
        public double TpAdvTax { get; set; }
        /// <summary>
        /// 0 before FinYear 2018, like the BalFromPre26aState values below.
        /// </summary>
        public double BalFromPre26a { get; set; }
        public double DeducEsts { get; set; }
        public double DeduLta { get; set; }
        public double DeduDat { get; set; }
        public double HealthEduCess { get; set; }
        public double BalFromPre26aState2 { get; set; }
        public double BalFromPre26aState3 { get; set; }
        public double BalFromPre26aState5 { get; set; }
        public double BalFromPre26aState6 { get; set; }
        public double BalFromPre26aState7 { get; set; }
        public double BalFromPre26aState8 { get; set; }
        public double BalFromPre26aState10 { get; set; }
    }
}
