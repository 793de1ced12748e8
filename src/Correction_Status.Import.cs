/*
 * Imports a consolidated correction file for the page's branch, form and quarter. Both entry
 * points reach ImportCorrectionFile, which cleans the rows and switches the thread culture to
 * en-GB for the run. ImportRows then works in a fixed order: it reads the stored serial numbers,
 * saves the header, acknowledgement and correction record, then stores deductees, challans and
 * deductions (and salary details for Form 24Q in the fourth quarter), and finally sets correction
 * statuses on a re-import. It fills page fields (currentDate, _newFVU, NilChallanNos, sections,
 * stateID, deducteeSNo, serialNo) that the parsing scopes and row builders receive. Any failing
 * step returns false at once and skips the later steps.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading;
using Jalsano.Framework;
using Jalsano.TDS.BusinessLayer.Facade;
using Jalsano.TDS.BusinessObjects;
using Jalsano.TDS.BusinessObjects.EReturn;
using Jalsano.TDS.DataLayer.DataObjects;
using TIN.TDS;

public partial class Correction_Status : BasePage, System.Web.SessionState.IRequiresSessionState, System.Web.UI.ICallbackEventHandler
{
    /// <summary>
    /// Imports the consolidated file: the deductor header and the correction record, then the
    /// deductees, the challans and the deductions (and for Form 24Q in the fourth quarter the
    /// salary details). Records already stored for the statement are matched and kept; records
    /// of the file that changed are written again under their stored serial number; new ones are
    /// added. The blank lines are dropped from rows.
    /// </summary>
    private bool ImportFileForOthers(ref string[] rows)
    {
        // Passing false sends the changed deductions to CreateDeductionListForOthers at the
        // deductions step.
        return ImportCorrectionFile(ref rows, false);
    }

    /// <summary>
    /// The same import, with the deductions matched to stored ones written by CreateDeductionList.
    /// </summary>
    private bool ImportFileForObc(ref string[] rows)
    {
        // Passing true sends the changed deductions to CreateDeductionList instead.
        return ImportCorrectionFile(ref rows, true);
    }

    private bool ImportCorrectionFile(ref string[] rows, bool isObc)
    {
        string logPath = Server.MapPath("~") + "\\LogCorrUpload.txt";
        // Every step writes a marker line to this log, so the last marker shows where an import
        // stopped.
        WriteLogFile("*******Inside ImportCorrectionFile function********", logPath);

        // The file writes its dates as day, month, year; the helpers round-trip them through
        // "dd/MM/yyyy" text, so the import reads them in a culture of that order.
        CultureInfo culture = Thread.CurrentThread.CurrentCulture;
        // The finally block puts back the caller's culture, even when ImportRows throws.
        Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
        try
        {
            // This strips a trailing carriage return left by files with CRLF line ends and drops
            // lines that are empty or only spaces; "CD^..\r" becomes "CD^..". Because rows is
            // passed by ref, the caller also sees the cleaned array.
            rows = rows.Select(item => item.TrimEnd('\r')).Where(item => item.Trim().Length > 0).ToArray();
            return ImportRows(rows, isObc, logPath);
        }
        finally
        {
            Thread.CurrentThread.CurrentCulture = culture;
        }
    }

    private bool ImportRows(string[] rows, bool isObc, string logPath)
    {
        int branchID = SessionHelper.Current.SelectedBranchID;
        int formID = (int)_formType;
        int quarterID = (int)_quarter;
        CorrectionFacade facade = new CorrectionFacade();

        // These page fields are copied into the scopes below, so they must be set before those
        // scopes are built.
        currentDate = DateTime.Today;
        // This is true when the session's financial year, read as a number, is above 2012; "2013"
        // gives true and "2012" gives false.
        _newFVU = Common.ConvertToInt(SessionHelper.Current.FinYear) > 2012;
        // Every form other than Form24 counts as non-employee.
        bool IsNonemployee = _formType != FormType.Form24;

        List<string> cdLines = rows.Where(IsChallanRecord).ToList();
        List<string> ddLines = rows.Where(IsDeduction).ToList();
        // A nil challan is kept by its fourth '^' field (index 3), the same field that pairs
        // deductions with their challans further down.
        NilChallanNos = cdLines.Where(IsNilChallanLine).Select(item => item.Split('^')[3]).ToList();

        // What the statement held before this import: a first import adds the statement as
        // filed, a later one adds corrections.
        int lastDeducteeSNo = facade.GetCorrDeducteeSNo(branchID, formID, quarterID);
        int lastChallanSNo = facade.GetCorrChallanSNo(branchID, formID, quarterID);
        int lastDeductionSNo = facade.GetCorrDeductionSNo(branchID, formID, quarterID);
        // If the statement has no stored deductee, challan or deduction serial (0, 0, 0), this is
        // a first import, and the status step at the end is skipped.
        bool isReimport = lastDeducteeSNo > 0 || lastChallanSNo > 0 || lastDeductionSNo > 0;

        #region Header and correction record
        WriteLogFile("*******Header********", logPath);
        ReadTDSFile(rows);
        // Only the FH and BH records go to ReadFVUFile; the record type is the second '^' field.
        eReturnBatchHeader fvu = ReadFVUFile(rows.Where(item => item.Split('^')[1] == "FH" || item.Split('^')[1] == "BH").ToArray());
        if (fvu == null)
        {
            return false;
        }
        if (Common.ConvertToInt(hdnReviseNumber.Value) <= 0)
        {
            // An empty, unreadable or non-positive revise number becomes 1.
            hdnReviseNumber.Value = "1";
        }
        Acknowledgement acknowledgeObject = new Acknowledgement();
        acknowledgeObject.BranchID = branchID;
        acknowledgeObject.FormID = formID;
        acknowledgeObject.QuarterID = quarterID;
        acknowledgeObject.FinYear = Common.ConvertToInt(SessionHelper.Current.FinYear);
        acknowledgeObject.RRNO = ((Deductor)fvu).OriginalRRRNo;
        acknowledgeObject.RRDate = DateTime.Now;
        acknowledgeObject.IsUploaded = true;

        CorrectionDetails correctionDetail = new CorrectionDetails();
        correctionDetail.BranchID = branchID;
        correctionDetail.FormID = formID;
        correctionDetail.Quarter = quarterID;
        correctionDetail.ReviseNumber = Common.ConvertToInt(hdnReviseNumber.Value);
        correctionDetail.IsValidCorrEReturn = false;
        correctionDetail.ReviseRRNo = ((Deductor)fvu).PreviousRRRNo;
        correctionDetail.AcknowledgementNo = ((Deductor)fvu).OriginalRRRNo;
        correctionDetail.AcknowledgeFiledDate = DateTime.Now;
        correctionDetail.IsFinalUpdate = false;
        // If the hidden filed date does not parse, it comes back as Common.DefaultDate, and the
        // file's creation date is used instead.
        correctionDetail.FiledDate = Common.ConvertToDateTime(hdnFiledDate.Value);
        if (correctionDetail.FiledDate == Common.DefaultDate)
        {
            correctionDetail.FiledDate = fileCreationDate;
        }
        // If the header cannot be saved, nothing else is imported.
        if (!facade.SaveFVUFile(fvu, acknowledgeObject, correctionDetail, true))
        {
            return false;
        }
        // The stored deduction count is the number of deduction lines in the file, before any of
        // them is matched.
        facade.SetCorrDeductionCount(branchID, formID, quarterID, ddLines.Count);
        #endregion

        #region Lookups
        sections = new DeductionFacade().GetTaxSections(branchID, formID, quarterID);
        List<Bank> banks = new BankFacade().GetBanksDetail();
        stateID = fvu.StateID;
        #endregion

        #region Deductees
        WriteLogFile("*******Deductees********", logPath);
        // Each deductee of the file once (its last line decides its PAN flag and counter).
        List<TradDeducteeNorms> norms = _formType == FormType.Form24 && _quarter == Quarter.Quarter4
            ? ddLines.Select(Get_DeducteeFileNorms_26q_27q).Concat(rows.Where(IsDeductee_NonTraditional).Select(Get_DeducteeFileNorms_24q)).ToList()
            : ddLines.Select(Get_DeducteeFileNorms_26q_27q).ToList();
        // Deductees are grouped by key and one is taken from each group, so a deductee repeated
        // over several lines yields one entry.
        List<TradDeducteeNorms> distinct = norms.GroupBy<TradDeducteeNorms, dynamic>(Get_DeducteeGroupKey)
            .Select<IGrouping<dynamic, TradDeducteeNorms>, dynamic>(Get_DeducteeGroupBySelector)
            .Select<dynamic, TradDeducteeNorms>(Get_ExtractedDeducteeSelector).ToList();
        // The selected entries are joined back to all parsed lines by row number and serial.
        List<TradDeducteeNorms> fileDeductees = norms.Join<TradDeducteeNorms, TradDeducteeNorms, dynamic, TradDeducteeNorms>(distinct,
            Get_DeducteeGrp_Select_RowNo, Get_DeducteeGrp_Select_Sno, Get_ExtractedDeducteeSelector).ToList();
        // This comma-separated list of the file's distinct PANs goes to every deduction writer
        // below.
        string allPan = string.Join(",", fileDeductees.Select(d => d.PAN).Distinct());

        List<eReturnDeductees> storedDeductees = new CorrectionFacade().GetCorrDeducteeDetail(branchID, formID, quarterID, IsNonemployee, false, string.Empty)
            .AsEnumerable().Select(Traditional_eReturnDeducteeSelector).ToList();
        // Known deductees are the file deductees whose key equals a stored deductee's key. Only
        // file deductees left out of this list become new rows.
        List<TradDeducteeNorms> known = fileDeductees.Join<TradDeducteeNorms, eReturnDeductees, dynamic, TradDeducteeNorms>(storedDeductees,
            Get_TemporaryDeducteeSelector_1, Get_EReturnDeducteeSelector_2, (deductee, remaining) => Get_MatchedFileDeductee(deductee, remaining)).ToList();

        // The scope's serial starts one past the last stored deductee, so 40 stored gives 41.
        ChallanImportScope scope = new ChallanImportScope
        {
            page = this,
            stateID = stateID,
            deducteeSNo = lastDeducteeSNo + 1,
            NilChallanNos = NilChallanNos,
            currentDate = currentDate,
            sections = sections,
            _newFVU = _newFVU
        };
        List<NewDeducteeEntry> newDeductees = fileDeductees.Except(known)
            .Select(deductee => (NewDeducteeEntry)scope.CreateNewDeductee(Get_DeducteeWithRemaining(deductee, null), null)).ToList();
        // The serial the scope reached is copied back so the challan state starts from it.
        deducteeSNo = scope.deducteeSNo;
        // The bulk insert runs only if there are new deductees, and a failed insert stops the
        // import.
        if (newDeductees.Count > 0 && !DB.BulkInsert(ToNullDataTable(newDeductees), "CORRDEDUCTEEDETAIL"))
        {
            return false;
        }
        #endregion

        #region Challans
        WriteLogFile("*******Challans********", logPath);
        ImportState state = new ImportState
        {
            page = this,
            stateID = stateID,
            deducteeSNo = deducteeSNo,
            NilChallanNos = NilChallanNos,
            currentDate = currentDate,
            sections = sections,
            _newFVU = _newFVU
        };
        // The section of a challan is the lowest section of its deductions (new layout).
        List<SectionEntry> sectionEntries = ddLines.Select(state.CreateSectionEntry).GroupBy(entry => entry.ChallanReturnID)
            .Select(g => new SectionEntry { SectionID = g.Min(entry => entry.SectionID), ChallanReturnID = g.Key }).ToList();
        var challanLines = cdLines.Select(line =>
        {
            ChallanGroup group = new ChallanGroup
            {
                lines = line,
                sectionEntries = sectionEntries.Where(entry => entry.ChallanReturnID == line.Split('^')[3]).ToList()
            };
            // After the grouping above, each challan number has at most one section entry; a
            // challan with no deductions gets null.
            return state.ParseChallanLine(group, group.sectionEntries.FirstOrDefault());
        }).ToList();

        List<Challan> storedChallans = facade.GetCorrChallans(branchID, formID, quarterID);
        var changedChallans = new List<object>();
        var changedChallanSerials = new List<int>();
        var addedLines = new List<ChallanLine>();
        foreach (ChallanLine line in challanLines)
        {
            // Stored and file challans are matched on their e-return challan number, not on
            // serial.
            Challan stored = storedChallans.FirstOrDefault(chall => chall.EReturnID == line.CHALLANERETURNID);
            if (stored == null)
            {
                addedLines.Add(line);
            }
            else if (!state.ReturnKeyFromLine(line).Equals(state.ReturnKeyFromRemaining(state.FromStoredChallan(stored))))
            {
                // A challan of the file that differs from the stored one of its number is written
                // again under the stored serial number.
                facade.DeleteCorrChallan(branchID, formID, quarterID, stored.ChallanSerialNo);
                // serialNo is set just before the row for this changed challan is built, and is
                // set again at the next step before the new rows are built.
                serialNo = stored.ChallanSerialNo;
                // The bank is the one whose BankCode equals the line's LINKEDCOUNT, or null if
                // none matches.
                changedChallans.Add(GetBankChallanDetails(line, banks.FirstOrDefault(bank => bank.BankCode == line.LINKEDCOUNT)));
                changedChallanSerials.Add(stored.ChallanSerialNo);
            }
        }
        // New challans are numbered after the last stored one, so 12 stored gives 13.
        serialNo = lastChallanSNo + 1;
        // Changed rows come first, then new ones, and all go into a single bulk insert.
        List<object> challanRows = changedChallans
            .Concat(addedLines.Select(line => GetBankChallanDetails(line, banks.FirstOrDefault(bank => bank.BankCode == line.LINKEDCOUNT)))).ToList();
        if (challanRows.Count > 0 && !DB.BulkInsert(ToNullDataTable(challanRows), "CORRCHALLANDETAIL"))
        {
            return false;
        }
        #endregion

        #region Deductions
        WriteLogFile("*******Deductions********", logPath);
        List<Deduction> storedDeductions = facade.GetCorrDeductions(branchID, formID, quarterID);
        // Each deduction is paired with the challan line of the same index-3 number. A deduction
        // with no such challan line gets no pair, and one whose number matches two challan lines
        // gets two pairs.
        var pairs = ddLines.Join(cdLines, ded => ded.Split('^')[3], challans => challans.Split('^')[3],
            (ded, challans) => new DeducteePair { ded = ded, challans = challans }).ToList();

        // Lines equal to a stored deduction stay as they are.
        HashSet<deduction> unchanged = new HashSet<deduction>(storedDeductions.Select(Deductee_Select));
        // A line is unchanged when its parsed deduction equals a stored one in the set; such lines
        // are not written at all.
        var otherPairs = pairs.Where(pair => !unchanged.Contains(scope.ParseDeductee(pair.ded, pair.challans))).ToList();

        // Lines with the amounts, challan and number of a stored deduction but another deductee
        // are written again under the stored serial number.
        var changedPairs = otherPairs.Join(storedDeductions, pair => ReturnDedAmountData(new { rows = pair.ded, challans = pair.challans }),
            stored => ReturnDedExistingData(ToDeduction(stored)), (pair, stored) => new { pair, stored }).ToList();
        // A stored deduction can match several lines, so Distinct makes sure each one is deleted
        // only once before the rewrite.
        List<Deduction> changedDeductions = changedPairs.Select(c => c.stored).Distinct().ToList();
        foreach (Deduction stored in changedDeductions)
        {
            facade.DeleteCorrDeduction(branchID, formID, quarterID, stored.DeductionSerialNo);
        }
        // These lines are rewritten alongside the stored deductions they replace; Distinct stops a
        // line from being written twice.
        List<string> changedLines = changedPairs.Select(c => c.pair.ded).Distinct().ToList();
        if (changedLines.Count > 0)
        {
            bool written = isObc
                ? CreateDeductionList(changedLines, changedDeductions, currentDate, IsNonemployee, cdLines, true, true, allPan, sections)
                : CreateDeductionListForOthers(changedLines, changedDeductions, currentDate, IsNonemployee, cdLines, true, true, allPan, sections);
            if (!written)
            {
                return false;
            }
        }

        // The other lines are new deductions.
        List<string> remainingLines = otherPairs.Select(pair => pair.ded).Distinct().Except(changedLines).ToList();
        if (remainingLines.Count > 0
            && !GetDeductionListForRemainingDeduction(remainingLines, currentDate, IsNonemployee, cdLines, allPan, sections))
        {
            return false;
        }
        #endregion

        #region Salary
        // Salary details are imported only for this form and quarter, the same case in which the
        // non-traditional deductee lines were read.
        if (_formType == FormType.Form24 && _quarter == Quarter.Quarter4)
        {
            WriteLogFile("*******Salary********", logPath);
            if (!ImportSalaryDetails(rows, branchID, formID, quarterID))
            {
                return false;
            }
        }
        #endregion

        #region Correction status
        if (isReimport)
        {
            // Only a re-import sets statuses: rewritten challans and deductions are marked
            // Complete, and MarkAddedRecords is given the serials held before this import.
            facade.SetCorrChallanStatus(branchID, formID, quarterID, changedChallanSerials, CorrectionStatus.Complete);
            facade.SetCorrDeductionStatus(branchID, formID, quarterID, changedDeductions.Select(d => d.DeductionSerialNo), CorrectionStatus.Complete);
            facade.MarkAddedRecords(branchID, formID, quarterID, lastDeducteeSNo, lastChallanSNo, lastDeductionSNo);
        }
        #endregion

        WriteLogFile("*******ImportCorrectionFile done********", logPath);
        return true;
    }
}
