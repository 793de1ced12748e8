using Jalsano.Framework;
using Jalsano.TDS.DataLayer.DataObjects;

namespace Jalsano.TDS.BusinessLayer.Facade
{
    public partial class EReturnFacade
    {
        /// <summary>
        /// True when a challan of the statement was paid by cash, cheque or e-payment, so the
        /// challans have to be checked against a challan (CSI) file. With onlyCorrected set, only
        /// challans added or updated by the correction count.
        /// </summary>
        public bool CheckForModeOfPayment(int branchID, int formID, int quarterID, bool onlyCorrected)
        {
            return Common.ConvertToInt(DB.ExecuteScalar(
                "SELECT COUNT(*) FROM CORRCHALLANDETAIL WHERE BRANCHID = @p0 AND FORMTYPE = @p1 AND QUARTER = @p2 "
                + "AND MODEOFPAYMENT IN (@p3, @p4, @p5, @p6) AND (@p7 = 0 OR CORRECTIONSTATUS <> 0)",
                branchID, formID, quarterID, ModeOfPayment.Cash, ModeOfPayment.Cheque, ModeOfPayment.E_Banking, ModeOfPayment.Challan,
                onlyCorrected)) > 0;
        }
    }
}
