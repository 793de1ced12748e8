/*
 * Turns caret-delimited records from a TDS return file into the page's deductee, challan and
 * salary objects for the correction workflow. SalarySectionScope reads one section 16 amount out
 * of a salary record. ChallanImportScope holds import state that the caller must fill in first:
 * state ID, a running deductee serial, nil challan numbers, the current date, the section list,
 * the branch, the _newFVU flag and the owning page. ParseChallanLine turns a challan record into a
 * ChallanLine, and CreateChallanSaveRow later turns it into a row to save. The summary, comparison
 * and key builders put parsed lines and stored challans into the same shapes with the same
 * padding, blanking and section zeroing, so values from either source come out in the same form.
 */
#region 

using System;
using System.Linq;
using System.Web.UI;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using Jalsano.TDS.BusinessObjects;
using Jalsano.TDS.BusinessObjects.EReturn;

using Ionic.Zip;
using FrameworkCommon = Jalsano.Framework.Common;

using Jalsano.Framework;
using TIN.TDS;
using System.Web.UI.HtmlControls;
using Jalsano.Security;

using System.Messaging;
using Jalsano.WebLicense;
#endregion


public partial class Correction_Status : BasePage, System.Web.SessionState.IRequiresSessionState, System.Web.UI.ICallbackEventHandler
{
    #region Salary Section Amounts

    private sealed partial class SalarySectionScope
    {
        /// <summary>
        /// Returns the correction deductee serial with the amounts for section IDs 1, 2 and 24.
        /// Each of the three calls re-splits section16 and resolves field 5's section name to an
        /// ID. Only the slot whose ID matches gets field 6's amount; the other two get 0. For
        /// example, if field 5 names the section with ID 2 and field 6 is "5000", the result is
        /// (serial, 0, 5000, 0). A null section16 gives zeros for all three, and a blank field 6
        /// gives 0 for the matching slot.
        /// </summary>
        public Tuple<int, double, double, double> GetSection16Amounts(SalarySection16 c, string section16)
        {
            Func<int, double> amountFor = sectionId =>
            {
                if (section16 == null)
                    return 0d;

                string[] parts = section16.Split('^');
                // Field 5 is trimmed before it is compared with SectionName, so padding in the
                // record does not stop a match.
                SalarySections salarySection = salarySections[salarySections.FindIndex(item => item.SectionName == parts[5].Trim())];
                if (salarySection.SectionID != sectionId)
                    return 0d;

                return parts[6].Trim() == "" ? 0d : Convert.ToDouble(parts[6].Trim());
            };

            return new Tuple<int, double, double, double>(c.salary.CorrDeducteeSerialNo, amountFor(1), amountFor(2), amountFor(24));
        }
    }

    #endregion

    #region Challan Import

    private sealed partial class ChallanImportScope
    {
        /// <summary>
        /// stateID, branch, currentDate, sections, NilChallanNos, _newFVU and page are read by the
        /// methods below, so they must be set before any of them is called.
        /// </summary>
        public int stateID;
        /// <summary>
        /// Running serial shared by CreateNewDeductee and CreateDeducteeRecord. Each call takes the
        /// current value and then adds one, so starting at 10, two calls produce 10 and 11 in call
        /// order.
        /// </summary>
        public int deducteeSNo;
        public List<string> NilChallanNos;
        public DateTime currentDate;
        public List<TaxSections> sections;
        public Jalsano.TDS.BusinessObjects.Company.CompanyBranch branch;
        /// <summary>
        /// When true, section IDs come from field 33 of deductee records, fee and minor head are
        /// read, and every projection sets SectionID to 0, so section plays no part in matching
        /// challans.
        /// </summary>
        public bool _newFVU;
        public Correction_Status page;

        /// <summary>
        /// Ignores its argument and returns an anonymous object carrying only the code of the
        /// branch set on this scope.
        /// </summary>
        public dynamic CreateBranchCode(dynamic c)
        {
            return new { BRANCHCODE = branch.Code };
        }

