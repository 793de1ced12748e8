/*
 * Turns caret-delimited ('^') text lines into typed records for a correction import. It also
 * builds comparable challan and deduction keys from both those lines and stored challan and
 * deduction objects. ImportState holds the inputs shared by one run: state code, running deductee
 * serial number, nil challan numbers, current date, tax sections, the _newFVU layout flag and the
 * owning page. Its builders read these fields directly, so they must be set first. Text lines go
 * through ParseChallanLine or ParseDeduction, and the From..., Summary..., Amounts... and ...Key
 * builders shape both sides alike so that a file value and a stored value can be compared.
 * CreateChallanEntry and CreateDeducteeEntry produce the records that carry branch, form type and
 * quarter.
 */
using System;
using System.Collections.Generic;

using Jalsano.Framework;
using Jalsano.TDS.BusinessObjects;
using EReturn = Jalsano.TDS.BusinessObjects.EReturn;

public partial class Correction_Status : BasePage, System.Web.SessionState.IRequiresSessionState, System.Web.UI.ICallbackEventHandler
{
    /// <summary>
    /// Per-deductee values that CreateDeducteeEntry reads; NAME, PAN and PANREFERENCE are trimmed
    /// there, so none may be null, while PANFLAG and PANCOUNTER are copied unchanged into PANFlag
    /// and CounterNumber.
    /// </summary>
    private sealed class ImportedDeductee
    {
        public string NAME { get; set; }
        public string PAN { get; set; }
        public int CHALLANERETURNID { get; set; }
        public string PANREFERENCE { get; set; }
        public char PANFLAG { get; set; }
        public int PANCOUNTER { get; set; }
    }

    /// <summary>
    /// Record filled by CreateDeducteeEntry; address, father name, city and employee fields are set
    /// to blanks or zeros there, and only the name, PAN data, state code, serial number, PAN flag
    /// and counter come from the import.
    /// </summary>
    private sealed class DeducteeEntry
    {
        public int BranchID { get; set; }
        public int FormType { get; set; }
        public int Quarter { get; set; }
        public int DeducteeSNo { get; set; }
        public int? ReferenceID { get; set; }
        public int Deductee { get; set; }
        public string Name { get; set; }
        public string FatherName { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string Address3 { get; set; }
        public string Address4 { get; set; }
        public int StateCode { get; set; }
        public string CityCode { get; set; }
        public int EmployeeCode { get; set; }
        public int EmpCategory { get; set; }
        public string EmployeeNumber { get; set; }
        /// <summary>
        /// CreateDeducteeEntry fills DateOfJoining and DateOfLeaving with the bounds of the
        /// session's financial year: 1 April of FinYear to 31 March of the following year.
        /// </summary>
        public DateTime DateOfJoining { get; set; }
        public DateTime DateOfLeaving { get; set; }
        public string MonthNoEntry { get; set; }
        public string QuarterNumberEntry { get; set; }
        public string PAN { get; set; }
        public string PANReference { get; set; }
        public string ParentPAN { get; set; }
        public string ParentPANReference { get; set; }
        public int InstrumentType { get; set; }
        public int Cover206AB { get; set; }
        public int? ParentDeducteeCode { get; set; }
        public char PANFlag { get; set; }
        public int CounterNumber { get; set; }
    }

    /// <summary>
    /// Pairs a section ID with the raw return ID text of a line; CreateSectionEntry leaves
    /// SectionID at 0 unless _newFVU is set, and ParseChallanLine uses it as the section source in
    /// the new layout.
    /// </summary>
    private sealed class SectionEntry
    {
        public int SectionID { get; set; }
        /// <summary>
        /// Kept as trimmed text, unlike ChallanLine.CHALLANERETURNID, which goes through
        /// Common.ConvertToInt.
        /// </summary>
        public string ChallanReturnID { get; set; }
    }

    /// <summary>
    /// A raw caret-delimited challan line plus section entries; ParseChallanLine splits only the
    /// lines string and receives its section entry as a separate argument.
    /// </summary>
    private sealed class ChallanGroup
    {
        public string lines { get; set; }
        public IEnumerable<SectionEntry> sectionEntries { get; set; }
    }

