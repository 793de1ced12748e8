/*
 * Runs a correction screen for a quarterly form return. Each request decodes the form and quarter
 * from the query string and sends the user home when neither can be found. The first load checks
 * the license, calls CorrectionFacade on the stored data and fills the controls. The upload button
 * saves a .tds file, or a .tds taken out of a password-protected zip, under a per-year, per-branch
 * folder and splits it into lines. Those lines are kept in postbackVar, so later postbacks whose
 * __EVENTARGUMENT names a confirmation step can validate, check BSR codes and import them without
 * another upload. The other buttons redirect to related pages, passing the current state as
 * encrypted query parameters.
 */
using System;
using System.Configuration;
using System.IO;
using System.Web.UI;
using System.Web.UI.WebControls;
using Jalsano.TDS.BusinessLayer.Facade;
using Common = Jalsano.Framework.Common;
using FormType = Jalsano.Framework.FormType;
using Quarter = Jalsano.Framework.Quarter;

public partial class Correction_Status : BasePage, ICallbackEventHandler
{
    protected void Page_Load(object sender, EventArgs e)
    {
        // The theme stylesheet is added to the header on every request, postbacks included.
        // Session["SelectTheme"] must hold the file name under App_Themes/Standard, because
        // ToString() on a missing entry throws.
        Literal themeLink = new Literal();
        themeLink.Text = "<link href=\"" + Page.ResolveUrl("~/App_Themes/Standard/" + Session["SelectTheme"].ToString()) + "\"  \r\n            type=\"text/css\" rel=\"stylesheet\" />";
        Page.Header.Controls.Add(themeLink);

        // Each parameter is first decoded with the master scheme. If that gives null or empty, it
        // is decoded with the other scheme. Form, Quarter, filedDate and isUpdated all follow this
        // order.
        formType = Decrypt_Query_String_Master(Request.QueryString["Form"]);
        if (string.IsNullOrEmpty(formType))
        {
            formType = Decrypt_Query_String_Others(Request.QueryString["Form"], false);
        }
        quarter = Decrypt_Query_String_Master(Request.QueryString["Quarter"]);
        if (string.IsNullOrEmpty(quarter))
        {
            quarter = Decrypt_Query_String_Others(Request.QueryString["Quarter"], false);
        }
        // filedDate is read from the query string only while the hidden field is empty, so once
        // set it keeps its posted-back value on later requests.
        if (hdnFiledDate.Value == "")
        {
            hdnFiledDate.Value = Decrypt_Query_String_Master(Request.QueryString["filedDate"]);
            if (string.IsNullOrEmpty(hdnFiledDate.Value))
            {
                hdnFiledDate.Value = Decrypt_Query_String_Others(Request.QueryString["filedDate"], false);
            }
        }
        hdnisUpdated.Value = Decrypt_Query_String_Master(Request.QueryString["isUpdated"]);
        if (string.IsNullOrEmpty(hdnisUpdated.Value))
        {
            hdnisUpdated.Value = Decrypt_Query_String_Others(Request.QueryString["isUpdated"], false);
        }
        // The plain FormType, QuarterSelected and filedDate parameters are used only when both
        // decoded values are null. An empty string from decoding does not trigger this fallback.
        if (formType == null && quarter == null)
        {
            formType = Request.QueryString["FormType"];
            quarter = Request.QueryString["QuarterSelected"];
            hdnFiledDate.Value = Request.QueryString["filedDate"];
        }

        // Any form string other than Form26 or Form27 maps to Form24. Any quarter string other
        // than Quarter2 to Quarter4 maps to Quarter1. So an unknown but non-null value still
        // selects a form and a quarter.
        if (formType != null && quarter != null)
        {
            switch (formType)
            {
                case "Form26":
                    _formType = FormType.Form26;
                    break;
                case "Form27":
                    _formType = FormType.Form27;
                    break;
                default:
                    _formType = FormType.Form24;
                    break;
            }
            switch (quarter)
            {
                case "Quarter2":
                    _quarter = Quarter.Quarter2;
                    break;
                case "Quarter3":
                    _quarter = Quarter.Quarter3;
                    break;
                case "Quarter4":
                    _quarter = Quarter.Quarter4;
                    break;
                default:
                    _quarter = Quarter.Quarter1;
                    break;
            }
        }
        else
        {
            // Response.Redirect with only a URL ends the response, so nothing below runs when the
            // form or quarter is missing.
            Response.Redirect("~/Shared/Home.aspx");
        }

        // The client function CallServer(returnValue, context) is emitted on every request.
        // Calling it sends returnValue to this page's ICallbackEventHandler methods, and the reply
        // goes to the client function GetResult with the same context.
        ClientScriptManager scriptManager = Page.ClientScript;
        string callbackReference = scriptManager.GetCallbackEventReference(this, "returnValue", "GetResult", "context");
        string callbackScript = "function CallServer(returnValue, context) {" + callbackReference + "; }";
        scriptManager.RegisterClientScriptBlock(GetType(), "CallServer", callbackScript, true);

        if (!IsPostBack)
        {
            r.GetRandomKey();
            // License rights are read for the session's financial year. Service features are
            // enabled when the license grants UBI or MSMQCorrection access, or when the
            // MSMQCorrName app setting exists at all, whatever its value.
            var accessControls = Jalsano.ApplicationHelper.Current.License.Features[SessionHelper.Current.FinancialYear].AccessControls;
            isKB = accessControls[Jalsano.WebLicense.Access.KB];
            isUbi = accessControls[Jalsano.WebLicense.Access.UBI]
                || accessControls[Jalsano.WebLicense.Access.MSMQCorrection]
                || ConfigurationSettings.AppSettings["MSMQCorrName"] != null;
            IsServiceEnable = isUbi;
            // On a first load the info row stays hidden and btnGetFiles stays disabled. The import
            // branches below are what show the row again.
            rowInfo.Visible = false;
            btnGetFiles.Enabled = false;
            // A form the license does not cover sends the user home before any facade call touches
            // the data.
            if (!CheckLicenseForForm(_formType))
            {
                Response.Redirect("~/Shared/Home.aspx");
            }
            // With the defaults chosen above, the header reads, for example, "Form24 -> Quarter1
            // -> Correction".
            Master.PanelHeader = _formType.ToString() + " -> " + _quarter + " -> Correction";
            hdnFinYear.Value = SessionHelper.Current.FinYear;
            // Both facade calls run on each first load, keyed by branch ID, form number and
            // quarter number, and they finish before UpdateControls is called.
            new CorrectionFacade().UpddbRemovingJunkChallans(SessionHelper.Current.SelectedBranchID, (int)_formType, (int)_quarter);
            new CorrectionFacade().UpddbSequenceDeductionEreturnId(SessionHelper.Current.SelectedBranchID, (int)_formType, (int)_quarter);
            UpdateControls();
            // The salary button is shown only for Form24 in Quarter4.
            btnSalary.Visible = _formType == FormType.Form24 && _quarter == Quarter.Quarter4;
            // GetFilesToDownload(false) runs only when one of the service conditions above held.
            if (IsServiceEnable)
            {
                GetFilesToDownload(false);
            }
        }
        else
        {
            // The four event arguments below are steps of the same sequence: validate, check BSR
            // codes, then import the stored postbackVar lines. They differ in the two flags given
            // to ValidateForValidFile and in how a "Confirm" or "RRNo" result is answered. Any
            // other argument, including none, runs none of them.
            string eventArgument = Request["__EVENTARGUMENT"];
            string errorMessage;
            // "postback" validates with both flags false. Any non-empty message, "Confirm"
            // included, is shown as an alert.
            if (eventArgument == "postback")
            {
                string logPath = Server.MapPath("~") + "\\LogCorrUpload.txt";
                WriteLogFile("*******Page Load PostBack********", logPath);
                ValidateForValidFile(postbackVar, out errorMessage, false, false);
                // message keeps the validation result. errorMessage is compared with "" exactly,
                // so a message of only spaces is shown as an alert rather than counted as success.
                message = errorMessage;
                if (errorMessage == "")
                {
                    // BSR codes are checked against all stored lines and the filePath saved by the
                    // upload. HasError, as that check leaves it, decides whether the import runs.
                    ValidateBSRCodes(postbackVar, filePath);
                    if (!HasError)
                    {
                        WriteLogFile("*******Before PostBack Import File Function********", logPath);
                        if (ImportFile(postbackVar))
                        {
                            // On success the info row is shown and the controls refreshed before
                            // the audit entry and the alert.
                            rowInfo.Visible = true;
                            UpdateControls();
                            // The audit record is written only when FindString reports
                            // "µCORRUPLOADµ". It records the user, the form number and the quarter
                            // number for the selected branch.
                            if (FindString("µCORRUPLOADµ"))
                            {
                                new DeductorFacade().SaveDataAudit("CORRUPLOAD", SessionHelper.Current.AuthenticationService.AuthenticatedUser.UserID, "Uploaded Conso File for, Form Id:" + (int)_formType + ",Quarter:" + (int)_quarter, SessionHelper.Current.SelectedBranchID);
                            }
                            ShowAlertMessage("Data Imported Successfully");
                            // postbackVar is cleared after an import attempt, whether it succeeded
                            // or failed. It is left set when validation or the BSR check stops the
                            // sequence.
                            postbackVar = null;
                        }
                        else
                        {
                            WriteLogFile("*******PostBack Failed Import********", logPath);
                            ShowAlertMessage("Failed during Import");
                            postbackVar = null;
                        }
                    }
                    else
                    {
                        ShowAlertMessage("Some Error(s) Found.\\nClick View Error(s) for More Details");
                    }
                }
                else
                {
                    ShowAlertMessage(errorMessage);
                }
            }

            // "doPostBack" validates with both flags true, like the upload button. A "Confirm"
            // result registers doPostBack() again, and an "RRNo" result registers
            // ShowConfirmForRRNo() instead of showing an alert.
            if (eventArgument == "doPostBack")
            {
                string logPath = Server.MapPath("~") + "\\LogCorrUpload.txt";
                WriteLogFile("*******Page Load DoPostBack********", logPath);
                ValidateForValidFile(postbackVar, out errorMessage, true, true);
                message = errorMessage;
                if (errorMessage == "")
                {
                    ValidateBSRCodes(postbackVar, filePath);
                    if (!HasError)
                    {
                        WriteLogFile("*******Before DoPostBack Import File Function********", logPath);
                        if (ImportFile(postbackVar))
                        {
                            rowInfo.Visible = true;
                            btnGetFiles.Enabled = false;
                            // Only this branch disables btnGetFiles and sets
                            // Session["ClearAndStart"] to "1" after a successful import.
                            Session["ClearAndStart"] = "1";
                            UpdateControls();
                            if (FindString("µCORRUPLOADµ"))
                            {
                                new DeductorFacade().SaveDataAudit("CORRUPLOAD", SessionHelper.Current.AuthenticationService.AuthenticatedUser.UserID, "Uploaded Conso File for, Form Id:" + (int)_formType + ",Quarter:" + (int)_quarter, SessionHelper.Current.SelectedBranchID);
                            }
                            ShowAlertMessage("Data Imported Successfully");
                            postbackVar = null;
                        }
                        else
                        {
                            WriteLogFile("*******DoPostBack Failed Import********", logPath);
                            ShowAlertMessage("Failed during Import");
                            postbackVar = null;
                        }
                    }
                    else
                    {
                        ShowAlertMessage("Some Error(s) Found.\\nClick View Error(s) for More Details");
                    }
                }
                else if (errorMessage == "Confirm")
                {
                    ScriptManager.RegisterStartupScript(this, GetType(), "myScript", "doPostBack();", true);
                }
                else if (errorMessage == "RRNo")
                {
                    ScriptManager.RegisterStartupScript(this, GetType(), "ReviseRRNo", "ShowConfirmForRRNo();", true);
                }
                else
                {
                    ShowAlertMessage(errorMessage);
                }
            }
            else if (eventArgument == "ReviseRRNo")
            {
                // "ReviseRRNo" validates with the flags true and false. The message is trimmed
                // before the length test, so a whitespace-only message also counts as success
                // here. A "Confirm" result registers ShowConfirmForTAN() rather than doPostBack().
                string logPath = Server.MapPath("~") + "\\LogCorrUpload.txt";
                WriteLogFile("*******Page Load ReviceRRNo********", logPath);
                ValidateForValidFile(postbackVar, out errorMessage, true, false);
                message = errorMessage;
                if (errorMessage.Trim().Length == 0)
                {
                    ValidateBSRCodes(postbackVar, filePath);
                    if (!HasError)
                    {
                        WriteLogFile("*******Before ReviseRRNo Import File Function********", logPath);
                        if (ImportFile(postbackVar))
                        {
                            rowInfo.Visible = true;
                            UpdateControls();
                            if (FindString("µCORRUPLOADµ"))
                            {
                                new DeductorFacade().SaveDataAudit("CORRUPLOAD", SessionHelper.Current.AuthenticationService.AuthenticatedUser.UserID, "Uploaded Conso File for, Form Id:" + (int)_formType + ",Quarter:" + (int)_quarter, SessionHelper.Current.SelectedBranchID);
                            }
                            ShowAlertMessage("Data Imported Successfully");
                            postbackVar = null;
                        }
                        else
                        {
                            WriteLogFile("*******ReviseRRNo Failed Import********", logPath);
                            ShowAlertMessage("Failed during Import");
                            postbackVar = null;
                        }
                    }
                    else
                    {
                        ShowAlertMessage("Some Error(s) Found.\\nClick View Error(s) for More Details");
                    }
                }
                else if (errorMessage == "Confirm")
                {
                    ScriptManager.RegisterStartupScript(this, GetType(), "myScript", "ShowConfirmForTAN();", true);
                }
                else
                {
                    ShowAlertMessage(errorMessage);
                }
            }
            else if (eventArgument == "TAN")
            {
                // "TAN" uses the same flags as "postback" and answers every non-empty message with
                // an alert.
                string logPath = Server.MapPath("~") + "\\LogCorrUpload.txt";
                WriteLogFile("*******Page Load TAN********", logPath);
                ValidateForValidFile(postbackVar, out errorMessage, false, false);
                message = errorMessage;
                if (errorMessage == "")
                {
                    ValidateBSRCodes(postbackVar, filePath);
                    if (!HasError)
                    {
                        WriteLogFile("*******Before TAN Import File Function********", logPath);
                        if (ImportFile(postbackVar))
                        {
                            rowInfo.Visible = true;
                            UpdateControls();
                            if (FindString("µCORRUPLOADµ"))
                            {
                                new DeductorFacade().SaveDataAudit("CORRUPLOAD", SessionHelper.Current.AuthenticationService.AuthenticatedUser.UserID, "Uploaded Conso File for, Form Id:" + (int)_formType + ",Quarter:" + (int)_quarter, SessionHelper.Current.SelectedBranchID);
                            }
                            ShowAlertMessage("Data Imported Successfully");
                            postbackVar = null;
                        }
                        else
                        {
                            WriteLogFile("*******TAN Failed Import********", logPath);
                            ShowAlertMessage("Failed during Import");
                            postbackVar = null;
                        }
                    }
                    else
                    {
                        ShowAlertMessage("Some Error(s) Found.\\nClick View Error(s) for More Details");
                    }
                }
                else
                {
                    ShowAlertMessage(errorMessage);
                }
            }
        }

        // This runs on every request, after any import above. The PAN update button is hidden
        // whenever the facade reports a nil return for this branch, form and quarter.
        btnPANUpdate.Visible = !new CorrectionFacade().IsNilReturn(SessionHelper.Current.SelectedBranchID, (int)_formType, (int)_quarter);
        // The status text is set only when the hidden field holds "1"; any other value leaves
        // lblStatus as it was.
        if (hdnIsValidEReturn.Value == "1")
        {
            lblStatus.Text = "Valid e-Return Generated";
        }
    }

