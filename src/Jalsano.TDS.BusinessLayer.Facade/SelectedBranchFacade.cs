using Jalsano.Framework;
using Jalsano.TDS.DataLayer.DataObjects;

namespace Jalsano.TDS.BusinessLayer.Facade
{
    /// <summary>
    /// The branch each user works on in a period.
    /// </summary>
    public partial class SelectedBranchFacade
    {
        /// <summary>
        /// The user's branch in the period; 0 when none is recorded.
        /// </summary>
        public int GetSelectedBranchByPeriodId(long periodId, int userId)
        {
            return Common.ConvertToInt(DB.ExecuteScalar(
                "SELECT BRANCHID FROM SELECTEDBRANCH WHERE PERIODID = @p0 AND USERID = @p1", periodId, userId));
        }
    }
}