    /// <summary>
    /// Typed form of one challan line as filled by ParseChallanLine; several members keep the file
    /// text unchanged, and which column feeds which member depends on the book-entry flag in field
    /// 36.
    /// </summary>
    private sealed class ChallanLine
    {
        public int SECTIONID { get; set; }
        public double INCOMETAX { get; set; }
        public double SURCHARGE { get; set; }
        public double EDUCATIONCESS { get; set; }
        public double INTEREST { get; set; }
        public double PENALTY { get; set; }
        public double OTHERS { get; set; }
        public double CHALLANTOTAL { get; set; }
        public double PENDINGAMOUNT { get; set; }
        public DateTime CHALLANPAIDDATE { get; set; }
        public int CHALLANERETURNID { get; set; }
        public string LINKEDCOUNT { get; set; }
        public string CHALLANEDITMODE { get; set; }
        public string ISNILCHALLAN { get; set; }
        public int ISUPDATEDCHALLAN { get; set; }
        public ModeOfPayment MODEOFPAYMENT { get; set; }
        public string ADMISSIONADVISENO { get; set; }
        public string ADMISSIONADVISEDATE { get; set; }
        public string BANKCHALLANO { get; set; }
        public string COLCALSLNO { get; set; }
        public double BOOKIDENTIFICATIONNUMBER { get; set; }
        public int EXPECTEDID { get; set; }
        public string TRNVOUCHERNO { get; set; }
        public double CHEQUENO { get; set; }
        public double FEE { get; set; }
        public double MINORHEAD { get; set; }
        public string TVRECEIPTNUMBER { get; set; }
    }

    /// <summary>
    /// Challan comparison value; as a struct it has value equality by default, so two summaries are
    /// equal when every field is. The builders zero the section under _newFVU and pad the bank
    /// challan number so file and stored sides can agree.
    /// </summary>
    private struct ChallanSummary
    {
        public int EReturnID { get; set; }
        public int SectionID { get; set; }
        public double IncomeTax { get; set; }
        public double Surcharge { get; set; }
        public double EducationCess { get; set; }
        public double Interest { get; set; }
        public double Penalty { get; set; }
        public double Others { get; set; }
        public double TotalChallanAmount { get; set; }
        public DateTime ChallanPaidDate { get; set; }
        public string TransferVoucherNumber { get; set; }
        public string BankChallanNumber { get; set; }
        public string TVReceiptNo { get; set; }
    }

    /// <summary>
    /// Pairs a parsed file line with a comparable challan; SummaryFromMatch reads only the challan
    /// half.
    /// </summary>
    private sealed class LineMatch
    {
        public ChallanLine lines { get; set; }
        public challan exist { get; set; }
    }

    /// <summary>
    /// Adds the stored Challan to a LineMatch; CreateChallanEntry takes identifiers from this
    /// Challan and amounts from the line.
    /// </summary>
    private sealed class ChallanMatch
    {
        public LineMatch lineMatch { get; set; }
        public Challan chall { get; set; }
    }

    /// <summary>
    /// Adds a bank sequence; CreateChallanEntry does not read banks and takes its bank as a
    /// separate argument.
    /// </summary>
    private sealed class BankMatch
    {
        public ChallanMatch challanMatch { get; set; }
        public IEnumerable<Bank> banks { get; set; }
    }

    /// <summary>
    /// Record built by CreateChallanEntry; TransferVoucherNumber and TransferVoucherNo both receive
    /// the line's voucher, and BankCode and BankBranch both receive the same bank ID.
    /// </summary>
    private sealed class ChallanEntry
    {
        public int BranchID { get; set; }
        public int FormType { get; set; }
        public int Quarter { get; set; }
        public int ChallanSerialNo { get; set; }
        public int ChallanID { get; set; }
        public int SectionID { get; set; }
        public double IncomeTax { get; set; }
        public double Surcharge { get; set; }
        public double EducationCess { get; set; }
        public double Interest { get; set; }
        public double Penalty { get; set; }
        public double Others { get; set; }
        public double TotalChallanAmount { get; set; }
        public double TotalDeposited { get; set; }
        public int EReturnID { get; set; }
        public string LinkedCount { get; set; }
        public string IsNilChallan { get; set; }
        public int IsUpdatedChallan { get; set; }
        public ModeOfPayment ModeOfPayment { get; set; }
        public string AdmissionAdviseNo { get; set; }
        public string BankChallanNo { get; set; }
        public string TransferVoucherNumber { get; set; }
        public string TransferVoucherNo { get; set; }
        public int BankCode { get; set; }
        public int BankBranch { get; set; }
        public DateTime AdmissionAdviceDate { get; set; }
        public DateTime ChallanPaidDate { get; set; }
        public DateTime? ChallanDate { get; set; }
        public int ChallanDateN1 { get; set; }
        public double ChequeNo { get; set; }
        public DateTime? ChequeDate { get; set; }
        public string BSRCode { get; set; }
        public string BranchBSRCode { get; set; }
        public string TVReceiptNo { get; set; }
        public int BankNameChallanClause { get; set; }
        public int? ChallanStatusID { get; set; }
        public int ExpectedID { get; set; }
        public string ChallanEditMode { get; set; }
        public double PendingAmount { get; set; }
        public double Fee { get; set; }
        public double MinorHead { get; set; }
    }

