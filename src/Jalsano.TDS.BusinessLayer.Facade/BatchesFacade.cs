/*
 * Reads and updates the records of one batch through the DB helper. The batch row gets its
 * acknowledgement number, status and the transaction type of its deductees, and RETURNFILINGDETAIL
 * gets one row per filing. The challan and deductee rows are mapped into BatchChallan and
 * BatchDeductee objects. The methods share no state. Each call is one statement whose arguments
 * fill @p0, @p1 ... in the order given, so a reordered argument list writes the wrong column.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Jalsano.Framework;
using Jalsano.TDS.BusinessObjects;
using Jalsano.TDS.DataLayer.DataObjects;

namespace Jalsano.TDS.BusinessLayer.Facade
{
    /// <summary>
    /// The batches: their records, the filing of their returns.
    /// </summary>
    public partial class BatchesFacade
    {
        /// <summary>
        /// Stores the acknowledgement number of the batch's return for the form and quarter.
        /// </summary>
        public void SaveRetFillingACKnum(int batchId, FormType form, Quarter quarter, string ackNum)
        {
            // The form and quarter must match the batch row as well. For any other combination,
            // nothing is updated and no error is raised.
            DB.ExecuteNonQuery("UPDATE BATCH SET ACKNUM = @p0 WHERE BATCHID = @p1 AND FORMID = @p2 AND QUARTERID = @p3",
                ackNum, batchId, form, quarter);
        }

        /// <summary>
        /// Sets the transaction type of every deductee record of the batch (0 resets it).
        /// </summary>
        public void BulkUpdateBatchTransactionType(int batchId, int transactionType)
        {
            // Every deductee row of the batch changes, whichever challan it belongs to.
            DB.ExecuteNonQuery("UPDATE BATCHDEDUCTEE SET TRANSACTIONTYPE = @p0 WHERE BATCHID = @p1", transactionType, batchId);
        }

        /// <summary>
        /// Records the filing of the batch's return.
        /// </summary>
        public bool SaveRetFillingDetail(int batchId, string ackNum, DateTime filingDate)
        {
            // The date is written as invariant text such as 2013-07-05 14:30:00, so stored dates
            // sort in time order. The result is true only when exactly one row was inserted.
            return DB.ExecuteNonQuery("INSERT INTO RETURNFILINGDETAIL (BATCHID, ACKNUM, FILINGDATE) VALUES (@p0, @p1, @p2)",
                batchId, ackNum, filingDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)) == 1;
        }

        /// <summary>
        /// Sets the processing state of the batch.
        /// </summary>
        public void UpdateBatchStatus(int batchId, int batchStatus)
        {
            // The status is stored as the given integer, without a check.
            DB.ExecuteNonQuery("UPDATE BATCH SET BATCHSTATUS = @p0 WHERE BATCHID = @p1", batchStatus, batchId);
        }

        public List<BatchChallan> GetChallans(int batchId)
        {
            // Rows come in challan number order, and BATCHID is taken from the argument.
            // DEPOSITDATE is converted to a string first, then parsed into a date.
            return DB.ExecuteDataTable("SELECT * FROM BATCHCHALLAN WHERE BATCHID = @p0 ORDER BY CHALLANNO", batchId)
                .Rows.Cast<DataRow>().Select(row => new BatchChallan
                {
                    BATCHID = batchId,
                    CHALLANNO = Common.ConvertToInt(row["CHALLANNO"]),
                    SECTIONCODE = Common.ConvertToString(row["SECTIONCODE"]),
                    BSRCODE = Common.ConvertToString(row["BSRCODE"]),
                    CHALLANSERIALNO = Common.ConvertToString(row["CHALLANSERIALNO"]),
                    DEPOSITDATE = Common.ConvertToDateTime(Common.ConvertToString(row["DEPOSITDATE"])),
                    INCOMETAX = Amount(row["INCOMETAX"]),
                    SURCHARGE = Amount(row["SURCHARGE"]),
                    CESS = Amount(row["CESS"]),
                    INTEREST = Amount(row["INTEREST"]),
                    OTHERS = Amount(row["OTHERS"]),
                    FEE = Amount(row["FEE"])
                }).ToList();
        }

        public List<BatchDeductee> GetDeductees(int batchId)
        {
            // Sorting by challan and then by deductee number keeps each challan's deductees
            // together and in order.
            return DB.ExecuteDataTable("SELECT * FROM BATCHDEDUCTEE WHERE BATCHID = @p0 ORDER BY CHALLANNO, DEDUCTEENO", batchId)
                .Rows.Cast<DataRow>().Select(row => new BatchDeductee
                {
                    BATCHID = batchId,
                    CHALLANNO = Common.ConvertToInt(row["CHALLANNO"]),
                    DEDUCTEENO = Common.ConvertToInt(row["DEDUCTEENO"]),
                    DEDUCTEECODE = Common.ConvertToInt(row["DEDUCTEECODE"]),
                    PAN = Common.ConvertToString(row["PAN"]),
                    NEWPAN = Common.ConvertToString(row["NEWPAN"]),
                    NAME = Common.ConvertToString(row["NAME"]),
                    SECTIONCODE = Common.ConvertToString(row["SECTIONCODE"]),
                    AMOUNTPAID = Amount(row["AMOUNTPAID"]),
                    PAYMENTDATE = Common.ConvertToDateTime(Common.ConvertToString(row["PAYMENTDATE"])),
                    INCOMETAX = Amount(row["INCOMETAX"]),
                    SURCHARGE = Amount(row["SURCHARGE"]),
                    CESS = Amount(row["CESS"]),
                    TRANSACTIONTYPE = Common.ConvertToInt(row["TRANSACTIONTYPE"])
                }).ToList();
        }

        private static decimal Amount(object value)
        {
            // The amount is read as a double and then cast to decimal.
            return (decimal)Common.ConvertToDouble(value);
        }
    }
}
