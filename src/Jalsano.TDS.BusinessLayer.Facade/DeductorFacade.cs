/*
 * Looks up the deductor recorded for a branch's statement, and appends rows to DATAAUDIT. The two
 * methods share nothing but the DB helper, so they can be called in any order.
 */
using System.Data;
using Jalsano.Framework;
using Jalsano.TDS.BusinessObjects;
using Jalsano.TDS.DataLayer.DataObjects;

namespace Jalsano.TDS.BusinessLayer.Facade
{
    /// <summary>
    /// The deductors of the branches, and the audit trail.
    /// </summary>
    public partial class DeductorFacade
    {
        /// <summary>
        /// The deductor of the branch's statement for the form and quarter.
        /// </summary>
        public Deductor GetDeductorDetail(int branchID, int formID, Quarter quarter)
        {
            DataTable table = DB.ExecuteDataTable(
                "SELECT * FROM DEDUCTOR WHERE BRANCHID = @p0 AND FORMID = @p1 AND QUARTERID = @p2", branchID, formID, quarter);
            if (table.Rows.Count == 0)
            {
                // Without a stored deductor the caller still gets an object, never null. Only
                // BranchID is set and TAN is an empty string, so a missing deductor shows as an
                // empty TAN.
                return new Deductor { BranchID = branchID, TAN = string.Empty };
            }
            // If several rows match, only the first one the query returns is read.
            DataRow row = table.Rows[0];
            return new Deductor
            {
                BranchID = branchID,
                TAN = Common.ConvertToString(row["TAN"]),
                DeductorName = Common.ConvertToString(row["DEDUCTORNAME"]),
                OriginalRRRNo = Common.ConvertToString(row["ORIGINALRRRNO"]),
                PreviousRRRNo = Common.ConvertToString(row["PREVIOUSRRRNO"])
            };
        }

        /// <summary>
        /// Writes one audit row per call and returns nothing, so the caller cannot see whether the
        /// insert took effect.
        /// </summary>
        public void SaveDataAudit(string eventCode, int userID, string description, int branchID)
        {
            DB.ExecuteNonQuery("INSERT INTO DATAAUDIT (EVENTCODE, USERID, DESCRIPTION, BRANCHID) VALUES (@p0, @p1, @p2, @p3)",
                eventCode, userID, description, branchID);
        }
    }
}