    /// <summary>
    /// Like ChallanSummary but without EReturnID, so equality on this struct ignores which return a
    /// challan belongs to and compares only amounts, date, voucher, bank challan number and
    /// receipt.
    /// </summary>
    private struct ChallanAmounts
    {
        public int SectionID { get; set; }
        public double IncomeTax { get; set; }
        public double Surcharge { get; set; }
        public double EducationCess { get; set; }
        public double Interest { get; set; }
        public double Penalty { get; set; }
        public double Others { get; set; }
        public double TotalChallanAmount { get; set; }
        public DateTime ChallanPaidDate { get; set; }
        public string TransferVoucherNumber { get; set; }
        public string BankChallanNumber { get; set; }
        public string TVReceiptNo { get; set; }
    }

    /// <summary>
    /// Like ChallanSummary but without TVReceiptNo, so equality includes the return ID and ignores
    /// the receipt number.
    /// </summary>
    private struct ChallanReturnKey
    {
        public int EReturnID { get; set; }
        public int SectionID { get; set; }
        public double IncomeTax { get; set; }
        public double Surcharge { get; set; }
        public double EducationCess { get; set; }
        public double Interest { get; set; }
        public double Penalty { get; set; }
        public double Others { get; set; }
        public double TotalChallanAmount { get; set; }
        public DateTime ChallanPaidDate { get; set; }
        public string TransferVoucherNumber { get; set; }
        public string BankChallanNumber { get; set; }
    }

    /// <summary>
    /// A raw deductee line (ded) with its raw challan line (challans); DeducteeKeyFromPair reads
    /// the challan line only for its field 20 section in the old layout.
    /// </summary>
    private sealed class DeducteePair
    {
        public string ded { get; set; }
        public string challans { get; set; }
    }

    /// <summary>
    /// Value-equality key for deductions; a key from DeducteeKeyFromPair and one from
    /// DeducteeKeyFromExisting are equal only when every field, the nullable payment date included,
    /// matches.
    /// </summary>
    private struct DeducteeKey
    {
        public string NAME { get; set; }
        public string PAN { get; set; }
        public int DEDUCTEECODE { get; set; }
        public string PANREFERENCE { get; set; }
        public int SECTIONID { get; set; }
        public int CHALLANERETURNID { get; set; }
        public int ERETURNID { get; set; }
        public double INCOMETAX { get; set; }
        public double SURCHARGE { get; set; }
        public double EDUCATIONCESS { get; set; }
        public double TOTALDEDUCTED { get; set; }
        public double PAYMENTMADE { get; set; }
        public DateTime? PAYMENTDATE { get; set; }
    }

    /// <summary>
    /// Holds the settings and counters of one import run and turns raw lines and stored objects
    /// into the records and keys above; its public fields are read directly by every method that
    /// needs them.
    /// </summary>
    private sealed class ImportState
    {
        /// <summary>
        /// Copied into each deductee entry's StateCode.
        /// </summary>
        public int stateID;
        /// <summary>
        /// Running serial number; CreateDeducteeEntry takes the current value and then increments
        /// it, so the order of calls fixes the numbering, e.g. starting at 1 gives 1, 2, 3 over
        /// three calls.
        /// </summary>
        public int deducteeSNo;
        /// <summary>
        /// Raw field-3 values of lines treated as nil challans; deduction parsing maps these to
        /// return ID 0. The lookup is on the untrimmed text, so entries must match the file field
        /// exactly, and the list must not be null.
        /// </summary>
        public List<string> NilChallanNos;
        /// <summary>
        /// Fallback for blank payment dates, and the value passed for challan and cheque dates in
        /// CreateChallanEntry.
        /// </summary>
        public DateTime currentDate;
        /// <summary>
        /// Passed to page.GetSectionID on every section lookup.
        /// </summary>
        public List<TaxSections> sections;
        /// <summary>
        /// Selects the newer layout: sections come from field 33 rather than the challan line's
        /// field 20, fee and minor head are read, and every challan key or comparable challan
        /// zeroes its section.
        /// </summary>
        public bool _newFVU;
        /// <summary>
        /// Owning page; supplies form type and quarter and the GetSectionID and GetNullable...
        /// helpers.
        /// </summary>
        public Correction_Status page;

