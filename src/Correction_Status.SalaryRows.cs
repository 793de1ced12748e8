/*
 * Defines salary and deductee row types, value-compared key types, and small static helpers that
 * build them from salary rows, stored deductee DataRows and '^'-separated detail lines. The key
 * classes override Equals and GetHashCode so LINQ GroupBy and Join can match rows by value, and
 * CombineHash hashes the same fields that Equals compares. Key builders come in pairs, one for
 * each side of a join, and a pair matches only if both sides normalize alike. Some trim and
 * upper-case every field; others keep the name's case and upper-case only PAN and PAN reference.
 * MakeTaxData alone among these helpers is an instance method: it reads the selected branch from
 * the session and the page's _formType and _quarter into each record.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI.WebControls;
using Jalsano.Framework;
using Jalsano.TDS.BusinessObjects.EReturn;
using Jalsano.TDS.Facade;

public partial class Correction_Status : BasePage, System.Web.SessionState.IRequiresSessionState, System.Web.UI.ICallbackEventHandler
{
    #region Row types

    /// <summary>
    /// Salary details of one deductee.
    /// </summary>
    private sealed class Salary
    {
        /// <summary>
        /// Serial number that MakeSerialGroup takes the maximum of per deductee; both
        /// MakeSerialKey(Salary) and MakeEmployeeNoKey(Salary) key on it.
        /// </summary>
        public int CorrDeducteeSerialNo { get; set; }
        public string DeducteeName { get; set; }
        public string PAN { get; set; }
        public string PANREFERENCE { get; set; }
        public int GENDER { get; set; }
        public int ISSENIORCITIZEN { get; set; }
        /// <summary>
        /// GROSSSALARY, INCOMEFROMSALARIES and GROSSTOTALINCOME are decimal while the other amounts
        /// are double, so arithmetic mixing them needs an explicit cast in C#.
        /// </summary>
        public decimal GROSSSALARY { get; set; }
        public double DEDUCTIONUS16 { get; set; }
        public decimal INCOMEFROMSALARIES { get; set; }
        public double OTHERINCOME { get; set; }
        public decimal GROSSTOTALINCOME { get; set; }
        public double LASTGROSSTOTALINCOME { get; set; }
        public double TOTALDEDUNDERCHAPTERVIA { get; set; }
        public double TOTALTAXABLEINCOME { get; set; }
        public double TAXONTOTALINCOME { get; set; }
        public double SURCHARGE { get; set; }
        public double EDUCATIONCESS { get; set; }
        public double RELIEFUS89 { get; set; }
        public double NETTAXPAYABLE { get; set; }
        public double TOTALTDS { get; set; }
        public double TAXPAYABLE { get; set; }
        /// <summary>
        /// Non-nullable, so an unset employment date reads as DateTime.MinValue; the SAF dates
        /// below are nullable and stay null when unset.
        /// </summary>
        public DateTime EMPLOYEMENTFROM { get; set; }
        public DateTime EMPLOYEMENTTO { get; set; }
        public char PANFLAG { get; set; }
        public int PANCOUNTER { get; set; }
        public double CURRENTTAXABLEINCOME { get; set; }
        public double PREVTAXABLEINCOME { get; set; }
        public double CURRENTTDS { get; set; }
        public double PREVTDS { get; set; }
        public int ISTDSATHIGHERRATE { get; set; }
        public string HRACLAIM { get; set; }
        public int LANDLORDCOUNT { get; set; }
        /// <summary>
        /// Landlord PAN and name are held in four fixed numbered pairs with LANDLORDCOUNT as a
        /// separate value; the lender fields below follow the same layout.
        /// </summary>
        public string PANLL1 { get; set; }
        public string NAMELL1 { get; set; }
        public string PANLL2 { get; set; }
        public string NAMELL2 { get; set; }
        public string PANLL3 { get; set; }
        public string NAMELL3 { get; set; }
        public string PANLL4 { get; set; }
        public string NAMELL4 { get; set; }
        public string INTERESTPAID { get; set; }
        public int LENDERCOUNT { get; set; }
        public string PANLEND1 { get; set; }
        public string NAMELEND1 { get; set; }
        public string PANLEND2 { get; set; }
        public string NAMELEND2 { get; set; }
        public string PANLEND3 { get; set; }
        public string NAMELEND3 { get; set; }
        public string PANLEND4 { get; set; }
        public string NAMELEND4 { get; set; }
        public string SUPERANNFUND { get; set; }
        public string SAFNAME { get; set; }
        public DateTime? SAFFROMDATE { get; set; }
        public DateTime? SAFTODATE { get; set; }
        public double AMTREPAID { get; set; }
        public double SAFTAXRATE { get; set; }
        public double SAFTAXDEDUCTED { get; set; }
        public double SAFGROSS { get; set; }
        public double SALARYGROSS { get; set; }
        public double VALOFPERQ { get; set; }
        public double PROFITSALARY { get; set; }
        public double S10LTA { get; set; }
        public double S10GRATUITY { get; set; }
        public double S10PENSION { get; set; }
        public double S10LSE { get; set; }
        public double S10HRA { get; set; }
        public double S10OTHER { get; set; }
        public double S10TOTAL { get; set; }
        public double OTHINCSRC { get; set; }
        public double CREDIT87A { get; set; }
    }

    /// <summary>
    /// Name, PAN and PAN reference of a deductee, compared by value.
    /// </summary>
    private sealed class SectionDetail
    {
        public string DeducteeName { get; set; }
        public string PAN { get; set; }
        public string PANREFERENCE { get; set; }

        /// <summary>
        /// Compares all three strings with the ordinal, case-sensitive string ==, so
        /// case-insensitive matching requires upper-casing before the key is built, as
        /// MakeUpperSectionDetail does. Because the class is sealed, the as-cast yields null for
        /// every other type.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as SectionDetail;
            return other != null
                && DeducteeName == other.DeducteeName
                && PAN == other.PAN
                && PANREFERENCE == other.PANREFERENCE;
        }

        /// <summary>
        /// Hashes the same three fields Equals compares, so two equal details always fall into the
        /// same GroupBy or Join bucket; null fields are allowed on both sides.
        /// </summary>
        public override int GetHashCode()
        {
            return CombineHash(DeducteeName, PAN, PANREFERENCE);
        }
    }

    /// <summary>
    /// Join key of employee name, PAN and PAN reference, compared by value.
    /// </summary>
    private sealed class SalReturnKey
    {
        public string EMPNAME { get; set; }
        public string PAN { get; set; }
        public string PANREFERENCE { get; set; }

        /// <summary>
        /// Same value equality as SectionDetail, over EMPNAME instead of DeducteeName; keys built
        /// with different normalization, such as " abc" and "ABC", are not equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as SalReturnKey;
            return other != null
                && EMPNAME == other.EMPNAME
                && PAN == other.PAN
                && PANREFERENCE == other.PANREFERENCE;
        }

        public override int GetHashCode()
        {
            return CombineHash(EMPNAME, PAN, PANREFERENCE);
        }
    }

    /// <summary>
    /// Salaries of one deductee with their highest serial number.
    /// </summary>
    private sealed class SerialGroup
    {
        /// <summary>
        /// The whole group is kept, not only its key, so every salary row of the deductee stays
        /// reachable alongside the highest serial number.
        /// </summary>
        public IGrouping<SectionDetail, Salary> Group { get; set; }
        /// <summary>
        /// Highest CorrDeducteeSerialNo found in Group, set by MakeSerialGroup.
        /// </summary>
        public int Sno { get; set; }
    }

    /// <summary>
    /// Latest serial number of a deductee.
    /// </summary>
    private sealed class SerialDetail
    {
        public int CorrDeducteeSerialNo { get; set; }
    }

    /// <summary>
    /// Join key on the serial number, compared by value.
    /// </summary>
    private sealed class SerialKey
    {
        public int CorrDeducteeSerialNo { get; set; }

        /// <summary>
        /// Value equality on the serial number alone; the two MakeSerialKey overloads give a Salary
        /// and a SerialDetail keys of this one type, so they can meet in a Join.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as SerialKey;
            return other != null && CorrDeducteeSerialNo == other.CorrDeducteeSerialNo;
        }

        public override int GetHashCode()
        {
            return CorrDeducteeSerialNo.GetHashCode();
        }
    }

    /// <summary>
    /// Salary row matched with an existing deductee.
    /// </summary>
    private sealed class EmployeeMatch
    {
        /// <summary>
        /// Same shape as RowMatch, but the two types feed different builders:
        /// MakeSalReturnKeyFromMatch and MakeTaxData read this one, while MakeTrimmedSalReturnKey
        /// and MakeEmployeeProfile read RowMatch.
        /// </summary>
        public Salary emp { get; set; }
        public eReturnDeductees exist { get; set; }
    }

    /// <summary>
    /// Salary row matched with an existing deductee.
    /// </summary>
    private sealed class RowMatch
    {
        public Salary rows { get; set; }
        public eReturnDeductees exist { get; set; }
    }

    /// <summary>
    /// Deductee data to be saved for the correction.
    /// </summary>
    private sealed class TaxData
    {
        /// <summary>
        /// MakeTaxData fills these fields from the session branch, the page's form type and
        /// quarter, the stored deductee row and the matched salary.
        /// </summary>
        public int BRANCH_ID { get; set; }
        public int FORM_ID { get; set; }
        public int QUARTER { get; set; }
        public int EMPNO { get; set; }
        public int DEDUCTEEID { get; set; }
        /// <summary>
        /// SALUTATION and STATEID are byte, so the DataRow columns read into them must hold byte
        /// values or Field&lt;byte&gt; throws InvalidCastException.
        /// </summary>
        public byte SALUTATION { get; set; }
        public string NAME { get; set; }
        public string ADDRESS1 { get; set; }
        public string ADDRESS2 { get; set; }
        public string ADDRESS3 { get; set; }
        public string ADDRESS4 { get; set; }
        public string ADDRESS5 { get; set; }
        public byte STATEID { get; set; }
        public string PINCODE { get; set; }
        public int GENDER { get; set; }
        public int ISSENIORCITIZEN { get; set; }
        public string DESIGNATION { get; set; }
        public DateTime EMPLOYMENTFROM { get; set; }
        public DateTime EMPLOYMENTTO { get; set; }
        public string PHONENO { get; set; }
        public string EMAILADDRESS { get; set; }
        public string PAN { get; set; }
        public string PANREFERENCE { get; set; }
        public string FATHERSNAME { get; set; }
        public string SPOUSENAME { get; set; }
        /// <summary>
        /// MakeTaxData sets ISEDITED and CHANGEFLAG to 1 for every record it builds.
        /// </summary>
        public int ISEDITED { get; set; }
        public int CHANGEFLAG { get; set; }
        public char PANFLAG { get; set; }
        public int PANCOUNTER { get; set; }
    }

    /// <summary>
    /// Gender, senior citizen flag and employment period of a deductee.
    /// </summary>
    private sealed class EmployeeProfile
    {
        /// <summary>
        /// Taken from the stored row's DEDUCTEESERIALNO, while the other four fields come from the
        /// salary row, as MakeEmployeeProfile shows.
        /// </summary>
        public int EMPNO { get; set; }
        public int GENDER { get; set; }
        public int ISSENIORCITIZEN { get; set; }
        public DateTime EMPLOYMENTFROM { get; set; }
        public DateTime EMPLOYMENTTO { get; set; }
    }

    /// <summary>
    /// Join key on the employee number, compared by value.
    /// </summary>
    private sealed class EmployeeNoKey
    {
        /// <summary>
        /// One key type serves three sources: a Salary's serial number, field 3 of a detail line
        /// and a TaxadjustmentChapterVIA's EMPNO, so any two of them can be joined.
        /// </summary>
        public int EMPNO { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as EmployeeNoKey;
            return other != null && EMPNO == other.EMPNO;
        }

        public override int GetHashCode()
        {
            return EMPNO.GetHashCode();
        }
    }

    /// <summary>
    /// Salary with its section 16 details.
    /// </summary>
    private sealed class SalarySection16
    {
        public Salary salary { get; set; }
        /// <summary>
        /// Sequence of detail lines paired with this salary; SelectSection16Detail turns an empty
        /// one into a single null entry.
        /// </summary>
        public IEnumerable<string> section16detail { get; set; }
    }

    /// <summary>
    /// Chapter VI-A deduction of an employee.
    /// </summary>
    private sealed class TaxadjustmentChapterVIA
    {
        public int EMPNO { get; set; }
        public double GROSSAMOUNT { get; set; }
        public double QUALIFYINGAMOUNT { get; set; }
        public double DEDUCTIBLEAMOUNT { get; set; }
    }

    /// <summary>
    /// Combines the hashes of the given values in order; each key type passes exactly the fields
    /// its Equals compares, so equal keys get equal hashes.
    /// </summary>
    private static int CombineHash(params object[] values)
    {
        // unchecked lets the multiply wrap on overflow instead of throwing when the project is
        // built with overflow checking.
        unchecked
        {
            // Starts at 17 and multiplies by 31 before adding each value's hash; a null adds 0, so
            // three nulls give 17*31*31*31 = 506447.
            int hash = 17;
            foreach (var value in values)
            {
                hash = hash * 31 + (value == null ? 0 : value.GetHashCode());
            }
            return hash;
        }
    }

    #endregion Row types

    /// <summary>
    /// Returns a new Salary copied field by field through CopySalary; the result does not share
    /// mutable state with the input.
    /// </summary>
    private static Salary MakeSection16Data(Salary salary, SerialDetail detail)
    {
        return CopySalary(salary);
    }

    /// <summary>
    /// Gives the same result as MakeSection16Data: a CopySalary copy of salary.
    /// </summary>
    private static Salary CopySection16Data(Salary salary, SerialDetail detail)
    {
        return CopySalary(salary);
    }

    /// <summary>
    /// Every Salary property is a value type or an immutable string, so this member-by-member copy
    /// is independent of its source. A property added to Salary must also be added here, or the
    /// copy leaves it at its default. A null salary throws NullReferenceException.
    /// </summary>
    private static Salary CopySalary(Salary salary)
    {
        return new Salary
        {
            CorrDeducteeSerialNo = salary.CorrDeducteeSerialNo,
            DeducteeName = salary.DeducteeName,
            PAN = salary.PAN,
            PANREFERENCE = salary.PANREFERENCE,
            GENDER = salary.GENDER,
            ISSENIORCITIZEN = salary.ISSENIORCITIZEN,
            GROSSSALARY = salary.GROSSSALARY,
            DEDUCTIONUS16 = salary.DEDUCTIONUS16,
            INCOMEFROMSALARIES = salary.INCOMEFROMSALARIES,
            OTHERINCOME = salary.OTHERINCOME,
            GROSSTOTALINCOME = salary.GROSSTOTALINCOME,
            LASTGROSSTOTALINCOME = salary.LASTGROSSTOTALINCOME,
            TOTALDEDUNDERCHAPTERVIA = salary.TOTALDEDUNDERCHAPTERVIA,
            TOTALTAXABLEINCOME = salary.TOTALTAXABLEINCOME,
            TAXONTOTALINCOME = salary.TAXONTOTALINCOME,
            SURCHARGE = salary.SURCHARGE,
            EDUCATIONCESS = salary.EDUCATIONCESS,
            RELIEFUS89 = salary.RELIEFUS89,
            NETTAXPAYABLE = salary.NETTAXPAYABLE,
            TOTALTDS = salary.TOTALTDS,
            TAXPAYABLE = salary.TAXPAYABLE,
            EMPLOYEMENTFROM = salary.EMPLOYEMENTFROM,
            EMPLOYEMENTTO = salary.EMPLOYEMENTTO,
            PANFLAG = salary.PANFLAG,
            PANCOUNTER = salary.PANCOUNTER,
            CURRENTTAXABLEINCOME = salary.CURRENTTAXABLEINCOME,
            PREVTAXABLEINCOME = salary.PREVTAXABLEINCOME,
            CURRENTTDS = salary.CURRENTTDS,
            PREVTDS = salary.PREVTDS,
            ISTDSATHIGHERRATE = salary.ISTDSATHIGHERRATE,
            HRACLAIM = salary.HRACLAIM,
            LANDLORDCOUNT = salary.LANDLORDCOUNT,
            PANLL1 = salary.PANLL1,
            NAMELL1 = salary.NAMELL1,
            PANLL2 = salary.PANLL2,
            NAMELL2 = salary.NAMELL2,
            PANLL3 = salary.PANLL3,
            NAMELL3 = salary.NAMELL3,
            PANLL4 = salary.PANLL4,
            NAMELL4 = salary.NAMELL4,
            INTERESTPAID = salary.INTERESTPAID,
            LENDERCOUNT = salary.LENDERCOUNT,
            PANLEND1 = salary.PANLEND1,
            NAMELEND1 = salary.NAMELEND1,
            PANLEND2 = salary.PANLEND2,
            NAMELEND2 = salary.NAMELEND2,
            PANLEND3 = salary.PANLEND3,
            NAMELEND3 = salary.NAMELEND3,
            PANLEND4 = salary.PANLEND4,
            NAMELEND4 = salary.NAMELEND4,
            SUPERANNFUND = salary.SUPERANNFUND,
            SAFNAME = salary.SAFNAME,
            SAFFROMDATE = salary.SAFFROMDATE,
            SAFTODATE = salary.SAFTODATE,
            AMTREPAID = salary.AMTREPAID,
            SAFTAXRATE = salary.SAFTAXRATE,
            SAFTAXDEDUCTED = salary.SAFTAXDEDUCTED,
            SAFGROSS = salary.SAFGROSS,
            SALARYGROSS = salary.SALARYGROSS,
            VALOFPERQ = salary.VALOFPERQ,
            PROFITSALARY = salary.PROFITSALARY,
            S10LTA = salary.S10LTA,
            S10GRATUITY = salary.S10GRATUITY,
            S10PENSION = salary.S10PENSION,
            S10LSE = salary.S10LSE,
            S10HRA = salary.S10HRA,
            S10OTHER = salary.S10OTHER,
            S10TOTAL = salary.S10TOTAL,
            OTHINCSRC = salary.OTHINCSRC,
            CREDIT87A = salary.CREDIT87A
        };
    }

    /// <summary>
    /// Generate SectionDetail from Salary
    /// </summary>
    /// <param name="salary"></param>
    /// <returns></returns>
    private static SectionDetail MakeSectionDetailFromSalary(Salary salary)
    {
        // Copies the three fields exactly as stored, with no trimming or case change, so grouping
        // by this key keeps apart values that differ only in spaces or case.
        return new SectionDetail
        {
            DeducteeName = salary.DeducteeName,
            PAN = salary.PAN,
            PANREFERENCE = salary.PANREFERENCE
        };
    }

    /// <summary>
    /// Pair a group of salaries with its highest serial number
    /// </summary>
    /// <param name="g"></param>
    /// <returns></returns>
    private static SerialGroup MakeSerialGroup(IGrouping<SectionDetail, Salary> g)
    {
        // Max throws InvalidOperationException on an empty sequence, but a group produced by
        // GroupBy always holds at least one row. For a deductee with rows numbered 3 and 7, Sno is
        // 7.
        return new SerialGroup
        {
            Group = g,
            Sno = g.Max(xc => SelectSerialNo(xc))
        };
    }

    private static int SelectSerialNo(Salary xc)
    {
        return xc.CorrDeducteeSerialNo;
    }

    private static SerialDetail MakeSerialDetail(SerialGroup c)
    {
        // Keeps only the highest serial number; joined with salaries on SerialKey, this picks out
        // the single row carrying it, for example serial 7 and not 3.
        return new SerialDetail
        {
            CorrDeducteeSerialNo = c.Sno
        };
    }

    /// <summary>
    /// Both overloads build equal keys for a Salary and a SerialDetail holding the same number,
    /// which is what lets them match by value.
    /// </summary>
    private static SerialKey MakeSerialKey(Salary salary)
    {
        return new SerialKey
        {
            CorrDeducteeSerialNo = salary.CorrDeducteeSerialNo
        };
    }

    private static SerialKey MakeSerialKey(SerialDetail detail)
    {
        return new SerialKey
        {
            CorrDeducteeSerialNo = detail.CorrDeducteeSerialNo
        };
    }

    /// <summary>
    /// Splits on '^' and keeps the line only when field 1, the second field, is exactly "S16";
    /// "x^S16^y" gives true. A line with no '^' has only field 0, so the index throws
    /// IndexOutOfRangeException.
    /// </summary>
    private static bool IsSection16Line(string salary)
    {
        var dedInformationSeparatedValue = salary.Split('^');
        return dedInformationSeparatedValue[1] == "S16";
    }

    private static bool IsChapter6ALine(string salary)
    {
        // Same rule as IsSection16Line, but keeps the line only when its second field is "C6A". The
        // comparison is ordinal and case-sensitive, so "c6a" or " C6A" with padding does not
        // match.
        var dedInformationSeparatedValue = salary.Split('^');
        return dedInformationSeparatedValue[1] == "C6A";
    }

    /// <summary>
    /// Convert SectionDetail from Salary
    /// </summary>
    /// <param name="ded"></param>
    /// <returns></returns>
    private static SectionDetail MakeSectionDetail(Salary ded)
    {
        // Same untrimmed, case-preserving copy as MakeSectionDetailFromSalary, so its keys do not
        // match those built by MakeUpperSectionDetail or MakeTrimmedSectionDetail.
        return new SectionDetail
        {
            DeducteeName = ded.DeducteeName,
            PAN = ded.PAN,
            PANREFERENCE = ded.PANREFERENCE
        };
    }

    /// <summary>
    /// Convert eReturnDeductees from SectionDetail
    /// </summary>
    /// <param name="lines"></param>
    /// <returns></returns>
    private static eReturnDeductees MakeDeducteeFromSectionDetail(SectionDetail lines)
    {
        // Trims the name but keeps its case, while PAN and PAN reference are trimmed and
        // upper-cased: " abc " with PAN " ab1 " becomes "abc" and "AB1". Each field must be
        // non-null or Trim throws NullReferenceException.
        return new eReturnDeductees
        {
            DeducteeName = lines.DeducteeName.Trim(),
            PAN = lines.PAN.Trim().ToUpper(),
            PanReference = lines.PANREFERENCE.Trim().ToUpper()
        };
    }

    private static eReturnDeductees MakeDeducteeFromDeducteesTable(DataRow deductee)
    {
        // Field<string> returns null for DBNull and Trim on that null throws, so NAME, PAN and
        // PANREFERENCE must hold values; the name keeps its case here.
        return new eReturnDeductees
        {
            DeducteeName = deductee.Field<string>("NAME").Trim(),
            PAN = deductee.Field<string>("PAN").Trim().ToUpper(),
            PanReference = deductee.Field<string>("PANREFERENCE").Trim().ToUpper()
        };
    }

    private static eReturnDeductees MakeDeducteeFromDeducteesTableVal(DataRow deductee)
    {
        // Differs from MakeDeducteeFromDeducteesTable only by upper-casing the name as well, in
        // line with the fully upper-cased keys such as MakeSALReturnKey.
        return new eReturnDeductees
        {
            DeducteeName = deductee.Field<string>("NAME").Trim().ToUpper(),
            PAN = deductee.Field<string>("PAN").Trim().ToUpper(),
            PanReference = deductee.Field<string>("PANREFERENCE").Trim().ToUpper()
        };
    }

    /// <summary>
    /// Convert MakeSALReturnKey from Salary
    /// </summary>
    /// <param name="emp"></param>
    /// <returns></returns>
    private static SalReturnKey MakeSALReturnKey(Salary emp)
    {
        // Trims and upper-cases all three fields, so a salary row and an existing deductee compare
        // equal even when spacing or case differs, such as " abc " and "ABC".
        return new SalReturnKey
        {
            EMPNAME = emp.DeducteeName.Trim().ToUpper(),
            PAN = emp.PAN.Trim().ToUpper(),
            PANREFERENCE = emp.PANREFERENCE.Trim().ToUpper()
        };
    }

    /// <summary>
    /// Convert MakeSALReturnKey from eReturnDeductees
    /// </summary>
    /// <param name="exist"></param>
    /// <returns></returns>
    private static SalReturnKey MakeSALReturnKey(eReturnDeductees exist)
    {
        // Normalizes exactly like the Salary overload; only keys normalized the same way on both
        // sides of a join can match.
        return new SalReturnKey
        {
            EMPNAME = exist.DeducteeName.Trim().ToUpper(),
            PAN = exist.PAN.Trim().ToUpper(),
            PANREFERENCE = exist.PanReference.Trim().ToUpper(),
        };
    }

    /// <summary>
    /// Pair a Salary with its existing deductee
    /// </summary>
    /// <param name="emp"></param>
    /// <param name="exist"></param>
    /// <returns></returns>
    private static EmployeeMatch MakeEmployeeMatch(Salary emp, eReturnDeductees exist)
    {
        return new EmployeeMatch()
        {
            emp = emp,
            exist = exist,
        };
    }

    /// <summary>
    /// Convert SalReturnKey from EmployeeMatch
    /// </summary>
    /// <param name="c21"></param>
    /// <returns></returns>
    private static SalReturnKey MakeSalReturnKeyFromMatch(EmployeeMatch c21)
    {
        // Builds the key from the matched existing deductee, not from the salary row, fully
        // upper-cased; it equals MakeSalReturnKeyFromDeducteeRow for a stored row with the same
        // trimmed values in any case.
        eReturnDeductees eRet = c21.exist;
        return new SalReturnKey
        {
            EMPNAME = eRet.DeducteeName.Trim().ToUpper(),
            PAN = c21.exist.PAN.Trim().ToUpper(),
            PANREFERENCE = c21.exist.PanReference.Trim().ToUpper()
        };
    }

    /// <summary>
    /// Convert SalReturnKey from Deductees DataRow Type.
    /// </summary>
    /// <param name="ded"></param>
    /// <returns></returns>
    private static SalReturnKey MakeSalReturnKeyFromDeducteeRow(DataRow ded)
    {
        // Columns must be non-null for Trim; the key is upper-cased to match
        // MakeSalReturnKeyFromMatch.
        return new SalReturnKey
        {
            EMPNAME = ded.Field<string>("NAME").Trim().ToUpper(),
            PAN = ded.Field<string>("PAN").Trim().ToUpper(),
            PANREFERENCE = ded.Field<string>("PANREFERENCE").Trim().ToUpper(),
        };
    }

    /// <summary>
    /// Convert MakeTaxData from EmployeeMatch and Deductee DataRow Type.
    /// </summary>
    /// <param name="c22"></param>
    /// <param name="ded"></param>
    /// <returns></returns>
    private TaxData MakeTaxData(EmployeeMatch c22, DataRow ded)
    {
        // Identity, address, contact and designation come from the stored row ded, while name,
        // PAN, gender, senior citizen flag, employment dates and PAN flag and counter come from
        // the salary row. PAN is trimmed here but not upper-cased, and PANREFERENCE is taken from
        // ded without trimming.
        return new TaxData()
        {
            BRANCH_ID = SessionHelper.Current.SelectedBranchID,
            FORM_ID = (int)_formType,
            QUARTER = (int)_quarter,
            EMPNO = ded.Field<int>("DEDUCTEESERIALNO"),
            DEDUCTEEID = ded.Field<int>("DEDUCTEEID"),
            SALUTATION = ded.Field<byte>("SALUTATION"),
            NAME = c22.emp.DeducteeName.Trim(),
            ADDRESS1 = ded.Field<string>("ADDRESS1"),
            ADDRESS2 = ded.Field<string>("ADDRESS2"),
            ADDRESS3 = ded.Field<string>("ADDRESS3"),
            ADDRESS4 = ded.Field<string>("ADDRESS4"),
            ADDRESS5 = ded.Field<string>("ADDRESS5"),
            STATEID = ded.Field<byte>("STATEID"),
            PINCODE = ded.Field<string>("PINCODE"),
            GENDER = c22.emp.GENDER,
            ISSENIORCITIZEN = c22.emp.ISSENIORCITIZEN,
            DESIGNATION = ded.Field<string>("DESIGNATION"),
            EMPLOYMENTFROM = c22.emp.EMPLOYEMENTFROM,
            EMPLOYMENTTO = c22.emp.EMPLOYEMENTTO,
            PHONENO = ded.Field<string>("PHONENO"),
            EMAILADDRESS = ded.Field<string>("EMAILADDRESS"),
            PAN = c22.emp.PAN.Trim(),
            PANREFERENCE = ded.Field<string>("PANREFERENCE"),
            FATHERSNAME = "",
            SPOUSENAME = "",
            ISEDITED = 1,
            CHANGEFLAG = 1,
            PANFLAG = c22.emp.PANFLAG,
            PANCOUNTER = c22.emp.PANCOUNTER,
        };
    }

    /// <summary>
    /// Convert upper-case SectionDetail from Salary
    /// </summary>
    /// <param name="rows"></param>
    /// <returns></returns>
    private static SectionDetail MakeUpperSectionDetail(Salary rows)
    {
        // Fully upper-cased key; it matches only keys normalized the same way, such as the
        // eReturnDeductees overload below.
        return new SectionDetail()
        {
            DeducteeName = rows.DeducteeName.Trim().ToUpper(),
            PAN = rows.PAN.Trim().ToUpper(),
            PANREFERENCE = rows.PANREFERENCE.Trim().ToUpper()
        };
    }

    /// <summary>
    /// Convert upper-case SectionDetail from eReturnDeductees
    /// </summary>
    /// <param name="remain"></param>
    /// <returns></returns>
    private static SectionDetail MakeUpperSectionDetail(eReturnDeductees remain)
    {
        return new SectionDetail()
        {
            DeducteeName = remain.DeducteeName.Trim().ToUpper(),
            PAN = remain.PAN.Trim().ToUpper(),
            PANREFERENCE = remain.PanReference.Trim().ToUpper()
        };
    }

    /// <summary>
    /// Convert SectionDetail from Salary
    /// </summary>
    /// <param name="rows"></param>
    /// <returns></returns>
    private static SectionDetail MakeTrimmedSectionDetail(Salary rows)
    {
        // Keeps the name's case while upper-casing PAN and PAN reference, so "abc" and "ABC" with
        // the same PAN give different keys; it matches the eReturnDeductees overload below, which
        // normalizes alike.
        return new SectionDetail()
        {
            DeducteeName = rows.DeducteeName.Trim(),
            PAN = rows.PAN.Trim().ToUpper(),
            PANREFERENCE = rows.PANREFERENCE.Trim().ToUpper()
        };
    }

    /// <summary>
    /// Convert SectionDetail from eReturnDeductees
    /// </summary>
    /// <param name="exist"></param>
    /// <returns></returns>
    private static SectionDetail MakeTrimmedSectionDetail(eReturnDeductees exist)
    {
        return new SectionDetail()
        {
            DeducteeName = exist.DeducteeName.Trim(),
            PAN = exist.PAN.Trim().ToUpper(),
            PANREFERENCE = exist.PanReference.Trim().ToUpper()
        };
    }

    /// <summary>
    /// Pair a Salary with its existing deductee
    /// </summary>
    /// <param name="rows"></param>
    /// <param name="exist"></param>
    /// <returns></returns>
    private static RowMatch MakeRowMatch(Salary rows, eReturnDeductees exist)
    {
        return new RowMatch()
        {
            rows = rows,
            exist = exist
        };
    }

    /// <summary>
    /// Convert trimmed SalReturnKey from RowMatch
    /// </summary>
    /// <param name="c23"></param>
    /// <returns></returns>
    private static SalReturnKey MakeTrimmedSalReturnKey(RowMatch c23)
    {
        // The name is only trimmed, while PAN and reference are upper-cased; this matches
        // MakeTrimmedSalReturnKey(DataRow), not the fully upper-cased
        // MakeSalReturnKeyFromDeducteeRow.
        eReturnDeductees eRet = c23.exist;
        return new SalReturnKey()
        {
            EMPNAME = eRet.DeducteeName.Trim(),
            PAN = c23.exist.PAN.Trim().ToUpper(),
            PANREFERENCE = c23.exist.PanReference.Trim().ToUpper()
        };
    }

    /// <summary>
    /// Convert trimmed SalReturnKey from Deductees data.
    /// </summary>
    /// <param name="ded"></param>
    /// <returns></returns>
    private static SalReturnKey MakeTrimmedSalReturnKey(DataRow ded)
    {
        // NAME, PAN and PANREFERENCE must be non-null, because Trim is called on each of them.
        return new SalReturnKey()
        {
            EMPNAME = ded.Field<string>("NAME").Trim(),
            PAN = ded.Field<string>("PAN").Trim().ToUpper(),
            PANREFERENCE = ded.Field<string>("PANREFERENCE").Trim().ToUpper()
        };
    }

    /// <summary>
    /// Convert EmployeeProfile from RowMatch and Deductee DataRow type.
    /// </summary>
    /// <param name="c23"></param>
    /// <param name="ded"></param>
    /// <returns></returns>
    private static EmployeeProfile MakeEmployeeProfile(RowMatch c23, DataRow ded)
    {
        // EMPNO comes from the stored DEDUCTEESERIALNO rather than the salary's
        // CorrDeducteeSerialNo, so the profile is keyed to the stored deductee.
        return new EmployeeProfile
        {
            EMPNO = ded.Field<int>("DEDUCTEESERIALNO"),
            GENDER = c23.rows.GENDER,
            ISSENIORCITIZEN = c23.rows.ISSENIORCITIZEN,
            EMPLOYMENTFROM = c23.rows.EMPLOYEMENTFROM,
            EMPLOYMENTTO = c23.rows.EMPLOYEMENTTO,
        };
    }

    /// <summary>
    /// Convert EmployeeNoKey from Salary
    /// </summary>
    /// <param name="salary"></param>
    /// <returns></returns>
    private static EmployeeNoKey MakeEmployeeNoKey(Salary salary)
    {
        // Uses CorrDeducteeSerialNo as EMPNO, so a salary matches detail lines and Chapter VI-A
        // rows whose employee number equals its serial number.
        return new EmployeeNoKey
        {
            EMPNO = salary.CorrDeducteeSerialNo,
        };
    }

    /// <summary>
    /// Convert EmployeeNoKey from a section 16 detail line
    /// </summary>
    /// <param name="section16"></param>
    /// <returns></returns>
    private static EmployeeNoKey MakeEmployeeNoKey(string section16)
    {
        // Takes the fourth '^'-separated field, trims it and parses it as an int, so "a^S16^b^ 12
        // " gives 12. Fewer than four fields throws IndexOutOfRangeException, and non-numeric text
        // throws FormatException.
        return new EmployeeNoKey
        {
            EMPNO = Convert.ToInt32(section16.Split('^')[3].Trim())
        };
    }

    /// <summary>
    /// Pair a Salary with its section 16 details
    /// </summary>
    /// <param name="sal"></param>
    /// <param name="sal16Detail"></param>
    /// <returns></returns>
    private static SalarySection16 MakeSalarySection16(Salary sal, IEnumerable<string> sal16Detail)
    {
        return new SalarySection16()
        {
            salary = sal,
            section16detail = sal16Detail
        };
    }

    /// <summary>
    /// Section 16 details of SalarySection16, or a single default entry when there are none
    /// </summary>
    /// <param name="SecData"></param>
    /// <returns></returns>
    private static IEnumerable<string> SelectSection16Detail(SalarySection16 SecData)
    {
        // DefaultIfEmpty yields one null string when there are no details, so a SelectMany over
        // this still produces one entry for such a salary; code reading the entry must allow null.
        return SecData.section16detail.DefaultIfEmpty();
    }

    /// <summary>
    /// Convert EmployeeNoKey from TaxadjustmentChapterVIA
    /// </summary>
    /// <param name="chapter"></param>
    /// <returns></returns>
    private static EmployeeNoKey MakeEmployeeNoKey(TaxadjustmentChapterVIA chapter)
    {
        // Builds the same key type as the Salary and detail-line overloads, so Chapter VI-A rows
        // join on their plain EMPNO value.
        return new EmployeeNoKey
        {
            EMPNO = chapter.EMPNO,
        };
    }
}
