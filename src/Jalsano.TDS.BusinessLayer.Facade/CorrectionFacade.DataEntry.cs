using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using Jalsano.Framework;
using Jalsano.TDS.BusinessObjects;
using Jalsano.TDS.DataLayer.DataObjects;

namespace Jalsano.TDS.BusinessLayer.Facade
{
    /// <summary>
    /// The data entry of a correction: acknowledgement upload, imported correction rows, their
    /// download and deletion, and the account binding.
    /// </summary>
    public partial class CorrectionFacade
    {
        /// <summary>
        /// Most deductee records the correction file puts under one batch header.
        /// </summary>
        private const int StatusRecords = 1000;

        /// <summary>
        /// The site's folder for temporary files of a kind, form and quarter; ends with a separator.
        /// </summary>
        public string GetTempFolder(string kind, FormType form, Quarter quarter)
        {
            string folder = Path.Combine(HttpRuntime.AppDomainAppPath, "App_Data", "Temp", kind, form.ToString(), quarter.ToString());
            return folder + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Stores the lines of one detail file of a correction acknowledgement; false when the file
        /// is missing or empty.
        /// </summary>
        public bool UploadCorrectionStatus(int branchId, int accountId, int userRoleId, string fvuPath, string tmpFolder, string tokenNo, string ackFileName)
        {
            if (!File.Exists(fvuPath))
            {
                return false;
            }
            string[] lines = File.ReadAllLines(fvuPath).Where(l => l.Trim().Length > 0).ToArray();
            if (lines.Length == 0)
            {
                return false;
            }
            string detailFile = Path.GetFileName(fvuPath.Replace('\\', Path.DirectorySeparatorChar));
            var table = new DataTable();
            foreach (string column in new[] { "BRANCHID", "ACCOUNTID", "USERROLEID", "TOKENNO", "ACKFILENAME", "DETAILFILE", "LINENO", "RECORDTYPE", "LINE", "UPLOADEDDATE" })
            {
                table.Columns.Add(column, typeof(object));
            }
            for (int i = 0; i < lines.Length; i++)
            {
                string[] fields = lines[i].Split(',').Select(f => f.Trim().Replace("\"", "")).ToArray();
                table.Rows.Add(branchId, accountId, userRoleId, tokenNo, ackFileName, detailFile, i + 1, fields[0], string.Join(",", fields), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            }
            return DB.BulkInsert(table, "CORRACKSTATUS");
        }

        /// <summary>
        /// True when the account's financial year files in the FVU layout of 2013 on.
        /// </summary>
        public bool IsNewFVU(int accountId)
        {
            object year = DB.ExecuteScalar("SELECT FYEAR FROM ACCOUNT WHERE ACCOUNTID = @p0", accountId);
            return Common.ConvertToInt(year ?? SessionHelper.Current.FinYear) > 2012;
        }

        /// <summary>
        /// The rows imported by the data entry for the account, form and quarter (Tables[0]) and the
        /// table of the correction file (Tables[1]): its first row is the header (TAN, PAN, year,
        /// quarter), the detail rows follow. Null when nothing was imported.
        /// </summary>
        public DataSet GetUploadedCorrFile(int accountId, int form, int quarter, List<TaxSections> sections)
        {
            DataTable rows = DB.ExecuteDataTable(
                "SELECT 0 AS BATCHNO, COALESCE(c.KEYCOMB, '') AS KEYCOMB, COALESCE(c.CINNO, '') AS CINNO, COALESCE(d.PAN, '') AS PAN, "
                + "e.CorrFinYear AS FY, e.CorrQuarter AS QR, CAST(e.SectionId AS TEXT) AS SECTIONCODE, e.CorrectedINCOMETAX AS INCTAX, "
                + "e.CorrectedSURCHARGE AS SURCHARGE, e.CorrectedEDUCATIONCESS AS CESS, e.CorrectedINTEREST AS INT, e.CorrectedOTHERS AS OTHERS, "
                + "e.CorrectedFee AS FEE, e.CorrectedMinorHead AS MH, e.CorrectedTDSOnSalary AS TAXDEDONSAL, e.CorrectedCarryForward AS TDSCARRRYFWD, "
                + "COALESCE(c.BSRCODE, '') AS BSRCODE, COALESCE(c.CHALLANNO, '') AS CHALLANNO, COALESCE(c.PAIDDATE, '') AS PAIDDATE, '' AS CHEQUENO, "
                + "'' AS PLACEOFRMTNCERT, TRIM(COALESCE(e.IsPANVerified, '')) AS PANVERIFY, COALESCE(e.PANVerificationID, '') AS PANVID, "
                + "e.PANReasonCode AS PANREASONCODE, e.AmendedRecordNo AS AMENDEDRECORDNO, COALESCE(e.CorrChallanSrNo, c.CHALLANSRNO, 0) AS CHALSRNO, "
                + "'' AS SPLRATES, COALESCE(e.LowerDednCertNo, '') AS LOWERCERT, CASE e.CorrectedLowerDednReceived WHEN 1 THEN 'Y' ELSE 'N' END AS LOWERDEDNRECEIVED, "
                + "e.CorrectedLowerDednRate AS LOWDDEDNRATE, '' AS OTHERRATE, COALESCE(NULLIF(e.AdjustAmount, ''), 0) AS ADJUSTEDAMOUNT, "
                + "COALESCE(d.DEDUCTEETYPE, '') AS DEDUCTEETYPE, e.ClaimedRelief AS CLAIMEDRELIEF, e.RelDednIncome AS RELDEDNINCOME "
                + "FROM CORRDATAENTRY e "
                + "LEFT JOIN TRACESDEDUCTEE d ON d.BRANCHID = e.accountId AND d.FORMID = e.tanType AND d.QUARTERID = e.returnType AND d.DEDUCTEESERIALNO = e.DeducteeSerialNo "
                + "LEFT JOIN TRACESDEDUCTEEASSOC a ON a.BRANCHID = e.accountId AND a.FORMID = e.tanType AND a.QUARTERID = e.returnType AND a.DEDUCTEESERIALNO = e.DeducteeSerialNo "
                + "LEFT JOIN TRACESCHALLAN c ON c.BRANCHID = e.accountId AND c.FORMID = e.tanType AND c.QUARTERID = e.returnType AND c.CHALLANSRNO = a.CHALLANSRNO "
                + "WHERE e.accountId = @p0 AND e.tanType = @p1 AND e.returnType = @p2 ORDER BY e.serialNo",
                accountId, form, quarter);
            if (rows.Rows.Count == 0)
            {
                return null;
            }
            foreach (DataColumn column in rows.Columns)
            {
                column.ReadOnly = false;
            }
            foreach (DataRow row in rows.Rows)
            {
                TaxSections section = sections.FirstOrDefault(s => s.SectionId.ToString() == row["SECTIONCODE"].ToString());
                if (section != null)
                {
                    row["SECTIONCODE"] = section.TaxName;
                }
            }
            DataTable account = DB.ExecuteDataTable("SELECT TAN, PAN, FYEAR FROM ACCOUNT WHERE ACCOUNTID = @p0", accountId);
            DataTable file = NewCorrectionFileTable();
            DataRow header = file.NewRow();
            if (account.Rows.Count > 0)
            {
                header["TanNumber"] = account.Rows[0]["TAN"];
                header["PANNumber"] = account.Rows[0]["PAN"];
                header["FinancialYear"] = Common.ConvertToInt(account.Rows[0]["FYEAR"]) + 1;
            }
            else
            {
                header["FinancialYear"] = Common.ConvertToInt(SessionHelper.Current.FinYear) + 1;
            }
            header["Quarter"] = "Q" + quarter;
            file.Rows.Add(header);
            var result = new DataSet();
            result.Tables.Add(rows);
            result.Tables.Add(file);
            return result;
        }

        /// <summary>
        /// The header fields and the deductee detail fields of the NSDL correction file.
        /// </summary>
        private static DataTable NewCorrectionFileTable()
        {
            var table = new DataTable("CorrectionFile");
            foreach (string column in new[] { "TanNumber", "PANNumber", "FinancialYear", "Quarter", "Batchno", "DeducteeCode",
                "CorrectionCINReferenceNumber", "PanOfTheDeductee", "CorrectedDeducteeSerialNumber", "SectionUnderWhichPaymentMade",
                "RemarksForRelief", "TaxRelief", "RelevantIncome", "DateOfCreditOrDeduction", "AmounPaidCrOrDebited", "IncomeTax",
                "Surcharge", "EducationCess", "InterestAmount", "PenaltyAmount", "OtherPayments", "TotalAmount", "FeeAmount",
                "MinorheadWithDrawalFlag", "TaxDeductAtSalary", "AmountCarryForwardedReduceTax", "BsrCode", "ChallanSrNo",
                "ChallanPaidDate", "ChequeSerialNoPayDetail", "ChequeDate", "ReasonForNonAvailability", "TrackingIdentifier",
                "BankAccId", "ProcessedFlag", "LowerDednCertNumber", "LowerDednReceivedFlag", "PanVerifyFlag", "VerifyingAocaCode",
                "PanReasonCode", "AmendedRecNo", "AdjustedAmount", "OtherRateIfAny", "TaxRefNumber", "PdfFormOfLetter", "FormOfLetter",
                "NoForm15G" })
            {
                table.Columns.Add(column, typeof(object));
            }
            return table;
        }

        /// <summary>
        /// Most deductee records under one batch header of the correction file.
        /// </summary>
        public int GetStatusRecords()
        {
            return StatusRecords;
        }

        /// <summary>
        /// Deletes the rows the data entry imported for the account, form and quarter and logs why;
        /// gives the number of rows deleted.
        /// </summary>
        public int DeleteCorrectionData(int accountId, int branchId, int form, int quarter, int userRoleId, List<LogDetails> logDetails)
        {
            int deleted = DB.ExecuteNonQuery("DELETE FROM CORRDATAENTRY WHERE accountId = @p0 AND tanType = @p1 AND returnType = @p2", accountId, form, quarter);
            foreach (LogDetails log in logDetails)
            {
                DB.ExecuteNonQuery(
                    "INSERT INTO DATAENTRYLOG (ACCOUNTID, BRANCHID, USERROLEID, REASON, TOKENNO, TANTYPEID, QUARTERID, LOGSTATUSID, RECORDCOUNT, CREATEDDATE) "
                    + "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9)",
                    accountId, branchId, userRoleId, log.Reason, log.TokenNo, log.TanTypeId, log.QuarterId, log.LogStatusId, deleted,
                    log.CreatedDate.ToString("yyyy-MM-dd HH:mm:ss"));
            }
            return deleted;
        }

        /// <summary>
        /// Finds the account by its name or TAN (text), or by its id when text is empty, with the
        /// deductor of its branch for the form and quarter.
        /// </summary>
        public PageBindDT BindDataTable(int accountId, string text, int tanType, int quarterId)
        {
            const string columns = "SELECT ACCOUNTID, ACCOUNTNAME, TAN, PAN, FYEAR AS FYear FROM ACCOUNT ";
            DataTable account = string.IsNullOrEmpty(text)
                ? DB.ExecuteDataTable(columns + "WHERE ACCOUNTID = @p0", accountId)
                : DB.ExecuteDataTable(columns + "WHERE UPPER(ACCOUNTNAME) = UPPER(@p0) OR UPPER(TAN) = UPPER(@p0)", text.Trim());
            var result = new PageBindDT { ErrorMsg = string.Empty };
            if (account.Rows.Count == 0)
            {
                result.ErrorMsg = string.IsNullOrEmpty(text) ? string.Format("No account has the id {0}.", accountId) : string.Format("No account is named '{0}'.", text.Trim());
                return result;
            }
            result.AccDT = account;
            result.BranchDT = DB.ExecuteDataTable(
                "SELECT * FROM DEDUCTOR WHERE BRANCHID = @p0 AND FORMID = @p1 AND QUARTERID = @p2",
                Convert.ToInt32(account.Rows[0]["ACCOUNTID"]), tanType, quarterId);
            return result;
        }
    }
}