        /// <summary>
        /// Builds a deductee entry from c.deductee. The name, PAN and PAN reference are trimmed,
        /// and the PAN pair is also copied into the ERRORPAN fields. Address and contact fields are
        /// left blank, the residential status and type are fixed at 1, and the serial is taken from
        /// the shared counter.
        /// </summary>
        public NewDeducteeEntry CreateNewDeductee(dynamic c, DataRow PanRef)
        {
            return new NewDeducteeEntry
            {
                BRANCHID = SessionHelper.Current.SelectedBranchID,
                FORMTYPE = (int)page._formType,
                QUARTER = (int)page._quarter,
                SERIALNO = deducteeSNo++,
                DEDUCTEEID = page.GetNullableValue(-1),
                EMPLOYEEID = 0,
                NAME = c.deductee.NAME.Trim(),
                FATHERNAME = "",
                ADDRESS1 = "",
                ADDRESS2 = "",
                ADDRESS3 = "",
                CITY = "",
                STATEID = stateID,
                PINCODE = "",
                RESIDENTIALSTATUSID = 1,
                DEDUCTEETYPEID = 1,
                EMAIL = "",
                PHONE = "",
                PAN = c.deductee.PAN.Trim(),
                PANREFERENCE = c.deductee.PANREFERENCE.Trim(),
                ERRORPAN = c.deductee.PAN.Trim(),
                ERRORPANREFERENCE = c.deductee.PANREFERENCE.Trim(),
                DEDUCTEECODE = c.deductee.DEDUCTEECODE,
                ISSENIORCITIZEN = 0,
                ISACTIVE = 1,
                STATUS = 1,
                PANFLAG = c.deductee.PANFLAG,
                PANCOUNTER = c.deductee.PANCOUNTER
            };
        }

        /// <summary>
        /// Builds the DeducteeEntry form of a deductee with the same counter, state and PAN
        /// handling as CreateNewDeductee. Joining and leaving dates span the financial year held in
        /// the session: a FinYear of "2023" gives 1 April 2023 to 31 March 2024. The PAN and
        /// reference are also copied into the parent PAN fields.
        /// </summary>
        public DeducteeEntry CreateDeducteeRecord(TradDeducteeNorms deductee, eReturnDeductees existing)
        {
            return new DeducteeEntry
            {
                BranchID = SessionHelper.Current.SelectedBranchID,
                FormType = (int)page._formType,
                Quarter = (int)page._quarter,
                DeducteeSNo = deducteeSNo++,
                ReferenceID = page.GetNullableValue(-1),
                Deductee = 0,
                Name = deductee.NAME.Trim(),
                FatherName = "",
                Address1 = "",
                Address2 = "",
                Address3 = "",
                Address4 = "",
                StateCode = stateID,
                CityCode = "",
                EmployeeCode = 0,
                EmpCategory = 0,
                EmployeeNumber = "",
                DateOfJoining = new DateTime(Convert.ToInt32(SessionHelper.Current.FinYear), 4, 1),
                DateOfLeaving = new DateTime(Convert.ToInt32(SessionHelper.Current.FinYear) + 1, 3, 31),
                MonthNoEntry = "",
                QuarterNumberEntry = "",
                PAN = deductee.PAN.Trim(),
                PANReference = deductee.PANREFERENCE.Trim(),
                ParentPAN = deductee.PAN.Trim(),
                ParentPANReference = deductee.PANREFERENCE.Trim(),
                InstrumentType = 1,
                Cover206AB = 1,
                ParentDeducteeCode = page.GetNullableInt(default(int?)),
                PANFlag = deductee.PANFLAG,
                CounterNumber = deductee.PANCOUNTER
            };
        }

        /// <summary>
        /// Reads the section override for a deductee record. Under _newFVU the section name in
        /// field 33 is resolved, otherwise the ID is 0. The challan's return ID comes from field 3,
        /// trimmed.
        /// </summary>
        public SectionEntry ParseDeducteeSection(string all)
        {
            string[] fields = all.Split('^');
            return new SectionEntry
            {
                SectionID = _newFVU ? page.GetSectionID(fields[33], (int)page._formType, true, sections) : 0,
                ChallanReturnID = fields[3].Trim()
            };
        }

