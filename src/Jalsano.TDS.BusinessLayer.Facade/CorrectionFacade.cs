using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Jalsano.Framework;
using Jalsano.TDS.BusinessObjects;
using Jalsano.TDS.DataLayer.DataObjects;

namespace Jalsano.TDS.BusinessLayer.Facade
{
    /// <summary>
    /// The corrections of a branch's statements: their revisions, acknowledgements and Form 27A.
    /// </summary>
    public partial class CorrectionFacade
    {
        /// <summary>
        /// The latest revision of the correction of the statement, or null when none was started.
        /// </summary>
        public CorrectionDetails GetCorrectionDetails(int branchID, short formID, short quarterID)
        {
            DataTable table = DB.ExecuteDataTable(
                "SELECT * FROM CORRECTIONDETAILS WHERE BRANCHID = @p0 AND FORMID = @p1 AND QUARTERID = @p2 ORDER BY REVISENUMBER DESC LIMIT 1",
                branchID, formID, quarterID);
            if (table.Rows.Count == 0)
            {
                return null;
            }
            DataRow row = table.Rows[0];
            return new CorrectionDetails
            {
                BranchID = branchID,
                FormID = formID,
                Quarter = quarterID,
                ReviseNumber = Convert.ToInt32(row["REVISENUMBER"]),
                IsValidCorrEReturn = Convert.ToBoolean(row["ISVALIDCORRERETURN"]),
                ReviseRRNo = Common.ConvertToString(row["REVISERRNO"]),
                AcknowledgementNo = Common.ConvertToString(row["ACKNOWLEDGEMENTNO"]),
                AcknowledgeFiledDate = ToDate(row["ACKNOWLEDGEFILEDDATE"]),
                IsFinalUpdate = Convert.ToBoolean(row["ISFINALUPDATE"]),
                IsCancelled = Convert.ToBoolean(row["ISCANCELLED"]),
                FiledDate = ToDate(row["FILEDDATE"])
            };
        }

        /// <summary>
        /// Saves the revision of the correction (adds it, or updates the one of that revise
        /// number) and returns its revise number.
        /// </summary>
        public int SaveCorrectionDetails(CorrectionDetails details)
        {
            object[] values =
            {
                details.BranchID, details.FormID, details.Quarter, details.ReviseNumber, details.IsValidCorrEReturn,
                details.ReviseRRNo, details.AcknowledgementNo, details.AcknowledgeFiledDate, details.IsFinalUpdate,
                details.IsCancelled, details.FiledDate
            };
            int updated = DB.ExecuteNonQuery(
                "UPDATE CORRECTIONDETAILS SET ISVALIDCORRERETURN = @p4, REVISERRNO = @p5, ACKNOWLEDGEMENTNO = @p6, ACKNOWLEDGEFILEDDATE = @p7, "
                + "ISFINALUPDATE = @p8, ISCANCELLED = @p9, FILEDDATE = @p10 "
                + "WHERE BRANCHID = @p0 AND FORMID = @p1 AND QUARTERID = @p2 AND REVISENUMBER = @p3", values);
            if (updated == 0)
            {
                DB.ExecuteNonQuery(
                    "INSERT INTO CORRECTIONDETAILS (BRANCHID, FORMID, QUARTERID, REVISENUMBER, ISVALIDCORRERETURN, REVISERRNO, ACKNOWLEDGEMENTNO, "
                    + "ACKNOWLEDGEFILEDDATE, ISFINALUPDATE, ISCANCELLED, FILEDDATE) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10)", values);
            }
            return details.ReviseNumber;
        }

        /// <summary>
        /// The acknowledgement of the original statement of the financial year, or null when the
        /// statement was never filed.
        /// </summary>
        public Acknowledgement GetAcknowledgementNoForCorr(int branchID, short formID, short quarterID, int finYear)
        {
            return AcknowledgementFacade.ToAcknowledgement(DB.ExecuteDataTable(
                "SELECT * FROM ACKNOWLEDGEMENT WHERE BRANCHID = @p0 AND FORMID = @p1 AND QUARTERID = @p2 AND FINYEAR = @p3 ORDER BY ACKID LIMIT 1",
                branchID, formID, quarterID, finYear));
        }

        /// <summary>
        /// The RR number of the given revision of the correction, or null when it was not filed.
        /// </summary>
        public AcknowledgementDetails GetAcknowledgementReviseNumber(int branchID, short formID, short quarterID, int reviseNumber, int finYear)
        {
            return ToAcknowledgementDetails(DB.ExecuteDataTable(
                "SELECT * FROM ACKNOWLEDGEMENTDETAILS WHERE BRANCHID = @p0 AND FORMID = @p1 AND QUARTERID = @p2 AND REVISENUMBER = @p3 AND FINYEAR = @p4",
                branchID, formID, quarterID, reviseNumber, finYear)).FirstOrDefault();
        }

        /// <summary>
        /// The RR numbers of the revisions filed so far.
        /// </summary>
        public List<AcknowledgementDetails> GetReviseAcknowlegementNumber(int branchID, int formID, int quarterID)
        {
            return ToAcknowledgementDetails(DB.ExecuteDataTable(
                "SELECT * FROM ACKNOWLEDGEMENTDETAILS WHERE BRANCHID = @p0 AND FORMID = @p1 AND QUARTERID = @p2 ORDER BY REVISENUMBER",
                branchID, formID, quarterID));
        }

        /// <summary>
        /// Saves the Form 27A details of the statement and returns the number of rows saved.
        /// </summary>
        public int UpdateForm27ADetail(Form27A form27A)
        {
            object[] values =
            {
                form27A.BranchID, form27A.FormID, form27A.Quarter, form27A.MediaUsed, form27A.NumberOfMedia, form27A.PlaceFiled, form27A.DateFiled
            };
            int rows = DB.ExecuteNonQuery(
                "UPDATE FORM27A SET MEDIAUSED = @p3, NUMBEROFMEDIA = @p4, PLACEFILED = @p5, DATEFILED = @p6 "
                + "WHERE BRANCHID = @p0 AND FORMID = @p1 AND QUARTERID = @p2", values);
            if (rows == 0)
            {
                rows = DB.ExecuteNonQuery(
                    "INSERT INTO FORM27A (BRANCHID, FORMID, QUARTERID, MEDIAUSED, NUMBEROFMEDIA, PLACEFILED, DATEFILED) "
                    + "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)", values);
            }
            return rows;
        }

        private static List<AcknowledgementDetails> ToAcknowledgementDetails(DataTable table)
        {
            return table.Rows.Cast<DataRow>().Select(row => new AcknowledgementDetails
            {
                BranchID = Convert.ToInt32(row["BRANCHID"]),
                FormID = Convert.ToInt32(row["FORMID"]),
                QuarterID = Convert.ToInt32(row["QUARTERID"]),
                ReviseNumber = Convert.ToInt32(row["REVISENUMBER"]),
                RevRRNO = Common.ConvertToString(row["REVRRNO"])
            }).ToList();
        }

        internal static DateTime ToDate(object value)
        {
            return value == null || value == DBNull.Value ? Common.DefaultDate : Convert.ToDateTime(value);
        }
    }
}