        /// <summary>
        /// Builds a new deductee record; the parent PAN fields repeat the deductee's own PAN and
        /// PAN reference, and each call consumes one serial number from deducteeSNo.
        /// </summary>
        public DeducteeEntry CreateDeducteeEntry(ImportedDeductee deductee, EReturn.eReturnDeductees existing)
        {
            return new DeducteeEntry
            {
                BranchID = SessionHelper.Current.SelectedBranchID,
                FormType = (int)page._formType,
                Quarter = (int)page._quarter,
                DeducteeSNo = deducteeSNo++,
                ReferenceID = page.GetNullableValue(-1),
                Deductee = 0,
                Name = deductee.NAME.Trim(), /* FVU NAME */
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
                ParentPAN = deductee.PAN.Trim(), /* same as PAN */
                ParentPANReference = deductee.PANREFERENCE.Trim(), /* same as PANREFERENCE */
                InstrumentType = 1,
                Cover206AB = 1,
                ParentDeducteeCode = page.GetNullableInt(default(int?)), /* NULL */
                PANFlag = deductee.PANFLAG,
                CounterNumber = deductee.PANCOUNTER
            };
        }

        /// <summary>
        /// Splits a line on '^' and keeps its section and raw return ID; field 33 is read only
        /// under _newFVU, so an old-layout line only needs field 3.
        /// </summary>
        public SectionEntry CreateSectionEntry(string all)
        {
            string[] parts = all.Split('^');

            return new SectionEntry
            {
                SectionID = _newFVU ? page.GetSectionID(parts[33], (int)page._formType, true, sections) : 0,
                ChallanReturnID = parts[3].Trim()
            };
        }