        /// <summary>
        /// Splits a challan record and turns its positional fields into a ChallanLine. Field 36 is
        /// the book-entry flag: "Y", "N" or blank. The flag decides the payment mode, which voucher
        /// and challan numbers are used, the BSR value and the receipt number.
        /// </summary>
        public ChallanLine ParseChallanLine(ChallanGroup c, SectionEntry def)
        {
            string[] fields = c.lines.Split('^');
            string bookEntry = fields[36];

            // A section from ParseDeducteeSection is used only under _newFVU. Otherwise, or when
            // none is given, the section is resolved from field 20 of the challan record.
            int sectionId = (!_newFVU || def == null)
                ? page.GetSectionID(fields[20], (int)page._formType, true, sections)
                : def.SectionID;

            double incomeTax = FrameworkCommon.ConvertToDouble(fields[21]);
            double surcharge = FrameworkCommon.ConvertToDouble(fields[22]);
            double educationCess = FrameworkCommon.ConvertToDouble(fields[23]);
            double interest = FrameworkCommon.ConvertToDouble(fields[24]);
            double penalty = 0d;
            double others = FrameworkCommon.ConvertToDouble(fields[25]);
            double challanTotal = FrameworkCommon.ConvertToDouble(fields[26]);
            double depositTotal = FrameworkCommon.ConvertToDouble(fields[27]);

            // Field 17 holds the paid date as ddMMyyyy: "05072023" gives day 5, month 7, year
            // 2023. The year is everything after the fourth character.
            int paidYear = Convert.ToInt32(fields[17].Substring(4));
            int paidMonth = Convert.ToInt32(fields[17].Substring(2, 2));
            DateTime paidDate = Convert.ToDateTime(new DateTime(paidYear, paidMonth, Convert.ToInt32(fields[17].Substring(0, 2))).ToString("dd/MM/yyyy"));

            int challanEReturnId = FrameworkCommon.ConvertToInt(fields[3]);
            // The BSR value is field 15 only for a bank challan ("N"); book-entry and blank flags
            // get "0".
            string bsrCode = bookEntry == "N" ? fields[15] : "0";
            string linkedCount = fields[4];

            // A record flagged nil in field 5 that still has a positive total in field 26, plus a
            // value in field 14 or 15, is treated as not nil. For example, flag "Y", total "1500"
            // and field 15 "A" give ISNILCHALLAN "N" and, under _newFVU, a minor head of 200.
            bool nilWithDeposit = fields[5] == "Y"
                && FrameworkCommon.ConvertToDouble(fields[26]) > 0d
                && (fields[15] != string.Empty || fields[14] != string.Empty);

            string nilChallan = nilWithDeposit ? "N" : (fields[5] != string.Empty ? fields[5] : "N");
            // Any value in field 6 other than blank or "0" marks the challan as updated (1).
            int updatedChallan = (fields[6] != "" && fields[6] != "0") ? 1 : 0;

            ModeOfPayment modeOfPayment;
            // A blank flag counts as book entry. A bank challan is a cheque payment when field 35
            // holds a number other than "0", and cash otherwise.
            if (bookEntry == "" || bookEntry == "Y")
                modeOfPayment = ModeOfPayment.BookEntry;
            else if (fields[35] != "0" && fields[35] != "")
                modeOfPayment = ModeOfPayment.Cheque;
            else
                modeOfPayment = ModeOfPayment.Cash;

            // Fields 11 and 10 are taken only for a blank or "N" flag; book-entry challans get
            // empty strings here.
            string bankChallanNo = (bookEntry == "" || bookEntry == "N") ? fields[11] : "";
            string lastBankChallanNo = (bookEntry == "" || bookEntry == "N") ? fields[10] : "";

            // Book-entry voucher numbers fall back from fields 13/12 to fields 11/10 when empty;
            // with a blank flag no fallback is made and an empty last voucher becomes "0"; a bank
            // challan ("N") takes its bank challan number from field 11.
            string transferVoucherNo;
            // For example, flag "Y" with an empty field 13 and field 11 "77" gives a voucher
            // number of "77".
            if (bookEntry == "")
                transferVoucherNo = fields[13];
            else
                transferVoucherNo = bookEntry == "Y" ? (fields[13] != "" ? fields[13] : fields[11]) : fields[11];

            string lastTransferVoucherNo;
            if (bookEntry == "")
                lastTransferVoucherNo = fields[12] != "" ? fields[12] : "0";
            else
                lastTransferVoucherNo = bookEntry == "Y" ? (fields[12] != "" ? fields[12] : fields[10]) : "0";

            // Field 35 is read as a number here. A blank gives 0, and any other text is passed to
            // ConvertToDouble.
            double chequeNo = fields[35] != "" ? FrameworkCommon.ConvertToDouble(fields[35]) : 0d;
            int expectedId = FrameworkCommon.ConvertToInt(fields[7]);
            string editMode = fields[8];
            double pendingAmount = fields[37] != "" ? FrameworkCommon.ConvertToDouble(fields[37]) : 0d;
            // The fee (field 39) and minor head (field 40) are read only under _newFVU, because
            // only that layout carries them; otherwise both stay 0.
            double fee = _newFVU ? FrameworkCommon.ConvertToDouble(fields[39]) : 0d;

            double minorHead;
            if (!_newFVU)
                minorHead = 0d;
            else if (nilWithDeposit)
                minorHead = 200d;
            else
                minorHead = FrameworkCommon.ConvertToDouble(fields[40]);

            // The receipt number is field 15 for book-entry challans only. For a bank challan the
            // same field is the BSR value instead.
            string tvReceiptNo = bookEntry == "Y" ? FrameworkCommon.ConvertToString(fields[15]) : "";

            // Properties are filled from locals whose names differ. The deposit total goes to
            // PENDINGAMOUNT, bsrCode to LINKEDCOUNT, field 4 to CHALLANEDITMODE, the voucher to
            // BANKCHALLANO, field 8 to TRNVOUCHERNO, the cheque number to BOOKIDENTIFICATIONNUMBER
            // and field 37 to CHEQUENO. CreateChallanSaveRow reads these properties back, so both
            // sides must change together. Penalty is always 0.
            return new ChallanLine
            {
                SECTIONID = sectionId,
                INCOMETAX = incomeTax,
                SURCHARGE = surcharge,
                EDUCATIONCESS = educationCess,
                INTEREST = interest,
                PENALTY = penalty,
                OTHERS = others,
                CHALLANTOTAL = challanTotal,
                PENDINGAMOUNT = depositTotal,
                CHALLANPAIDDATE = paidDate,
                CHALLANERETURNID = challanEReturnId,
                LINKEDCOUNT = bsrCode,
                CHALLANEDITMODE = linkedCount,
                ISNILCHALLAN = nilChallan,
                ISUPDATEDCHALLAN = updatedChallan,
                MODEOFPAYMENT = modeOfPayment,
                ADMISSIONADVISENO = bankChallanNo,
                ADMISSIONADVISEDATE = lastBankChallanNo,
                BANKCHALLANO = transferVoucherNo,
                COLCALSLNO = lastTransferVoucherNo,
                BOOKIDENTIFICATIONNUMBER = chequeNo,
                EXPECTEDID = expectedId,
                TRNVOUCHERNO = editMode,
                CHEQUENO = pendingAmount,
                FEE = fee,
                MINORHEAD = minorHead,
                TVRECEIPTNUMBER = tvReceiptNo
            };
        }

