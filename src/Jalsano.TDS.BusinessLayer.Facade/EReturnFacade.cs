using System;
using System.Data;
using Jalsano.Framework;
using Jalsano.TDS.BusinessObjects;
using Jalsano.TDS.DataLayer.DataObjects;

namespace Jalsano.TDS.BusinessLayer.Facade
{
    /// <summary>
    /// What the generation of an e-return needs.
    /// </summary>
    public partial class EReturnFacade
    {
        /// <summary>
        /// The stored Form 27A details of the statement, or null.
        /// </summary>
        public Form27A GetForm27ADetail(int branchID, int formID, int quarterID)
        {
            DataTable table = DB.ExecuteDataTable(
                "SELECT * FROM FORM27A WHERE BRANCHID = @p0 AND FORMID = @p1 AND QUARTERID = @p2", branchID, formID, quarterID);
            if (table.Rows.Count == 0)
            {
                return null;
            }
            DataRow row = table.Rows[0];
            return new Form27A
            {
                BranchID = branchID,
                FormID = (FormType)formID,
                Quarter = (Quarter)quarterID,
                MediaUsed = Common.ConvertToString(row["MEDIAUSED"]),
                NumberOfMedia = Common.ConvertToInt(row["NUMBEROFMEDIA"]),
                PlaceFiled = Common.ConvertToString(row["PLACEFILED"]),
                DateFiled = CorrectionFacade.ToDate(row["DATEFILED"])
            };
        }

        /// <summary>
        /// Sets whether the e-returns of the branch are generated without the PAN-less
        /// deductions; true when it was saved.
        /// </summary>
        public bool UpdateIsExcludePAN(int branchID, bool isExcludePAN)
        {
            return DB.ExecuteNonQuery("INSERT OR REPLACE INTO BRANCHEXCLUDEPAN (BRANCHID, ISEXCLUDEPAN) VALUES (@p0, @p1)", branchID, isExcludePAN) > 0;
        }
    }
}