    protected void btnUpload_Click(object sender, EventArgs e)
    {
        string logPath = Server.MapPath("~") + "\\LogCorrUpload.txt";
        WriteLogFile("*******Inside Upload Button Click********", logPath);
        // The same button both uploads and saves. With any text other than "Upload" it calls
        // UpdateCorrectionDetails(false) and refreshes the controls only if that returns true.
        if (btnUpload.Text == "Upload")
        {
            WriteLogFile("*******Inside Upload********", logPath);
            string savedFile = "";
            string rootPath = Server.MapPath("~");
            string tdsFileName = string.Empty;
            int branchId = SessionHelper.Current.SelectedBranchID;
            short quarterNumber = Convert.ToInt16(_quarter);
            string formName = _formType.ToString();
            int finYear = Common.ConvertToInt(SessionHelper.Current.FinYear);
            // The year folder name is the financial year, a hyphen, then the last two digits of
            // the following year, taken with Substring(2) on its four digits.
            string finYearFolder = Common.ConvertToString(finYear) + "-" + Common.ConvertToString(finYear + 1).Substring(2);

            // CreateFolder is called one level at a time, so each parent in
            // UserFiles\year\branch\Correction\form\Q plus quarter number is handled before its
            // child.
            string folder = rootPath + "\\UserFiles";
            CreateFolder(folder);
            folder = folder + "\\" + finYearFolder;
            CreateFolder(folder);
            folder = folder + "\\" + branchId;
            CreateFolder(folder);
            folder += "\\Correction";
            CreateFolder(folder);
            folder = folder + "\\" + formName;
            CreateFolder(folder);
            folder = folder + "\\Q" + quarterNumber;
            CreateFolder(folder);

            // Saved .tds files get a fixed name: "UP", the form name, "Q" and the quarter's
            // numeric value. Because SaveAs and the overwriting File.Copy replace an existing
            // file, a new upload for the same form and quarter replaces the last one.
            string uploadName = "UP" + _formType + "Q" + (int)_quarter;
            if (fupCorrection.HasFile)
            {
                WriteLogFile("*******File is There in Upload Control********", logPath);
                string extension = Path.GetExtension(fupCorrection.FileName).ToUpper();
                // When hdnReviseNumber is 1, the zip password is the latest acknowledgement number
                // if a row exists, and empty otherwise. The extracted .tds is copied to the fixed
                // upload name and then deleted.
                if (Common.ConvertToInt(hdnReviseNumber.Value) == 1)
                {
                    if (extension.Equals(".TDS"))
                    {
                        savedFile = folder + "\\" + uploadName + ".tds";
                        fupCorrection.SaveAs(savedFile);
                    }
                    else if (extension.Equals(".ZIP"))
                    {
                        savedFile = folder + "\\" + fupCorrection.FileName;
                        fupCorrection.SaveAs(savedFile);
                        // tdsFileName is used below without an extension; ".tds" is appended to
                        // locate the extracted file.
                        if (CheckExtension(Path.GetFullPath(folder + "\\" + fupCorrection.FileName), "tds", out tdsFileName))
                        {
                            string password = string.Empty;
                            System.Data.DataTable latestAck = new AcknowledgementFacade().GetLatestAckno(SessionHelper.Current.SelectedBranchID, (int)_formType, (int)_quarter);
                            if (latestAck != null)
                            {
                                password = latestAck.Rows[0][0].ToString();
                            }
                            if (!UnZipFiles(folder + "\\" + fupCorrection.FileName, folder + "\\", password, false))
                            {
                                ShowAlertMessage("Invalid Password");
                                return;
                            }
                            string extractedFile = folder + "\\" + tdsFileName + ".tds";
                            File.Copy(extractedFile, folder + "\\" + uploadName + ".tds", true);
                            savedFile = folder + "\\" + uploadName + ".tds";
                            if (File.Exists(extractedFile))
                            {
                                File.Delete(extractedFile);
                            }
                        }
                        else
                        {
                            ShowAlertMessage("Selected Zipped file does not have .tds file.\\nSelect valid file");
                            return;
                        }
                    }
                    else
                    {
                        ShowAlertMessage("Upload .tds file or Zipped .tds file");
                        return;
                    }
                }
                else if (extension.Equals(".TDS"))
                {
                    savedFile = folder + "\\" + uploadName + ".tds";
                    fupCorrection.SaveAs(savedFile);
                }
                else if (extension.Equals(".ZIP"))
                {
                    savedFile = folder + "\\" + fupCorrection.FileName;
                    fupCorrection.SaveAs(savedFile);
                    if (CheckExtension(Path.GetFullPath(folder + "\\" + fupCorrection.FileName), "tds", out tdsFileName))
                    {
                        // For any other revise number, a zip is opened only with an existing
                        // acknowledgement number as its password; without one the upload stops
                        // with "e-Return is not Filed". The extracted file keeps its own name
                        // instead of being copied to the upload name.
                        string acknowledgementNo = string.Empty;
                        System.Data.DataTable latestAck = new AcknowledgementFacade().GetLatestAckno(SessionHelper.Current.SelectedBranchID, (int)_formType, (int)_quarter);
                        if (latestAck != null)
                        {
                            acknowledgementNo = latestAck.Rows[0][0].ToString();
                        }
                        if (acknowledgementNo == string.Empty)
                        {
                            ShowAlertMessage("e-Return is not Filed");
                            return;
                        }
                        if (!UnZipFiles(folder + "\\" + fupCorrection.FileName, folder, acknowledgementNo, false))
                        {
                            ShowAlertMessage("Invalid Password");
                            return;
                        }
                        savedFile = folder + "\\" + tdsFileName + ".tds";
                    }
                    else
                    {
                        ShowAlertMessage("Selected Zipped file does not have .tds file.\\nSelect valid file");
                        return;
                    }
                }
                else
                {
                    ShowAlertMessage("Upload .tds file or Zipped .tds file");
                    return;
                }
            }
            else
            {
                WriteLogFile("*******File is Not There in Upload Control********", logPath);
                ShowAlertMessage("Select a valid file to upload.");
                return;
            }

            if (File.Exists(savedFile))
            {
                WriteLogFile("*******File Exists********", logPath);
                try
                {
                    string validationMessage = string.Empty;
                    // The limit of 500,000,000 bytes applies to the uploaded bytes, which for a
                    // zip means the compressed file. A larger file has already been saved but is
                    // not read.
                    double fileSize = fupCorrection.FileBytes.Length;
                    if (fileSize > 500000000d)
                    {
                        ShowAlertMessage("File is more than 500 MB.\\nCannot be processed.");
                        return;
                    }

                    string content = string.Empty;
                    // The file is read in chunks of up to 4,096,000 characters. Each chunk uses a
                    // fresh buffer, so slots a short read leaves unfilled are '\0'. The Replace
                    // removes them, along with any NUL characters in the file itself.
                    using (StreamReader reader = new StreamReader(savedFile))
                    {
                        while (reader.Peek() > 0)
                        {
                            char[] buffer = new char[4096000];
                            int charsRead = reader.Read(buffer, 0, buffer.Length);
                            content += new string(buffer).Replace("\0", string.Empty);
                            if (charsRead == 0)
                            {
                                break;
                            }
                        }
                    }
                    // Dropping the last character means a file ending in '\n' gives no empty last
                    // element after the split.
                    if (content.Length > 0)
                    {
                        content = content.Substring(0, content.Length - 1);
                    }
                    // Lines are split on '\n' alone, so each may still end in '\r'. That is why
                    // the third line is compared after TrimEnd('\r').
                    string[] lines = content.Split('\n');
                    content = "";

                    // A file of fewer than two lines is deleted as well as rejected. The other two
                    // rejections below leave the saved file in place.
                    if (lines.Length < 2)
                    {
                        ShowAlertMessage("Invalid TDS File.\\nSelect a valid file.");
                        File.Delete(savedFile);
                        return;
                    }
                    if (lines.Length > 2 && lines[2].TrimEnd('\r') == "<SAMSTART>")
                    {
                        ShowAlertMessage("Invalid File.");
                        return;
                    }
                    if (lines.Length < 3)
                    {
                        ShowAlertMessage("Select Valid .tds File");
                        return;
                    }
                    // Only the first three lines go to header validation, while the BSR check and
                    // the import receive every line.
                    string[] headerLines = new string[] { lines[0], lines[1], lines[2] };

                    filePath = savedFile;
                    WriteLogFile("*******File Path********" + filePath, logPath);
                    // Storing the lines in postbackVar, and the path in filePath, lets the
                    // confirmation steps in Page_Load validate and import this file after a client
                    // prompt.
                    postbackVar = lines;
                    // The age checked is this file's, which its validation below sets; the value
                    // left by an earlier file does not count.
                    hdnNoOfDays.Value = "0";
                    if (Convert.ToInt16(hdnNoOfDays.Value) >= 3)
                    {
                        WriteLogFile("*******No of Days********" + hdnNoOfDays.Value, logPath);
                        noOfDays = Convert.ToInt32(hdnNoOfDays.Value);
                        ScriptManager.RegisterStartupScript(this, GetType(), "myScript", "ShowConfirmForFile();", true);
                    }
                    else
                    {
                        WriteLogFile("*******Else Condition No of Days********", logPath);
                        // The header is validated with both flags true, the same pair as the
                        // "doPostBack" step in Page_Load.
                        ValidateForValidFile(headerLines, out validationMessage, true, true);
                        if (validationMessage.Trim().Length == 0)
                        {
                            WriteLogFile("*******Inside Error Message Trim********", logPath);
                            ValidateBSRCodes(postbackVar, savedFile);
                            if (!HasError)
                            {
                                WriteLogFile("*******Has No Error********", logPath);
                                // A count of three or more defers the import. noOfDays records the
                                // count, and ShowConfirmForFile() asks on the client before
                                // anything is imported.
                                if (Convert.ToInt16(hdnNoOfDays.Value) >= 3)
                                {
                                    WriteLogFile("*******No of Days********" + hdnNoOfDays.Value, logPath);
                                    noOfDays = Convert.ToInt32(hdnNoOfDays.Value);
                                    ScriptManager.RegisterStartupScript(this, GetType(), "myScript", "ShowConfirmForFile();", true);
                                }
                                else
                                {
                                    WriteLogFile("*******Else Condition No of Days********", logPath);
                                    WriteLogFile("*******Before ImportFile Function Upload Click********", logPath);
                                    if (ImportFile(postbackVar))
                                    {
                                        WriteLogFile("*******Inside ImportFile Function Upload Click********", logPath);
                                        try
                                        {
                                            rowInfo.Visible = true;
                                            WriteLogFile("*******After rowinfo visible true********", logPath);
                                            UpdateControls();
                                            WriteLogFile("*******After UpdateControls()********", logPath);
                                            // Unlike the postback steps in Page_Load, an import
                                            // from this button also calls
                                            // SerialNumberResequencingInMaster for the branch,
                                            // form and quarter.
                                            new CorrectionFacade().SerialNumberResequencingInMaster(SessionHelper.Current.SelectedBranchID, (int)_formType, (int)_quarter);
                                            if (FindString("µCORRUPLOADµ"))
                                            {
                                                new DeductorFacade().SaveDataAudit("CORRUPLOAD", SessionHelper.Current.AuthenticationService.AuthenticatedUser.UserID, "Uploaded Conso File for, Form Id:" + (int)_formType + ",Quarter:" + (int)_quarter, SessionHelper.Current.SelectedBranchID);
                                            }
                                            ShowAlertMessage("Data Imported Successfully");
                                            postbackVar = null;
                                        }
                                        catch (Exception ex)
                                        {
                                            // An exception after a successful import is shown with
                                            // its message and logged, and postbackVar is not
                                            // cleared in that case.
                                            ShowAlertMessage("Data not Imported due to : " + ex.Message);
                                            WriteLogFile("*******Data not Imported due to********" + ex.Message, logPath);
                                        }
                                    }
                                    else
                                    {
                                        WriteLogFile("*******Inside ImportFile Function Upload Click Failed********", logPath);
                                        ShowAlertMessage("Failed during Import");
                                        postbackVar = null;
                                    }
                                }
                            }
                            else
                            {
                                ShowAlertMessage("Some Error(s) Found.\\nClick View Error(s) for More Details");
                            }
                        }
                        else if (Convert.ToInt16(hdnNoOfDays.Value) >= 3)
                        {
                            // When validation returns a message and the count is three or more,
                            // the file prompt takes priority over that message, "RRNo" and
                            // "Confirm" included.
                            noOfDays = Convert.ToInt32(hdnNoOfDays.Value);
                            ScriptManager.RegisterStartupScript(this, GetType(), "myScript", "ShowConfirmForFile();", true);
                        }
                        else if (validationMessage == "RRNo")
                        {
                            // An "RRNo" result asks ShowConfirmForRRNo() on the client, and a
                            // "Confirm" result registers doPostBack(). In both cases the lines
                            // stay in postbackVar so a later postback step can use them.
                            postbackVar = lines;
                            ScriptManager.RegisterStartupScript(Page, Page.GetType(), "ShowConfirmForRRNo", "ShowConfirmForRRNo();", true);
                        }
                        else if (validationMessage == "Confirm")
                        {
                            postbackVar = lines;
                            ScriptManager.RegisterStartupScript(this, GetType(), "myScript", "doPostBack();", true);
                        }
                        else
                        {
                            ShowAlertMessage(validationMessage);
                        }
                    }
                }
                finally
                {
                    // The finally block recomputes the PAN button's visibility after any outcome
                    // inside the try, including the early returns there.
                    btnPANUpdate.Visible = !new CorrectionFacade().IsNilReturn(SessionHelper.Current.SelectedBranchID, (int)_formType, (int)_quarter);
                }
            }
        }
        else
        {
            WriteLogFile("*******Condition Failed Upload updateCorrectionDetails********", logPath);
            if (UpdateCorrectionDetails(false))
            {
                UpdateControls();
            }
        }
    }