        /// <summary>
        /// Projects a parsed line into a challan. BANKCHALLANNO takes the line's voucher value,
        /// left-padded with zeros to five characters ("123" becomes "00123"; empty stays empty),
        /// and penalty is fixed at 0.
        /// </summary>
        public challan ToChallan(ChallanLine lines)
        {
            return new challan
            {
                eReturnID = lines.CHALLANERETURNID,
                SECTIONID = _newFVU ? 0 : lines.SECTIONID,
                INCOMETAX = lines.INCOMETAX,
                SURCHARGE = lines.SURCHARGE,
                EDUCATIONCESS = lines.EDUCATIONCESS,
                INTEREST = lines.INTEREST,
                PENALTY = 0d,
                OTHERS = lines.OTHERS,
                CHALLANTOTAL = lines.CHALLANTOTAL,
                CHALLANPAIDDATE = lines.CHALLANPAIDDATE,
                TRNVOUCHERNO = lines.TRNVOUCHERNO,
                BANKCHALLANNO = lines.BANKCHALLANO.Length > 0 ? lines.BANKCHALLANO.PadLeft(5, '0') : string.Empty,
                TVReceiptNo = lines.TVRECEIPTNUMBER
            };
        }

        /// <summary>
        /// Projects a stored Challan into the same shape. A "0" voucher or receipt number is
        /// blanked so it matches lines that carry an empty value. The paid date is rebuilt from its
        /// dd/MM/yyyy text, which leaves the date only.
        /// </summary>
        public challan FromChallan(Challan chall)
        {
            return new challan
            {
                eReturnID = chall.EReturnID,
                SECTIONID = _newFVU ? 0 : chall.SectionID,
                INCOMETAX = chall.IncomeTax,
                SURCHARGE = chall.Surcharge,
                EDUCATIONCESS = chall.EducationCess,
                INTEREST = chall.Interest,
                PENALTY = chall.Penalty,
                OTHERS = chall.Others,
                CHALLANTOTAL = chall.TotalChallanAmount,
                CHALLANPAIDDATE = Convert.ToDateTime(chall.ChallanPaidDate.ToString("dd/MM/yyyy")),
                TRNVOUCHERNO = chall.TransferVoucherNumber == "0" ? "" : chall.TransferVoucherNumber,
                BANKCHALLANNO = chall.BankChallanNumber != "" ? chall.BankChallanNumber.PadLeft(5, '0') : string.Empty,
                TVReceiptNo = chall.TVReceiptNo == "0" ? "" : chall.TVReceiptNo
            };
        }

