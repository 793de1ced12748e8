/*
 * Imports the salary details of a statement file into CORRSALARYDETAIL without doubling rows
 * already there. ImportSalaryDetails hands the file's lines, less its CD and DD lines, to
 * ReadFVUFile, then compares each salary detail against keys built from the stored rows and drops
 * the matches. Each remaining detail is linked to a stored deductee by name, PAN and PAN
 * reference, numbered after the highest stored serial and kept as a SalaryEntry. The entries are
 * bulk-inserted in one call, and when the statement already had salary rows the new ones are then
 * marked CompleteRevised.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Jalsano.Framework;
using Jalsano.TDS.BusinessLayer.Facade;
using Jalsano.TDS.BusinessObjects.EReturn;
using Jalsano.TDS.DataLayer.DataObjects;

public partial class Correction_Status : BasePage, System.Web.SessionState.IRequiresSessionState, System.Web.UI.ICallbackEventHandler
{
    /// <summary>
    /// A salary detail of the statement, as a row of CORRSALARYDETAIL.
    /// </summary>
    private sealed class SalaryEntry
    {
        public int BRANCHID { get; set; }
        public int FORMTYPE { get; set; }
        public int QUARTER { get; set; }
        public int SERIALNO { get; set; }
        public int DEDUCTEESERIALNO { get; set; }
        public string NAME { get; set; }
        public string PAN { get; set; }
        public string PANREFERENCE { get; set; }
        public DateTime EMPLOYMENTFROM { get; set; }
        public DateTime EMPLOYMENTTO { get; set; }
        public double GROSSSALARY { get; set; }
        public double DEDUCTIONUS16 { get; set; }
        public double STANDARDDEDUCTION { get; set; }
        public double ENTERTAINMENTALLOWANCE { get; set; }
        public double PROFESSIONTAX { get; set; }
        public double INCOMEFROMSALARIES { get; set; }
        public double OTHERINCOME { get; set; }
        public double GROSSTOTALINCOME { get; set; }
        public double TOTALDEDUNDERCHAPTERVIA { get; set; }
        public double TOTALTAXABLEINCOME { get; set; }
        public double TAXONTOTALINCOME { get; set; }
        public double SURCHARGE { get; set; }
        public double EDUCATIONCESS { get; set; }
        public double RELIEFUS89 { get; set; }
        public double NETTAXPAYABLE { get; set; }
        public double TOTALTDS { get; set; }
        public double TAXPAYABLE { get; set; }
        public string PANFLAG { get; set; }
        public int PANCOUNTER { get; set; }
    }

    /// <summary>
    /// Adds the salary details (SD lines with their S16 and C6A lines) of a Form 24Q fourth-quarter
    /// file that are not stored yet, each tied to its employee among the deductees.
    /// </summary>
    private bool ImportSalaryDetails(string[] rows, int branchID, int formID, int quarterID)
    {
        // Only the record type in the second field is looked at: lines whose type is CD or DD are
        // dropped before ReadFVUFile sees the rest.
        eReturnBatchHeader salaryHeader = ReadFVUFile(rows.Where(item => item.Split('^')[1] != "CD" && item.Split('^')[1] != "DD").ToArray());
        if (salaryHeader == null || salaryHeader.SalaryDetails == null || salaryHeader.SalaryDetails.Count == 0)
        {
            // A file with no salary details counts as success, with nothing written.
            return true;
        }
        // Looked up once; each salary detail below searches this table for its employee.
        DataTable deductees = new CorrectionFacade().GetCorrDeducteeDetail(branchID, formID, quarterID, false, false, string.Empty);
        DataTable stored = DB.ExecuteDataTable("SELECT NAME, PAN, PANREFERENCE, GROSSSALARY, TOTALTAXABLEINCOME, TOTALTDS FROM CORRSALARYDETAIL "
            + "WHERE BRANCHID = @p0 AND FORMTYPE = @p1 AND QUARTER = @p2", branchID, formID, quarterID);
        // The duplicate key is the trimmed upper-case name, PAN and PAN reference, then gross
        // salary, taxable income and TDS, joined by '^'. A stored row with 50000, 40000 and 2000
        // for the same person makes a file line with those amounts a duplicate, while any changed
        // amount makes it new.
        HashSet<string> storedKeys = new HashSet<string>(stored.AsEnumerable().Select(row => string.Join("^",
            Common.ConvertToString(row["NAME"]).Trim().ToUpper(), Common.ConvertToString(row["PAN"]).Trim().ToUpper(),
            Common.ConvertToString(row["PANREFERENCE"]).Trim().ToUpper(), Common.ConvertToDouble(row["GROSSSALARY"]),
            Common.ConvertToDouble(row["TOTALTAXABLEINCOME"]), Common.ConvertToDouble(row["TOTALTDS"]))));
        // Highest serial so far; with no stored rows the empty result reads as 0 through
        // ConvertToInt, so numbering starts at 1.
        int serial = Common.ConvertToInt(DB.ExecuteScalar("SELECT MAX(SERIALNO) FROM CORRSALARYDETAIL WHERE BRANCHID = @p0 AND FORMTYPE = @p1 AND QUARTER = @p2",
            branchID, formID, quarterID));

        List<SalaryEntry> entries = new List<SalaryEntry>();
        foreach (eReturnSalaryDetail salary in salaryHeader.SalaryDetails)
        {
            string name = salary.EmployeeName.Trim().ToUpper();
            string pan = salary.EmployeePAN.Trim().ToUpper();
            string panRef = salary.EmployeePANReference.Trim().ToUpper();
            // Built the same way as the stored keys, so the amounts are formatted alike on both
            // sides.
            if (storedKeys.Contains(string.Join("^", name, pan, panRef, salary.GrossSalary, salary.TotalTaxableIncome, salary.TotalTDS)))
            {
                continue;
            }
            // The first deductee whose name, PAN and PAN reference all match after trimming and
            // upper-casing; with none, DEDUCTEESERIALNO below is 0.
            DataRow employee = deductees.AsEnumerable().FirstOrDefault(row => row.Field<string>("NAME").Trim().ToUpper() == name
                && row.Field<string>("PAN").Trim().ToUpper() == pan && row.Field<string>("PANREFERENCE").Trim().ToUpper() == panRef);
            // A detail with no S16 lines gets 0 for the three amounts summed from them.
            List<eReturnSection16> section16 = salary.SalarySection16 ?? new List<eReturnSection16>();
            // SERIALNO continues from the stored maximum, e.g. a maximum of 5 gives 6, 7 and 8 to
            // three new entries. NAME keeps the file's case while PAN and PAN reference are stored
            // upper-case. Each S16-derived column sums every line with its section ID.
            entries.Add(new SalaryEntry
            {
                BRANCHID = branchID,
                FORMTYPE = formID,
                QUARTER = quarterID,
                SERIALNO = ++serial,
                DEDUCTEESERIALNO = employee != null ? employee.Field<int>("DEDUCTEESERIALNO") : 0,
                NAME = salary.EmployeeName.Trim(),
                PAN = pan,
                PANREFERENCE = panRef,
                EMPLOYMENTFROM = salary.EmploymentFrom,
                EMPLOYMENTTO = salary.EmploymentTo,
                GROSSSALARY = salary.GrossSalary,
                DEDUCTIONUS16 = salary.TotalDeductionSection16,
                STANDARDDEDUCTION = section16.Where(s => s.Section16SectionID == 24).Sum(s => s.DeductionAmount),
                ENTERTAINMENTALLOWANCE = section16.Where(s => s.Section16SectionID == 1).Sum(s => s.DeductionAmount),
                PROFESSIONTAX = section16.Where(s => s.Section16SectionID == 2).Sum(s => s.DeductionAmount),
                INCOMEFROMSALARIES = salary.IncomeFromSalary,
                OTHERINCOME = salary.OtherIncome,
                GROSSTOTALINCOME = salary.GrossTotalIncome,
                TOTALDEDUNDERCHAPTERVIA = salary.TotalDeductionVIA,
                TOTALTAXABLEINCOME = salary.TotalTaxableIncome,
                TAXONTOTALINCOME = salary.IncomeTaxOnTotalAmount,
                SURCHARGE = salary.Surcharge,
                EDUCATIONCESS = salary.EducationCess,
                RELIEFUS89 = salary.TotalUS89Relief,
                NETTAXPAYABLE = salary.NetIncomeTaxPayable,
                TOTALTDS = salary.TotalTDS,
                TAXPAYABLE = salary.ShortFall,
                PANFLAG = salary.PanFlag.ToString().Trim(),
                PANCOUNTER = salary.PanCounter
            });
        }
        // Every detail was already stored: success with no insert.
        if (entries.Count == 0)
        {
            return true;
        }
        bool saved = DB.BulkInsert(ToNullDataTable(entries), "CORRSALARYDETAIL");
        // serial now equals the old maximum plus the new count, so it exceeds the count only when
        // rows existed before. For example, a maximum of 5 and 3 entries give serial 8, and the
        // rows with SERIALNO above 5, the ones just inserted, are updated. A first import (maximum
        // 0) is left unmarked.
        if (saved && serial > entries.Count)
        {
            // Salary details added to an earlier import are corrections (C4 additions).
            DB.ExecuteNonQuery("UPDATE CORRSALARYDETAIL SET CORRECTIONSTATUS = @p3 WHERE BRANCHID = @p0 AND FORMTYPE = @p1 AND QUARTER = @p2 "
                + "AND SERIALNO > @p4", branchID, formID, quarterID, CorrectionStatus.CompleteRevised, serial - entries.Count);
        }
        // The insert's result; a failed insert skips the status update and returns false.
        return saved;
    }
}