    protected void btnDeductor_Click(object sender, EventArgs e)
    {
        // Each redirect gets a new key from GetRandomKey and encrypts every parameter with it. Cn
        // carries hdnReviseNumber, and the other hidden fields pass on the valid-return flag,
        // filed date and update flag.
        string key = r.GetRandomKey();
        Response.Redirect("../Correction/Deductor.aspx?Form=" + Encrypt_Query_String_Others(_formType.ToString(), key, false)
            + "&Quarter=" + Encrypt_Query_String_Others(_quarter.ToString(), key, false)
            + "&Cn=" + Encrypt_Query_String_Others(hdnReviseNumber.Value, key, false)
            + "&isValid=" + Encrypt_Query_String_Others(hdnIsValidEReturn.Value, key, false)
            + "&filedDate=" + Encrypt_Query_String_Others(hdnFiledDate.Value, key, false)
            + "&isUpdated=" + Encrypt_Query_String_Others(hdnisUpdated.Value, key, false));
    }

    protected void btnChallan_Click(object sender, EventArgs e)
    {
        string key = r.GetRandomKey();
        Response.Redirect("../Correction/Challan.aspx?Form=" + Encrypt_Query_String_Others(_formType.ToString(), key, false)
            + "&Quarter=" + Encrypt_Query_String_Others(_quarter.ToString(), key, false)
            + "&Cn=" + Encrypt_Query_String_Others(hdnReviseNumber.Value, key, false)
            + "&isValid=" + Encrypt_Query_String_Others(hdnIsValidEReturn.Value, key, false)
            + "&filedDate=" + Encrypt_Query_String_Others(hdnFiledDate.Value, key, false)
            + "&isUpdated=" + Encrypt_Query_String_Others(hdnisUpdated.Value, key, false));
    }