        /// <summary>
        /// Splits one challan line on '^'. Fields through 37 are read in every case, plus field 39
        /// and, unless paid against nil, field 40 under _newFVU; a shorter line throws
        /// IndexOutOfRangeException.
        /// </summary>
        public ChallanLine ParseChallanLine(ChallanGroup c, SectionEntry def)
        {
            string[] parts = c.lines.Split('^');

            int sectionID;

            // The old layout, or a new-layout line with no section entry, resolves the section
            // from field 20 of the line itself; otherwise the entry's ID is used as is.
            if (!_newFVU || def == null)
                sectionID = page.GetSectionID(parts[20], (int)page._formType, true, sections);
            else
                sectionID = def.SectionID;

            string paidDate = parts[17];
            // Field 17 is ddMMyyyy: characters 0-1 are the day, 2-3 the month and the rest the
            // year. The date is formatted as dd/MM/yyyy and parsed back by Convert.ToDateTime
            // under the current culture; non-numeric or short text throws.
            DateTime challanPaidDate = Convert.ToDateTime(new DateTime(Convert.ToInt32(paidDate.Substring(4)), Convert.ToInt32(paidDate.Substring(2, 2)), Convert.ToInt32(paidDate.Substring(0, 2))).ToString("dd/MM/yyyy"));

            string bookEntry = parts[36];
            // A line flagged "Y" in field 5 counts as paid against a nil challan when field 26,
            // the challan total, converts to a value above zero and field 14 or 15 is filled. Such
            // a line gets ISNILCHALLAN "N" and, under _newFVU, MINORHEAD 200.
            bool paidAgainstNil = parts[5] == "Y" && Common.ConvertToDouble(parts[26]) > 0 && (parts[15] != string.Empty || parts[14] != string.Empty);

            ModeOfPayment modeOfPayment;

            // A blank or "Y" book-entry flag means book entry; otherwise field 35 holding anything
            // but "" or "0" means cheque, and the rest is cash. Field 35 is read again as the book
            // identification number.
            if (bookEntry == "" || bookEntry == "Y")
                modeOfPayment = ModeOfPayment.BookEntry;
            else if (parts[35] != "0" && parts[35] != "")
                modeOfPayment = ModeOfPayment.Cheque;
            else
                modeOfPayment = ModeOfPayment.Cash;

            string bankChallanNo;

            // The column holding the bank challan number depends on the book-entry flag. Empty
            // takes field 13. "Y" takes field 13, or field 11 when 13 is blank. Any other flag
            // (a bank challan) takes field 11, the bank challan number.
            if (bookEntry == "")
                bankChallanNo = parts[13];
            else
                bankChallanNo = bookEntry == "Y" ? (parts[13] != "" ? parts[13] : parts[11]) : parts[11];

            string colCalSlNo;

            // Follows the same flag split as the bank challan number: blank takes field 12 or "0"
            // when it is empty, "Y" takes field 12 or falls back to field 10, and any other flag
            // gives "0".
            if (bookEntry == "")
                colCalSlNo = parts[12] != "" ? parts[12] : "0";
            else
                colCalSlNo = bookEntry == "Y" ? (parts[12] != "" ? parts[12] : parts[10]) : "0";

            double minorHead = 0;

            // Minor head is read only in the new layout, and a line paid against nil gets 200
            // without reading field 40.
            if (_newFVU)
                minorHead = paidAgainstNil ? 200 : Common.ConvertToDouble(parts[40]);

            // Field 15 is the linked count when the flag is "N" and the TV receipt number when it
            // is "Y"; fields 11 and 10 give the admission advice number and date only for a blank
            // or "N" flag. ISUPDATEDCHALLAN is 0 for a blank or "0" field 6 and 1 otherwise.
            // ISNILCHALLAN is "N" when paid against nil, else field 5, or "N" if that is blank.
            // PENALTY is always 0.0, as no penalty field is read.
            return new ChallanLine
            {
                SECTIONID = sectionID,
                INCOMETAX = Common.ConvertToDouble(parts[21]),
                SURCHARGE = Common.ConvertToDouble(parts[22]),
                EDUCATIONCESS = Common.ConvertToDouble(parts[23]),
                INTEREST = Common.ConvertToDouble(parts[24]),
                PENALTY = 0.0,
                OTHERS = Common.ConvertToDouble(parts[25]),
                CHALLANTOTAL = Common.ConvertToDouble(parts[26]),
                PENDINGAMOUNT = Common.ConvertToDouble(parts[27]),
                CHALLANPAIDDATE = challanPaidDate,
                CHALLANERETURNID = Common.ConvertToInt(parts[3]),
                LINKEDCOUNT = (bookEntry == "N") ? parts[15] : "0",
                CHALLANEDITMODE = parts[4],
                ISNILCHALLAN = paidAgainstNil ? "N" : (parts[5] != string.Empty) ? parts[5] : "N",
                ISUPDATEDCHALLAN = (parts[6] == "" || parts[6] == "0") ? 0 : 1,
                MODEOFPAYMENT = modeOfPayment,
                ADMISSIONADVISENO = (bookEntry == "" || bookEntry == "N") ? parts[11] : "",
                ADMISSIONADVISEDATE = (bookEntry == "" || bookEntry == "N") ? parts[10] : "",
                BANKCHALLANO = bankChallanNo,
                COLCALSLNO = colCalSlNo,
                BOOKIDENTIFICATIONNUMBER = (parts[35] != "") ? Common.ConvertToDouble(parts[35]) : 0,
                EXPECTEDID = Common.ConvertToInt(parts[7]),
                TRNVOUCHERNO = parts[8],
                CHEQUENO = (parts[37] != "") ? Common.ConvertToDouble(parts[37]) : 0,
                FEE = _newFVU ? Common.ConvertToDouble(parts[39]) : 0,
                MINORHEAD = minorHead,
                TVRECEIPTNUMBER = (bookEntry == "Y") ? Common.ConvertToString(parts[15]) : ""
            };
        }

        /// <summary>
        /// Comparable challan from a parsed line: section zeroed under _newFVU, penalty 0.0, and a
        /// non-empty bank challan number left-padded with zeros to five characters, so "123"
        /// becomes "00123" while "1234567" is left as is.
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
                PENALTY = 0.0,
                OTHERS = lines.OTHERS,
                CHALLANTOTAL = lines.CHALLANTOTAL,
                CHALLANPAIDDATE = lines.CHALLANPAIDDATE,
                TRNVOUCHERNO = lines.TRNVOUCHERNO,
                BANKCHALLANNO = lines.BANKCHALLANO.Length > 0 ? lines.BANKCHALLANO.PadLeft(5, '0') : string.Empty,
                TVReceiptNo = lines.TVRECEIPTNUMBER
            };
        }