        /// <summary>
        /// Applies the same mapping and normalization as FromChallan to another stored Challan.
        /// </summary>
        public challan FromExistingChallan(Challan chall)
        {
            return new challan
            {
                eReturnID = chall.EReturnID,
                SECTIONID = _newFVU ? 0 : chall.SectionID,
                INCOMETAX = chall.IncomeTax,
                SURCHARGE = chall.Surcharge,
                EDUCATIONCESS = chall.EducationCess,
                INTEREST = chall.Interest,
                PENALTY = chall.Penalty,
                OTHERS = chall.Others,
                CHALLANTOTAL = chall.TotalChallanAmount,
                CHALLANPAIDDATE = Convert.ToDateTime(chall.ChallanPaidDate.ToString("dd/MM/yyyy")),
                TRNVOUCHERNO = chall.TransferVoucherNumber == "0" ? "" : chall.TransferVoucherNumber,
                BANKCHALLANNO = chall.BankChallanNumber != "" ? chall.BankChallanNumber.PadLeft(5, '0') : string.Empty,
                TVReceiptNo = chall.TVReceiptNo == "0" ? "" : chall.TVReceiptNo
            };
        }

        /// <summary>
        /// Summary of a parsed line. The bank number is padded unless it is exactly empty, and the
        /// voucher and receipt are copied as they are.
        /// </summary>
        public ChallanSummary ToChallanSummary(ChallanLine lines)
        {
            return new ChallanSummary
            {
                EReturnID = lines.CHALLANERETURNID,
                SectionID = _newFVU ? 0 : lines.SECTIONID,
                IncomeTax = lines.INCOMETAX,
                Surcharge = lines.SURCHARGE,
                EducationCess = lines.EDUCATIONCESS,
                Interest = lines.INTEREST,
                Penalty = 0d,
                Others = lines.OTHERS,
                TotalChallanAmount = lines.CHALLANTOTAL,
                ChallanPaidDate = lines.CHALLANPAIDDATE,
                TransferVoucherNumber = lines.TRNVOUCHERNO,
                BankChallanNumber = lines.BANKCHALLANO != "" ? lines.BANKCHALLANO.PadLeft(5, '0') : string.Empty,
                TVReceiptNo = lines.TVRECEIPTNUMBER
            };
        }

        /// <summary>
        /// Summary of a challan projection that has already been normalized, so the voucher and
        /// receipt are copied without blanking "0".
        /// </summary>
        public ChallanSummary ExistingChallanSummary(challan exist)
        {
            return new ChallanSummary
            {
                EReturnID = exist.eReturnID,
                SectionID = _newFVU ? 0 : exist.SECTIONID,
                IncomeTax = exist.INCOMETAX,
                Surcharge = exist.SURCHARGE,
                EducationCess = exist.EDUCATIONCESS,
                Interest = exist.INTEREST,
                Penalty = exist.PENALTY,
                Others = exist.OTHERS,
                TotalChallanAmount = exist.CHALLANTOTAL,
                ChallanPaidDate = exist.CHALLANPAIDDATE,
                TransferVoucherNumber = exist.TRNVOUCHERNO,
                BankChallanNumber = exist.BANKCHALLANNO != "" ? exist.BANKCHALLANNO.PadLeft(5, '0') : string.Empty,
                TVReceiptNo = exist.TVReceiptNo
            };
        }

