/*
 * Holds one employee's salary record of a fourth-quarter statement as plain settable properties,
 * with no logic or checks of its own. The record's section 16 and chapter VI-A lines hang off it
 * as two child lists. Nothing here computes one amount from another, so totals such as
 * GrossTotalIncome or NetIncomeTaxPayable are whatever the code that fills the object sets.
 */
using System;
using System.Collections.Generic;

namespace Jalsano.TDS.BusinessObjects.EReturn
{
    /// <summary>
    /// The SD record of a Form 24Q fourth-quarter file: the salary of one employee.
    /// </summary>
    public class eReturnSalaryDetail
    {
        public string RecordType { get; set; }
        public int BatchNumber { get; set; }
        public int EmployeeSerialNo { get; set; }
        public int CorrEmployeeSerialNo { get; set; }
        public string Mode { get; set; }
        public string Filler7 { get; set; }
        public string EmployeePAN { get; set; }
        public string EmployeePANReference { get; set; }
        public string EmployeeName { get; set; }
        public string EmployeeGender { get; set; }
        /// <summary>
        /// Dates that are never set stay at DateTime.MinValue, because DateTime is a value type.
        /// </summary>
        public DateTime EmploymentFrom { get; set; }
        public DateTime EmploymentTo { get; set; }
        public double GrossSalary { get; set; }
        public string Filler8 { get; set; }
        public int SalaryCountSection16 { get; set; }
        public double TotalDeductionSection16 { get; set; }
        public double IncomeFromSalary { get; set; }
        public double OtherIncome { get; set; }
        public double GrossTotalIncome { get; set; }
        public double LastGrossTotalIncome { get; set; }
        public int SalaryCountVIA { get; set; }
        public double TotalDeductionVIA { get; set; }
        public double TotalTaxableIncome { get; set; }
        public double IncomeTaxOnTotalAmount { get; set; }
        public double Surcharge { get; set; }
        public double EducationCess { get; set; }
        public double TotalUS89Relief { get; set; }
        public double NetIncomeTaxPayable { get; set; }
        public double TotalTDS { get; set; }
        public double ShortFall { get; set; }
        public char PanFlag { get; set; }
        public int PanCounter { get; set; }
        public string Remarks3 { get; set; }
        /// <summary>
        /// Both lists start null, and nothing in this class keeps the counts SalaryCountSection16
        /// and SalaryCountVIA equal to the list sizes.
        /// </summary>
        public List<eReturnSection16> SalarySection16 { get; set; }
        public List<eReturnChapterVIA> SalarySectionVIA { get; set; }
    }
}