        /// <summary>
        /// Same shape from a stored Challan. Voucher and TV receipt values of "0" become "" to
        /// match blank file fields, and the paid date goes through a dd/MM/yyyy string, which drops
        /// any time of day when the current culture reads that text as day/month.
        /// </summary>
        public challan FromStoredChallan(Challan chall)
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
        /// Maps a Challan exactly as FromStoredChallan does, so the two give equal results for the
        /// same input only while their bodies stay in step.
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
        /// This builds a summary key from a file line. The bank challan number is padded to five
        /// digits, as in the stored-side summaries.
        /// </summary>
        public ChallanSummary SummaryFromLine(ChallanLine lines)
        {
            // Penalty is fixed at 0.0, and unlike AmountsFromLine the number is not trimmed before
            // padding, so " 123" pads to "0 123" rather than "00123".
            return new ChallanSummary
            {
                EReturnID = lines.CHALLANERETURNID,
                SectionID = _newFVU ? 0 : lines.SECTIONID,
                IncomeTax = lines.INCOMETAX,
                Surcharge = lines.SURCHARGE,
                EducationCess = lines.EDUCATIONCESS,
                Interest = lines.INTEREST,
                Penalty = 0.0,
                Others = lines.OTHERS,
                TotalChallanAmount = lines.CHALLANTOTAL,
                ChallanPaidDate = lines.CHALLANPAIDDATE,
                TransferVoucherNumber = lines.TRNVOUCHERNO,
                BankChallanNumber = lines.BANKCHALLANO != "" ? lines.BANKCHALLANO.PadLeft(5, '0') : string.Empty,
                TVReceiptNo = lines.TVRECEIPTNUMBER
            };
        }

        /// <summary>
        /// Summary from a comparable challan; padding again changes nothing for a five-character
        /// number like "00123". Other values are copied as they are, so any blanking of "0" numbers
        /// must have happened already.
        /// </summary>
        public ChallanSummary SummaryFromExisting(challan exist)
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
        /// Same mapping as SummaryFromExisting applied to the challan half of the match; the parsed
        /// line is ignored.
        /// </summary>
        public ChallanSummary SummaryFromMatch(LineMatch c)
        {
            return new ChallanSummary
            {
                EReturnID = c.exist.eReturnID,
                SectionID = _newFVU ? 0 : c.exist.SECTIONID,
                IncomeTax = c.exist.INCOMETAX,
                Surcharge = c.exist.SURCHARGE,
                EducationCess = c.exist.EDUCATIONCESS,
                Interest = c.exist.INTEREST,
                Penalty = c.exist.PENALTY,
                Others = c.exist.OTHERS,
                TotalChallanAmount = c.exist.CHALLANTOTAL,
                ChallanPaidDate = c.exist.CHALLANPAIDDATE,
                TransferVoucherNumber = c.exist.TRNVOUCHERNO,
                BankChallanNumber = c.exist.BANKCHALLANNO != "" ? c.exist.BANKCHALLANNO.PadLeft(5, '0') : string.Empty,
                TVReceiptNo = c.exist.TVReceiptNo
            };
        }

