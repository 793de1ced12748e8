using System.Collections.Generic;
using System.Data;
using Jalsano.Framework;
using Jalsano.TDS.DataLayer.DataObjects;

namespace Jalsano.TDS.BusinessLayer.Facade
{
    /// <summary>
    /// The challans, deductees and their associations downloaded from TRACES, and the record of
    /// each download.
    /// </summary>
    public partial class CorrectionFacade
    {
        /// <summary>
        /// The TAN of the account, or "" when the account is unknown.
        /// </summary>
        public string GetAccountTAN(int accountId)
        {
            return Common.ConvertToString(DB.ExecuteScalar("SELECT TAN FROM ACCOUNT WHERE ACCOUNTID = @p0", accountId));
        }

        /// <summary>
        /// Replaces the downloaded rows of one kind (table: TRACESCHALLAN, TRACESDEDUCTEE,
        /// TRACESDEDUCTEEASSOC or TRACESCHALLANASSOC) for the branch, year, form and quarter; gives
        /// the number of rows stored.
        /// </summary>
        public int SaveTracesRows(string table, string[] columns, int branchId, string finYear, int form, int quarter, List<string[]> rows)
        {
            DB.ExecuteNonQuery("DELETE FROM " + table + " WHERE BRANCHID = @p0 AND FINYEAR = @p1 AND FORMID = @p2 AND QUARTERID = @p3",
                branchId, Common.ConvertToInt(finYear), form, quarter);
            var data = new DataTable();
            foreach (string column in new[] { "BRANCHID", "FINYEAR", "FORMID", "QUARTERID" })
            {
                data.Columns.Add(column, typeof(int));
            }
            foreach (string column in columns)
            {
                data.Columns.Add(column, typeof(string));
            }
            foreach (string[] fields in rows)
            {
                DataRow row = data.NewRow();
                row["BRANCHID"] = branchId;
                row["FINYEAR"] = Common.ConvertToInt(finYear);
                row["FORMID"] = form;
                row["QUARTERID"] = quarter;
                for (int i = 0; i < columns.Length; i++)
                {
                    row[columns[i]] = fields[i].Trim();
                }
                data.Rows.Add(row);
            }
            DB.BulkInsert(data, table);
            return rows.Count;
        }

        /// <summary>
        /// Records a challan (IsChallan) or deductee download of the branch.
        /// </summary>
        public int SaveChallanDownloadStatus(int branchId, ChallanDownloadStatus status)
        {
            return DB.ExecuteNonQuery(
                "INSERT INTO CHALLANDOWNLOADSTATUS (BRANCHID, FINANCIALYEAR, FORMID, QUARTERID, ISCHALLAN, NSDLBATCHMODE, DOWNLOADDATE) "
                + "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, datetime('now', 'localtime'))",
                branchId, Common.ConvertToInt(status.FinancialYear), status.TanSType, status.Quarter, status.IsChallan ? 1 : 0, status.NSDLBatchMode ? 1 : 0);
        }
    }
}