        /// <summary>
        /// Same summary as ExistingChallanSummary, built from the challan held in a LineMatch.
        /// </summary>
        public ChallanSummary MatchedChallanSummary(LineMatch c)
        {
            challan exist = c.exist;
            return new ChallanSummary
            {
                EReturnID = exist.eReturnID,
                SectionID = _newFVU ? 0 : exist.SECTIONID,
                IncomeTax = exist.INCOMETAX,
                Surcharge = exist.SURCHARGE,
                EducationCess = exist.EDUCATIONCESS,
                Interest = exist.INTEREST,
                Penalty = exist.PENALTY,
                Others = exist.OTHERS,
                TotalChallanAmount = exist.CHALLANTOTAL,
                ChallanPaidDate = exist.CHALLANPAIDDATE,
                TransferVoucherNumber = exist.TRNVOUCHERNO,
                BankChallanNumber = exist.BANKCHALLANNO != "" ? exist.BANKCHALLANNO.PadLeft(5, '0') : string.Empty,
                TVReceiptNo = exist.TVReceiptNo
            };
        }

        /// <summary>
        /// Summary of a stored Challan, blanking "0" voucher and receipt numbers as FromChallan
        /// does. The paid date keeps any time part, because it is not rebuilt from text.
        /// </summary>
        public ChallanSummary SavedChallanSummary(Challan chall)
        {
            return new ChallanSummary
            {
                EReturnID = chall.EReturnID,
                SectionID = _newFVU ? 0 : chall.SectionID,
                IncomeTax = chall.IncomeTax,
                Surcharge = chall.Surcharge,
                EducationCess = chall.EducationCess,
                Interest = chall.Interest,
                Penalty = chall.Penalty,
                Others = chall.Others,
                TotalChallanAmount = chall.TotalChallanAmount,
                ChallanPaidDate = chall.ChallanPaidDate,
                TransferVoucherNumber = chall.TransferVoucherNumber == "0" ? "" : chall.TransferVoucherNumber,
                BankChallanNumber = chall.BankChallanNumber != "" ? chall.BankChallanNumber.PadLeft(5, '0') : string.Empty,
                TVReceiptNo = chall.TVReceiptNo == "0" ? "" : chall.TVReceiptNo
            };
        }

        /// <summary>
        /// Builds the row to save. The serial, ID and section come from the stored challan, and
        /// every amount and reference comes from the parsed line. A null subbank gives 0 for both
        /// bank code and bank branch. The total is used for both TotalChallanAmount and
        /// TotalDeposited. The challan and cheque dates are the scope's currentDate, and the fee
        /// and minor head are kept only under _newFVU.
        /// </summary>
        public ChallanEntry CreateChallanSaveRow(BankMatch c, Bank subbank)
        {
            Challan chall = c.challanMatch.chall;
            var lines = c.challanMatch.lineMatch.lines;
            int bankId = subbank != null ? subbank.BankId : 0;

            return new ChallanEntry
            {
                BranchID = SessionHelper.Current.SelectedBranchID,
                FormType = (int)page._formType,
                Quarter = (int)page._quarter,
                ChallanSerialNo = chall.ChallanSerialNo,
                ChallanID = chall.ChallanID,
                SectionID = chall.SectionID,
                IncomeTax = lines.INCOMETAX,
                Surcharge = lines.SURCHARGE,
                EducationCess = lines.EDUCATIONCESS,
                Interest = lines.INTEREST,
                Penalty = 0d,
                Others = lines.OTHERS,
                TotalChallanAmount = lines.CHALLANTOTAL,
                TotalDeposited = lines.CHALLANTOTAL,
                EReturnID = lines.CHALLANERETURNID,
                LinkedCount = lines.LINKEDCOUNT,
                IsNilChallan = lines.ISNILCHALLAN,
                IsUpdatedChallan = lines.ISUPDATEDCHALLAN,
                ModeOfPayment = lines.MODEOFPAYMENT,
                AdmissionAdviseNo = lines.ADMISSIONADVISENO,
                BankChallanNo = lines.BANKCHALLANO,
                TransferVoucherNumber = lines.TRNVOUCHERNO,
                TransferVoucherNo = lines.TRNVOUCHERNO,
                BankCode = bankId,
                BankBranch = bankId,
                AdmissionAdviceDate = lines.CHALLANPAIDDATE,
                ChallanPaidDate = lines.CHALLANPAIDDATE,
                ChallanDate = page.GetNullableDate(currentDate, currentDate),
                ChallanDateN1 = 0,
                ChequeNo = lines.CHEQUENO,
                ChequeDate = page.GetNullableDate(currentDate, currentDate),
                BSRCode = "",
                BranchBSRCode = "",
                TVReceiptNo = lines.TVRECEIPTNUMBER,
                BankNameChallanClause = 1,
                ChallanStatusID = page.GetNullableInt(default(int?)),
                ExpectedID = lines.EXPECTEDID,
                ChallanEditMode = lines.CHALLANEDITMODE,
                PendingAmount = lines.PENDINGAMOUNT,
                Fee = _newFVU ? lines.FEE : 0d,
                MinorHead = _newFVU ? lines.MINORHEAD : 0d
            };
        }

