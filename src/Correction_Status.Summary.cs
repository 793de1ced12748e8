/*
 * Builds the correction-status view for the branch, form type and quarter chosen in the session.
 * GetCorrectionSummary asks CorrectionFacade for each correction category's records and counts
 * them by transaction type and status. It then binds one HTML description row per non-empty
 * category to rptCorrectionSummary. UpdateControls reads the stored correction details and
 * acknowledgement and sets panels, labels, buttons and hidden fields according to whether a
 * correction is absent, in progress or final-updated; for an in-progress correction it calls
 * GetCorrectionSummary and, for a valid e-return, IsERetunrAlreadyFiled. State passes between
 * calls through hidden fields: UpdateControls sets hdnReviseNumber before IsERetunrAlreadyFiled
 * reads it to build file names, and UpdateCorrectionDetails overwrites it with the saved revision.
 * Static helpers check and extract a single-entry TDS zip, and ImportFile picks an import routine
 * from a licence flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data;

using Jalsano;
using Jalsano.TDS.BusinessObjects;
using Jalsano.Framework;
using System.IO;
using System.Globalization;
using System.Text.RegularExpressions;
using Jalsano.TDS.BusinessLayer.Facade;
using Ionic.Zip;
using Jalsano.WebLicense;
using System.Web.UI.HtmlControls;

public partial class Correction_Status : BasePage, ICallbackEventHandler
{
    /// <summary>
    /// Builds the summary rows in a fixed order: Y (cancellation) alone, or else C1, C2, C5, C3, C4
    /// and C9, each added only when its records exist. It then binds them to the repeater and
    /// derives IsCorrectionStarted and hdnC9Found from the result.
    /// </summary>
    private void GetCorrectionSummary()
    {
        // Only the C3 branch writes a real count here, so resetting to "0" first keeps a page with
        // no C3 records from showing a stale deleted count.
        hdnDeletedRecordsCount.Value = "0";

        // The cancelled branch below disables all six buttons, so they are switched back on at the
        // start of every call before that state is checked again.
        btnChallan.Enabled = true;
        btnDeduction.Enabled = true;
        btnPANUpdate.Enabled = true;
        btnMaster.Enabled = true;
        btnDisplayLinkedChallans.Enabled = true;
        btnSalary.Enabled = true;

        // Category holds a short code (Y, C1, C2, C5, C3, C4 or C9) and Description holds HTML
        // text with </br> breaks, both rendered by the repeater template.
        DataTable dt = new DataTable();

        dt.Columns.Add("Category");
        dt.Columns.Add("Description");

        // These counters are shared scratch values for every category; each block assigns the ones
        // it uses and zeroes them after adding its row.
        String desc = string.Empty;
        int challan = 0;
        int deduction = 0;
        int del = 0;
        int upd = 0;
        int add = 0;
        int validPanPercentage = 0;
        int tanPan = 0;


        // A null result means there is no C1/Y summary; a non-null one is checked for cancellation
        // here and reused for the C1 row below.
        CorrectionSummary c1YSummary = new CorrectionFacade().GetC1YStatement(
                                            SessionHelper.Current.SelectedBranchID,
                                            (short)_formType,
                                            (short)_quarter);
        // A cancelled statement shows only the Y row and locks every correction button. The method
        // returns before fetching the C2, C3, C5, C4 or C9 records, so none of those rows appear.
        if (c1YSummary != null && c1YSummary.CorrectionStatus == CorrectionStatus.Cancelled)
        {
            desc = "Cancellation of Statement";

            DataRow row0 = dt.NewRow();
            row0["Category"] = "Y";
            row0["Description"] = desc;

            dt.Rows.Add(row0);

            desc = string.Empty;
            challan = 0;
            deduction = 0;
            del = 0;
            upd = 0;
            add = 0;

            btnChallan.Enabled = false;
            btnDeduction.Enabled = false;
            btnPANUpdate.Enabled = false;
            btnMaster.Enabled = false;
            btnDisplayLinkedChallans.Enabled = false;
            btnSalary.Enabled = false;

            // With only the Y row the count is 1, so the panel is always shortened to 200 here.
            if (dt.Rows.Count < 3)
            {
                navPanel.Height = 200;
            }

            rptCorrectionSummary.DataSource = dt;
            rptCorrectionSummary.DataBind();

            return;
        }

        // The C2 and C3 lists are used through Count with no null check, so the facade must return
        // a list, possibly empty, for these calls.
        List<CorrectionSummary> c2Records =
                                            new CorrectionFacade().GetC2Statement(
                                            SessionHelper.Current.SelectedBranchID,
                                            (short)_formType,
                                            (short)_quarter);

        List<CorrectionSummary> c3Records =
                                            new CorrectionFacade().GetC3Statement(
                                            SessionHelper.Current.SelectedBranchID,
                                            (short)_formType,
                                            (short)_quarter);

        // The plain C1 row appears only when neither C2 nor C3 records exist and a C1/Y summary
        // was returned; a cancelled one has already returned above.
        if (c2Records.Count == 0 &&
            c3Records.Count == 0)
        {
            if (c1YSummary != null)
            {
                desc = "Correction in deductor(excluding TAN) details";

                DataRow row1 = dt.NewRow();
                row1["Category"] = "C1";
                row1["Description"] = desc;

                dt.Rows.Add(row1);

                desc = string.Empty;
                challan = 0;
                deduction = 0;
                del = 0;
                upd = 0;
                add = 0;
            }
        }


        // Only CHALLAN records are counted for C2; for example, 3 CHALLAN and 2 other records give
        // "Challan detail updated: 3".
        if (c2Records.Count > 0)
        {
            desc = "<b>Correction in deductor(excluding TAN) and/or challan details</b></br>";

            challan = c2Records.FindAll(item => item.TransactionType == "CHALLAN").Count;
            desc += "Challan detail updated: " + challan + "</br>";

            DataRow row2 = dt.NewRow();
            row2["Category"] = "C2";
            row2["Description"] = desc;

            dt.Rows.Add(row2);

            desc = string.Empty;
            challan = 0;
            deduction = 0;
            del = 0;
            upd = 0;
            add = 0;
        }

        // The C5 list is also read through Count without a null check, so an empty list is
        // expected when there are no PAN corrections.
        List<CorrectionSummary> tanPancorrRecord =
                                            new CorrectionFacade().GetC5Statement(
                                            SessionHelper.Current.SelectedBranchID,
                                            (short)_formType,
                                            (short)_quarter);

        if (tanPancorrRecord.Count > 0)
        {
            desc = "<b>Correction in PAN of employees/deductees</b></br>";

            challan = tanPancorrRecord.FindAll(item => item.TransactionType == "CHALLAN").Count;
            deduction = tanPancorrRecord.FindAll(item => item.TransactionType == "DEDUCTION").Count;
            // tanPan counts PANUPDATE records and is shown as the number of deductees whose PAN is
            // updated.
            tanPan = tanPancorrRecord.FindAll(item => item.TransactionType == "PANUPDATE").Count;
            int tt = tanPancorrRecord.FindAll(item => item.TransactionType == "PANSALARY").Count;

            desc += "Challan detail included: " + challan + "</br>";
            desc += "Deduction detail included: " + deduction + "</br>";
            desc += "Deductees for PAN Update: " + tanPan + "</br>";


            DataRow row23 = dt.NewRow();
            row23["Category"] = "C5";
            row23["Description"] = desc;

            dt.Rows.Add(row23);

            desc = string.Empty;
            challan = 0;
            deduction = 0;
            del = 0;
            upd = 0;
            add = 0;
            tanPan = 0;
        }

        // C3 splits DEDUCTION records by status: Tan goes to del, Complete to upd and
        // CompleteRevised to add. For example, 10 deductions with 2 Tan, 5 Complete and 3
        // CompleteRevised show 10 included, 5 for updation and 3 for addition, and
        // hdnDeletedRecordsCount becomes "2".
        if (c3Records.Count > 0)
        {
            desc = "<b>Correction in deductor(excluding TAN),challan,and/or deductee details</b></br>";

            challan = c3Records.FindAll(item => item.TransactionType == "CHALLAN").Count;
            desc += "Challan detail included: " + challan + "</br>";

            deduction = c3Records.FindAll(item => item.TransactionType == "DEDUCTION").Count;
            del = c3Records.FindAll(item => item.TransactionType == "DEDUCTION" && item.CorrectionStatus == CorrectionStatus.Tan).Count;
            upd = c3Records.FindAll(item => item.TransactionType == "DEDUCTION" && item.CorrectionStatus == CorrectionStatus.Complete).Count;
            add = c3Records.FindAll(item => item.TransactionType == "DEDUCTION" && item.CorrectionStatus == CorrectionStatus.CompleteRevised).Count;
            desc += "Deduction detail included: " + deduction + "</br>";
            desc += "&nbspFor Updation: " + upd + "</br>";
            desc += "&nbspFor Addition: " + add + "</br>";

            // The deleted count is not displayed in the row; it is only passed to the page through
            // this hidden field.
            hdnDeletedRecordsCount.Value = del.ToString();

            // The valid-PAN percentage is fetched only when deductions exist, using category code
            // "C3" and the finance year from the hidden field converted to an int.
            if (deduction > 0)
            {
                validPanPercentage = new CorrectionFacade().GetCorrDeductionValidPanPercentage(
                                                        SessionHelper.Current.SelectedBranchID,
                                                        (short)_formType,
                                                        (short)_quarter,
                                                        "C3",
                                                        hdnFinYear.Value.ConvertToInt());

                // When the finance-year field is exactly "2009", the required share is 95% for
                // Form24 and 85% for Form26; any other year requires 100%. Other form types get no
                // PAN line at all.
                if (hdnFinYear.Value == "2009")
                {
                    if (_formType == FormType.Form24 || _formType == FormType.Form26)
                    {
                        desc += "Required Valid PAN: >= " + ((_formType == FormType.Form24)
                            ? "95%" : (_formType == FormType.Form26) ? "85%" : "")
                            + ";&nbsp&nbsp&nbspValid PAN Found: "
                            + validPanPercentage + "%";
                    }
                }
                else
                {
                    if (_formType == FormType.Form24 || _formType == FormType.Form26)
                    {
                        desc += "Required Valid PAN: 100%&nbsp&nbsp&nbspValid PAN Found: "
                            + validPanPercentage + "%";
                    }
                }
            }

            DataRow row3 = dt.NewRow();
            row3["Category"] = "C3";
            row3["Description"] = desc;

            dt.Rows.Add(row3);

            desc = string.Empty;
            challan = 0;
            deduction = 0;
            del = 0;
            upd = 0;
            add = 0;
        }

        // The salary row C4 exists only for Form24 in Quarter4, and its records are fetched by
        // branch ID alone.
        if (_formType == FormType.Form24 && _quarter == Quarter.Quarter4)
        {
            List<CorrectionSummary> challanAndSalaryRecordsOnly =
                                                new CorrectionFacade().
                                                GetC4Statement(SessionHelper.
                                                Current.SelectedBranchID);
            if (challanAndSalaryRecordsOnly.Count > 0)
            {
                int add2 = 0;
                // Addition counts both CompleteRevised and Complete records, Deletion counts Tan
                // records, and the change total counts all records. For example, 6 records with 1
                // Tan, 3 Complete and 2 CompleteRevised show 6 changes, 1 deletion and 5
                // additions.
                add = challanAndSalaryRecordsOnly.FindAll(item => item.CorrectionStatus == CorrectionStatus.CompleteRevised).Count;
                add2 = challanAndSalaryRecordsOnly.FindAll(item => item.CorrectionStatus == CorrectionStatus.Complete).Count;
                desc = "<b>Correction in salary details</b></br>";
                desc += "Salary detail changes: " + challanAndSalaryRecordsOnly.Count + "</br>";
                desc += "&nbsp&nbspDeletion: " + challanAndSalaryRecordsOnly.FindAll(item => item.CorrectionStatus == CorrectionStatus.Tan).Count + "</br>";
                desc += "&nbsp&nbspAddition: " + (add + add2) + "</br>";

                DataRow r4 = dt.NewRow();
                r4["Category"] = "C4";
                r4["Description"] = desc;

                dt.Rows.Add(r4);
            }
        }

        // C9 uses the same heading text as C2 but counts both challans and deductions and adds the
        // same PAN check as C3, passing category code "C9".
        List<CorrectionSummary> c9Records =
        new CorrectionFacade().GetC9Statement(
            SessionHelper.Current.SelectedBranchID,
            (short)_formType,
            (short)_quarter);

        if (c9Records.Count > 0)
        {
            desc = "<b>Correction in deductor(excluding TAN) and/or challan details</b></br>";

            challan = c9Records.FindAll(item => item.TransactionType == "CHALLAN").Count;
            deduction = c9Records.FindAll(item => item.TransactionType == "DEDUCTION").Count;

            desc += "Challan detail included: " + challan + "</br>";
            desc += "Deduction detail included: " + deduction + "</br>";

            if (deduction > 0)
            {
                validPanPercentage = new CorrectionFacade().GetCorrDeductionValidPanPercentage(
                                                        SessionHelper.Current.SelectedBranchID,
                                                        (short)_formType,
                                                        (short)_quarter,
                                                        "C9",
                                                        hdnFinYear.Value.ConvertToInt());

                if (hdnFinYear.Value == "2009")
                {
                    if (_formType == FormType.Form24 || _formType == FormType.Form26)
                    {
                        desc += "Required Valid PAN: >= " + ((_formType == FormType.Form24)
                            ? "95%" : (_formType == FormType.Form26) ? "85%" : "")
                            + ";&nbsp&nbsp&nbspValid PAN Found: "
                            + validPanPercentage + "%";
                    }
                }
                else
                {
                    if (_formType == FormType.Form24 || _formType == FormType.Form26)
                    {
                        desc += "Required Valid PAN: 100%&nbsp&nbsp&nbspValid PAN Found: "
                            + validPanPercentage + "%";
                    }
                }
            }

            DataRow row9 = dt.NewRow();
            row9["Category"] = "C9";
            row9["Description"] = desc;

            dt.Rows.Add(row9);

            desc = string.Empty;
            challan = 0;
            deduction = 0;
            del = 0;
            upd = 0;
            add = 0;
        }


        // Fewer than three rows shrink the navigation panel to 200; with three or more rows it
        // keeps its current height.
        if (dt.Rows.Count < 3)
        {
            navPanel.Height = 200;
        }
        // Any row at all, including the single C1 row, counts as a started correction, and the
        // result is mirrored to the client as "1" or "0".
        if (dt.Rows.Count > 0)
        {
            IsCorrectionStarted = true;
        }
        else { IsCorrectionStarted = false; }
        hdnIsCorrectionStarted.Value = (IsCorrectionStarted) ? "1" : "0";

        rptCorrectionSummary.DataSource = dt;
        rptCorrectionSummary.DataBind();


        // The C9 flag is read back from the bound items, so the repeater template must contain a
        // Label with ID lblCategory, or the cast and the Text read fail. This method only ever
        // sets the flag to "1"; it never resets it.
        foreach (RepeaterItem item in rptCorrectionSummary.Items)
        {
            Label categoryLabel = (Label)item.FindControl("lblCategory");
            if (categoryLabel.Text == "C9")
            {
                hdnC9Found.Value = "1";
            }
        }
    }

    private void GetCorrectionCount()
    {
    }

    private void GetAcknowledgementNoForCorr()
    {
    }

    /// <summary>
    /// Opens the file in append mode, which creates it when missing, and writes one line prefixed
    /// with the current local time. The using block flushes and closes the file after each message.
    /// </summary>
    private void WriteLogFile(string strMesg, string strPath)
    {
        using (StreamWriter stream = new StreamWriter(strPath, true))
        {
            stream.WriteLine(DateTime.Now + " : " + strMesg);
        }
    }

    /// <summary>
    /// Sets the page for one of three states. With no correction record, the page is driven by the
    /// acknowledgement: nil, under progress or not done. An unfinalised correction shows the
    /// in-progress view with its summary, and a final-updated correction prepares the page for the
    /// next revision.
    /// </summary>
    private void UpdateControls()
    {
        // c is the correction record that decides the page state, while tds, from a separate
        // facade call, supplies the filed date, TAN, receipt numbers and totals.
        var c = new CorrectionFacade().GetCorrectionDetails(
            SessionHelper.Current.SelectedBranchID,
            (short)_formType,
            (short)_quarter);

        if (c != null)
        {
            var tds = new CorrectionFacade().GetCorrectionDetail(SessionHelper.Current.SelectedBranchID,
                                             (int)_formType, (int)_quarter);

            if (tds != null)
            {
                // The PRN fields are filled from tds only while they are still empty, so any
                // values already present, including those set by this call, take precedence.
                GetOrgAndPrePRNNofromTDSFile();
                fileCreationDate = tds.FiledDate;
                // Days counts whole days only, so a filing 10 days and 5 hours ago gives 10.
                noOfDays = DateTime.Now.Subtract(fileCreationDate).Days;
                hdntdsTAN.Value = tds.TAN;
                
                if (hdnOrgPRN.Value == "")
                {
                    hdnOrgPRN.Value = tds.OriginalRRNo;
                }
                if (hdnPrePRN.Value == "")
                {
                    hdnPrePRN.Value = tds.ReviseRRNo;
                }
                challanCount = tds.TotalChallanCount;
                deductionCount = tds.TotalDeductionCount;
            }

        }


        // Without a correction record, the page offers Upload instead of Start, and the
        // acknowledgement for the quarter decides the status shown.
        if (c == null)
        {
            btnUpload.Text = "Upload";
            rowUpload.Visible = true;
            btnStart.Visible = false;

            var acknowledgement =
                new CorrectionFacade().GetAcknowledgementNoForCorr(SessionHelper.Current.SelectedBranchID,
                                                       (short)_formType, (short)_quarter, hdnFinYear.Value.ConvertToInt());

            // A null acknowledgement is treated as a database connection failure and sends the
            // user home with that error code.
            if (acknowledgement == null)
            {
                Response.Redirect("~/Shared/Home.aspx?Er=" + (int)ErrorType.DATABASE_CONNECTION_ERROR);
                return;
            }

            // A valid acknowledgement without a receipt number means nothing has been filed, so
            // the correction panels are hidden and the next revision is set to 1.
            if (acknowledgement.RRNO.Length == 0 && acknowledgement.IsValid == true)
            {
                lblCorrCount.Text = "Nil";
                pnlCorrection.Visible = false;
                pnlPopUp27A.Visible = false;
                hdnReviseNumber.Value = "1";
                return;
            }

            // With a valid receipt number, an uploaded return shows the in-progress view and its
            // summary with Update disabled, while one not uploaded shows "Not Done" with the
            // panels hidden; both set the revision to 1 and return.
            if (acknowledgement.RRNO.Length > 0 && acknowledgement.IsValid == true)
            {
                hdnAckNo.Value = acknowledgement.RRNO;
                if (acknowledgement.IsUploaded)
                {
                    lblStatus.Text = "Under Progress";
                    lblCorrCount.Text = "Nil";
                    pnlCorrection.Visible = true;
                    pnlPopUp27A.Visible = true;
                    btnUpdate.Enabled = false;
                    GetCorrectionSummary();
                    hdnReviseNumber.Value = "1";
                    return;
                }
                else
                {
                    lblStatus.Text = "Not Done";
                    lblCorrCount.Text = "Nil";
                    pnlCorrection.Visible = false;
                    pnlPopUp27A.Visible = false;
                    hdnReviseNumber.Value = "1";
                    return;
                }
            }
            else
            {
                // Response.Redirect with only a URL ends the current response, so execution does
                // not continue past this call.
                Response.Redirect("~/Shared/Home.aspx?Er=" + (int)ErrorType.SERVER_INITILIZATION_ERROR);
            }
        }
        else if (c.ReviseNumber == 1 && c.IsFinalUpdate == false)
        {
            SetValues();
            btnStart.Visible = true;
            rowUpload.Visible = false;
        }

        hdnIsValidEReturn.Value = (c.IsValidCorrEReturn) ? "1" : "0";

        // For an unfinalised correction, revision 1 takes its acknowledgement number from the
        // quarter's acknowledgement. Later revisions take RevRRNO from the revision-specific
        // acknowledgement, or an empty string when none exists.
        if (c.IsFinalUpdate == false)
        {
            SetValues();
            if (c.ReviseNumber == 1)
            {
                var acknowledgement =
                    new CorrectionFacade().GetAcknowledgementNoForCorr(SessionHelper.Current.SelectedBranchID,
                                                           (short)_formType, (short)_quarter, hdnFinYear.Value.ConvertToInt());
                if (acknowledgement == null)
                {
                    Response.Redirect("~/Shared/Home.aspx?Er=" + (int)ErrorType.DATABASE_CONNECTION_ERROR);
                    return;
                }
                hdnAckNo.Value = acknowledgement.RRNO;
            }
            else
            {
                btnStart.Visible = true;
                rowUpload.Visible = false;
                btnUpload.Text = "Save";
                var acknowledgement = new CorrectionFacade().
                                       GetAcknowledgementReviseNumber(
                                       SessionHelper.Current.SelectedBranchID,
                                       (short)_formType, (short)_quarter,
                                       c.ReviseNumber, hdnFinYear.Value.ConvertToInt());

                if (acknowledgement != null)
                {
                    hdnAckNo.Value = acknowledgement.RevRRNO;
                }
                else
                {
                    hdnAckNo.Value = "";
                }
            }
            // The count label shows the previous revisions: ReviseNumber 1 gives "Nil" and
            // ReviseNumber 3 gives "2".
            hdnReviseNumber.Value = c.ReviseNumber.ToString();
            pnlCorrection.Visible = true;
            pnlPopUp27A.Visible = true;
            btnUpdate.Enabled = c.IsValidCorrEReturn;

            lblStatus.Text = "Under Progress";
            lblCorrCount.Text = (c.ReviseNumber == 1) ? "Nil" : (c.ReviseNumber - 1).ToString();

            // Download and report links are built only for a valid correction e-return; otherwise
            // the three links are hidden.
            if (c.IsValidCorrEReturn)
            {
                IsERetunrAlreadyFiled();
            }
            else
            {
                hlnkDownloadFvu.Visible = false;
                hlnkDownloadFVUZip.Visible = false;
                hlnkStatisticsRpt.Visible = false;
            }
            GetCorrectionSummary();
        }

        // After a final update the page is ready for a new correction: ReviseNumber 2 shows "2" as
        // the count and puts "3" into hdnReviseNumber.
        if (c.IsFinalUpdate == true)
        {
            rowUpload.Visible = true;
            btnUpload.Text = "Upload";

            pnlCorrection.Visible = false;
            pnlPopUp27A.Visible = false;

            lblStatus.Text = "Not Started";
            lblCorrCount.Text = c.ReviseNumber.ToString();

            hdnReviseNumber.Value = (c.ReviseNumber + 1).ToString();

            var acknowledgement = new CorrectionFacade().
                                      GetAcknowledgementReviseNumber(
                                      SessionHelper.Current.SelectedBranchID,
                                      (short)_formType, (short)_quarter,
                                      c.ReviseNumber + 1, hdnFinYear.Value.ConvertToInt());
        }

    }

    /// <summary>
    /// Builds a CorrectionDetails record from the session and hidden fields, saves it, and stores
    /// the returned revision number back into hdnReviseNumber. It returns true when that number is
    /// greater than zero.
    /// </summary>
    private bool UpdateCorrectionDetails(bool isValidCorrEreturn)
    {
        // An empty filed date defaults to today in ddMMyyyy form. The Substring calls below need
        // at least eight characters and throw ArgumentOutOfRangeException on a shorter value.
        hdnFiledDate.Value = (hdnFiledDate.Value != "")
            ? hdnFiledDate.Value :
            DateTime.Now.ToString("ddMMyyyy");

        var eReturnCorrection = new CorrectionDetails();
        eReturnCorrection.BranchID = SessionHelper.Current.SelectedBranchID;
        eReturnCorrection.FormID = (int)_formType;
        eReturnCorrection.Quarter = (int)_quarter;
        eReturnCorrection.ReviseNumber = hdnReviseNumber.Value.ConvertToInt();
        eReturnCorrection.IsValidCorrEReturn = isValidCorrEreturn;
        eReturnCorrection.AcknowledgementNo = hdnOrgPRN.Value;
        eReturnCorrection.ReviseRRNo = hdnPrePRN.Value;
        eReturnCorrection.AcknowledgeFiledDate = DateTime.Now;
        eReturnCorrection.IsFinalUpdate = false;
        eReturnCorrection.IsCancelled = false;

        // The ddMMyyyy text is split into day, month and year and rejoined as dd/MM/yyyy. If
        // TryParseExact rejects it, for example day 31 in a 30-day month or non-digit text,
        // FiledDate falls back to the current time.
        string day = hdnFiledDate.Value.Substring(0, 2);
        string month = hdnFiledDate.Value.Substring(2, 2);
        string year = hdnFiledDate.Value.Substring(4, 4);
        string str = day + "/" + month + "/" + year;
        CultureInfo provider = new CultureInfo("en-US");
        DateTime dateTime;
        if (DateTime.TryParseExact(str, "dd/MM/yyyy", provider, DateTimeStyles.None, out dateTime))
        {
            eReturnCorrection.FiledDate = dateTime;
        }
        else
        {
            eReturnCorrection.FiledDate = DateTime.Now;
        }

        // The save result replaces the revision in the hidden field, so later reads of
        // hdnReviseNumber see the saved value.
        hdnReviseNumber.Value = new CorrectionFacade().SaveCorrectionDetails(eReturnCorrection).ToString();
        if (hdnReviseNumber.Value.ConvertToInt() > 0)
            return true;

        return false;
    }

    /// <summary>
    /// Builds download and report links for the current correction's output files under the
    /// application's UserFiles folder. Folders are keyed by finance-year text and branch, and file
    /// names by form, quarter and revision.
    /// </summary>
    private void IsERetunrAlreadyFiled()
    {
        string currentKey = r.GetRandomKey();

        var branchID = SessionHelper.Current.SelectedBranchID;
        var currentFY = SessionHelper.Current.FinYear.ConvertToInt();
        // The year text is the finance year, a hyphen and the last two digits of the following
        // year.
        var fy = currentFY.ConvertToString() + "-" +
                 (currentFY + 1).ConvertToString().Substring(2);

        var corrNumber = hdnReviseNumber.Value.ConvertToInt();

        // With no revision number (0 or unparsable), no link is built or changed.
        if (corrNumber > 0)
        {

            string corrPath = "";
            string serverPath = Server.MapPath("~");

            corrPath = serverPath + "\\UserFiles\\" + fy + "\\" + branchID
                                       + "\\CorrectioneReturn\\";

            // The revision is left-padded to two characters, and the form name loses its "Form"
            // prefix. For example, Form26 with a quarter value of 2 and revision 3 gives
            // "C26Q203".
            string corrNum = (hdnReviseNumber.Value.Length == 1) ? "0" + hdnReviseNumber.Value : hdnReviseNumber.Value;
            string corrOutputFileName = "C" + ((_formType).ToString()).Replace("Form", "").Trim()
                + "Q" + (short)_quarter + corrNum;

            corrPath = corrPath + "\\" + corrOutputFileName;

            // The FVU link goes through the Download page with its path encrypted under the
            // current key. When isKB is set, a zip copy of the FVU is also built for download.
            if (File.Exists(corrPath + ".fvu"))
            {
                hlnkDownloadFvu.NavigateUrl = "..\\Download\\Download.aspx?URL=" + Encrypt_Query_String_Others(corrPath + ".fvu", currentKey, false);
                hlnkDownloadFvu.Text = "Download FVU File";
                hlnkDownloadFvu.Visible = true;
                var enableCompression = isKB;
                if (enableCompression == true)
                {
                    FileInfo zipDownload;
                    FileInfo toDownload;
                    string pathDownload;

                    hlnkDownloadFVUZip.Visible = true;
                    zipDownload = new FileInfo(corrPath + ".zip");
                    toDownload = new FileInfo(corrPath + ".fvu");

                    pathDownload = corrPath + ".fvu";
                    FileInfo file = new FileInfo(pathDownload);
                    pathDownload = pathDownload.Substring(0, pathDownload.LastIndexOf("\\"));
                    string fvuFileName = file.Name;

                    string pathd = pathDownload;
                    string zipNamed = fvuFileName.Replace(".fvu", ".zip");
                    pathDownload = pathDownload.Replace(".fvu", ".zip");

                    // Any old zip is deleted and a new one is saved on every call. The empty
                    // directory argument to AddFile places the FVU entry at the root of the
                    // archive.
                    using (ZipFile zip = new ZipFile())
                    {
                        zip.AddFile(pathDownload + "\\" + fvuFileName, "");
                        if (File.Exists(pathd + "\\" + zipNamed))
                        {
                            File.Delete(pathd + "\\" + zipNamed);
                        }
                        zip.Save(pathd + "\\" + zipNamed);
                    }

                    hlnkDownloadFVUZip.NavigateUrl = "..\\Download\\Download.aspx?URL=" + Encrypt_Query_String_Others(pathd + "\\" + zipNamed, currentKey, false);
                    hlnkDownloadFVUZip.Text = "Download .ZIP FVU File";
                }
            }

            // The statistics report link is an application-relative URL to the HTML file and
            // appears only when that file exists on disk.
            if (File.Exists(corrPath + ".html"))
            {
                hlnkStatisticsRpt.NavigateUrl = "~\\UserFiles\\" + fy + "\\" + branchID
                                                + "\\CorrectioneReturn\\" + corrOutputFileName + ".html";
                hlnkStatisticsRpt.Text = "View Statistics Report";
                hlnkStatisticsRpt.Visible = true;
            }

            // The text output link points under the Correction folder by form and quarter and is
            // set without checking that the file exists.
            hlnkOpenOutput.NavigateUrl = "~\\UserFiles\\" + fy + "\\" + branchID
                                                + "\\Correction\\"
                                                + _formType + "\\Q" + (short)_quarter + "\\"
                                                + corrOutputFileName + ".txt";

        }
    }

    /// <summary>
    /// Directory.CreateDirectory also creates any missing parent folders; the existence check just
    /// skips the call when the folder is already there.
    /// </summary>
    private void CreateFolder(string fielPath)
    {
        if (!Directory.Exists(fielPath))
        {
            Directory.CreateDirectory(fielPath);
        }
    }

    /// <summary>
    /// Maps Form24, Form26 and Form27 to their filing-access flag in the licence features for the
    /// session's financial year; any other form type is reported as unlicensed.
    /// </summary>
    bool CheckLicenseForForm(FormType formType)
    {
        switch (formType)
        {
            case FormType.Form24:
                return ApplicationHelper.Current.License.Features[SessionHelper.Current.FinancialYear].AccessControls[Access.Q4FilingAccess];
            case FormType.Form26:
                return ApplicationHelper.Current.License.Features[SessionHelper.Current.FinancialYear].AccessControls[Access.Q2FilingAccess];
            case FormType.Form27:
                return ApplicationHelper.Current.License.Features[SessionHelper.Current.FinancialYear].AccessControls[Access.Q5FilingAccess];

            default:
                return false;
        }
    }

    bool ValidateNumber(string input)
    {
        // IsMatch succeeds only if the input is digits and spaces alone, so "ab1" and "" return
        // false.
        Regex regx = new Regex("^[0-9 ]+$");
        return regx.IsMatch(input);
    }

    /// <summary>
    /// Extracts the archive only when it holds exactly one entry, that entry ends in .tds and its
    /// path resolves inside outputFolder; true is returned only after ExtractAll completes. Once
    /// the extension check passes, the zip file is deleted whether extraction succeeded or not. An
    /// error from that first check propagates to the caller.
    /// </summary>
    public static bool UnZipFiles(string zipPathAndFile, string outputFolder, string password, bool deleteZipFile)
    {
        string tdsFileName;

        bool result = false;

        if (CheckExtension(zipPathAndFile, "tds", out tdsFileName))
        {
            try
            {
                using (ZipFile zip = ZipFile.Read(zipPathAndFile))
                {
                    int zipCount = zip.Entries.Count;

                    // The single entry is checked against the output folder before any extraction,
                    // so an entry whose name climbs out of the folder is not written.
                    if (zipCount == 1 && IsEntryInsideFolder(zip.Entries.ElementAt<ZipEntry>(0), outputFolder))
                    {
                        // The password is set on the archive before ExtractAll so it is used to
                        // decrypt the entry.
                        zip.Password = password;

                        // OverwriteSilently replaces an existing file of the same name in the
                        // output folder without raising an error.
                        zip.ExtractAll(outputFolder, ExtractExistingFileAction.OverwriteSilently);
                        result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                if (ex.ToString() == "Invalid password")
                {
                    result = false;
                }
            }
            finally
            {
                // This runs after success or any caught exception, so the uploaded zip never stays
                // on disk once the extension check has passed.
                File.Delete(zipPathAndFile);
            }
        }
        return result;
    }

    /// <summary>
    /// Resolves the entry's full path against the normalised output folder and requires that folder
    /// as a prefix. The trailing separator stops a sibling such as "out2" from matching "out", and
    /// an empty folder means the current directory. For example, entry "..\a.tds" under "C:\x\out\"
    /// resolves to "C:\x\a.tds" and returns false.
    /// </summary>
    private static bool IsEntryInsideFolder(ZipEntry entry, string outputFolder)
    {
        string baseFolder = Path.GetFullPath(string.IsNullOrEmpty(outputFolder) ? "." : outputFolder);
        if (!baseFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
            baseFolder += Path.DirectorySeparatorChar;
        string target = Path.GetFullPath(Path.Combine(baseFolder, entry.FileName));
        return target.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Returns true only for a zip with exactly one entry whose text after the last dot upper-cases
    /// to "TDS". fileName receives the text before the first dot, so "a.b.tds" gives "a" and true;
    /// zero or several entries give false and an empty name.
    /// </summary>
    public static bool CheckExtension(string zipPathAndFile, string ext, out string fileName)
    {
        fileName = string.Empty; bool result = false;
        using (ZipFile zip = ZipFile.Read(zipPathAndFile))
        {
            int zipCount = zip.Entries.Count;
            if (zipCount == 1)
            {
                string[] splitValue = zip.Entries.ElementAt<ZipEntry>(0).FileName.Split('.');
                int noOfBlock = splitValue.Length;
                fileName = splitValue[0].ToString();
                if (splitValue[noOfBlock - 1].ToString().ToUpper() == "TDS")
                    result = true;
            }
        }

        return result;
    }

    /// <summary>
    /// Uses the OBC import when the FileGenarationOBC licence flag is set for the session's
    /// financial year, and the general import otherwise. Passing by ref lets the callee replace
    /// only this method's parameter, not the caller's array variable.
    /// </summary>
    public Boolean ImportFile(String[] partAllRows)
    {
        if (ApplicationHelper.Current.License.Features[SessionHelper.Current.FinancialYear].AccessControls[Access.FileGenarationOBC])
            return ImportFileForObc(ref partAllRows);
        else 
            return ImportFileForOthers(ref partAllRows);
    }
}
