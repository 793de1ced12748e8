/*
 * Handles the buttons and links of the correction-statement status page. The navigation handlers
 * redirect to sibling correction pages, passing the form, quarter, revision number and status
 * flags, each encrypted with a random key. The generate handler runs a chain of guards, then
 * deletes earlier output for the same revision and either queues the job or generates it
 * in-process. Output lives under UserFiles\<year-range>\<branch>\Correction\<form>\Q<n>, a path
 * rebuilt the same way in several methods. Queuing writes an active acknowledgement, and the
 * generate handler checks that acknowledgement to refuse repeat requests until the job finishes.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.IO;
using System.Messaging;
using System.Text;
using Jalsano.TDS.BusinessLayer.Facade;
using Jalsano.TDS.BusinessObjects;

using System.Diagnostics;
using System.Net;
using Jalsano.TDS.BusinessObjects.EReturn;
using Jalsano.Framework;

using Ionic.Zip;

public partial class Correction_Status : BasePage, System.Web.SessionState.IRequiresSessionState, ICallbackEventHandler
{
    #region Event Handling

    #region Navigation

    /// <summary>
    /// Redirects to Deductee Addition/Deletion/Updation Page
    /// </summary>
    protected void btnDeduction_Click(object sender, EventArgs e)
    {
        // One key from GetRandomKey is passed to every Encrypt_Query_String_Others call in this
        // URL, so all parameters are encrypted with the same key.
        string strqueryString = r.GetRandomKey();
        Response.Redirect("../Correction/Deduction.aspx?Quarter=" + 
            BasePage.Encrypt_Query_String_Others(_quarter.ToString(), strqueryString, false) +
            "&Form=" + BasePage.Encrypt_Query_String_Others(_formType.ToString(), strqueryString, false) + 
            "&Cn=" + BasePage.Encrypt_Query_String_Others(hdnReviseNumber.Value.ToString(), strqueryString, false) +
            "&isValid=" + BasePage.Encrypt_Query_String_Others(hdnIsValidEReturn.Value.ToString(), strqueryString, false) +
            "&filedDate=" + BasePage.Encrypt_Query_String_Others(hdnFiledDate.Value.ToString(), strqueryString, false) +
            "&isUpdated=" + BasePage.Encrypt_Query_String_Others(hdnisUpdated.Value.ToString(), strqueryString, false));

    }
    
    /// <summary>
    /// Redirects to Display Linked Chalans Page
    /// </summary>
    protected void btnDisplayLinkedChallans_Click(object sender, EventArgs e)
    {
        string strqueryString = r.GetRandomKey();
        Response.Redirect("../Correction/DisplayLinkedChallans.aspx?Quarter=" +
            BasePage.Encrypt_Query_String_Others(_quarter.ToString(), strqueryString, false)  +
            "&Form=" + BasePage.Encrypt_Query_String_Others(_formType.ToString(), strqueryString, false) + 
            "&Cn=" + BasePage.Encrypt_Query_String_Others(hdnReviseNumber.Value.ToString(), strqueryString, false) +
            "&isValid=" + BasePage.Encrypt_Query_String_Others(hdnIsValidEReturn.Value.ToString(), strqueryString, false) +
            "&filedDate=" + BasePage.Encrypt_Query_String_Others(hdnFiledDate.Value.ToString(), strqueryString, false) +
            "&isUpdated=" + BasePage.Encrypt_Query_String_Others(hdnisUpdated.Value.ToString(), strqueryString, false));

    }

    /// <summary>
    /// Redirects to the Deductee Salary Detail Updation Page
    /// </summary>
    protected void btnSalary_Click(object sender, EventArgs e)
    {
        string strqueryString = r.GetRandomKey();
        // Unlike the other redirects, the salary page receives no Quarter or Form parameter, only
        // the revision number and the three status flags.
        Response.Redirect("../Correction/SalaryDetail.aspx?Cn=" + BasePage.Encrypt_Query_String_Others(hdnReviseNumber.Value.ToString(), strqueryString, false) +
            "&isValid=" + BasePage.Encrypt_Query_String_Others(hdnIsValidEReturn.Value.ToString(), strqueryString, false) +
            "&filedDate=" + BasePage.Encrypt_Query_String_Others(hdnFiledDate.Value.ToString(), strqueryString, false) +
            "&isUpdated=" + BasePage.Encrypt_Query_String_Others(hdnisUpdated.Value.ToString(), strqueryString, false));

    }

    /// <summary>
    /// Guards run in a fixed order: deductor status, responsible person PAN, challan input file,
    /// then active request. The first guard that fails shows an alert and stops, so no files are
    /// deleted and nothing is queued.
    /// </summary>
    protected void btnCorrectioneReturn_Click(object sender, EventArgs e)
    {
        // A true status means cancellation is not allowed, and the handler ends before any other
        // lookup.
        bool deductorStatus = new CorrectionFacade().GetCorrDeductorStatus(SessionHelper.Current.SelectedBranchID, Convert.ToInt32(_formType), Convert.ToInt32(_quarter));
        if (deductorStatus)
        {
            ShowAlertMessage("Cancellation of statement is not allowed.");
            return;
        }

        // With exactly one header row, that row must have Regular status. With several rows, the
        // first non-Regular one is used. First throws if no row matches the filter.
        List<eReturnBatchHeader> ebhList = new CorrectionFacade().GetCorrDeductorDetails(SessionHelper.Current.SelectedBranchID, Convert.ToInt32(_formType), Convert.ToInt32(_quarter));
        // If the list is empty, this default header object is the one whose Filler2 the next check
        // reads.
        eReturnBatchHeader ebh = new eReturnBatchHeader();
        if (ebhList.Count > 0)
        {
            if (ebhList.Count == 1)
                ebh = ebhList.Where(corrDet => corrDet.CorrectionStatus == Jalsano.Framework.CorrectionStatus.Regular).First();
            else
                ebh = ebhList.Where(corrDet => !(corrDet.CorrectionStatus == Jalsano.Framework.CorrectionStatus.Regular)).First();
        }

        // Only an empty string fails this check. A null Filler2 is not equal to string.Empty and
        // passes.
        if (ebh.Filler2 == string.Empty)
        {
            ShowAlertMessage("Responsible Person PAN is mandatory");
            return;
        }

        isCsiFileRequired = new EReturnFacade().CheckForModeOfPayment(SessionHelper.Current.SelectedBranchID, Convert.ToInt32(_formType), Convert.ToInt32(_quarter), false);
        // The challan file is demanded only when CheckForModeOfPayment reports it is required and
        // the user has neither ticked the CIN download option nor attached a file. hdnProcess is
        // reset here because this return skips the reset at the end.
        if (chkCIN.Checked == false && fileUpload.HasFile == false && isCsiFileRequired == true)
        {
            ShowAlertMessage("Challans paid through Cheque/Cash/ePayment." + "\\n " + "Challan Input File is mandatory to validate.");
            hdnProcess.Value = "0";
            return;
        }

        Acknowledgement acknow = new AcknowledgementFacade().GetAcknowlegment(SessionHelper.Current.SelectedBranchID, Convert.ToInt32(_formType), Convert.ToInt32(_quarter));
        if (acknow != null)
        {
            // SendMessageToQueue saves an acknowledgement with IsRequestActive set to true, so a
            // second click while that job is pending stops here.
            if (acknow.IsRequestActive == true)
            {
                ShowAlertMessage("Request is being processed." + "\\n" + "Please wait...");
                return;
            }
        }

        // The repeater rows are the correction types. With none of them, nothing is deleted or
        // generated.
        if (rptCorrectionSummary.Items.Count > 0)
        {
            // Earlier output for the same revision is removed before a new run, so old FVU files
            // and the PDF are not mixed with new ones. The .csi file is kept by DeleteFiles.
            DeleteFiles();
            // IsServiceEnable chooses between handing the job to a message queue and generating
            // the return inside this request.
            if (IsServiceEnable == true)
            {
                SendMessageToQueue();
            }
            else
            {
                GenerateCorrectionReturn();
            }
        }
        else
        {
            ShowAlertMessage("Atleast one correction type should be there " + 
                "for generating correction ereturn");
        }
        // The status label depends only on the hidden validity flag, whatever happened in the
        // branch above.
        if (hdnIsValidEReturn.Value == "1")
        {
            lblStatus.Text = "Valid e-Return Generated";
        }
        // Reached after the generation branch. The early returns above, except the challan check,
        // leave hdnProcess unchanged.
        hdnProcess.Value = "0";

    }
    /// <summary>
    /// Redirects to Update Page
    /// </summary>
    protected void btnUpdate_Click(object sender, EventArgs e)
    {
        string strqueryString = r.GetRandomKey();
        // This redirect uses an app-relative path and passes only form, quarter, revision and
        // validity, with no filed date or update flag.
        Response.Redirect("~/Correction/Update.aspx?Form=" + BasePage.Encrypt_Query_String_Others(_formType.ToString(), strqueryString, false) +
            "&Quarter=" + BasePage.Encrypt_Query_String_Others(_quarter.ToString(), strqueryString, false) +
            "&Cn=" + BasePage.Encrypt_Query_String_Others(hdnReviseNumber.Value.ToString(), strqueryString, false) +
            "&isValid=" + BasePage.Encrypt_Query_String_Others(hdnIsValidEReturn.Value.ToString(), strqueryString, false));
    }
    #endregion

    /// <summary>
    /// Appends one timestamped line to UserFiles\UpdateLog.txt under the site root. Passing true to
    /// StreamWriter opens the file in append mode and creates it if it is missing.
    /// </summary>
    private void WriteLogFile(string strMesg)
    {
        string strServPath = this.Server.MapPath("~");
        strServPath += "\\UserFiles\\UpdateLog.txt";
        using (StreamWriter sw = new StreamWriter(strServPath, true))
        {
            sw.WriteLine(DateTime.Now + " : " + strMesg);
        }
    }

    protected void btnStart_Click(object sender, EventArgs e)
    {
        clearImportedData();
    }
    /// <summary>
    /// Asks the facade to clear the correction data for the branch, form and quarter. It then hides
    /// every output link and resets the page controls, so nothing from the cleared run can still be
    /// opened.
    /// </summary>
    private void clearImportedData()
    {
        bool isValid = true;
        // The flag is "1" only for a valid e-return. Any other value, including empty, counts as
        // invalid.
        if (hdnIsValidEReturn.Value == "1")
            isValid = true;
        else
            isValid = false;
            
        CorrectionFacade corrFacade = new CorrectionFacade();
        corrFacade.ClearAndStartAgain(SessionHelper.Current.SelectedBranchID, Convert.ToInt16(_formType), Convert.ToInt16(_quarter));

        string lastpath = "";

        string ServPath = this.Server.MapPath("~");
        int BranchID = SessionHelper.Current.SelectedBranchID;
        int ifinyear = Common.ConvertToInt(SessionHelper.Current.FinYear);
        // A year of 2023 gives "2023-24": the next year's string with its first two characters
        // dropped.
        string FinYear = Common.ConvertToString(ifinyear) + "-" + Common.ConvertToString(ifinyear + 1).Substring(2);

        lastpath = ServPath + "\\UserFiles";
        lastpath = lastpath + "\\" + FinYear;
        lastpath = lastpath + "\\" + BranchID;
        lastpath = lastpath + "\\Correction";
        lastpath = lastpath + "\\" + _formType;
        lastpath = lastpath + "\\Q" + (int)_quarter;

        // Clearing the URL and hiding the download links stops users opening files from the data
        // that was just cleared.
        hlnkOpenOutput.NavigateUrl = "";
        hlnkDownloadFvu.Visible = false;
        hlnkDownloadFVUZip.Visible = false;
        hlnkStatisticsRpt.Visible = false;
        hlnkHtmlError.Visible = false;

        lnkForm27A.Visible = false;
        btnStart.Visible = false;
        UpdateControls();
        ClearValues();
        rowInfo.Visible = false;
    }

    /// <summary>
    /// Saves the Form 27A fields typed on the page. The report window opens only when the update
    /// affects at least one row.
    /// </summary>
    protected void btnPreview_Click(object sender, EventArgs e)
    {
        Form27A formDetail = new Form27A();
        formDetail.BranchID = SessionHelper.Current.SelectedBranchID;
        formDetail.FormID = this._formType;
        formDetail.Quarter = this._quarter;
        formDetail.MediaUsed = txtMediaUsed.Text.Trim();
        // Media count and filing date are parsed by Common helpers from free text. The place and
        // media name are trimmed first.
        formDetail.NumberOfMedia = Common.ConvertToInt(txtNoOfMedia.Text);
        formDetail.PlaceFiled = txtPlace.Text.Trim();
        formDetail.DateFiled = Common.ConvertToDateTime(txtDate.Text);

        int updatedRows;
        updatedRows = new CorrectionFacade().UpdateForm27ADetail(formDetail);
        if (updatedRows > 0)
        {
            // The startup script needs the page object as its control. When the current handler is
            // not a BasePage, no report window is opened.
            BasePage basepage = HttpContext.Current.Handler as BasePage;
            if (basepage != null)
            {
                string rptqueryString = r.GetRandomKey();
                // The report name, form, quarter number and revision are all encrypted with one
                // key and opened in a window named Reports.
                ScriptManager.RegisterStartupScript(basepage, basepage.GetType(), "OpenReport", "window.open('../ReportViewer/ReportViewer.aspx?rpt=" +
                    BasePage.Encrypt_Query_String_Others("CorrForm27A", rptqueryString, false) +
                    "&FormNo=" + BasePage.Encrypt_Query_String_Others(Convert.ToString(_formType), rptqueryString, false) +
                    "&quarterID=" + BasePage.Encrypt_Query_String_Others(((int)_quarter).ToString(), rptqueryString, false) +
                    "&CorrCount=" + BasePage.Encrypt_Query_String_Others(hdnReviseNumber.Value, rptqueryString, false) + "','Reports');", true);

            }
        }
    }
    /// <summary>
    /// Opens the correction error report
    /// </summary>
    protected void lnkErrors_Click(object sender, EventArgs e)
    {
        BasePage basepage = HttpContext.Current.Handler as BasePage;
        string rptqueryString = r.GetRandomKey();
       
        if (basepage != null)
        {
            // The quarter goes through Convert.ToInt16 before ToString, so the report receives its
            // number, not the enum name.
            ScriptManager.RegisterStartupScript(basepage, basepage.GetType(), "OpenReport", "window.open('../ReportViewer/ReportViewer.aspx?rpt=" +
                BasePage.Encrypt_Query_String_Others("Correction", rptqueryString, false) +
                "&FormNo=" + BasePage.Encrypt_Query_String_Others(_formType.ToString(), rptqueryString, false) + 
                "&quarterID=" + BasePage.Encrypt_Query_String_Others(Convert.ToInt16(_quarter).ToString(), rptqueryString, false) + "','Reports');", true);
        }
    }

    /// <summary>
    /// Builds the folder chain, creating each level if needed. It then looks for this revision's
    /// Form 27A PDF and sends it to the download page, or shows an alert when the file is absent.
    /// </summary>
    protected void lnkForm27A_Click(object sender, EventArgs e)
    {

        var lastpath = "";

        var TAN = new CorrectionFacade().GetCorrDeductorTAN(SessionHelper.Current.SelectedBranchID, (int)_formType, (int)_quarter);
        var ServPath = this.Server.MapPath("~");
        var BranchID = SessionHelper.Current.SelectedBranchID;
        var ifinyear = Common.ConvertToInt(SessionHelper.Current.FinYear);
        var FinYear = Common.ConvertToString(ifinyear) + "-" + Common.ConvertToString(ifinyear + 1).Substring(2);
        // finstring is the same year range without the dash, for example "202324" for 2023.
        var finstring = Common.ConvertToString(ifinyear) + Common.ConvertToString(ifinyear + 1).Substring(2);

        lastpath = ServPath + "\\UserFiles";
        CreateFolder(lastpath);
        lastpath = lastpath + "\\" + FinYear;
        CreateFolder(lastpath);
        lastpath = lastpath + "\\" + SessionHelper.Current.SelectedBranchID;
        CreateFolder(lastpath);
        lastpath = lastpath + "\\Correction";
        CreateFolder(lastpath);
        lastpath = lastpath + "\\" + _formType;
        CreateFolder(lastpath);
        lastpath = lastpath + "\\Q" + (int)_quarter;
        CreateFolder(lastpath);

        // If the form type prints as "Form26", TAN is "T", quarter is 3, the year is 2023 and
        // revision is "2", the name is "27A_T_26Q_Q3_202324_02.pdf". PadLeft turns revision "2"
        // into "02".
        string pdffilename = "27A_" + TAN + "_" + _formType.ToString().Substring(4) + "Q_Q" + (int)_quarter + "_" + finstring + "_" + hdnReviseNumber.Value.PadLeft(2, '0') + ".pdf";

        // The name must contain no invalid file-name characters and no "..", and the file must
        // exist in the quarter folder, before a download link is built.
        if (pdffilename.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && !pdffilename.Contains("..") && File.Exists(lastpath + "\\" + pdffilename))
        {
            // The download page gets an app-relative path, starting with ~, that mirrors the
            // physical folder checked above. The path is encrypted with a fresh key.
            Response.Redirect("../Download/Download.aspx?URL=" + BasePage.Encrypt_Query_String_Others("~\\UserFiles\\" + FinYear + "\\" + SessionHelper.Current.SelectedBranchID + "\\Correction\\" + _formType + "\\Q" + (int)_quarter + "\\" + pdffilename, r.GetRandomKey(), false));
        }
        else
        {
            ShowAlertMessage("No file found.");
        }
    }
    #endregion

    #region Private Methods 

    /// <summary>
    /// Removes this revision's FVU-related files and its Form 27A PDF from the quarter folder
    /// before a new generation. Any .csi challan file stays in place.
    /// </summary>
    private void DeleteFiles()
    {
        var TAN = new CorrectionFacade().GetCorrDeductorTAN(SessionHelper.Current.SelectedBranchID, (int)_formType, (int)_quarter);
        var ServPath = this.Server.MapPath("~");
        var BranchID = SessionHelper.Current.SelectedBranchID;
        var ifinyear = Common.ConvertToInt(SessionHelper.Current.FinYear);
        var FinYear = Common.ConvertToString(ifinyear) + "-" + Common.ConvertToString(ifinyear + 1).Substring(2);
        var finstring = Common.ConvertToString(ifinyear) + Common.ConvertToString(ifinyear + 1).Substring(2);
        var lastpath = "";

        lastpath = ServPath + "\\UserFiles";
        lastpath = lastpath + "\\" + FinYear;
        lastpath = lastpath + "\\" + BranchID;
        lastpath = lastpath + "\\Correction";
        lastpath = lastpath + "\\" + _formType;
        lastpath = lastpath + "\\Q" + (int)_quarter;

        // Only the last folder is created here. CreateFolder is assumed by this method to need the
        // parent folders to exist, as the other methods build them level by level.
        CreateFolder(lastpath);

        string pdffilename = "27A_" + TAN + "_" + _formType.ToString().Substring(4) + "Q_Q" + (int)_quarter +
                     "_" + finstring + "_" + hdnReviseNumber.Value.PadLeft(2, '0') + ".pdf";

        // For form "Form26", quarter 3 and revision "2", the prefix is "C26Q302". Files whose
        // upper-cased name contains it are treated as this revision's output.
        string fvuFilePreText = "C" + _formType.ToString().Replace("Form", "").Trim() + "Q" + (int)_quarter +
                                hdnReviseNumber.Value.PadLeft(2, '0');
        if (Directory.Exists(lastpath))
        {
            string[] allFiles = Directory.GetFiles(lastpath);
            foreach (string strfile in allFiles)
            {
                // A failure deleting one file is ignored, and the loop goes on to the next file.
                try
                {
                    // The prefix is matched against the file name only, while the PDF name is
                    // matched anywhere in the full path.
                    if (strfile.Substring(strfile.LastIndexOf("\\") + 1).ToUpper().Contains(fvuFilePreText) || strfile.Contains(pdffilename))
                    {
                        if (Path.GetExtension(strfile.ToUpper()).Equals(".CSI") == false)
                        {
                            File.Delete(strfile);
                        }
                    }
                }
                catch
                {

                }
            }
        }
    }
    #region Send msg to MSMQ
    /// <summary>
    /// Prepares the quarter folder and picks the queue with the fewest messages. It places the
    /// challan (.csi) file, sends the job message, then records an active acknowledgement. Any
    /// early return leaves the queue untouched and saves no acknowledgement.
    /// </summary>
    private void SendMessageToQueue()
    {
        string ServPath = this.Server.MapPath("~"); 
        int BranchID = SessionHelper.Current.SelectedBranchID;
        int ifinyear = Common.ConvertToInt(SessionHelper.Current.FinYear);
        string FinYear = Common.ConvertToString(ifinyear) + "-" + Common.ConvertToString(ifinyear + 1).Substring(2);
        string lastpath = "";
        // Each level is created in turn, so the full quarter path exists before .csi files are
        // listed or saved in it.
        lastpath = ServPath + "\\UserFiles";
        CreateFolder(lastpath);
        lastpath = lastpath + "\\" + FinYear;
        CreateFolder(lastpath);
        lastpath = lastpath + "\\" + BranchID;
        CreateFolder(lastpath);
        lastpath = lastpath + "\\Correction";
        CreateFolder(lastpath);
        lastpath = lastpath + "\\" + _formType;
        CreateFolder(lastpath);
        lastpath = lastpath + "\\Q" + (int)_quarter;
        CreateFolder(lastpath);

        MessageQueue messageQueue = null;
        Message message = null;
        int formId = (int)_formType;
        string branchName = SessionHelper.Current.BranchName;
        int quarterNo = (int)_quarter;
        string connString = ConfigurationManager.ConnectionStrings["System.Data.SqlClient"].ConnectionString;
        SqlConnectionStringBuilder csb = new SqlConnectionStringBuilder(connString);
        // When ConnectionStringEncrypted is "1", the configured password is Base64 text. It is
        // decoded as ASCII, and the connection string is rebuilt from data source, pool size,
        // user, password and catalog only, with MARS enabled.
        if (ConfigurationManager.AppSettings["ConnectionStringEncrypted"] != null)
        {
            string connectionStringEncrypted = ConfigurationManager.AppSettings["ConnectionStringEncrypted"];
            if (connectionStringEncrypted == "1")
            {
                byte[] bytes = Convert.FromBase64String(csb.Password);
                csb.Password = Encoding.ASCII.GetString(bytes);
                connString = "Data Source=" + csb.DataSource + ";Max Pool Size=" + csb.MaxPoolSize + ";User Id=" + csb.UserID +
                             ";Pwd=" + csb.Password + ";MultipleActiveResultSets=TRUE;initial catalog=" + csb.InitialCatalog;
            }
        }
        // The job description is one caret-separated string: site path, branch id, form id, branch
        // name, quarter, connection string, financial year and revision number.
        string messageText = ServPath + "^" + BranchID + "^" + formId + "^" + branchName + "^" + quarterNo + "^" +
                                   connString + "^" + SessionHelper.Current.FinYear + "^" + hdnReviseNumber.Value;
        string queuePath = ConfigurationManager.AppSettings["MSMQCorrName"];
        message = new Message(messageText);
        List<int> lstMessageCount = new List<int>();
        try
        {
            // Candidate queues are the configured name with suffixes 51 to 100, giving 50 entries.
            // A missing queue is recorded as int.MaxValue so it is never preferred over an
            // existing one.
            for (int ctrQueue = 51; ctrQueue <= 100; ctrQueue++)
            {
                if (MessageQueue.Exists(queuePath + ctrQueue))
                {
                    messageQueue = new MessageQueue(queuePath + ctrQueue);
                    lstMessageCount.Add(messageQueue.GetAllMessages().Length);
                }
                else
                {
                    lstMessageCount.Add(int.MaxValue);
                }
            }
            int queueIndex = 0;
            if (lstMessageCount.Count > 0)
            {
                // IndexOf returns the first minimum. For counts 4, 1, 1 the index is 1, so suffix
                // 52 is used. If no queue exists, all entries are int.MaxValue and suffix 51 is
                // chosen.
                queueIndex = lstMessageCount.IndexOf(lstMessageCount.Min());
            }

            queuePath = queuePath + (queueIndex + 51);
            messageQueue = new MessageQueue(queuePath);

            // Old .csi files are removed first, so only the file saved or downloaded below is in
            // the folder when the job runs.
            foreach (string csiFile in Directory.GetFiles(lastpath, "*.csi"))
            {
                File.Delete(csiFile);
            }

            if (fileUpload.HasFile == true)
            {
                // The extension check ignores case. A wrong extension stops here, after the old
                // .csi files were already deleted and before any message is sent.
                if (Path.GetExtension(fileUpload.FileName).Equals(".csi", StringComparison.OrdinalIgnoreCase) == false)
                {
                    ShowAlertMessage("Upload only .csi extension file");
                    return;
                }
                else
                {
                    // Uploaded and downloaded challan files share this name, UP<form>Q<n>.csi, in
                    // the quarter folder.
                    fileUpload.SaveAs(lastpath + "\\UP" + _formType.ToString() + "Q" + (int)_quarter + ".csi");

                    var c2Ch = new CorrectionFacade().GetC2ChallanDetails(BranchID, Convert.ToInt16(_formType), Convert.ToInt16(_quarter), ifinyear);
                    var c3Ch = new CorrectionFacade().GetC3ChallanDetails(BranchID, Convert.ToInt16(_formType), Convert.ToInt16(_quarter), ifinyear);

                    // The deductor name check runs only when C2 or C3 challan details exist for
                    // this branch, form, quarter and year.
                    if (c2Ch.Count > 0 || c3Ch.Count > 0)
                    {
                        checkDeductorName(lastpath);
                    }

                }
            }
            else
            {
                if (chkCIN.Checked == true)
                {
                    var TAN = new CorrectionFacade().GetCorrDeductorTAN(SessionHelper.Current.SelectedBranchID, (int)_formType, (int)_quarter);
                    var month = "04";
                    var day = "01";
                    var year1 = Convert.ToInt32(SessionHelper.Current.FinYear);
                    var year2 = year1.ToString();
                    // The search window starts on 1 April of the financial year. It ends 720 days
                    // later or today, whichever is earlier. For 2023, 720 days after 01-04-2023 is
                    // 21-03-2025.
                    var searchToDate = new DateTime(year1, Convert.ToInt32(month), Convert.ToInt32(day));
                    searchToDate = (searchToDate.AddDays(720) > DateTime.Now) ? DateTime.Now : searchToDate.AddDays(720);

                    foreach (string csiFile in Directory.GetFiles(lastpath, "*.csi"))
                    {
                        File.Delete(csiFile);
                    }


                    // The end date is formatted as ddMMyyyy and sliced into day, month and year
                    // parts for the separate query fields.
                    var challandate = searchToDate.ToString("ddMMyyyy");
                    var strday = challandate.Substring(0, 2);
                    var strmonth = challandate.Substring(2, 2);
                    var stryear = challandate.Substring(4, 4);
                    var csiSearchUrl = string.Empty;
                    csiSearchUrl = ConfigurationManager.AppSettings["CsiSearchUrl"];
                    csiSearchUrl += "TAN_NO=" + TAN + "&TAN_FROM_DT_DD=" + day + "&TAN_FROM_DT_MM=" + month + "&TAN_FROM_DT_YY=" + year2 + "&TAN_TO_DT_DD=" + strday + "&TAN_TO_DT_MM=" + strmonth +
                                "&TAN_TO_DT_YY=" + stryear + "&" + "HIDDEN_TAN_FROM_DT_DD=" + day + "&HIDDEN_TAN_FROM_DT_MM=" + month + "&HIDDEN_TAN_TO_DT_DD=" + strday +
                                "&HIDDEN_TAN_TO_DT_MM=" + strmonth + "&HIDDEN_TAN_TO_DT_YY=" + "&appUser=T&submit=Download Challan file&appUser=T";

                    var cinFile = lastpath + "\\UP" + _formType.ToString() + "Q" + (int)_quarter + ".csi";
                    using (var client = new WebClient())
                    {
                        try
                        {
                            // A failed download alerts the user and returns, so no message is
                            // queued and no acknowledgement is saved.
                            client.DownloadFile(csiSearchUrl, cinFile);
                        }
                        catch
                        {
                            ShowAlertMessage("Error occcured while downloading CSI file." + "\\n" + "Please provide the CSI file manualy.");
                            return;
                        }
                    }

                    if (File.Exists(cinFile))
                    {
                        var readcsifile = File.ReadAllText(cinFile);
                        // A response containing "<HTML>" is taken as an error page rather than
                        // challan data. The check is case-sensitive.
                        if (readcsifile.Contains("<HTML>"))
                        {
                            ShowAlertMessage("File downloaded is not valid,due to one of the following reasons" + "\\n" +
                                "a) Financial year mismatching." + "\\n" +
                                "b) Invalid TAN of deductor." + "\\n" + "\\n" +
                                "Please select proper financial year or enter valid TAN and try again.");
                            return;
                        }

                        var c2Ch = new CorrectionFacade().GetC2ChallanDetails(BranchID, Convert.ToInt16(_formType), Convert.ToInt16(_quarter), ifinyear);
                        var c3Ch = new CorrectionFacade().GetC3ChallanDetails(BranchID, Convert.ToInt16(_formType), Convert.ToInt16(_quarter), ifinyear);

                        if (c2Ch.Count > 0 || c3Ch.Count > 0)
                        {
                            checkDeductorName(lastpath);
                        }
                    }
                }
            }

            // The exclude-PAN flag for the branch must be updated successfully before the job is
            // queued. Otherwise the user is asked to refresh.
            bool flagupdatestatus = new EReturnFacade().UpdateIsExcludePAN(SessionHelper.Current.SelectedBranchID, true);

            if (flagupdatestatus == false)
            {
                ShowAlertMessage("e-Return failed,refresh and continue");
                return;
            }

            messageQueue.Send(message);

            // The number of messages now in the chosen queue drives the wait estimate shown below.
            int messageCount = GetMessagesCount(queuePath);

            Acknowledgement acknow = new Acknowledgement();
            acknow.AckID = -2;
            acknow.BranchID = SessionHelper.Current.SelectedBranchID;
            acknow.FormID = Convert.ToInt16(_formType);
            acknow.QuarterID = Convert.ToInt16(_quarter);
            acknow.EReturnGeneratedDate = DateTime.Now;
            acknow.IsValid = true;
            acknow.RRNO = hdnOrgPRN.Value;
            // IsRequestActive is the flag btnCorrectioneReturn_Click checks to refuse further
            // requests while this job is pending.
            acknow.IsRequestActive = true;
            acknow.RRDate = Common.ConvertToDateTime(hdnFiledDate.Value);
            acknow.IsNillReturn = Convert.ToBoolean(this.ViewState["isNillReturn"]);
            new AcknowledgementFacade().SaveAcknowledgementDetail(acknow);
            Session["ClearAndStart"] = "0";
            // messageCount / 10 is integer division. For example, 25 messages give 2 minutes, and
            // fewer than 10 messages give 1 minute.
            ShowAlertMessage("Correction e-Return request has been accepted." + "\\n" +
                 "It will take around " + (messageCount / 10 < 1 ? 1 : Math.Round(Convert.ToDouble(messageCount / 10))) + " minute(s) to process. " + "\\n" + "\\n"
                 + "You can wait for the process to complete or come back to this page later." + "\\n" + "\\n"
                 + @"Click on""Get Files"" button to view the Generated Files.");
        }
        catch (Exception ex)
        {
            // The exception message is written to log.txt in the quarter folder, replacing any
            // earlier log. The user sees only a generic failure alert.
            File.WriteAllText(lastpath + "\\log.txt", ex.Message);
            ShowAlertMessage("e-Return failed.");
        }
    }
    #endregion
    #endregion
 }