        /// <summary>
        /// Comparison shape of a parsed line. The voucher number is always blank, and the bank
        /// number is trimmed before padding, so " 12 " becomes "00012".
        /// </summary>
        public ChallanAmounts ToChallanComparison(ChallanLine lines)
        {
            return new ChallanAmounts
            {
                SectionID = _newFVU ? 0 : lines.SECTIONID,
                IncomeTax = lines.INCOMETAX,
                Surcharge = lines.SURCHARGE,
                EducationCess = lines.EDUCATIONCESS,
                Interest = lines.INTEREST,
                Penalty = 0d,
                Others = lines.OTHERS,
                TotalChallanAmount = lines.CHALLANTOTAL,
                ChallanPaidDate = lines.CHALLANPAIDDATE,
                TransferVoucherNumber = "",
                BankChallanNumber = lines.BANKCHALLANO.Trim().Length > 0 ? lines.BANKCHALLANO.Trim().PadLeft(5, '0') : string.Empty,
                TVReceiptNo = lines.TVRECEIPTNUMBER
            };
        }

        /// <summary>
        /// Comparison shape of a stored challan. It keeps the voucher number and trims and pads the
        /// bank number as ToChallanComparison does.
        /// </summary>
        public ChallanAmounts RemainingChallanComparison(challan remain)
        {
            return new ChallanAmounts
            {
                SectionID = _newFVU ? 0 : remain.SECTIONID,
                IncomeTax = remain.INCOMETAX,
                Surcharge = remain.SURCHARGE,
                EducationCess = remain.EDUCATIONCESS,
                Interest = remain.INTEREST,
                Penalty = remain.PENALTY,
                Others = remain.OTHERS,
                TotalChallanAmount = remain.CHALLANTOTAL,
                ChallanPaidDate = remain.CHALLANPAIDDATE,
                TransferVoucherNumber = remain.TRNVOUCHERNO,
                BankChallanNumber = remain.BANKCHALLANNO.Trim().Length > 0 ? remain.BANKCHALLANNO.Trim().PadLeft(5, '0') : string.Empty,
                TVReceiptNo = remain.TVReceiptNo
            };
        }

        /// <summary>
        /// Mixes both sources. Section, amounts and receipt come from the parsed line; the paid
        /// date, voucher and bank number come from the stored challan.
        /// </summary>
        public ChallanAmounts MergedChallanComparison(ChallanLine lines, challan remain)
        {
            return new ChallanAmounts
            {
                SectionID = _newFVU ? 0 : lines.SECTIONID,
                IncomeTax = lines.INCOMETAX,
                Surcharge = lines.SURCHARGE,
                EducationCess = lines.EDUCATIONCESS,
                Interest = lines.INTEREST,
                Penalty = 0d,
                Others = lines.OTHERS,
                TotalChallanAmount = lines.CHALLANTOTAL,
                ChallanPaidDate = remain.CHALLANPAIDDATE,
                TransferVoucherNumber = remain.TRNVOUCHERNO,
                BankChallanNumber = remain.BANKCHALLANNO.Trim().Length > 0 ? remain.BANKCHALLANNO.Trim().PadLeft(5, '0') : string.Empty,
                TVReceiptNo = lines.TVRECEIPTNUMBER
            };
        }

