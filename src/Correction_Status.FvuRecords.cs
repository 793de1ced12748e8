/*
 * Parses caret-delimited validation-file records into eReturn objects for the correction-status
 * page. ReadFVUDeductor turns one "BH" line into a batch header, looking up deductor types and a
 * category code, and copies a few values into the page's hidden fields. GetDeductees and
 * GetSection16SectionVIA walk an array of lines from a row index shared by ref, consuming
 * consecutive "DD" rows, or "S16"/"C6A" rows, and skipping blank lines. On the first other record
 * type each stops with the index one row before it. Both stamp or look up data using the page's
 * _formType and _quarter and the session's selected branch.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Jalsano.Framework;
using System.IO;
using System.Collections.Generic;
using System.Transactions;
using Jalsano.TDS.BusinessLayer.Facade;
using Jalsano.TDS.BusinessObjects;
using Jalsano.TDS.BusinessObjects.EReturn;

public partial class Correction_Status : BasePage
{
    /// <summary>
    /// Read the File Vaidation DLL - BH - Batch header
    /// </summary>
    /// <param name="objectList"></param>
    /// <returns></returns>
    private eReturnBatchHeader ReadFVUDeductor(string objectList)
    {
        // Set when the row has at least 69 fields, and gates reading of the seven alternate
        // contact and AIN fields near the end.
        bool LinkChallan;
        String[] objectListRow;
        int i;
        eReturnBatchHeader batchHeader = null;
        //Corrections for correction statement in RVCR. start
        List<DeductorType> allDeductorTypes;
        //Corrections for correction statement in RVCR. End

        LinkChallan = false;
        // Fields are positional after the split on '^', and index 1 holds the record type tested
        // by the switch.
        objectListRow = objectList.Split('^');
        // i is a cursor over the fields: each assignment reads objectListRow[i] and then advances
        // it, so statement order must match field order, and adding or dropping one i++ shifts
        // every later field.
        i = 0;
        //Corrections for correction statement in RVCR. start
        allDeductorTypes = new DeductorFacade().GetDeductorType();
        //Corrections for correction statement in RVCR. End
        switch (objectListRow[1])
        {
            // Only "BH" is handled; any other record type leaves batchHeader null, though the
            // deductor types are still fetched above.
            case "BH":
                // Double quotes become spaces and are trimmed away, so a first field of "\"1\""
                // becomes "1" and parses as an integer below.
                objectListRow[0] = objectListRow[0].Replace('"', ' ').Trim();
                // A 68-field row leaves LinkChallan false and the alternate block unread; 69 or
                // more turns it on.
                if (objectListRow.Length >= 69) LinkChallan = true;


                batchHeader = new eReturnBatchHeader();
                batchHeader.LinkedChallans = new List<eReturnChallan>();
                // Only Form 24 in quarter 4 gets a SalaryDetails list created here.
                if (this._formType == Jalsano.Framework.FormType.Form24 && this._quarter == Jalsano.Framework.Quarter.Quarter4)
                    batchHeader.SalaryDetails = new List<eReturnSalaryDetail>();

                // Field 0 must be numeric after the quote stripping or Convert.ToInt32 throws; the
                // BatchNumber that remains is field 2, assigned two lines below.
                batchHeader.BatchNumber = Convert.ToInt32(objectListRow[i]); i++;
                // Field 1 is the record type already matched by the switch, so the cursor passes
                // over it.
                i++; // Empty string
                batchHeader.BatchNumber = Convert.ToInt32(objectListRow[i]); i++;
                batchHeader.ChallanCount = Convert.ToInt32(objectListRow[i]); i++;
                // "24Q" maps to Form24 and "26Q" to Form26; any other value, including empty,
                // becomes Form27.
                batchHeader.FormNumber = objectListRow[i] == "24Q" ? FormType.Form24 : (objectListRow[i] == "26Q" ? FormType.Form26 : FormType.Form27);
                i++;
                batchHeader.TransactionType = objectListRow[i]; i++;
                batchHeader.BatchUpdationIndicator = objectListRow[i]; i++;
                batchHeader.OriginalRRRNo = objectListRow[i];
                // The original, previous and current TAN values are also pushed into hidden page
                // fields, so this method changes page state as well as building the object.
                this.hdnOrgPRN.Value = batchHeader.OriginalRRRNo;
                i++;
                batchHeader.PreviousRRRNo = objectListRow[i];
                this.hdnPrePRN.Value = batchHeader.PreviousRRRNo;
                i++;
                batchHeader.RRRNo = objectListRow[i]; i++;
                batchHeader.RRRDate = objectListRow[i]; i++;
                batchHeader.LastTAN = objectListRow[i]; i++;
                batchHeader.TAN = objectListRow[i];
                this.hdntdsTAN.Value = batchHeader.TAN;
                i++;
                batchHeader.Filler1 = objectListRow[i]; i++;
                batchHeader.PAN = objectListRow[i]; i++;
                // Only the first four characters are parsed, so "201920" gives 2019; a field
                // shorter than four characters throws.
                batchHeader.AssesmentYear = Convert.ToInt32(objectListRow[i].Substring(0, 4));
                i++;
                batchHeader.FinancialYear = Convert.ToInt32(objectListRow[i].Substring(0, 4));
                i++;
                // Q1 to Q3 map directly; any other text, including empty, falls through to
                // Quarter4.
                batchHeader.Period = objectListRow[i] == "Q1" ? Quarter.Quarter1 : (objectListRow[i] == "Q2" ? Quarter.Quarter2 : (objectListRow[i] == "Q3" ? Quarter.Quarter3 : Quarter.Quarter4));
                i++;
                batchHeader.DeductorName = objectListRow[i]; i++;
                batchHeader.DeductorBranch = objectListRow[i];
                // The branch comes from the session, not from the record.
                batchHeader.BranchID = SessionHelper.Current.SelectedBranchID;
                i++;
                batchHeader.Address1 = objectListRow[i]; i++;
                batchHeader.Address2 = objectListRow[i]; i++;
                batchHeader.Address3 = objectListRow[i]; i++;
                batchHeader.Address4 = objectListRow[i]; i++;
                batchHeader.Address5 = objectListRow[i]; i++;
                batchHeader.StateID = Convert.ToInt32(objectListRow[i]); i++;
                batchHeader.PinCode = objectListRow[i]; i++;
                batchHeader.EmailAddress = objectListRow[i]; i++;
                batchHeader.STDCode = objectListRow[i]; i++;
                batchHeader.PhoneNumber = objectListRow[i]; i++;
                // "y" or "Y" counts as a change; anything else, including empty, is false.
                batchHeader.AddressChange = objectListRow[i].ToUpper() == "Y" ? true : false; i++;
                batchHeader.DeductorType = objectListRow[i];
                //Corrections for correction statement in RVCR. start
                if (Convert.ToInt32(SessionHelper.Current.FinYear) > 2009)
                {
                    // From financial year 2010 on, a "C" or "O" code is replaced by the category
                    // code stored for the selected branch and quarter, and that code drives the
                    // lookup below.
                    if (batchHeader.DeductorType == "C" || batchHeader.DeductorType == "O")
                    {
                        string DeductorTypeCategoryCode;

                        DeductorTypeCategoryCode = new CorrectionFacade().GetCategoryCode(SessionHelper.Current.SelectedBranchID, (int)_quarter);
                        batchHeader.DeductorType = DeductorTypeCategoryCode;
                    }
                }

                // The code must match a CategoryCode in the deductor-type list; otherwise
                // FindIndex returns -1 and the indexer on the next line throws.
                int deductorTypeIndex = allDeductorTypes.FindIndex(item => item.CategoryCode == batchHeader.DeductorType);
                batchHeader.DeductorTypeID = allDeductorTypes[deductorTypeIndex].DeductorTypeID;
                // StatusID is 1 for a government deductor type and 2 for any other.
                if (allDeductorTypes[deductorTypeIndex].IsGovernment)
                    batchHeader.StatusID = 1;
                else
                    batchHeader.StatusID = 2;
                //Corrections for correction statement in RVCR. End
                i++;
                batchHeader.ResponsiblePersons = new Jalsano.TDS.BusinessObjects.ResponsiblePerson();
                batchHeader.ResponsiblePersons.PersonName = objectListRow[i]; i++;
                batchHeader.ResponsiblePersons.Designation = objectListRow[i]; i++;
                batchHeader.ResponsiblePersons.Address1 = objectListRow[i]; i++;
                batchHeader.ResponsiblePersons.Address2 = objectListRow[i]; i++;
                batchHeader.ResponsiblePersons.Address3 = objectListRow[i]; i++;
                batchHeader.ResponsiblePersons.Address4 = objectListRow[i]; i++;
                batchHeader.ResponsiblePersons.Address5 = objectListRow[i]; i++;
                batchHeader.ResponsiblePersons.StateID = Convert.ToInt32(objectListRow[i]); i++;
                batchHeader.ResponsiblePersons.PinCode = objectListRow[i]; i++;
                batchHeader.ResponsiblePersons.EmailAddress = objectListRow[i]; i++;
                // With the page's hidden financial year at 2009, this field is read as remarks and
                // the mobile number is blanked; in other years the same field is taken as the
                // mobile number.
                if (Common.ConvertToInt(hdnFinYear.Value) == 2009)
                {
                    batchHeader.remarks = objectListRow[i];
                    batchHeader.ResponsiblePersons.MobileNumber = string.Empty;
                }
                else
                {
                    batchHeader.ResponsiblePersons.MobileNumber = objectListRow[i];
                }
                i++;
                batchHeader.ResponsiblePersons.STDCode = objectListRow[i]; i++;
                batchHeader.ResponsiblePersons.PhoneNumber = objectListRow[i]; i++;
                batchHeader.ResponsiblePersons.AddressChange = objectListRow[i].ToUpper() == "Y" ? true : false; i++;
                // The amount is parsed as a double, and Convert.ToInt64 rounds to the nearest
                // integer with ties to even: "1500.5" gives 1500, "1501.5" gives 1502, and empty
                // gives 0.
                batchHeader.TotalChallanAmount = Convert.ToInt64(objectListRow[i] != "" ? Convert.ToDouble(objectListRow[i]) : 0); i++;
                // The value read here replaces the mobile number set in the year branch above.
                batchHeader.ResponsiblePersons.MobileNumber = objectListRow[i]; i++;
                // An empty count or amount field is read as zero rather than throwing.
                batchHeader.SalaryCount = Convert.ToInt32(objectListRow[i] != "" ? objectListRow[i] : "0"); i++;
                batchHeader.TotalSalaryAmount = Convert.ToDouble(objectListRow[i] != "" ? objectListRow[i] : "0"); i++;
                batchHeader.IsAOApproved = objectListRow[i].ToUpper() == "Y" ? true : false; i++;
                batchHeader.AOApprovalNumber = objectListRow[i]; i++;
                batchHeader.LastDeductorType = objectListRow[i]; i++;
                batchHeader.GovtAddStateID = Convert.ToInt32(objectListRow[i] != "" ? objectListRow[i] : "0"); i++;
                batchHeader.GovtAddPAOCode = objectListRow[i]; i++;
                batchHeader.GovtAddDDOCode = objectListRow[i]; i++;
                batchHeader.GovtAddMinistry = Convert.ToInt32(objectListRow[i] != "" ? objectListRow[i] : "0"); i++;
                batchHeader.GovtAddOtherName = objectListRow[i]; i++;
                batchHeader.Filler2 = objectListRow[i]; i++;
                batchHeader.GovtAddPAORegnNo = objectListRow[i]; i++;
                batchHeader.GovtAddDDORegnNo = objectListRow[i]; i++;
                // The record hash is the last of the base fields; anything after it depends on the
                // row length.
                batchHeader.RecordHash = objectListRow[i]; i++;

                // Alternate contacts for the deductor, then for the responsible person, then the
                // AIN, are read in this order only for rows of 69 or more fields.
                if (LinkChallan)
                {
                    batchHeader.AlternateSTDCode = objectListRow[i]; i++;
                    batchHeader.AlternatePhoneNumber = objectListRow[i]; i++;
                    batchHeader.AlternateEmailAddress = objectListRow[i]; i++;

                    batchHeader.ResponsiblePersons.AlternateSTDCode = objectListRow[i]; i++;
                    batchHeader.ResponsiblePersons.AlternatePhoneNumber = objectListRow[i]; i++;
                    batchHeader.ResponsiblePersons.AlternateEmailAddress = objectListRow[i]; i++;
                    batchHeader.GovtAddAIN = objectListRow[i]; i++;
                }

                // A 70-field row also implies LinkChallan, so the cursor has passed the alternate
                // block and GSTIN is read from the field after the AIN.
                if (objectListRow.Length >= 70)
                {
                    batchHeader.GSTIN = objectListRow[i];
                    i++;
                }

                break;
        }

        // Null when the row's record type is not "BH".
        return batchHeader;
    }

    /// <summary>
    /// Description: Function to read all the deductees for a given challan
    /// </summary>
    /// <param name="currentRowIndex"></param>
    /// <param name="objectListRow"></param>
    /// <returns></returns>
    private List<eReturnDeductee> GetDeductees(ref int currentRowIndex, string[] objectListRow)
    {
        // Collects one run of consecutive "DD" rows beginning at currentRowIndex.
        List<eReturnDeductee> deducteeList = new List<eReturnDeductee>();
        eReturnDeductee deductee = null;
        int i = 0;
        string[] objectListDedRow = null;

        while (currentRowIndex < objectListRow.Length)
        {
            // Blank or whitespace-only lines are stepped over without ending the run.
            if (objectListRow[currentRowIndex].Trim().Length > 0)
            {
                objectListDedRow = objectListRow[currentRowIndex].Split('^');

                // A non-blank row without any '^' has only one element, so reading index 1 throws.
                if (objectListDedRow[1].ToString().Equals("DD"))
                {
                    deductee = new eReturnDeductee();
                    // Fields 0 and 1 are skipped, so parsing starts at field 2.
                    i = 0;
                    i++;
                    i++;

                    deductee.BatchNumber = Convert.ToInt32(objectListDedRow[i]); i++;
                    deductee.EreturnChallanNo = Convert.ToInt32(objectListDedRow[i]); i++;
                    // Field 4 feeds both the deduction serial number and the EReturnID.
                    deductee.DeductionSerialNo = deductee.EReturnID = Convert.ToInt32(objectListDedRow[i]); i++;
                    deductee.Mode = objectListDedRow[i]; i++;
                    // An empty serial number becomes 0.
                    deductee.DeducteeSerialNo = objectListDedRow[i] != "" ? Convert.ToInt32(objectListDedRow[i]) : 0; i++;
                    deductee.DeducteeCode = objectListDedRow[i] == "" ? "" : objectListDedRow[i]; i++;
                    deductee.LastDeducteePAN = objectListDedRow[i]; i++;
                    deductee.DeducteePAN = objectListDedRow[i]; i++;
                    deductee.LastDeducteePANReference = objectListDedRow[i]; i++;
                    deductee.DeducteePANReference = objectListDedRow[i]; i++;
                    deductee.DeducteeName = objectListDedRow[i]; i++;
                    deductee.IncomeTax = Convert.ToDouble(objectListDedRow[i] != "" ? objectListDedRow[i] : "0"); i++;
                    deductee.Surcharge = Convert.ToDouble(objectListDedRow[i] != "" ? objectListDedRow[i] : "0"); i++;
                    deductee.EducationCess = Convert.ToDouble(objectListDedRow[i] != "" ? objectListDedRow[i] : "0"); i++;
                    deductee.TaxDeducted = Convert.ToDouble(objectListDedRow[i] != "" ? objectListDedRow[i] : "0"); i++;
                    deductee.LastTaxDeducted = Convert.ToDouble(objectListDedRow[i] != "" ? objectListDedRow[i] : "0"); i++;
                    deductee.TotalTaxDeposited = Convert.ToDouble(objectListDedRow[i] != "" ? objectListDedRow[i] : "0"); i++;
                    deductee.LastTotalTaxDeposited = Convert.ToDouble(objectListDedRow[i] != "" ? objectListDedRow[i] : "0"); i++;
                    deductee.TotalValueofPurchase = Convert.ToDouble(objectListDedRow[i] != "" ? objectListDedRow[i] : "0"); i++;
                    deductee.PaymentMade = Convert.ToDouble(objectListDedRow[i] != "" ? objectListDedRow[i] : "0"); i++;
                    // Dates are DDMMYYYY: "15062019" gives year 2019 from characters 4 to 7, month
                    // 6 and day 15; empty gives Common.DefaultDate, and an impossible date throws.
                    deductee.PaymentDate = objectListDedRow[i] != "" ? new DateTime(Convert.ToInt32(objectListDedRow[i].ToString().Substring(4, 4)), Convert.ToInt32(objectListDedRow[i].ToString().Substring(2, 2)), Convert.ToInt32(objectListDedRow[i].ToString().Substring(0, 2))) : Common.DefaultDate; i++;
                    // This date is trimmed before the empty test, so a whitespace-only field also
                    // becomes Common.DefaultDate; the other two dates test the raw text.
                    deductee.TaxDeductedDate = objectListDedRow[i].Trim() != "" ? new DateTime(Convert.ToInt32(objectListDedRow[i].ToString().Substring(4, 4)), Convert.ToInt32(objectListDedRow[i].ToString().Substring(2, 2)), Convert.ToInt32(objectListDedRow[i].ToString().Substring(0, 2))) : Common.DefaultDate; i++;
                    deductee.DateOfDeposit = objectListDedRow[i] != "" ? new DateTime(Convert.ToInt32(objectListDedRow[i].ToString().Substring(4, 4)), Convert.ToInt32(objectListDedRow[i].ToString().Substring(2, 2)), Convert.ToInt32(objectListDedRow[i].ToString().Substring(0, 2))) : Common.DefaultDate; i++;
                    deductee.TaxDeductedRate = Convert.ToDouble(objectListDedRow[i] != "" ? objectListDedRow[i] : "0"); i++;
                    deductee.GrossingUpIndicator = objectListDedRow[i] == "" ? "" : objectListDedRow[i];
                    // Only an exact uppercase "Y" sets GrossingUp; case is not folded here as it
                    // is in the header.
                    deductee.GrossingUp = deductee.GrossingUpIndicator == "Y" ? true : false;
                    i++;
                    deductee.EntryMode = objectListDedRow[i];
                    // BookEntry follows the same exact "Y" rule on the entry-mode field.
                    deductee.BookEntry = deductee.EntryMode == "Y" ? true : false;
                    i++;
                    deductee.TaxDeductionCertificate = objectListDedRow[i]; i++;
                    deductee.Remarks1 = objectListDedRow[i];
                    // Remark letters map to NonDeductionReason codes 1 to 8 in the order listed,
                    // so "T" gives 4; any other value, including empty, gives 0.
                    switch (deductee.Remarks1)
                    {
                        case "A": deductee.NonDeductionReason = 1; break;
                        case "B": deductee.NonDeductionReason = 2; break;
                        case "C": deductee.NonDeductionReason = 3; break;
                        case "T": deductee.NonDeductionReason = 4; break;
                        case "Y": deductee.NonDeductionReason = 5; break;
                        case "S": deductee.NonDeductionReason = 6; break;
                        case "Z": deductee.NonDeductionReason = 7; break;
                        case "R": deductee.NonDeductionReason = 8; break;
                        default: deductee.NonDeductionReason = 0; break;
                    }
                    i++;
                    // An empty flag becomes a space; otherwise Convert.ToChar needs exactly one
                    // character and throws on longer text.
                    deductee.PanFlag = objectListDedRow[i] == "" ? ' ' : Convert.ToChar(objectListDedRow[i]); i++;
                    deductee.PanCounter = objectListDedRow[i] == "" ? 0 : Convert.ToInt32(objectListDedRow[i]); i++;
                    deductee.RecordHash = objectListDedRow[i]; i++;

                    // These values do not come from the record: every deductee is editable, and
                    // branch, form type and quarter come from the session and page state.
                    deductee.IsTaxInfoEditable = true;
                    deductee.BranchId = SessionHelper.Current.SelectedBranchID;
                    deductee.FormType = _formType;
                    deductee.Quarter = _quarter;

                    deducteeList.Add(deductee);
                }
                else
                {
                    // Stepping back and returning at once leaves the index one row before the
                    // non-"DD" row: with "DD" at rows 5 and 6 and another type at 7, the method
                    // returns with the index at 6.
                    currentRowIndex--;
                    return deducteeList;
                }
            }
            currentRowIndex++;
        }

        // Reaching the end of the array leaves currentRowIndex equal to the array length.
        return deducteeList;
    }

    /// <summary>
    /// Description: Function to read all the Section16 and Section VIA for Salary records
    /// </summary>
    /// <param name="currentRowIndex"></param>
    /// <param name="objectListRow"></param>
    private void GetSection16SectionVIA(ref int currentRowIndex, ref eReturnSalaryDetail salaryDetail, string[] objectListRow)
    {
        List<eReturnSection16> salarySection16 = new List<eReturnSection16>();
        List<eReturnChapterVIA> salarySectionVIA = new List<eReturnChapterVIA>();
        // The salary-section list is fetched on every call and is used only to resolve Section 16
        // names to IDs.
        List<SalarySections> allSalarySections = new SalaryDetailsFacade().GetSalarySections();
        int i = 0;
        string[] objectListDedRow = null;

        while (currentRowIndex < objectListRow.Length)
        {
            if (objectListRow[currentRowIndex].Trim().Length > 0)
            {
                objectListDedRow = objectListRow[currentRowIndex].Split('^');

                if (objectListDedRow[1].ToString().Equals("S16"))
                {
                    // Unlike the "DD" parsing, the cursor starts at 1 and keeps the record-type
                    // field in RecordType.
                    i = 0;
                    eReturnSection16 section16 = new eReturnSection16();
                    i++;
                    section16.RecordType = objectListDedRow[i]; i++;
                    section16.BatchNumber = Convert.ToInt32(objectListDedRow[i]); i++;
                    section16.SalaryDetailNo = Convert.ToInt32(objectListDedRow[i]); i++;
                    section16.Salary16Number = Convert.ToInt32(objectListDedRow[i]); i++;
                    section16.Section16SectionName = objectListDedRow[i]; i++;
                    section16.DeductionAmount = Convert.ToDouble(objectListDedRow[i]); i++;
                    section16.RecordHash = objectListDedRow[i];
                    i++;
                    // The section name must match a SectionName in the fetched list; otherwise
                    // FindIndex returns -1 and the indexer throws.
                    section16.Section16SectionID = allSalarySections[allSalarySections.FindIndex(item => item.SectionName == section16.Section16SectionName)].SectionID;
                    salarySection16.Add(section16);
                }
                else if (objectListDedRow[1].ToString().Equals("C6A"))
                {
                    i = 0;
                    // Chapter VIA rows carry the same seven-field layout but get no section-ID
                    // lookup.
                    eReturnChapterVIA chapterVIAObj = new eReturnChapterVIA();
                    i++;
                    chapterVIAObj.RecordType = objectListDedRow[i]; i++;
                    chapterVIAObj.BatchNumber = Convert.ToInt32(objectListDedRow[i]); i++;
                    chapterVIAObj.SalaryDetailNo = Convert.ToInt32(objectListDedRow[i]); i++;
                    chapterVIAObj.SalaryVIANumber = Convert.ToInt32(objectListDedRow[i]); i++;
                    chapterVIAObj.SectionVIASectionName = objectListDedRow[i]; i++;
                    chapterVIAObj.DeductionAmount = Convert.ToDouble(objectListDedRow[i]); i++;
                    chapterVIAObj.RecordHash = objectListDedRow[i];
                    i++;
                    salarySectionVIA.Add(chapterVIAObj);
                }
                else
                {
                    // The break leaves the while loop before the increment, so, as in
                    // GetDeductees, the index ends one row before the non-matching row.
                    currentRowIndex--;
                    break;
                }
            }
            currentRowIndex++;
        }

        // Both lists replace the salary detail's lists even when empty, which happens when the
        // first non-blank row is neither "S16" nor "C6A".
        salaryDetail.SalarySection16 = salarySection16;
        salaryDetail.SalarySectionVIA = salarySectionVIA;
    }
}
