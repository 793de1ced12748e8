/*
 * Keeps an imported correction statement in the CORR* tables, keyed by branch, form and quarter.
 * In CORRDEDUCTOR the imported header is the Regular row; a corrected deductor lives in a second
 * row made by copying it. A typical import runs in this order: SaveFVUFile stores the header; the
 * GetCorr*SNo methods give the serial numbers stored so far, and MarkAddedRecords later uses them
 * to flag what a later import adds; the housekeeping methods then tidy and renumber the rows. The
 * summary methods read the correction status of each deduction, challan and deductee and count the
 * C1/Y, C2, C3, C4, C5 and C9 records of the correction file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Jalsano.Framework;
using Jalsano.TDS.BusinessObjects;
using Jalsano.TDS.BusinessObjects.EReturn;
using Jalsano.TDS.DataLayer.DataObjects;

namespace Jalsano.TDS.BusinessLayer.Facade
{
    /// <summary>
    /// The imported correction statement: its deductor header, deductees, challans, deductions
    /// and salary details (tables CORRDEDUCTOR, CORRDEDUCTEEDETAIL, CORRCHALLANDETAIL,
    /// CORRDEDUCTIONDETAIL, CORRSALARYDETAIL), and the summary of what the correction changes.
    /// </summary>
    public partial class CorrectionFacade
    {
        private const string Where = " WHERE BRANCHID = @p0 AND FORMTYPE = @p1 AND QUARTER = @p2";
        private const string WhereDeductor = " WHERE BRANCHID = @p0 AND FORMID = @p1 AND QUARTERID = @p2";

        #region Import

        /// <summary>
        /// Saves the batch header of an imported file as the statement's deductor (Regular), the
        /// acknowledgement of the original statement when none is stored yet, and the correction
        /// record of the revision. With replace set, the deductor of an earlier import is replaced.
        /// </summary>
        public bool SaveFVUFile(eReturnBatchHeader header, Acknowledgement acknowledgement, CorrectionDetails correctionDetails, bool replace)
        {
            // correctionDetails is read without a null check below, so only a null header is
            // turned away here.
            if (header == null)
            {
                return false;
            }
            int branchID = correctionDetails.BranchID;
            int formID = correctionDetails.FormID;
            int quarterID = correctionDetails.Quarter;
            // Only the Regular row is deleted, so a corrected deductor row made earlier is kept.
            // Without replace, the insert below adds to any Regular row already stored.
            if (replace)
            {
                DB.ExecuteNonQuery("DELETE FROM CORRDEDUCTOR" + WhereDeductor + " AND CORRECTIONSTATUS = @p3",
                    branchID, formID, quarterID, CorrectionStatus.Regular);
            }
            // Without a responsible person, a fresh ResponsiblePerson supplies the RP column
            // values, so the insert does not fail on a null.
            ResponsiblePerson person = header.ResponsiblePersons ?? new ResponsiblePerson();
            // Counts the linked deductees across all challans, with a null list counting 0. For
            // example, challans with 3 deductees and a null list give 3.
            int deductions = header.LinkedChallans == null ? 0 : header.LinkedChallans.Sum(c => c.LinkedDeductees == null ? 0 : c.LinkedDeductees.Count);
            // There are 66 values for @p0..@p65, and the value list must stay in the exact order
            // of the column list. RPPAN takes header.Filler2, which ToBatchHeader reads back into
            // Filler2, and FILEDDATE comes from correctionDetails.
            DB.ExecuteNonQuery(
                "INSERT INTO CORRDEDUCTOR (BRANCHID, FORMID, QUARTERID, CORRECTIONSTATUS, BATCHNUMBER, CHALLANCOUNT, DEDUCTIONCOUNT, FORMNUMBER, "
                + "TRANSACTIONTYPE, BATCHUPDATIONINDICATOR, ORIGINALRRRNO, PREVIOUSRRRNO, RRRNO, RRRDATE, LASTTAN, TAN, PAN, ASSESMENTYEAR, "
                + "FINANCIALYEAR, PERIOD, DEDUCTORNAME, DEDUCTORBRANCH, ADDRESS1, ADDRESS2, ADDRESS3, ADDRESS4, ADDRESS5, STATEID, PINCODE, "
                + "EMAILADDRESS, STDCODE, PHONENUMBER, ADDRESSCHANGE, DEDUCTORTYPE, DEDUCTORTYPEID, STATUSID, RPNAME, RPDESIGNATION, RPADDRESS1, "
                + "RPADDRESS2, RPADDRESS3, RPADDRESS4, RPADDRESS5, RPSTATEID, RPPINCODE, RPEMAILADDRESS, RPMOBILENUMBER, RPSTDCODE, RPPHONENUMBER, "
                + "RPADDRESSCHANGE, RPPAN, TOTALCHALLANAMOUNT, TDSCIRCLE, SALARYCOUNT, TOTALSALARYAMOUNT, ISAOAPPROVED, AOAPPROVALNUMBER, "
                + "LASTDEDUCTORTYPE, GOVTADDSTATEID, GOVTADDPAOCODE, GOVTADDDDOCODE, GOVTADDMINISTRY, GOVTADDOTHERNAME, GOVTADDPAOREGNNO, "
                + "GOVTADDDDOREGNNO, FILEDDATE) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12, @p13, @p14, @p15, "
                + "@p16, @p17, @p18, @p19, @p20, @p21, @p22, @p23, @p24, @p25, @p26, @p27, @p28, @p29, @p30, @p31, @p32, @p33, @p34, @p35, @p36, "
                + "@p37, @p38, @p39, @p40, @p41, @p42, @p43, @p44, @p45, @p46, @p47, @p48, @p49, @p50, @p51, @p52, @p53, @p54, @p55, @p56, @p57, "
                + "@p58, @p59, @p60, @p61, @p62, @p63, @p64, @p65)",
                branchID, formID, quarterID, CorrectionStatus.Regular, header.BatchNumber, header.ChallanCount, deductions, header.FormNumber,
                header.TransactionType, header.BatchUpdationIndicator, header.OriginalRRRNo, header.PreviousRRRNo, header.RRRNo, header.RRRDate,
                header.LastTAN, header.TAN, header.PAN, header.AssesmentYear, header.FinancialYear, header.Period, header.DeductorName,
                header.DeductorBranch, header.Address1, header.Address2, header.Address3, header.Address4, header.Address5, header.StateID,
                header.PinCode, header.EmailAddress, header.STDCode, header.PhoneNumber, header.AddressChange, header.DeductorType,
                header.DeductorTypeID, header.StatusID, person.PersonName, person.Designation, person.Address1, person.Address2, person.Address3,
                person.Address4, person.Address5, person.StateID, person.PinCode, person.EmailAddress, person.MobileNumber, person.STDCode,
                person.PhoneNumber, person.AddressChange, header.Filler2, header.TotalChallanAmount, header.TDSCircle, header.SalaryCount,
                header.TotalSalaryAmount, header.IsAOApproved, header.AOApprovalNumber, header.LastDeductorType, header.GovtAddStateID,
                header.GovtAddPAOCode, header.GovtAddDDOCode, header.GovtAddMinistry, header.GovtAddOtherName, header.GovtAddPAORegnNo,
                header.GovtAddDDORegnNo, correctionDetails.FiledDate);

            // The acknowledgement of the original statement is written only when none is stored
            // for its branch, form and quarter, so a second import does not overwrite it. Before
            // the save it is marked with AckID -2 and as valid.
            if (acknowledgement != null
                && new AcknowledgementFacade().GetAcknowlegment(acknowledgement.BranchID, acknowledgement.FormID, acknowledgement.QuarterID) == null)
            {
                acknowledgement.AckID = -2;
                acknowledgement.IsValid = true;
                new AcknowledgementFacade().SaveAcknowledgementDetail(acknowledgement);
            }
            // The result depends only on SaveCorrectionDetails. The deductor insert and the
            // acknowledgement save above do not change it.
            return SaveCorrectionDetails(correctionDetails) > 0;
        }

        /// <summary>
        /// Sets the number of deductions of the imported file on the statement's deductor.
        /// </summary>
        public void SetCorrDeductionCount(int branchID, int formID, int quarterID, int count)
        {
            // count is the fourth argument, so it fills @p3 even though it is listed last. Every
            // deductor row of the statement is updated, the Regular one and any corrected one.
            DB.ExecuteNonQuery("UPDATE CORRDEDUCTOR SET DEDUCTIONCOUNT = @p3" + WhereDeductor, branchID, formID, quarterID, count);
        }

        /// <summary>
        /// The highest deduction serial number stored for the statement (0 when none).
        /// </summary>
        public int GetCorrDeductionSNo(int branchID, int formID, int quarterID)
        {
            // CORRDEDUCTIONDETAIL names its columns in lower case, which SQLite matches without
            // regard to case. MAX over no rows is NULL, which becomes the 0 of the summary.
            return Common.ConvertToInt(DB.ExecuteScalar(
                "SELECT MAX(deductionSerialNo) FROM CORRDEDUCTIONDETAIL WHERE branchID = @p0 AND formType = @p1 AND quarter = @p2",
                branchID, formID, quarterID));
        }

        /// <summary>
        /// The highest challan serial number stored for the statement (0 when none).
        /// </summary>
        public int GetCorrChallanSNo(int branchID, int formID, int quarterID)
        {
            // Challans are numbered by SERIALNO. Deductions do not point at SERIALNO; they point
            // at CHALLANERETURNID.
            return Common.ConvertToInt(DB.ExecuteScalar("SELECT MAX(SERIALNO) FROM CORRCHALLANDETAIL" + Where, branchID, formID, quarterID));
        }

        /// <summary>
        /// The highest deductee serial number stored for the statement (0 when none).
        /// </summary>
        public int GetCorrDeducteeSNo(int branchID, int formID, int quarterID)
        {
            return Common.ConvertToInt(DB.ExecuteScalar("SELECT MAX(SERIALNO) FROM CORRDEDUCTEEDETAIL" + Where, branchID, formID, quarterID));
        }

        /// <summary>
        /// The deductees stored for the statement, with the columns the import's joins read (NAME,
        /// PAN, CODE and DEDUCTEECODE, PANREFERENCE, DEDUCTEESERIALNO, DEDUCTEEID, address, employment).
        /// A non-empty allPan (PANs separated by commas) keeps only the deductees of those PANs.
        /// </summary>
        public DataTable GetCorrDeducteeDetail(int branchID, int formID, int quarterID, bool isNonemployee, bool onlyActive, string allPan)
        {
            // All deductees of the statement are loaded, and the PAN and active filters run in
            // memory below.
            DataTable stored = DB.ExecuteDataTable("SELECT * FROM CORRDEDUCTEEDETAIL" + Where + " ORDER BY SERIALNO", branchID, formID, quarterID);
            // For example, "'ABCDE1234F', 'pqrst5678k'" becomes {ABCDE1234F, PQRST5678K}. A null
            // or blank allPan gives an empty set, which means no filter.
            HashSet<string> pans = new HashSet<string>((allPan ?? string.Empty).Split(',').Select(p => p.Trim().Trim('\'').ToUpper()).Where(p => p.Length > 0));

            // The values at the Rows.Add below fill these columns by position, so the order of
            // both lists must match.
            var table = new DataTable("CORRDEDUCTEEDETAIL");
            table.Columns.Add("NAME", typeof(string));
            table.Columns.Add("PAN", typeof(string));
            table.Columns.Add("CODE", typeof(int));
            table.Columns.Add("DEDUCTEECODE", typeof(int));
            table.Columns.Add("PANREFERENCE", typeof(string));
            table.Columns.Add("DEDUCTEESERIALNO", typeof(int));
            table.Columns.Add("DEDUCTEEID", typeof(int));
            table.Columns.Add("SALUTATION", typeof(byte));
            table.Columns.Add("ADDRESS1", typeof(string));
            table.Columns.Add("ADDRESS2", typeof(string));
            table.Columns.Add("ADDRESS3", typeof(string));
            table.Columns.Add("ADDRESS4", typeof(string));
            table.Columns.Add("ADDRESS5", typeof(string));
            table.Columns.Add("STATEID", typeof(byte));
            table.Columns.Add("PINCODE", typeof(string));
            table.Columns.Add("PHONENO", typeof(string));
            table.Columns.Add("EMAILADDRESS", typeof(string));
            table.Columns.Add("GENDER", typeof(string));
            table.Columns.Add("ISSENIORCITIZEN", typeof(short));
            table.Columns.Add("DESIGNATION", typeof(string));
            table.Columns.Add("EMPLOYMENTFROM", typeof(DateTime));
            table.Columns.Add("EMPLOYMENTTO", typeof(DateTime));
            foreach (DataRow row in stored.Rows)
            {
                string pan = Common.ConvertToString(row["PAN"]);
                // The stored PAN is trimmed and upper-cased here as well, so "abcde1234f " matches
                // ABCDE1234F.
                if (pans.Count > 0 && !pans.Contains(pan.Trim().ToUpper()))
                {
                    continue;
                }
                // With onlyActive set, only rows whose ISACTIVE is exactly 1 are kept.
                if (onlyActive && Common.ConvertToInt(row["ISACTIVE"]) != 1)
                {
                    continue;
                }
                // The same code goes into both CODE and DEDUCTEECODE, so joins on either name find
                // it.
                int code = Common.ConvertToInt(row["DEDUCTEECODE"]);
                // A NULL DEDUCTEEID becomes -1. SALUTATION is always 0. CITY fills ADDRESS4 and
                // ADDRESS5 stays empty. STATEID and ISSENIORCITIZEN are narrowed to byte and short
                // by unchecked casts.
                table.Rows.Add(
                    Common.ConvertToString(row["NAME"]), pan, code, code, Common.ConvertToString(row["PANREFERENCE"]),
                    Common.ConvertToInt(row["SERIALNO"]), row["DEDUCTEEID"] == DBNull.Value ? -1 : Common.ConvertToInt(row["DEDUCTEEID"]), (byte)0,
                    Common.ConvertToString(row["ADDRESS1"]), Common.ConvertToString(row["ADDRESS2"]), Common.ConvertToString(row["ADDRESS3"]),
                    Common.ConvertToString(row["CITY"]), string.Empty, (byte)Common.ConvertToInt(row["STATEID"]), Common.ConvertToString(row["PINCODE"]),
                    Common.ConvertToString(row["PHONE"]), Common.ConvertToString(row["EMAIL"]), Common.ConvertToString(row["GENDER"]),
                    (short)Common.ConvertToInt(row["ISSENIORCITIZEN"]), Common.ConvertToString(row["DESIGNATION"]),
                    ToDate(row["EMPLOYEMENTFROM"]), ToDate(row["EMPLOYEMENTTO"]));
            }
            return table;
        }

        /// <summary>
        /// The challans stored for the statement.
        /// </summary>
        public List<Challan> GetCorrChallans(int branchID, int formID, int quarterID)
        {
            // Challans come back in SERIALNO order. EReturnID holds CHALLANERETURNID, the value a
            // deduction's challanNo refers to, while ChallanSerialNo holds SERIALNO.
            return DB.ExecuteDataTable("SELECT * FROM CORRCHALLANDETAIL" + Where + " ORDER BY SERIALNO", branchID, formID, quarterID).Rows.Cast<DataRow>()
                .Select(row => new Challan
                {
                    EReturnID = Common.ConvertToInt(row["CHALLANERETURNID"]),
                    SectionID = Common.ConvertToInt(row["SECTIONID"]),
                    ChallanSerialNo = Common.ConvertToInt(row["SERIALNO"]),
                    ChallanID = Common.ConvertToInt(row["CHALLANID"]),
                    IncomeTax = Common.ConvertToDouble(row["INCOMETAX"]),
                    Surcharge = Common.ConvertToDouble(row["SURCHARGE"]),
                    EducationCess = Common.ConvertToDouble(row["EDUCATIONCESS"]),
                    Interest = Common.ConvertToDouble(row["INTEREST"]),
                    Penalty = Common.ConvertToDouble(row["PENALTY"]),
                    Others = Common.ConvertToDouble(row["OTHERS"]),
                    TotalChallanAmount = Common.ConvertToDouble(row["CHALLANTOTAL"]),
                    ChallanPaidDate = ToDate(row["CHALLANPAIDDATE"]),
                    TransferVoucherNumber = Common.ConvertToString(row["TRNVOUCHERNO"]),
                    BankChallanNumber = Common.ConvertToString(row["BANKCHALLANO"]),
                    TVReceiptNo = Common.ConvertToString(row["TVRECEIPTNUMBER"])
                }).ToList();
        }

        /// <summary>
        /// The deductions stored for the statement, with their deductee. A deduction under a nil
        /// challan carries challan serial 0, as the file's lines are keyed.
        /// </summary>
        public List<Deduction> GetCorrDeductions(int branchID, int formID, int quarterID)
        {
            // The LEFT JOIN keeps a deduction whose deductee is missing, with an empty name and
            // PAN. NILCHALLAN counts the nil challans whose CHALLANERETURNID equals the
            // deduction's challanNo, and any such challan turns ChallanSrNo into 0.
            return DB.ExecuteDataTable(
                "SELECT d.*, e.NAME, e.PAN, e.PANREFERENCE, e.DEDUCTEECODE, "
                + "(SELECT COUNT(*) FROM CORRCHALLANDETAIL c WHERE c.BRANCHID = d.branchID AND c.FORMTYPE = d.formType AND c.QUARTER = d.quarter "
                + "AND c.CHALLANERETURNID = d.challanNo AND c.ISNILCHALLAN = 'Y') AS NILCHALLAN "
                + "FROM CORRDEDUCTIONDETAIL d LEFT JOIN CORRDEDUCTEEDETAIL e ON e.BRANCHID = d.branchID AND e.FORMTYPE = d.formType "
                + "AND e.QUARTER = d.quarter AND e.SERIALNO = d.deducteeSerialNo "
                + "WHERE d.branchID = @p0 AND d.formType = @p1 AND d.quarter = @p2 ORDER BY d.deductionSerialNo",
                branchID, formID, quarterID).Rows.Cast<DataRow>()
                .Select(row => new Deduction
                {
                    DeducteeName = Common.ConvertToString(row["NAME"]),
                    DeducteePAN = Common.ConvertToString(row["PAN"]),
                    DeducteePANReference = Common.ConvertToString(row["PANREFERENCE"]),
                    DeducteeCode = Common.ConvertToInt(row["DEDUCTEECODE"]),
                    ChallanSrNo = Common.ConvertToInt(row["NILCHALLAN"]) > 0 ? 0 : Common.ConvertToInt(row["challanNo"]),
                    EReturnID = Common.ConvertToInt(row["ereturnID"]),
                    SectionID = Common.ConvertToInt(row["sectionID"]),
                    DeductionSerialNo = Common.ConvertToInt(row["deductionSerialNo"]),
                    DeductionID = Common.ConvertToInt(row["deductionID"]),
                    IncomeTax = Common.ConvertToDouble(row["taxDeducted"]),
                    Surcharge = Common.ConvertToDouble(row["infoIncomeTax"]),
                    EducationCess = Common.ConvertToDouble(row["infoSurcharge"]),
                    TaxDeducted = Common.ConvertToDouble(row["infoTotalTax"]),
                    PaymentMade = Common.ConvertToDouble(row["paymentAmount"]),
                    PaymentDate = ToDate(row["paymentDate"])
                }).ToList();
        }

        /// <summary>
        /// Removes the stored challan of the serial number (it is written again from the file).
        /// </summary>
        public void DeleteCorrChallan(int branchID, int formID, int quarterID, int serialNo)
        {
            // Every row of the serial is removed, including duplicates that share it.
            DB.ExecuteNonQuery("DELETE FROM CORRCHALLANDETAIL" + Where + " AND SERIALNO = @p3", branchID, formID, quarterID, serialNo);
        }

        /// <summary>
        /// Removes the stored deduction of the serial number (it is written again from the file).
        /// </summary>
        public void DeleteCorrDeduction(int branchID, int formID, int quarterID, int deductionSerialNo)
        {
            // A serial with no stored row deletes nothing.
            DB.ExecuteNonQuery("DELETE FROM CORRDEDUCTIONDETAIL WHERE branchID = @p0 AND formType = @p1 AND quarter = @p2 AND deductionSerialNo = @p3",
                branchID, formID, quarterID, deductionSerialNo);
        }

        /// <summary>
        /// Marks the challans of the serial numbers with the correction status.
        /// </summary>
        public void SetCorrChallanStatus(int branchID, int formID, int quarterID, IEnumerable<int> serialNos, CorrectionStatus status)
        {
            // There is one UPDATE per serial, and serials with no row change nothing. The status
            // fills @p4 while the serial fills @p3, which is why the serial is listed first.
            foreach (int serialNo in serialNos)
            {
                DB.ExecuteNonQuery("UPDATE CORRCHALLANDETAIL SET CORRECTIONSTATUS = @p4" + Where + " AND SERIALNO = @p3",
                    branchID, formID, quarterID, serialNo, status);
            }
        }

        /// <summary>
        /// Marks the deductions of the serial numbers with the correction status.
        /// </summary>
        public void SetCorrDeductionStatus(int branchID, int formID, int quarterID, IEnumerable<int> serialNos, CorrectionStatus status)
        {
            // This works like SetCorrChallanStatus, but on the lower-case key columns of the
            // deduction table.
            foreach (int serialNo in serialNos)
            {
                DB.ExecuteNonQuery("UPDATE CORRDEDUCTIONDETAIL SET CORRECTIONSTATUS = @p4 "
                    + "WHERE branchID = @p0 AND formType = @p1 AND quarter = @p2 AND deductionSerialNo = @p3",
                    branchID, formID, quarterID, serialNo, status);
            }
        }

        /// <summary>
        /// Marks as added (CompleteRevised) the deductees, challans and deductions whose serial
        /// number is above the ones given, i.e. those an import added to an earlier one.
        /// </summary>
        public void MarkAddedRecords(int branchID, int formID, int quarterID, int lastDeducteeSNo, int lastChallanSNo, int lastDeductionSNo)
        {
            // Only rows still Regular are promoted, so a row already marked updated or deleted
            // keeps its status. For example, if an earlier import ended at deductee 40 and this
            // one stored 41 to 45, rows 41 to 45 become CompleteRevised.
            DB.ExecuteNonQuery("UPDATE CORRDEDUCTEEDETAIL SET CORRECTIONSTATUS = @p4" + Where + " AND SERIALNO > @p3 AND CORRECTIONSTATUS = @p5",
                branchID, formID, quarterID, lastDeducteeSNo, CorrectionStatus.CompleteRevised, CorrectionStatus.Regular);
            DB.ExecuteNonQuery("UPDATE CORRCHALLANDETAIL SET CORRECTIONSTATUS = @p4" + Where + " AND SERIALNO > @p3 AND CORRECTIONSTATUS = @p5",
                branchID, formID, quarterID, lastChallanSNo, CorrectionStatus.CompleteRevised, CorrectionStatus.Regular);
            DB.ExecuteNonQuery("UPDATE CORRDEDUCTIONDETAIL SET CORRECTIONSTATUS = @p4 WHERE branchID = @p0 AND formType = @p1 AND quarter = @p2 "
                + "AND deductionSerialNo > @p3 AND CORRECTIONSTATUS = @p5",
                branchID, formID, quarterID, lastDeductionSNo, CorrectionStatus.CompleteRevised, CorrectionStatus.Regular);
        }

        /// <summary>
        /// The category code of the branch's deductor as last imported for the quarter.
        /// </summary>
        public string GetCategoryCode(int branchID, int quarterID)
        {
            // The form is not part of the filter. Of all the deductor rows of the branch and
            // quarter, the one with the lowest CORRECTIONSTATUS value gives the code.
            return Common.ConvertToString(DB.ExecuteScalar(
                "SELECT DEDUCTORTYPE FROM CORRDEDUCTOR WHERE BRANCHID = @p0 AND QUARTERID = @p1 ORDER BY CORRECTIONSTATUS LIMIT 1", branchID, quarterID));
        }

        /// <summary>
        /// Deletes the imported correction data of the statement and the correction record of the
        /// revision in progress (not finally updated).
        /// </summary>
        public void ClearAndStartAgain(int branchID, short formID, short quarterID)
        {
            // Deductions are removed first, then challans, deductees, salary details and the
            // deductor headers. Each delete is a separate statement.
            DB.ExecuteNonQuery("DELETE FROM CORRDEDUCTIONDETAIL WHERE branchID = @p0 AND formType = @p1 AND quarter = @p2", branchID, formID, quarterID);
            DB.ExecuteNonQuery("DELETE FROM CORRCHALLANDETAIL" + Where, branchID, formID, quarterID);
            DB.ExecuteNonQuery("DELETE FROM CORRDEDUCTEEDETAIL" + Where, branchID, formID, quarterID);
            DB.ExecuteNonQuery("DELETE FROM CORRSALARYDETAIL" + Where, branchID, formID, quarterID);
            DB.ExecuteNonQuery("DELETE FROM CORRDEDUCTOR" + WhereDeductor, branchID, formID, quarterID);
            // Only the row of the highest REVISENUMBER is removed, and only while its
            // ISFINALUPDATE is 0. Earlier revisions, and a final one, stay. The subquery reuses
            // @p0..@p2.
            DB.ExecuteNonQuery("DELETE FROM CORRECTIONDETAILS" + WhereDeductor + " AND ISFINALUPDATE = 0 AND REVISENUMBER = "
                + "(SELECT MAX(REVISENUMBER) FROM CORRECTIONDETAILS" + WhereDeductor + ")", branchID, formID, quarterID);
        }

        #endregion

        #region Deductor

        /// <summary>
        /// The facts of the imported file (date, TAN, RR numbers, counts), or null before an import.
        /// </summary>
        public CorrectionFileDetail GetCorrectionDetail(int branchID, int formID, int quarterID)
        {
            // Only the Regular row is read, so a corrected header never shows up here.
            DataTable table = DB.ExecuteDataTable("SELECT * FROM CORRDEDUCTOR" + WhereDeductor + " AND CORRECTIONSTATUS = @p3",
                branchID, formID, quarterID, CorrectionStatus.Regular);
            if (table.Rows.Count == 0)
            {
                return null;
            }
            DataRow row = table.Rows[0];
            return new CorrectionFileDetail
            {
                FiledDate = ToDate(row["FILEDDATE"]),
                TAN = Common.ConvertToString(row["TAN"]),
                OriginalRRNo = Common.ConvertToString(row["ORIGINALRRRNO"]),
                ReviseRRNo = Common.ConvertToString(row["PREVIOUSRRRNO"]),
                TotalChallanCount = Common.ConvertToInt(row["CHALLANCOUNT"]),
                TotalDeductionCount = Common.ConvertToInt(row["DEDUCTIONCOUNT"])
            };
        }

        /// <summary>
        /// The TAN of the statement's deductor ("" before an import).
        /// </summary>
        public string GetCorrDeductorTAN(int branchID, int formID, int quarterID)
        {
            // The row with the lowest status value supplies the TAN, and "" comes back when no
            // deductor is stored.
            return Common.ConvertToString(DB.ExecuteScalar("SELECT TAN FROM CORRDEDUCTOR" + WhereDeductor + " ORDER BY CORRECTIONSTATUS LIMIT 1",
                branchID, formID, quarterID));
        }

        /// <summary>
        /// True when the statement is cancelled.
        /// </summary>
        public bool GetCorrDeductorStatus(int branchID, int formID, int quarterID)
        {
            // Any Cancelled row makes the statement count as cancelled, whatever other rows exist.
            return Common.ConvertToInt(DB.ExecuteScalar("SELECT COUNT(*) FROM CORRDEDUCTOR" + WhereDeductor + " AND CORRECTIONSTATUS = @p3",
                branchID, formID, quarterID, CorrectionStatus.Cancelled)) > 0;
        }

        /// <summary>
        /// The deductor headers of the statement: the imported one (Regular) and the corrected one.
        /// </summary>
        public List<eReturnBatchHeader> GetCorrDeductorDetails(int branchID, int formID, int quarterID)
        {
            // The rows come back sorted by their status value, each mapped by ToBatchHeader.
            return DB.ExecuteDataTable("SELECT * FROM CORRDEDUCTOR" + WhereDeductor + " ORDER BY CORRECTIONSTATUS", branchID, formID, quarterID)
                .Rows.Cast<DataRow>().Select(ToBatchHeader).ToList();
        }

        /// <summary>
        /// Corrects the deductor name: the corrected header (a copy of the imported one when there
        /// is none yet) gets the name.
        /// </summary>
        public void SetCorrDeductorName(int branchID, int formID, int quarterID, string deductorName)
        {
            // Before the first correction only the Regular row exists. The update below skips it,
            // so the copy has to be made first.
            EnsureCorrectedDeductor(branchID, formID, quarterID);
            // Every non-Regular row gets the name, so a Cancelled row would be renamed as well.
            DB.ExecuteNonQuery("UPDATE CORRDEDUCTOR SET DEDUCTORNAME = @p3" + WhereDeductor + " AND CORRECTIONSTATUS <> @p4",
                branchID, formID, quarterID, deductorName, CorrectionStatus.Regular);
        }

        private static void EnsureCorrectedDeductor(int branchID, int formID, int quarterID)
        {
            // Once any non-Regular row exists, no further copy is made, so repeated corrections
            // keep editing the same row.
            if (Common.ConvertToInt(DB.ExecuteScalar("SELECT COUNT(*) FROM CORRDEDUCTOR" + WhereDeductor + " AND CORRECTIONSTATUS <> @p3",
                branchID, formID, quarterID, CorrectionStatus.Regular)) > 0)
            {
                return;
            }
            DataTable table = DB.ExecuteDataTable("SELECT * FROM CORRDEDUCTOR" + WhereDeductor + " AND CORRECTIONSTATUS = @p3",
                branchID, formID, quarterID, CorrectionStatus.Regular);
            // If nothing was imported there is nothing to copy, and the caller's update then
            // changes no row.
            if (table.Rows.Count == 0)
            {
                return;
            }
            List<string> columns = table.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToList();
            // The copy takes every column of the Regular row, with CORRECTIONSTATUS set to
            // Complete. The values go to @p0, @p1 ... in column order, matching the placeholders
            // built next.
            object[] values = columns.Select(c => c == "CORRECTIONSTATUS" ? (object)(int)CorrectionStatus.Complete : table.Rows[0][c]).ToArray();
            DB.ExecuteNonQuery("INSERT INTO CORRDEDUCTOR (" + string.Join(", ", columns) + ") VALUES ("
                + string.Join(", ", columns.Select((c, i) => "@p" + i)) + ")", values);
        }

        /// <summary>
        /// This mirrors the column list of SaveFVUFile's insert, so a column added there needs a
        /// line here too.
        /// </summary>
        private static eReturnBatchHeader ToBatchHeader(DataRow row)
        {
            return new eReturnBatchHeader
            {
                BranchID = Common.ConvertToInt(row["BRANCHID"]),
                CorrectionStatus = (CorrectionStatus)Common.ConvertToInt(row["CORRECTIONSTATUS"]),
                BatchNumber = Common.ConvertToInt(row["BATCHNUMBER"]),
                ChallanCount = Common.ConvertToInt(row["CHALLANCOUNT"]),
                FormNumber = (FormType)Common.ConvertToInt(row["FORMNUMBER"]),
                TransactionType = Common.ConvertToString(row["TRANSACTIONTYPE"]),
                BatchUpdationIndicator = Common.ConvertToString(row["BATCHUPDATIONINDICATOR"]),
                OriginalRRRNo = Common.ConvertToString(row["ORIGINALRRRNO"]),
                PreviousRRRNo = Common.ConvertToString(row["PREVIOUSRRRNO"]),
                RRRNo = Common.ConvertToString(row["RRRNO"]),
                RRRDate = Common.ConvertToString(row["RRRDATE"]),
                LastTAN = Common.ConvertToString(row["LASTTAN"]),
                TAN = Common.ConvertToString(row["TAN"]),
                PAN = Common.ConvertToString(row["PAN"]),
                AssesmentYear = Common.ConvertToInt(row["ASSESMENTYEAR"]),
                FinancialYear = Common.ConvertToInt(row["FINANCIALYEAR"]),
                Period = (Quarter)Common.ConvertToInt(row["PERIOD"]),
                DeductorName = Common.ConvertToString(row["DEDUCTORNAME"]),
                DeductorBranch = Common.ConvertToString(row["DEDUCTORBRANCH"]),
                Address1 = Common.ConvertToString(row["ADDRESS1"]),
                Address2 = Common.ConvertToString(row["ADDRESS2"]),
                Address3 = Common.ConvertToString(row["ADDRESS3"]),
                Address4 = Common.ConvertToString(row["ADDRESS4"]),
                Address5 = Common.ConvertToString(row["ADDRESS5"]),
                StateID = Common.ConvertToInt(row["STATEID"]),
                PinCode = Common.ConvertToString(row["PINCODE"]),
                EmailAddress = Common.ConvertToString(row["EMAILADDRESS"]),
                STDCode = Common.ConvertToString(row["STDCODE"]),
                PhoneNumber = Common.ConvertToString(row["PHONENUMBER"]),
                AddressChange = Common.ConvertToInt(row["ADDRESSCHANGE"]) == 1,
                DeductorType = Common.ConvertToString(row["DEDUCTORTYPE"]),
                DeductorTypeID = Common.ConvertToInt(row["DEDUCTORTYPEID"]),
                StatusID = Common.ConvertToInt(row["STATUSID"]),
                ResponsiblePersons = new ResponsiblePerson
                {
                    PersonName = Common.ConvertToString(row["RPNAME"]),
                    Designation = Common.ConvertToString(row["RPDESIGNATION"]),
                    Address1 = Common.ConvertToString(row["RPADDRESS1"]),
                    Address2 = Common.ConvertToString(row["RPADDRESS2"]),
                    Address3 = Common.ConvertToString(row["RPADDRESS3"]),
                    Address4 = Common.ConvertToString(row["RPADDRESS4"]),
                    Address5 = Common.ConvertToString(row["RPADDRESS5"]),
                    StateID = Common.ConvertToInt(row["RPSTATEID"]),
                    PinCode = Common.ConvertToString(row["RPPINCODE"]),
                    EmailAddress = Common.ConvertToString(row["RPEMAILADDRESS"]),
                    MobileNumber = Common.ConvertToString(row["RPMOBILENUMBER"]),
                    STDCode = Common.ConvertToString(row["RPSTDCODE"]),
                    PhoneNumber = Common.ConvertToString(row["RPPHONENUMBER"]),
                    AddressChange = Common.ConvertToInt(row["RPADDRESSCHANGE"]) == 1
                },
                Filler2 = Common.ConvertToString(row["RPPAN"]),
                TotalChallanAmount = Convert.ToInt64(Common.ConvertToDouble(row["TOTALCHALLANAMOUNT"])),
                TDSCircle = Common.ConvertToString(row["TDSCIRCLE"]),
                SalaryCount = Common.ConvertToInt(row["SALARYCOUNT"]),
                TotalSalaryAmount = Common.ConvertToDouble(row["TOTALSALARYAMOUNT"]),
                IsAOApproved = Common.ConvertToInt(row["ISAOAPPROVED"]) == 1,
                AOApprovalNumber = Common.ConvertToString(row["AOAPPROVALNUMBER"]),
                LastDeductorType = Common.ConvertToString(row["LASTDEDUCTORTYPE"]),
                GovtAddStateID = Common.ConvertToInt(row["GOVTADDSTATEID"]),
                GovtAddPAOCode = Common.ConvertToString(row["GOVTADDPAOCODE"]),
                GovtAddDDOCode = Common.ConvertToString(row["GOVTADDDDOCODE"]),
                GovtAddMinistry = Common.ConvertToInt(row["GOVTADDMINISTRY"]),
                GovtAddOtherName = Common.ConvertToString(row["GOVTADDOTHERNAME"]),
                GovtAddPAORegnNo = Common.ConvertToString(row["GOVTADDPAOREGNNO"]),
                GovtAddDDORegnNo = Common.ConvertToString(row["GOVTADDDDOREGNNO"])
            };
        }

        #endregion

        #region Housekeeping

        /// <summary>
        /// True for a nil return: a statement was imported and holds no deduction.
        /// </summary>
        public bool IsNilReturn(int branchID, int formID, int quarterID)
        {
            // A statement that was never imported is not a nil return, even though it has no
            // deductions.
            if (Common.ConvertToInt(DB.ExecuteScalar("SELECT COUNT(*) FROM CORRDEDUCTOR" + WhereDeductor, branchID, formID, quarterID)) == 0)
            {
                return false;
            }
            // If a deductor row exists, zero deductions make the statement a nil return.
            return Common.ConvertToInt(DB.ExecuteScalar(
                "SELECT COUNT(*) FROM CORRDEDUCTIONDETAIL WHERE branchID = @p0 AND formType = @p1 AND quarter = @p2",
                branchID, formID, quarterID)) == 0;
        }

        /// <summary>
        /// Removes junk challans: rows without a serial number, and second copies of a challan
        /// (same e-return id and serial number).
        /// </summary>
        public void UpddbRemovingJunkChallans(int branchID, int formID, int quarterID)
        {
            // Rows with a NULL or non-positive serial go first, so the duplicate pass below never
            // groups them.
            DB.ExecuteNonQuery("DELETE FROM CORRCHALLANDETAIL" + Where + " AND (SERIALNO IS NULL OR SERIALNO <= 0)", branchID, formID, quarterID);
            // In each group of rows sharing a SERIALNO and CHALLANERETURNID, only the lowest rowid
            // stays. For example, three rows with serial 2 and e-return 5 are reduced to the first
            // one inserted. The Where clause appears twice, and both copies use the same @p0..@p2.
            DB.ExecuteNonQuery("DELETE FROM CORRCHALLANDETAIL" + Where + " AND rowid NOT IN (SELECT MIN(rowid) FROM CORRCHALLANDETAIL" + Where
                + " GROUP BY SERIALNO, CHALLANERETURNID)", branchID, formID, quarterID);
        }

        /// <summary>
        /// Gives every deduction without an e-return id the next free one within its challan.
        /// </summary>
        public void UpddbSequenceDeductionEreturnId(int branchID, int formID, int quarterID)
        {
            // Deductions are handled in deductionSerialNo order, so the new ids follow that order
            // within each challan.
            DataTable missing = DB.ExecuteDataTable("SELECT deductionSerialNo, challanNo FROM CORRDEDUCTIONDETAIL "
                + "WHERE branchID = @p0 AND formType = @p1 AND quarter = @p2 AND (ereturnID IS NULL OR ereturnID <= 0) ORDER BY deductionSerialNo",
                branchID, formID, quarterID);
            foreach (DataRow row in missing.Rows)
            {
                // The maximum is read again for each row, so two missing ids under a challan whose
                // highest is 4 become 5 and then 6. A challan with no ids yet starts at 1.
                int next = Common.ConvertToInt(DB.ExecuteScalar("SELECT MAX(ereturnID) FROM CORRDEDUCTIONDETAIL "
                    + "WHERE branchID = @p0 AND formType = @p1 AND quarter = @p2 AND challanNo = @p3", branchID, formID, quarterID, row["challanNo"])) + 1;
                DB.ExecuteNonQuery("UPDATE CORRDEDUCTIONDETAIL SET ereturnID = @p4 WHERE branchID = @p0 AND formType = @p1 AND quarter = @p2 "
                    + "AND deductionSerialNo = @p3", branchID, formID, quarterID, row["deductionSerialNo"], next);
            }
        }

        /// <summary>
        /// Renumbers the deductees, challans and deductions of the statement 1, 2, 3 ... in the
        /// order of their serial numbers, keeping the references of the deductions.
        /// </summary>
        public void SerialNumberResequencingInMaster(int branchID, int formID, int quarterID)
        {
            // All three renumberings run on one connection and one transaction. If any of them
            // throws, Commit is never reached and disposing the transaction rolls them all back.
            using (var connection = DB.Open())
            using (var transaction = connection.BeginTransaction())
            {
                // Deductees are renumbered with a follow statement, so each deduction's
                // deducteeSerialNo moves together with its deductee.
                Resequence(connection, transaction, "CORRDEDUCTEEDETAIL", "SERIALNO", "BRANCHID", "FORMTYPE", "QUARTER", branchID, formID, quarterID,
                    "UPDATE CORRDEDUCTIONDETAIL SET deducteeSerialNo = @new WHERE branchID = @p0 AND formType = @p1 AND quarter = @p2 AND deducteeSerialNo = @old");
                // Challans need no follow statement, because deductions refer to challans by
                // CHALLANERETURNID, not by SERIALNO.
                Resequence(connection, transaction, "CORRCHALLANDETAIL", "SERIALNO", "BRANCHID", "FORMTYPE", "QUARTER", branchID, formID, quarterID, null);
                Resequence(connection, transaction, "CORRDEDUCTIONDETAIL", "deductionSerialNo", "branchID", "formType", "quarter", branchID, formID, quarterID, null);
                transaction.Commit();
            }
        }

        private static void Resequence(Mono.Data.Sqlite.SqliteConnection connection, Mono.Data.Sqlite.SqliteTransaction transaction, string table,
            string serialColumn, string branchColumn, string formColumn, string quarterColumn, int branchID, int formID, int quarterID, string follow)
        {
            // The key column names are passed in because the deduction table uses lower-case names
            // of its own.
            string where = " WHERE " + branchColumn + " = @p0 AND " + formColumn + " = @p1 AND " + quarterColumn + " = @p2";
            var serials = new List<long>();
            using (var command = new Mono.Data.Sqlite.SqliteCommand("SELECT " + serialColumn + " FROM " + table + where + " ORDER BY " + serialColumn, connection, transaction))
            {
                AddKey(command, branchID, formID, quarterID);
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // A NULL serial is read as 0.
                        serials.Add(reader.IsDBNull(0) ? 0 : reader.GetInt64(0));
                    }
                }
            }
            // Serials first move out of the way (negative), then take their new numbers, so no
            // two rows share a number on the way.
            var moves = serials.Distinct().Select((old, index) => new { old, renumbered = (long)index + 1 }).Where(m => m.old != m.renumbered).ToList();
            // For example, serials 1, 3, 3, 4 give the distinct list 1, 3, 4 and the targets 1, 2,
            // 3. Serial 1 already fits and is skipped. The first pass sets 3 to -2 and 4 to -3,
            // and the second pass sets -2 to 2 and -3 to 3. Both rows that held 3 end at 2.
            foreach (var move in moves)
            {
                Execute(connection, transaction, "UPDATE " + table + " SET " + serialColumn + " = @new" + where + " AND " + serialColumn + " = @old",
                    branchID, formID, quarterID, move.old, -move.renumbered);
                // The referencing rows take the same intermediate negative value as their target,
                // so they keep matching it through both passes.
                if (follow != null)
                {
                    Execute(connection, transaction, follow, branchID, formID, quarterID, move.old, -move.renumbered);
                }
            }
            foreach (var move in moves)
            {
                Execute(connection, transaction, "UPDATE " + table + " SET " + serialColumn + " = @new" + where + " AND " + serialColumn + " = @old",
                    branchID, formID, quarterID, -move.renumbered, move.renumbered);
                if (follow != null)
                {
                    Execute(connection, transaction, follow, branchID, formID, quarterID, -move.renumbered, move.renumbered);
                }
            }
        }

        private static void Execute(Mono.Data.Sqlite.SqliteConnection connection, Mono.Data.Sqlite.SqliteTransaction transaction, string sql,
            int branchID, int formID, int quarterID, long oldValue, long newValue)
        {
            using (var command = new Mono.Data.Sqlite.SqliteCommand(sql, connection, transaction))
            {
                AddKey(command, branchID, formID, quarterID);
                command.Parameters.AddWithValue("@old", oldValue);
                command.Parameters.AddWithValue("@new", newValue);
                command.ExecuteNonQuery();
            }
        }

        private static void AddKey(Mono.Data.Sqlite.SqliteCommand command, int branchID, int formID, int quarterID)
        {
            command.Parameters.AddWithValue("@p0", branchID);
            command.Parameters.AddWithValue("@p1", formID);
            command.Parameters.AddWithValue("@p2", quarterID);
        }

        #endregion

        #region Summary

        /// <summary>
        /// Gives one row per deduction with its own status, the status of its challan, its
        /// deductee's status, a PAN-updated flag and the PAN. The challan is the one with
        /// CHALLANERETURNID equal to challanNo and the lowest SERIALNO. PANUPDATED is 1 only when
        /// ERRORPAN is set and differs from PAN. A NULL ERRORPAN compares PAN with itself and gives
        /// 0.
        /// </summary>
        private const string DeductionRows = "SELECT d.deductionSerialNo, d.challanNo, d.CORRECTIONSTATUS, "
            + "(SELECT c.CORRECTIONSTATUS FROM CORRCHALLANDETAIL c WHERE c.BRANCHID = d.branchID AND c.FORMTYPE = d.formType AND c.QUARTER = d.quarter "
            + "AND c.CHALLANERETURNID = d.challanNo ORDER BY c.SERIALNO LIMIT 1) AS CHALLANSTATUS, "
            + "(SELECT e.CORRECTIONSTATUS FROM CORRDEDUCTEEDETAIL e WHERE e.BRANCHID = d.branchID AND e.FORMTYPE = d.formType AND e.QUARTER = d.quarter "
            + "AND e.SERIALNO = d.deducteeSerialNo) AS DEDUCTEESTATUS, "
            + "(SELECT CASE WHEN IFNULL(e.ERRORPAN, e.PAN) <> e.PAN THEN 1 ELSE 0 END FROM CORRDEDUCTEEDETAIL e WHERE e.BRANCHID = d.branchID "
            + "AND e.FORMTYPE = d.formType AND e.QUARTER = d.quarter AND e.SERIALNO = d.deducteeSerialNo) AS PANUPDATED, "
            + "(SELECT e.PAN FROM CORRDEDUCTEEDETAIL e WHERE e.BRANCHID = d.branchID AND e.FORMTYPE = d.formType AND e.QUARTER = d.quarter "
            + "AND e.SERIALNO = d.deducteeSerialNo) AS PAN "
            + "FROM CORRDEDUCTIONDETAIL d WHERE d.branchID = @p0 AND d.formType = @p1 AND d.quarter = @p2";

        /// <summary>
        /// Holds one row of DeductionRows. The summary filters below all work on lists of these.
        /// </summary>
        private sealed class SummaryRow
        {
            public int SerialNo;
            public int ChallanNo;
            public CorrectionStatus Status;
            public CorrectionStatus ChallanStatus;
            public bool PanUpdated;
            public string PAN;
        }

        private static List<SummaryRow> GetDeductionRows(int branchID, int formID, int quarterID)
        {
            // A PAN counts as updated only when the flag is 1 and the deductee's own status is
            // Complete. Such deductions go to C5 and are kept out of C3.
            return DB.ExecuteDataTable(DeductionRows, branchID, formID, quarterID).Rows.Cast<DataRow>().Select(row => new SummaryRow
            {
                SerialNo = Common.ConvertToInt(row["deductionSerialNo"]),
                ChallanNo = Common.ConvertToInt(row["challanNo"]),
                Status = (CorrectionStatus)Common.ConvertToInt(row["CORRECTIONSTATUS"]),
                ChallanStatus = (CorrectionStatus)Common.ConvertToInt(row["CHALLANSTATUS"]),
                PanUpdated = Common.ConvertToInt(row["PANUPDATED"]) == 1 && (CorrectionStatus)Common.ConvertToInt(row["DEDUCTEESTATUS"]) == CorrectionStatus.Complete,
                PAN = Common.ConvertToString(row["PAN"])
            }).ToList();
        }

        /// <summary>
        /// keep decides from a challan's serial and status. The challans whose serials pass are
        /// then taken from the full GetCorrChallans list. The method is static, so it needs a new
        /// facade instance for that call.
        /// </summary>
        private static List<Challan> GetChallansByStatus(int branchID, int formID, int quarterID, Func<int, CorrectionStatus, bool> keep)
        {
            DataTable table = DB.ExecuteDataTable("SELECT SERIALNO, CORRECTIONSTATUS FROM CORRCHALLANDETAIL" + Where, branchID, formID, quarterID);
            HashSet<int> serials = new HashSet<int>(table.Rows.Cast<DataRow>()
                .Where(row => keep(Common.ConvertToInt(row["SERIALNO"]), (CorrectionStatus)Common.ConvertToInt(row["CORRECTIONSTATUS"])))
                .Select(row => Common.ConvertToInt(row["SERIALNO"])));
            return new CorrectionFacade().GetCorrChallans(branchID, formID, quarterID).Where(c => serials.Contains(c.ChallanSerialNo)).ToList();
        }

        /// <summary>
        /// These three statuses are the ones the C3 summary counts as added, updated or deleted.
        /// </summary>
        private static bool IsChanged(CorrectionStatus status)
        {
            return status == CorrectionStatus.Complete || status == CorrectionStatus.CompleteRevised || status == CorrectionStatus.Tan;
        }

        /// <summary>
        /// The statement-level record: the corrected deductor (C1) or the cancellation (Y); null
        /// when the deductor is unchanged.
        /// </summary>
        public CorrectionSummary GetC1YStatement(int branchID, short formID, short quarterID)
        {
            // Of the non-Regular deductor rows, the one with the highest status value decides the
            // record.
            object status = DB.ExecuteScalar("SELECT CORRECTIONSTATUS FROM CORRDEDUCTOR" + WhereDeductor + " AND CORRECTIONSTATUS <> @p3 "
                + "ORDER BY CORRECTIONSTATUS DESC LIMIT 1", branchID, formID, quarterID, CorrectionStatus.Regular);
            // With no corrected or cancelled deductor row there is no statement-level record.
            if (status == null || status == DBNull.Value)
            {
                return null;
            }
            return new CorrectionSummary { CorrectionStatus = (CorrectionStatus)Convert.ToInt32(status), TransactionType = "DEDUCTOR" };
        }

        /// <summary>
        /// C2: challans updated, one CHALLAN record each.
        /// </summary>
        public List<CorrectionSummary> GetC2Statement(int branchID, short formID, short quarterID)
        {
            // Each updated challan gives one CHALLAN record, and the challan details themselves
            // are dropped.
            return GetC2ChallanDetails(branchID, formID, quarterID, 0)
                .Select(c => new CorrectionSummary { CorrectionStatus = CorrectionStatus.Complete, TransactionType = "CHALLAN" }).ToList();
        }

        /// <summary>
        /// The challans updated (C2).
        /// </summary>
        public List<Challan> GetC2ChallanDetails(int branchID, short formID, short quarterID, int finYear)
        {
            // The year argument plays no part in the choice; only a challan status of Complete
            // does.
            return GetChallansByStatus(branchID, formID, quarterID, (serial, status) => status == CorrectionStatus.Complete);
        }

        /// <summary>
        /// C3: deductions added (CompleteRevised), updated (Complete) or deleted (Tan) under
        /// challans that are not themselves added, with their challans.
        /// </summary>
        public List<CorrectionSummary> GetC3Statement(int branchID, short formID, short quarterID)
        {
            // Deductions with an updated PAN belong to C5, and deductions under an added challan
            // belong to C9. This filter excludes both, so no deduction is counted in two
            // categories.
            List<SummaryRow> rows = GetDeductionRows(branchID, formID, quarterID)
                .Where(r => IsChanged(r.Status) && !r.PanUpdated && r.ChallanStatus != CorrectionStatus.CompleteRevised).ToList();
            var result = rows.Select(r => new CorrectionSummary { CorrectionStatus = r.Status, TransactionType = "DEDUCTION" }).ToList();
            // Each distinct challanNo gives one CHALLAN record. For example, three changed
            // deductions under challans 1, 1 and 2 give 3 DEDUCTION records and 2 CHALLAN records.
            result.AddRange(rows.Select(r => r.ChallanNo).Distinct()
                .Select(c => new CorrectionSummary { CorrectionStatus = CorrectionStatus.Complete, TransactionType = "CHALLAN" }));
            return result;
        }

        /// <summary>
        /// The challans of the C3 corrections.
        /// </summary>
        public List<Challan> GetC3ChallanDetails(int branchID, short formID, short quarterID, int finYear)
        {
            // This is the same filter as GetC3Statement. The challans are then matched by
            // EReturnID, because challanNo holds the CHALLANERETURNID.
            HashSet<int> challans = new HashSet<int>(GetDeductionRows(branchID, formID, quarterID)
                .Where(r => IsChanged(r.Status) && !r.PanUpdated && r.ChallanStatus != CorrectionStatus.CompleteRevised).Select(r => r.ChallanNo));
            return new CorrectionFacade().GetCorrChallans(branchID, formID, quarterID).Where(c => challans.Contains(c.EReturnID)).ToList();
        }

        /// <summary>
        /// C5: deductees whose PAN was updated (PANUPDATE), their deductions and challans, and for
        /// Form 24Q in the fourth quarter their salary details (PANSALARY).
        /// </summary>
        public List<CorrectionSummary> GetC5Statement(int branchID, short formID, short quarterID)
        {
            // Takes the deductees marked Complete whose ERRORPAN is set and differs from the
            // current PAN, the same test that PANUPDATED applies.
            DataTable deductees = DB.ExecuteDataTable("SELECT PAN FROM CORRDEDUCTEEDETAIL" + Where + " AND CORRECTIONSTATUS = @p3 "
                + "AND IFNULL(ERRORPAN, PAN) <> PAN", branchID, formID, quarterID, CorrectionStatus.Complete);
            var result = deductees.Rows.Cast<DataRow>()
                .Select(r => new CorrectionSummary { CorrectionStatus = CorrectionStatus.Complete, TransactionType = "PANUPDATE" }).ToList();
            // Every deduction of those deductees is included, whatever the deduction's own status.
            List<SummaryRow> rows = GetDeductionRows(branchID, formID, quarterID).Where(r => r.PanUpdated).ToList();
            result.AddRange(rows.Select(r => new CorrectionSummary { CorrectionStatus = CorrectionStatus.Complete, TransactionType = "DEDUCTION" }));
            result.AddRange(rows.Select(r => r.ChallanNo).Distinct()
                .Select(c => new CorrectionSummary { CorrectionStatus = CorrectionStatus.Complete, TransactionType = "CHALLAN" }));
            // Salary records are added only for Form 24Q in the fourth quarter. Each salary row
            // whose PAN is in the set counts once, so a deductee with two salary rows adds two
            // PANSALARY records.
            if (formID == (short)FormType.Form24 && quarterID == (short)Quarter.Quarter4)
            {
                HashSet<string> pans = new HashSet<string>(deductees.Rows.Cast<DataRow>().Select(r => Common.ConvertToString(r["PAN"])));
                int salaries = DB.ExecuteDataTable("SELECT PAN FROM CORRSALARYDETAIL" + Where, branchID, formID, quarterID).Rows.Cast<DataRow>()
                    .Count(r => pans.Contains(Common.ConvertToString(r["PAN"])));
                result.AddRange(Enumerable.Range(0, salaries)
                    .Select(i => new CorrectionSummary { CorrectionStatus = CorrectionStatus.Complete, TransactionType = "PANSALARY" }));
            }
            return result;
        }

        /// <summary>
        /// C9: challans added, with the deductions under them.
        /// </summary>
        public List<CorrectionSummary> GetC9Statement(int branchID, short formID, short quarterID)
        {
            // Added challans are the ones marked CompleteRevised.
            List<Challan> added = GetChallansByStatus(branchID, formID, quarterID, (serial, status) => status == CorrectionStatus.CompleteRevised);
            var result = added.Select(c => new CorrectionSummary { CorrectionStatus = CorrectionStatus.CompleteRevised, TransactionType = "CHALLAN" }).ToList();
            // Every deduction under an added challan is counted here, whatever its own status,
            // because the whole challan is new.
            result.AddRange(GetDeductionRows(branchID, formID, quarterID).Where(r => r.ChallanStatus == CorrectionStatus.CompleteRevised)
                .Select(r => new CorrectionSummary { CorrectionStatus = CorrectionStatus.CompleteRevised, TransactionType = "DEDUCTION" }));
            return result;
        }

        /// <summary>
        /// C4: the salary details (Form 24Q, fourth quarter) of the branch added, updated or deleted.
        /// </summary>
        public List<CorrectionSummary> GetC4Statement(int branchID)
        {
            // Form and quarter are fixed to 24Q and the fourth quarter. Each non-Regular salary
            // row gives one record carrying its own status.
            return DB.ExecuteDataTable("SELECT CORRECTIONSTATUS FROM CORRSALARYDETAIL WHERE BRANCHID = @p0 AND FORMTYPE = @p1 AND QUARTER = @p2 "
                + "AND CORRECTIONSTATUS <> @p3", branchID, FormType.Form24, Quarter.Quarter4, CorrectionStatus.Regular).Rows.Cast<DataRow>()
                .Select(r => new CorrectionSummary { CorrectionStatus = (CorrectionStatus)Common.ConvertToInt(r["CORRECTIONSTATUS"]), TransactionType = "SALARY" })
                .ToList();
        }

        /// <summary>
        /// The share (in whole percent) of the deductions of the category (C3 or C9) whose
        /// deductee has a valid PAN (five letters, four digits, a letter).
        /// </summary>
        public int GetCorrDeductionValidPanPercentage(int branchID, short formID, short quarterID, string category, int finYear)
        {
            List<SummaryRow> rows = GetDeductionRows(branchID, formID, quarterID);
            // Any category other than "C9" uses the C3 filter.
            rows = category == "C9"
                ? rows.Where(r => r.ChallanStatus == CorrectionStatus.CompleteRevised).ToList()
                : rows.Where(r => IsChanged(r.Status) && !r.PanUpdated && r.ChallanStatus != CorrectionStatus.CompleteRevised).ToList();
            if (rows.Count == 0)
            {
                // An empty category gives 0 instead of dividing by zero.
                return 0;
            }
            // The pattern is case-sensitive, so a lower-case PAN counts as invalid.
            int valid = rows.Count(r => Regex.IsMatch(r.PAN ?? string.Empty, "^[A-Z]{5}[0-9]{4}[A-Z]$"));
            // Integer division truncates: 7 valid PANs out of 9 give 700 / 9 = 77.
            return valid * 100 / rows.Count;
        }

        #endregion
    }
}