        /// <summary>
        /// Key of a parsed line that includes the return ID but not the receipt number. Penalty is
        /// 0, and the bank number is trimmed and padded.
        /// </summary>
        public ChallanReturnKey ToChallanKey(ChallanLine lines)
        {
            return new ChallanReturnKey
            {
                EReturnID = lines.CHALLANERETURNID,
                SectionID = _newFVU ? 0 : lines.SECTIONID,
                IncomeTax = lines.INCOMETAX,
                Surcharge = lines.SURCHARGE,
                EducationCess = lines.EDUCATIONCESS,
                Interest = lines.INTEREST,
                Penalty = 0d,
                Others = lines.OTHERS,
                TotalChallanAmount = lines.CHALLANTOTAL,
                ChallanPaidDate = lines.CHALLANPAIDDATE,
                TransferVoucherNumber = lines.TRNVOUCHERNO,
                BankChallanNumber = lines.BANKCHALLANO.Trim().Length > 0 ? lines.BANKCHALLANO.Trim().PadLeft(5, '0') : string.Empty
            };
        }

        /// <summary>
        /// The stored challan's counterpart to ToChallanKey, keeping the stored penalty.
        /// </summary>
        public ChallanReturnKey RemainingChallanKey(challan remain)
        {
            return new ChallanReturnKey
            {
                EReturnID = remain.eReturnID,
                SectionID = _newFVU ? 0 : remain.SECTIONID,
                IncomeTax = remain.INCOMETAX,
                Surcharge = remain.SURCHARGE,
                EducationCess = remain.EDUCATIONCESS,
                Interest = remain.INTEREST,
                Penalty = remain.PENALTY,
                Others = remain.OTHERS,
                TotalChallanAmount = remain.CHALLANTOTAL,
                ChallanPaidDate = remain.CHALLANPAIDDATE,
                TransferVoucherNumber = remain.TRNVOUCHERNO,
                BankChallanNumber = remain.BANKCHALLANNO.Trim().Length > 0 ? remain.BANKCHALLANNO.Trim().PadLeft(5, '0') : string.Empty
            };
        }

        /// <summary>
        /// Parses a deductee record, with its parent challan record available for the pre-_newFVU
        /// section lookup. Name, PAN and PAN reference are trimmed and upper-cased. Amounts come
        /// from fields 13 to 16 and the payment from field 21.
        /// </summary>
        public deduction ParseDeductee(string rows, string challans)
        {
            string[] fields = rows.Split('^');
            deduction result = default(deduction);

            result.NAME = fields[12].Trim().ToUpper();
            result.PAN = fields[9].Trim().ToUpper();
            // Form24 records carry no deductee code, so it is set to 0 for that form.
            result.DEDUCTEECODE = page._formType != FormType.Form24 ? FrameworkCommon.ConvertToInt(fields[7]) : 0;
            result.PANREFERENCE = fields[11].Trim().ToUpper();
            // A challan number found in NilChallanNos links the deductee to challan return ID 0
            // instead of field 3.
            result.CHALLANERETURNID = !NilChallanNos.Contains(fields[3]) ? FrameworkCommon.ConvertToInt(fields[3]) : 0;
            result.ERETURNID = FrameworkCommon.ConvertToInt(fields[4]);
            result.SECTIONID = page.GetSectionID(_newFVU ? fields[33] : challans.Split('^')[20], (int)page._formType, false, sections);
            result.INCOMETAX = FrameworkCommon.ConvertToDouble(fields[13]);
            result.SURCHARGE = FrameworkCommon.ConvertToDouble(fields[14]);
            result.EDUCATIONCESS = FrameworkCommon.ConvertToDouble(fields[15]);
            result.TOTALDEDUCTED = FrameworkCommon.ConvertToDouble(fields[16]);
            result.PAYMENTMADE = FrameworkCommon.ConvertToDouble(fields[21]);

            // Field 22 is a ddMMyyyy payment date, for example "15092023" for 15 September 2023.
            // When it is blank, the scope's currentDate is used.
            if (fields[22] != "")
            {
                int paymentYear = Convert.ToInt32(fields[22].Substring(4));
                int paymentMonth = Convert.ToInt32(fields[22].Substring(2, 2));
                result.PAYMENTDATE = new DateTime(paymentYear, paymentMonth, Convert.ToInt32(fields[22].Substring(0, 2)));
            }
            else
            {
                result.PAYMENTDATE = currentDate;
            }

            return result;
        }
    }

    #endregion
}
