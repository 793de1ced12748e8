/*
 * Reads and writes the ACKNOWLEDGEMENT table and, for the last filed RR number,
 * ACKNOWLEDGEMENTDETAILS. Rows are read through ToAcknowledgement, which maps the first row of a
 * result to an Acknowledgement or gives null. SaveAcknowledgementDetail inserts or updates
 * according to the AckID.
 */
using System;
using System.Data;
using Jalsano.Framework;
using Jalsano.TDS.BusinessObjects;
using Jalsano.TDS.DataLayer.DataObjects;

namespace Jalsano.TDS.BusinessLayer.Facade
{
    /// <summary>
    /// The acknowledgements (RR numbers) of the filed statements and of the generation requests.
    /// </summary>
    public partial class AcknowledgementFacade
    {
        /// <summary>
        /// The latest acknowledgement of the statement.
        /// </summary>
        public Acknowledgement GetAcknowlegment(int branchID, int formID, int quarterID)
        {
            // The highest ACKID of the statement is taken as the latest; with none the result is
            // null.
            return ToAcknowledgement(DB.ExecuteDataTable(
                "SELECT * FROM ACKNOWLEDGEMENT WHERE BRANCHID = @p0 AND FORMID = @p1 AND QUARTERID = @p2 ORDER BY ACKID DESC LIMIT 1",
                branchID, formID, quarterID));
        }

        /// <summary>
        /// The RR number of the statement as last filed (the latest filed correction, else the
        /// original), in the first cell.
        /// </summary>
        public DataTable GetLatestAckno(int branchID, int formID, int quarterID)
        {
            // Gives one row with one ACKNO cell either way: the REVRRNO of the highest
            // REVISENUMBER, else the RRNO of the lowest ACKID, else ''.
            return DB.ExecuteDataTable(
                "SELECT COALESCE((SELECT REVRRNO FROM ACKNOWLEDGEMENTDETAILS WHERE BRANCHID = @p0 AND FORMID = @p1 AND QUARTERID = @p2 "
                + "ORDER BY REVISENUMBER DESC LIMIT 1), (SELECT RRNO FROM ACKNOWLEDGEMENT WHERE BRANCHID = @p0 AND FORMID = @p1 AND QUARTERID = @p2 "
                + "ORDER BY ACKID LIMIT 1), '') AS ACKNO",
                branchID, formID, quarterID);
        }

        public void UpdateAcknowledgementDetail(int ackID, string rrNo)
        {
            // Changes only the RR number of the row.
            DB.ExecuteNonQuery("UPDATE ACKNOWLEDGEMENT SET RRNO = @p1 WHERE ACKID = @p0", ackID, rrNo);
        }

        /// <summary>
        /// Adds the acknowledgement (an AckID below 1 marks a new one) or updates it.
        /// </summary>
        public void SaveAcknowledgementDetail(Acknowledgement acknowledgement)
        {
            // Array index n is parameter @pn, so @p0 is AckID; a FinYear of 0 is stored as null.
            object[] values =
            {
                acknowledgement.AckID, acknowledgement.BranchID, acknowledgement.FormID, acknowledgement.QuarterID, acknowledgement.RRNO,
                acknowledgement.RRDate, acknowledgement.EReturnGeneratedDate, acknowledgement.IsUploaded, acknowledgement.IsValid,
                acknowledgement.IsRequestActive, acknowledgement.IsNillReturn, acknowledgement.FinYear == 0 ? null : (object)acknowledgement.FinYear
            };
            // The insert passes no ACKID (@p0 is unused). The update matches on it and leaves
            // branch, form, quarter and financial year unchanged.
            if (acknowledgement.AckID < 1)
            {
                DB.ExecuteNonQuery(
                    "INSERT INTO ACKNOWLEDGEMENT (BRANCHID, FORMID, QUARTERID, RRNO, RRDATE, ERETURNGENERATEDDATE, ISUPLOADED, ISVALID, ISREQUESTACTIVE, ISNILLRETURN, FINYEAR) "
                    + "VALUES (@p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11)", values);
            }
            else
            {
                DB.ExecuteNonQuery(
                    "UPDATE ACKNOWLEDGEMENT SET RRNO = @p4, RRDATE = @p5, ERETURNGENERATEDDATE = @p6, ISUPLOADED = @p7, ISVALID = @p8, "
                    + "ISREQUESTACTIVE = @p9, ISNILLRETURN = @p10 WHERE ACKID = @p0", values);
            }
        }

        internal static Acknowledgement ToAcknowledgement(DataTable table)
        {
            // An empty result gives null rather than an object.
            if (table.Rows.Count == 0)
            {
                return null;
            }
            DataRow row = table.Rows[0];
            // FINYEAR and RRNO go through Common's converters, so a null FINYEAR gives 0 and a
            // null RRNO gives ""; the ID and flag columns are read with Convert.
            return new Acknowledgement
            {
                AckID = Convert.ToInt32(row["ACKID"]),
                BranchID = Convert.ToInt32(row["BRANCHID"]),
                FormID = Convert.ToInt32(row["FORMID"]),
                QuarterID = Convert.ToInt32(row["QUARTERID"]),
                FinYear = Common.ConvertToInt(row["FINYEAR"]),
                RRNO = Common.ConvertToString(row["RRNO"]),
                RRDate = CorrectionFacade.ToDate(row["RRDATE"]),
                EReturnGeneratedDate = CorrectionFacade.ToDate(row["ERETURNGENERATEDDATE"]),
                IsUploaded = Convert.ToBoolean(row["ISUPLOADED"]),
                IsValid = Convert.ToBoolean(row["ISVALID"]),
                IsRequestActive = Convert.ToBoolean(row["ISREQUESTACTIVE"]),
                IsNillReturn = Convert.ToBoolean(row["ISNILLRETURN"])
            };
        }
    }
}