        /// <summary>
        /// Summary straight from a stored Challan with "0" voucher and receipt numbers blanked; the
        /// paid date skips the dd/MM/yyyy round trip, so a stored time of day stays and makes it
        /// unequal to a midnight line date.
        /// </summary>
        public ChallanSummary SummaryFromStored(Challan chall)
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
        /// Record to save for a matched challan: serial number, challan ID and section come from
        /// the stored Challan, while amounts, flags, numbers and the paid date come from the parsed
        /// line.
        /// </summary>
        public ChallanEntry CreateChallanEntry(BankMatch c, Bank subbank)
        {
            Challan chall = c.challanMatch.chall;
            ChallanLine lines = c.challanMatch.lineMatch.lines;
            // A null bank gives ID 0.
            int bankID = subbank != null ? subbank.BankId : 0;

            // TotalDeposited repeats the line's challan total and AdmissionAdviceDate repeats its
            // paid date; fee and minor head are set to 0 outside the new layout.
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
                Penalty = 0.0,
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
                BankCode = bankID,
                BankBranch = bankID,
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
                Fee = _newFVU ? lines.FEE : 0,
                MinorHead = _newFVU ? lines.MINORHEAD : 0
            };
        }

        /// <summary>
        /// Amounts from a parsed line; the voucher is always "", so it equals an
        /// AmountsFromRemaining key only when that challan's voucher is blank. The bank challan
        /// number is trimmed before padding, so " 123 " becomes "00123".
        /// </summary>
        public ChallanAmounts AmountsFromLine(ChallanLine lines)
        {
            return new ChallanAmounts
            {
                SectionID = _newFVU ? 0 : lines.SECTIONID,
                IncomeTax = lines.INCOMETAX,
                Surcharge = lines.SURCHARGE,
                EducationCess = lines.EDUCATIONCESS,
                Interest = lines.INTEREST,
                Penalty = 0.0,
                Others = lines.OTHERS,
                TotalChallanAmount = lines.CHALLANTOTAL,
                ChallanPaidDate = lines.CHALLANPAIDDATE,
                TransferVoucherNumber = "",
                BankChallanNumber = lines.BANKCHALLANO.Trim().Length > 0 ? lines.BANKCHALLANO.Trim().PadLeft(5, '0') : string.Empty,
                TVReceiptNo = lines.TVRECEIPTNUMBER
            };
        }

        /// <summary>
        /// Amounts from a challan, carrying its own penalty, voucher and receipt; with trim and
        /// pad, "123" and "00123" give the same bank challan number.
        /// </summary>
        public ChallanAmounts AmountsFromRemaining(challan remain)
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
        /// Mixes both sides: section, amounts and TV receipt from the line; paid date, voucher and
        /// bank challan number from the challan; penalty fixed at 0.0. It differs from
        /// AmountsFromLine for the same line whenever the challan's date, voucher or number
        /// differs.
        /// </summary>
        public ChallanAmounts AmountsFromPair(ChallanLine lines, challan remain)
        {
            return new ChallanAmounts
            {
                SectionID = _newFVU ? 0 : lines.SECTIONID,
                IncomeTax = lines.INCOMETAX,
                Surcharge = lines.SURCHARGE,
                EducationCess = lines.EDUCATIONCESS,
                Interest = lines.INTEREST,
                Penalty = 0.0,
                Others = lines.OTHERS,
                TotalChallanAmount = lines.CHALLANTOTAL,
                ChallanPaidDate = remain.CHALLANPAIDDATE,
                TransferVoucherNumber = remain.TRNVOUCHERNO,
                BankChallanNumber = remain.BANKCHALLANNO.Trim().Length > 0 ? remain.BANKCHALLANNO.Trim().PadLeft(5, '0') : string.Empty,
                TVReceiptNo = lines.TVRECEIPTNUMBER
            };
        }

        /// <summary>
        /// Return-ID key from a parsed line, keeping the line's voucher as is and a trimmed, padded
        /// bank challan number.
        /// </summary>
        public ChallanReturnKey ReturnKeyFromLine(ChallanLine lines)
        {
            return new ChallanReturnKey
            {
                EReturnID = lines.CHALLANERETURNID,
                SectionID = _newFVU ? 0 : lines.SECTIONID,
                IncomeTax = lines.INCOMETAX,
                Surcharge = lines.SURCHARGE,
                EducationCess = lines.EDUCATIONCESS,
                Interest = lines.INTEREST,
                Penalty = 0.0,
                Others = lines.OTHERS,
                TotalChallanAmount = lines.CHALLANTOTAL,
                ChallanPaidDate = lines.CHALLANPAIDDATE,
                TransferVoucherNumber = lines.TRNVOUCHERNO,
                BankChallanNumber = lines.BANKCHALLANO.Trim().Length > 0 ? lines.BANKCHALLANO.Trim().PadLeft(5, '0') : string.Empty
            };
        }

        /// <summary>
        /// Return-ID key from a challan; its penalty is copied while the line-side key holds 0.0,
        /// so the two are equal only when that penalty is zero.
        /// </summary>
        public ChallanReturnKey ReturnKeyFromRemaining(challan remain)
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
        /// Parses one deductee line, using the challan line only for its section in the old layout.
        /// NAME is trimmed, PAN and PAN reference are trimmed and upper-cased, and the deductee
        /// code is 0 for Form24.
        /// </summary>
        public deduction ParseDeduction(string rows, string challans)
        {
            string[] parts = rows.Split('^');
            deduction result = new deduction();

            result.NAME = parts[12].Trim();
            result.PAN = parts[9].Trim().ToUpper();
            result.DEDUCTEECODE = page._formType != Jalsano.Framework.FormType.Form24 ? Common.ConvertToInt(parts[7]) : 0;
            result.PANREFERENCE = parts[11].Trim().ToUpper();
            // Lines whose raw field 3 appears in NilChallanNos get challan return ID 0.
            result.CHALLANERETURNID = !NilChallanNos.Contains(parts[3]) ? Common.ConvertToInt(parts[3]) : 0;
            result.ERETURNID = Common.ConvertToInt(parts[4]);
            // Under _newFVU the section comes from field 33 of the deductee line; otherwise from
            // field 20 of the challan line, which must then have at least 21 fields.
            result.SECTIONID = page.GetSectionID(_newFVU ? parts[33] : challans.Split('^')[20], (int)page._formType, false, sections);
            result.INCOMETAX = Common.ConvertToDouble(parts[13]);
            result.SURCHARGE = Common.ConvertToDouble(parts[14]);
            result.EDUCATIONCESS = Common.ConvertToDouble(parts[15]);
            result.TOTALDEDUCTED = Common.ConvertToDouble(parts[16]);
            result.PAYMENTMADE = Common.ConvertToDouble(parts[21]);

            string paymentDate = parts[22];
            // Field 22 is ddMMyyyy like the challan date; blank falls back to currentDate, and no
            // string round trip is applied here.
            result.PAYMENTDATE = paymentDate != "" ? new DateTime(Convert.ToInt32(paymentDate.Substring(4)), Convert.ToInt32(paymentDate.Substring(2, 2)), Convert.ToInt32(paymentDate.Substring(0, 2))) : currentDate;

            return result;
        }

        /// <summary>
        /// Builds the same fields as ParseDeduction straight into a key; a blank payment date goes
        /// through page.GetNullableDate with currentDate instead of taking currentDate directly.
        /// </summary>
        public DeducteeKey DeducteeKeyFromPair(DeducteePair c)
        {
            string[] parts = c.ded.Split('^');
            string paymentDate = parts[22];

            return new DeducteeKey
            {
                NAME = parts[12].Trim(),
                PAN = parts[9].Trim().ToUpper(),
                DEDUCTEECODE = page._formType == Jalsano.Framework.FormType.Form24 ? 0 : Common.ConvertToInt(parts[7]),
                PANREFERENCE = parts[11].Trim().ToUpper(),
                SECTIONID = page.GetSectionID(_newFVU ? parts[33] : c.challans.Split('^')[20], (int)page._formType, false, sections),
                CHALLANERETURNID = !NilChallanNos.Contains(parts[3]) ? Common.ConvertToInt(parts[3]) : 0,
                ERETURNID = Common.ConvertToInt(parts[4]),
                INCOMETAX = Common.ConvertToDouble(parts[13]),
                SURCHARGE = Common.ConvertToDouble(parts[14]),
                EDUCATIONCESS = Common.ConvertToDouble(parts[15]),
                TOTALDEDUCTED = Common.ConvertToDouble(parts[16]),
                PAYMENTMADE = Common.ConvertToDouble(parts[21]),
                PAYMENTDATE = paymentDate != ""
                    ? new DateTime(Convert.ToInt32(paymentDate.Substring(4)), Convert.ToInt32(paymentDate.Substring(2, 2)), Convert.ToInt32(paymentDate.Substring(0, 2)))
                    : page.GetNullableDate(currentDate, currentDate)
            };
        }

        /// <summary>
        /// Key from a stored deduction. Values are copied without trimming or upper-casing, so they
        /// equal a pair-built key only when stored in that form; the deductee code is still zeroed
        /// for Form24, and the payment date passes through page.GetNullableDate with currentDate as
        /// second argument.
        /// </summary>
        public DeducteeKey DeducteeKeyFromExisting(deduction exist)
        {
            return new DeducteeKey
            {
                NAME = exist.NAME,
                PAN = exist.PAN,
                DEDUCTEECODE = page._formType != Jalsano.Framework.FormType.Form24 ? exist.DEDUCTEECODE : 0,
                PANREFERENCE = exist.PANREFERENCE,
                SECTIONID = exist.SECTIONID,
                CHALLANERETURNID = exist.CHALLANERETURNID,
                ERETURNID = exist.ERETURNID,
                INCOMETAX = exist.INCOMETAX,
                SURCHARGE = exist.SURCHARGE,
                EDUCATIONCESS = exist.EDUCATIONCESS,
                TOTALDEDUCTED = exist.TOTALDEDUCTED,
                PAYMENTMADE = exist.PAYMENTMADE,
                PAYMENTDATE = page.GetNullableDate(exist.PAYMENTDATE, currentDate)
            };
        }
    }
}
