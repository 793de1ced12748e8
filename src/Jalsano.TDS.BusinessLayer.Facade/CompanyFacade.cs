/*
 * Loads one company branch row by id and maps its columns into a CompanyBranch, with the AO type
 * cast from its stored integer.
 */
using System.Data;
using Jalsano.Framework;
using Jalsano.TDS.BusinessObjects;
using Jalsano.TDS.BusinessObjects.Company;
using Jalsano.TDS.DataLayer.DataObjects;

namespace Jalsano.TDS.BusinessLayer.Facade
{
    /// <summary>
    /// The branches of the company.
    /// </summary>
    public partial class CompanyFacade
    {
        /// <summary>
        /// The branch, or null when there is none.
        /// </summary>
        public CompanyBranch GetCompanyBranch(int branchId)
        {
            DataTable table = DB.ExecuteDataTable("SELECT * FROM COMPANYBRANCH WHERE BRANCHID = @p0", branchId);
            // Zero rows means no branch of that id. Callers get null instead of an empty object,
            // so they must check before use.
            if (table.Rows.Count == 0)
            {
                return null;
            }
            DataRow row = table.Rows[0];
            // Only the first row is read, and BranchID comes from the argument, not from the row.
            return new CompanyBranch
            {
                BranchID = branchId,
                Code = Common.ConvertToString(row["CODE"]),
                CompanyName = Common.ConvertToString(row["COMPANYNAME"]),
                TAN = Common.ConvertToString(row["TAN"]),
                PAN = Common.ConvertToString(row["PAN"]),
                Address = Common.ConvertToString(row["ADDRESS"]),
                AoType = (AOType)Common.ConvertToInt(row["AOTYPE"])
            };
        }
    }
}