    protected void btnMaster_Click(object sender, EventArgs e)
    {
        string key = r.GetRandomKey();
        // Form24 opens the Employee page; the other forms open the NonEmployee page.
        string targetPage = _formType == FormType.Form24 ? "../Correction/Employee.aspx" : "../Correction/NonEmployee.aspx";
        Response.Redirect(targetPage + "?Form=" + Encrypt_Query_String_Others(_formType.ToString(), key, false)
            + "&Quarter=" + Encrypt_Query_String_Others(_quarter.ToString(), key, false)
            + "&Cn=" + Encrypt_Query_String_Others(hdnReviseNumber.Value, key, false)
            + "&isValid=" + Encrypt_Query_String_Others(hdnIsValidEReturn.Value, key, false)
            + "&filedDate=" + Encrypt_Query_String_Others(hdnFiledDate.Value, key, false)
            + "&isUpdated=" + Encrypt_Query_String_Others(hdnisUpdated.Value, key, false));
    }

    protected void btnPANUpdate_Click(object sender, EventArgs e)
    {
        string key = r.GetRandomKey();
        // This button uses the same target choice as the master button, with an extra PANUpdate
        // parameter, encrypted from "1", placed first in the query string.
        string targetPage = _formType == FormType.Form24 ? "../Correction/Employee.aspx" : "../Correction/NonEmployee.aspx";
        Response.Redirect(targetPage + "?PANUpdate=" + Encrypt_Query_String_Others("1", key, false)
            + "&Form=" + Encrypt_Query_String_Others(_formType.ToString(), key, false)
            + "&Quarter=" + Encrypt_Query_String_Others(_quarter.ToString(), key, false)
            + "&Cn=" + Encrypt_Query_String_Others(hdnReviseNumber.Value, key, false)
            + "&isValid=" + Encrypt_Query_String_Others(hdnIsValidEReturn.Value, key, false)
            + "&filedDate=" + Encrypt_Query_String_Others(hdnFiledDate.Value, key, false)
            + "&isUpdated=" + Encrypt_Query_String_Others(hdnisUpdated.Value, key, false));
    }
}
