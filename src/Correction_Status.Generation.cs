/*
 * Builds a correction e-return for the branch, form type and quarter held in session and page
 * state, and shows links to the files it produces. Every step works in one folder,
 * UserFiles\<yyyy-yy>\<branch>\Correction\<form>\Q<n>, which is created level by level before any
 * file is touched. GenerateCorrectionReturn first gets the challan .csi file, either by download
 * or from an upload. It then reads the waiting UP<form>Q<n>.tds file and calls the remote e-return
 * service, which writes its outputs into that folder. GetFilesToDownload rebuilds the same links
 * later from whatever files are already on disk. ValidateForValidFile, ReadTDSFile and
 * ValidateTDSFile check '^'-separated header lines. SetValues and ClearValues fill or reset the
 * file information panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Jalsano.TDS.BusinessObjects;
using System.IO;
using System.Text;
using Jalsano.Framework;
using Jalsano.TDS.BusinessLayer.Facade;
using Jalsano.TDS.BusinessObjects.EReturn;
using Jalsano.TDS.BusinessLayer.Helpers;
using System.Messaging;
using System.Xml.Serialization;
using System.Net;
using System.Xml.Schema;
using System.Security.Cryptography.X509Certificates;
using Ionic.Zip;
using System.Threading;


public partial class Correction_Status : BasePage, System.Web.SessionState.IRequiresSessionState, System.Web.UI.ICallbackEventHandler
{
    #region GenerateCorrectionReturn
    /// <summary>
    /// Runs the whole correction flow in a fixed order: folder, then challan file, then the .tds
    /// read, then the service call, then the output links. A failed download, a rejected download
    /// or a wrong upload extension sets hdnProcess to "0", shows an alert and returns before the
    /// service is called. If no file was posted on the upload path, nothing is saved, no alert is
    /// shown, and processing goes on to the .tds read.
    /// </summary>
    private void GenerateCorrectionReturn()
    {
        // The log file sits at UserFiles\LogFile_eReturn.txt under the site root. Each
        // WriteLogFile call marks how far the method got.
        string logFilePath = Server.MapPath("~");
        logFilePath += "\\UserFiles\\LogFile_eReturn.txt";
        WriteLogFile("Starting of GenerateCorrectionReturn", logFilePath);
        string BasePath = Server.MapPath("~");
        int BranchId = SessionHelper.Current.SelectedBranchID;
        int FinYearStart = Common.ConvertToInt(SessionHelper.Current.FinYear);
        // A year start of 2019 gives the folder name "2019-20". The next line gives "201920", the form
        // used in the 27A file name.
        string finyear = Common.ConvertToString(FinYearStart) + "-" + Common.ConvertToString(FinYearStart + 1).Substring(2);

        string FVUFinYear = Common.ConvertToString(FinYearStart) + Common.ConvertToString(FinYearStart + 1).Substring(2);
        string FolderPath = "";
        string InputTDSFilePath = "";
        // The TAN comes from the stored correction records for this branch, form and quarter, not
        // from the uploaded file. It is used in the 27A PDF file name.
        string TAN = new CorrectionFacade().GetCorrDeductorTAN(SessionHelper.Current.SelectedBranchID, (int)_formType, (int)_quarter);
        // CreateFolder is called after each segment is added, so every level exists before the
        // next one is appended. For year start 2019, branch 5 and quarter 2 the result is
        // UserFiles\2019-20\5\Correction\<form type name>\Q2.
        FolderPath = BasePath + "\\UserFiles";
        CreateFolder(FolderPath);
        FolderPath += @"\" + finyear;
        CreateFolder(FolderPath);
        FolderPath += @"\" + BranchId;
        CreateFolder(FolderPath);
        FolderPath += "\\Correction";
        CreateFolder(FolderPath);
        FolderPath += @"\" + _formType;
        CreateFolder(FolderPath);
        FolderPath += @"\Q" + (int)(_quarter);
        CreateFolder(FolderPath);
        // The input .tds file must already be in this folder. ReadAllLines further down throws if
        // it is missing.
        InputTDSFilePath = FolderPath + "\\UP" + _formType + "Q" + (int)(_quarter) + ".tds";
        // The challan file is downloaded only when chkCIN is ticked and isCsiFileRequired is set.
        // Otherwise the uploaded file, if there is one, is used.
        if (chkCIN.Checked && isCsiFileRequired )
        {
            string TAN1 = new CorrectionFacade().GetCorrDeductorTAN(SessionHelper.Current.SelectedBranchID, (int)_formType, (int)_quarter);
            DateTime tDate;
            // The search range always starts on 1 April of the session's financial year start.
            string month = "04";
            string day = "01";
            int FinanceYear = Convert.ToInt32(SessionHelper.Current.FinYear);
            string year = FinanceYear.ToString();
            tDate = new DateTime(FinanceYear, Convert.ToInt32(month), Convert.ToInt32(day));
            // The end of the challan search range is today when the year start plus 720 days is
            // still in the future. Otherwise it is the year start plus 720 days.
            tDate = (tDate.AddDays(720) > DateTime.Now) ? DateTime.Now : tDate.AddDays(720);
            // Earlier .csi files are removed first, so the File.Exists check below only sees a
            // file written by this download.
            foreach (string csiFile in Directory.GetFiles(FolderPath, "*.csi"))
            {
                File.Delete(csiFile);
            }
            // The end date is split into day, month and year parts for the query. For year start
            // 2019, 1 Apr 2019 plus 720 days is 21 Mar 2021, which gives "21032021", then "21",
            // "03" and "2021".
            string toDay = tDate.ToString("ddMMyyyy");
            string toDayDay = toDay.Substring(0, 2);
            string toDayMonth = toDay.Substring(2, 2);
            string toDayYear = toDay.Substring(4, 4);
            string csiSearchUrl = string.Empty;
            // The base URL comes from the CsiSearchUrl app setting. The TAN and the from and to
            // date parts are appended as query fields, with the hidden-field copies alongside
            // them.
            csiSearchUrl = System.Configuration.ConfigurationManager.AppSettings["CsiSearchUrl"];
            csiSearchUrl = csiSearchUrl + "TAN_NO=" + TAN1 + "&TAN_FROM_DT_DD=" + day + "&TAN_FROM_DT_MM=" + month + "&TAN_FROM_DT_YY=" + year + "&TAN_TO_DT_DD=" + toDayDay + "&TAN_TO_DT_MM=" + toDayMonth + "&TAN_TO_DT_YY=" + toDayYear + "&HIDDEN_TAN_FROM_DT_DD=" + day + "&HIDDEN_TAN_FROM_DT_MM=" + month + "&HIDDEN_TAN_TO_DT_DD=" + toDayDay + "&HIDDEN_TAN_TO_DT_MM=" + toDayMonth + "&HIDDEN_TAN_TO_DT_YY=&appUser=T&submit=Download Challan file&appUser=T";
            string csiPath = FolderPath + @"\UP" + _formType.ToString() + "Q" + (int)(_quarter) + ".csi";
            using (WebClient webClient = new WebClient())
            {
                try
                {
                    // DownloadFile writes the response body straight to csiPath. Any exception,
                    // such as a network or HTTP error, goes to the catch block below.
                    webClient.DownloadFile(csiSearchUrl, csiPath);
                }
                catch
                {
                    hdnProcess.Value = "0";
                    ShowAlertMessage("Error occcured while downloading CSI file.\\nPlease provide the CSI file manualy.");
                    return;
                }
            }
            if (File.Exists(csiPath))
            {
                string text = File.ReadAllText(csiPath);
                // A body containing "<HTML>" is treated as an error page rather than challan data.
                // The match is case-sensitive.
                if (text.Contains("<HTML>"))
                {
                    hdnProcess.Value = "0";
                    ShowAlertMessage("File downloaded is not valid,due to one of the following reasons\\na) Financial year mismatching.\\nb) Invalid TAN of deductor.\\n\\nPlease select proper financial year or enter valid TAN and try again.");
                    return;
                }
                // checkDeductorName runs once the .csi file is in the folder. It is called with
                // the same folder on both the download and upload paths.
                checkDeductorName(FolderPath);
            }
        }
        else
        {
            
            WriteLogFile("Before fileUpload.HasFile", logFilePath);
            // With no posted file, neither branch below runs, and the method goes on without a new
            // .csi file.
            if (fileUpload.HasFile)
            {
                 WriteLogFile("Inside fileUpload.HasFile", logFilePath);
                // The extension check ignores case, so an upload ending in ".CSI" is taken too.
                if (System.IO.Path.GetExtension(fileUpload.FileName).Equals(".csi", StringComparison.OrdinalIgnoreCase))
                {
                     WriteLogFile("Before fileUpload.SaveAs", logFilePath);
                    // The upload is saved under the same UP<form>Q<n>.csi name the download path
                    // uses, so later steps do not depend on where the file came from.
                    fileUpload.SaveAs(FolderPath + @"\UP" + _formType.ToString() + "Q" + (int)(_quarter) + ".csi");
                    checkDeductorName(FolderPath);

                }
                else
                {
                  hdnProcess.Value = "0";
                  ShowAlertMessage("Upload only .csi extension file");
                  return;

                }
            }
        }

        //Start Making Correction Return If Otherwise error occurs 
        //After Getting CIS file
        WriteLogFile("Region Uploading Challan Input file", logFilePath);
        string connstring = Jalsano.TDS.DataLayer.DataObjects.DB.ConnectionString;
        WriteLogFile("After getting Connection String", logFilePath);
        // The whole .tds file is read into lines. Only its first line is used here, through
        // ReadTDSFile.
        string[] fileContents = File.ReadAllLines(InputTDSFilePath);

        StringBuilder alertText = new StringBuilder();

        // The returned header is discarded. The call is made for its side effect of setting
        // hdnFiledDate.
        ReadTDSFile(fileContents);

        var strOutputFileName = "27A_" + TAN + "_" + _formType.ToString().Substring(4) + "Q_Q" + (int)(_quarter) + "_" + FVUFinYear + ".pdf";
        WriteLogFile("Before calling EreturnClient", logFilePath);
        EReturnServiceReference.EReturnClient client = new EReturnServiceReference.EReturnClient();
        WriteLogFile("After calling EreturnClient", logFilePath);
        // The service input is filled from page state. hdnReviseNumber, hdnOrgPRN, hdnPrePRN and
        // hdnFinYear must already hold values. Convert.ToInt32 throws on an empty or non-numeric
        // financial year.
        EReturnServiceReference.GroupedInput input = new EReturnServiceReference.GroupedInput();
        input.BranchID = BranchId;
        input.QuarterID = _quarter;
        input.formType = _formType;
        input.FolderPath = FolderPath;
        input.JavaFilePath = BasePath;
        input.CorrectionNumber = Jalsano.Framework.Common.ConvertToInt(hdnReviseNumber.Value);
        input.VersionNumber = VersionInfo.Version;
        input.OriginalRRRNo = hdnOrgPRN.Value;
        input.PreviousRRRNo = hdnPrePRN.Value;
        input.FinancialYear = Convert.ToInt32(hdnFinYear.Value);

        // This is the base name of the service's status files (.txt, .err, .fvu, .html, err.html,
        // .zip): "C", the form name without "Form", "Q", the quarter, then the revise number
        // padded to two digits. For a form type named Form26, quarter 3 and revise number 1, the
        // result is "C26Q301".
        string inputExeStatFileName = "C" + _formType.ToString().Replace("Form", "").Trim() + "Q" + ((short)_quarter).ToString() + Common.ConvertToInt(hdnReviseNumber.Value).ToString().PadLeft(2, '0');

        // The key is passed to Encrypt_Query_String_Others, which builds the encrypted download
        // URLs below.
        string password = r.GetRandomKey();

        // For a form type named Form26, the name drops the first four characters of the form name,
        // giving "27A_<TAN>_26Q_Q2_201920.pdf" for quarter 2 of 2019-20.
        string outputFileName = "27A_" + TAN + "_" + _formType.ToString().Substring(4) + "Q_Q" + (int)(_quarter) + "_" + FVUFinYear + ".pdf";
        WriteLogFile("Before calling GenerateCorrectionFile", logFilePath);
        // A null result is the only failure this method detects from the service. It leads to the
        // "Correction e-Return failed" alert at the end.
        EReturnServiceReference.GroupedOutput Output = client.GenerateCorrectionFile(input);
        WriteLogFile("After calling GenerateCorrectionFile", logFilePath);
        if (Output != null)
        {
            WriteLogFile("Inside Output != null", logFilePath);
            hlnkHtmlError.Text = string.Empty;
            hlnkHtmlError.Visible = false;
            // The page waits for at least three files starting with GeneratedFileName. After the
            // first 2 s pause it checks once a second. count runs from 0 to 61, so the wait lasts
            // about 63 s at most, and the method then goes on with whatever files exist.
            Thread.Sleep(2000);
            string[] actualFiles = System.IO.Directory.GetFiles(FolderPath, Output.GeneratedFileName + "*");
            int count = 0;
            while (actualFiles.Length < 3)
            {
                if (count > 60)
                {
                    break;
                }
                count++;
                Thread.Sleep(1000);
                actualFiles = System.IO.Directory.GetFiles(FolderPath, Output.GeneratedFileName + "*");
            }

            // The plain 27A PDF is copied to a name with the two-digit revise suffix, for example
            // "..._201920_01.pdf", and the plain file is then deleted. Overwrite is on, so a rerun
            // with the same revise number replaces the earlier copy.
            if (File.Exists(FolderPath + "/" + outputFileName))
            {
                File.Copy(FolderPath + "/" + outputFileName, FolderPath + "/" + outputFileName.Substring(0, outputFileName.IndexOf(".")) + "_" + Common.ConvertToInt(hdnReviseNumber.Value).ToString().PadLeft(2, '0') + ".pdf", true);
                File.Delete(FolderPath + @"\" + outputFileName);
            }
            if (File.Exists(FolderPath + @"\" + outputFileName.Substring(0, outputFileName.IndexOf(".")) + "_" + Common.ConvertToInt(hdnReviseNumber.Value).ToString().PadLeft(2, '0') + ".pdf"))
            {
                // Link URLs are virtual paths that mirror the physical folder layout built above.
                lnkForm27A.NavigateUrl = "~\\UserFiles\\" + finyear + "\\" + BranchId + "\\Correction\\" + _formType + "\\Q" + (int)(_quarter) + "\\" + outputFileName.Substring(0, outputFileName.IndexOf(".")) + "_" + Common.ConvertToInt(hdnReviseNumber.Value).ToString().PadLeft(2, '0') + ".pdf";
                lnkForm27A.Text = "Form27A";
                lnkForm27A.Visible = true;
            }
            if (File.Exists(FolderPath + "/" + inputExeStatFileName + ".txt"))
            {
                hlnkOpenOutput.NavigateUrl = "~\\UserFiles\\" + finyear + "\\" + BranchId + "\\Correction\\" + _formType + "\\Q" + (int)(_quarter) + "\\" + inputExeStatFileName + ".txt";
                hlnkOpenOutput.Visible = true;
            }
            // An .err file marks the run as failed, even if other outputs exist. The link points
            // to "<name>err.html" (no dot), not to the .err file itself.
            if (File.Exists(FolderPath + "/" + inputExeStatFileName + ".err"))
            {
                hlnkHtmlError.Visible = true;
                hlnkHtmlError.Text = "View Error";
                hlnkHtmlError.NavigateUrl = "~\\UserFiles\\" + finyear + "\\" + BranchId + "\\Correction\\" + _formType + "\\Q" + (int)(_quarter) + "\\" + inputExeStatFileName + "err.html";

                alertText.Append("File validation is unsuccessful.\\nCheck error report for the details.");
                UpdateCorrectionDetails(false);
            }

            else
            {
                // Without an .err file, success depends on whether the .fvu file exists. Its
                // download goes through Download.aspx with the virtual path encrypted under the
                // key from above.
                if (File.Exists(FolderPath + @"\" + inputExeStatFileName + ".fvu"))
                {
                    hlnkDownloadFvu.NavigateUrl = "..\\Download\\Download.aspx?URL=" + BasePage.Encrypt_Query_String_Others("~\\UserFiles\\" + finyear + "\\" + BranchId + "\\Correction\\" + _formType + "\\Q" + (int)(_quarter) + "\\" + inputExeStatFileName + ".fvu", password, false);
                    hlnkDownloadFvu.Text = "Download FVU File";
                    hlnkDownloadFvu.Visible = true;
                    alertText.Append("File validation is successful.");

                    // When isKB is set, the .fvu file is also zipped on its own, and a second
                    // download link is offered.
                    if (isKB)
                    {
                        string ZipPath = null;
                        string ZipDest = null;
                        hlnkDownloadFVUZip.Visible = true;
                        FileInfo factfileinfo = new FileInfo(FolderPath + @"\" + inputExeStatFileName + ".fvu");
                        FileInfo factzipfileinfo = new FileInfo(FolderPath + @"\" + inputExeStatFileName + ".zip");
                        var actfilePath = FolderPath + @"\" + inputExeStatFileName + ".fvu";
                        FileInfo fileInfo = new FileInfo(actfilePath);
                        // Removing the file name from the .fvu path leaves the directory, which is
                        // the same as FolderPath.
                        actfilePath = actfilePath.Substring(0, actfilePath.LastIndexOf("\\"));
                        string actfileName = fileInfo.Name;
                        ZipDest = actfilePath;
                        ZipPath = actfileName.Replace(".fvu", ".zip");
                        using (var file = new Ionic.Zip.ZipFile())
                        {
                            // An empty archive directory puts the .fvu entry at the root of the
                            // zip, with no folder levels inside it.
                            file.AddFile(actfilePath + @"\" + actfileName, "");
                            // Any zip left from an earlier run is removed before Save writes the
                            // new one.
                            if (File.Exists(ZipDest + @"\" + ZipPath))
                            {
                                File.Delete(ZipDest + @"\" + ZipPath);
                            }
                            file.Save(ZipDest + @"\" + ZipPath);
                        }
                        hlnkDownloadFVUZip.NavigateUrl = "..\\Download\\Download.aspx?URL=" + BasePage.Encrypt_Query_String_Others("~\\UserFiles\\" + finyear + "\\" + BranchId + "\\Correction\\" + _formType + "\\Q" + (int)(_quarter) + "\\" + ZipPath, password, false);
                        hlnkDownloadFVUZip.Text = "Download .ZIP FVU File";

                    }



                }
                // The statistics report link is added whether or not an .fvu file was found.
                if (File.Exists(FolderPath + "\\" + inputExeStatFileName + ".html"))
                {
                    hlnkStatisticsRpt.NavigateUrl = "~\\UserFiles\\" + finyear + "\\" + BranchId + "\\Correction\\" + _formType + "\\Q" + (int)(_quarter) + "\\" + inputExeStatFileName + ".html";
                    hlnkStatisticsRpt.Text = "View Statistics Report";
                    hlnkStatisticsRpt.Visible = true;

                    alertText.Append("\\nCheck statistics report for the details.");
                }
                WriteLogFile("Before calling UpdateCorrectionDetails", logFilePath);
                // UpdateCorrectionDetails receives true only when the .fvu file exists, so a run
                // with only a statistics report records false.
                UpdateCorrectionDetails(File.Exists(FolderPath + @"\" + inputExeStatFileName + ".fvu"));
                WriteLogFile("After calling UpdateCorrectionDetails", logFilePath);


            }
            WriteLogFile("Before calling UpdateControls", logFilePath);
            UpdateControls();
            WriteLogFile("After calling UpdateControls", logFilePath);
            // Messages use "\\n", which leaves the two characters backslash and n in the text, and
            // they are shown only if some message was collected.
            if (alertText.ToString().Trim().Length > 0)
            {
                BasePage.ShowAlertMessage(alertText.ToString());
            }

        }
        else
        {
            BasePage.ShowAlertMessage("Correction e-Return failed");
        }

    }
    #endregion
    #region GetFilesToDownload
    /// <summary>
    /// Rebuilds the links from files left by an earlier run, without calling the service. All links
    /// are hidden first. getFiles decides whether the 27A, FVU, zip and statistics links become
    /// visible. A session value ClearAndStart equal to "1" keeps the output and error links hidden
    /// and stops the correction from counting as valid.
    /// </summary>
    private void GetFilesToDownload(bool getFiles)
    {
        
        string password = r.GetRandomKey();
        string BasePath = Server.MapPath("~");
        int BranchId = SessionHelper.Current.SelectedBranchID;
        int FinYearStart = Common.ConvertToInt(SessionHelper.Current.FinYear);
        string finyear = Common.ConvertToString(FinYearStart) + "-" + Common.ConvertToString(FinYearStart + 1).Substring(2);
        string TAN = new CorrectionFacade().GetCorrDeductorTAN(SessionHelper.Current.SelectedBranchID, (int)_formType, (int)_quarter);
        // This is the same 27A name GenerateCorrectionReturn builds, so the rename below finds the
        // same file.
        string outputFileName = "27A_" + TAN + "_" + _formType.ToString().Substring(4) + "Q_Q" + (int)(_quarter) + "_" + Common.ConvertToString(FinYearStart) + Common.ConvertToString(FinYearStart + 1).Substring(2) + ".pdf";

        string FolderPath = "";
        FolderPath = BasePath + "\\UserFiles";
        CreateFolder(FolderPath);
        FolderPath += @"\" + finyear;
        CreateFolder(FolderPath);
        FolderPath += @"\" + BranchId;
        CreateFolder(FolderPath);
        FolderPath += "\\Correction";
        CreateFolder(FolderPath);
        FolderPath += @"\" + _formType;
        CreateFolder(FolderPath);
        FolderPath += @"\Q" + (int)(_quarter);
        CreateFolder(FolderPath);
        string inputExeStatFileName = "C" + _formType.ToString().Replace("Form", "").Trim() + "Q" + ((short)_quarter).ToString() + Common.ConvertToInt(hdnReviseNumber.Value).ToString().PadLeft(2, '0');
        bool CorrectionValid = false;
        hlnkDownloadFvu.Visible = false;
        hlnkDownloadFVUZip.Visible = false; 
        hlnkStatisticsRpt.Visible = false;
        lnkForm27A.Visible = false;
        hlnkHtmlError.Visible = false;
        
        // The same copy-then-delete rename as in GenerateCorrectionReturn adds the revise-number
        // suffix if the plain PDF is still present.
        if (File.Exists(FolderPath + "/" + outputFileName))
        {
            File.Copy(FolderPath + "/" + outputFileName, FolderPath + "/" + outputFileName.Substring(0, outputFileName.IndexOf(".")) + "_" + Common.ConvertToInt(hdnReviseNumber.Value).ToString().PadLeft(2, '0') + ".pdf", true);
            File.Delete(FolderPath + @"\" + outputFileName);
        }
        if (File.Exists(FolderPath + @"\" + outputFileName.Substring(0, outputFileName.IndexOf(".")) + "_" + Common.ConvertToInt(hdnReviseNumber.Value).ToString().PadLeft(2, '0') + ".pdf"))
        {
            lnkForm27A.NavigateUrl = "~\\UserFiles\\" + finyear + "\\" + BranchId + "\\Correction\\" + _formType + "\\Q" + (int)(_quarter) + "\\" + outputFileName.Substring(0, outputFileName.IndexOf(".")) + "_" + Common.ConvertToInt(hdnReviseNumber.Value).ToString().PadLeft(2, '0') + ".pdf";
            lnkForm27A.Text = "Form27A";
            lnkForm27A.Visible = getFiles ? true : false;
        }
        if (File.Exists(FolderPath + "/" + inputExeStatFileName + ".txt"))
        {
            hlnkOpenOutput.NavigateUrl = "~\\UserFiles\\" + finyear + "\\" + BranchId + "\\Correction\\" + _formType + "\\Q" + (int)(_quarter) + "\\" + inputExeStatFileName + ".txt";
            hlnkOpenOutput.Visible = Session["ClearAndStart"] == "1" ? false : true;
        }
        // An .err file disables btnUpdate, records false and returns early. In that case
        // btnGetFiles and CorrectionValid are left as they were.
        if (File.Exists(FolderPath + "/" + inputExeStatFileName + ".err"))
        {
            hlnkHtmlError.Visible = Session["ClearAndStart"] == "1" ? false : true;
            hlnkHtmlError.Text = "View Error";
            hlnkHtmlError.NavigateUrl = "~\\UserFiles\\" + finyear + "\\" + BranchId + "\\Correction\\" + _formType + "\\Q" + (int)(_quarter) + "\\" + inputExeStatFileName + "err.html";
            btnUpdate.Enabled = false;
            UpdateCorrectionDetails(false);
            return;
        }
        else
        {
            // Either an .fvu file or an .html report sets CorrectionValid, unless ClearAndStart is
            // "1".
            if (File.Exists(FolderPath + @"\" + inputExeStatFileName + ".fvu"))
            {
                CorrectionValid = Session["ClearAndStart"] == "1" ? false : true;
                hlnkDownloadFvu.NavigateUrl = "..\\Download\\Download.aspx?URL=" + BasePage.Encrypt_Query_String_Others("~\\UserFiles\\" + finyear + "\\" + BranchId + "\\Correction\\" + _formType + "\\Q" + (int)(_quarter) + "\\" + inputExeStatFileName + ".fvu", password, false);
                hlnkDownloadFvu.Text = "Download FVU File";
                hlnkDownloadFvu.Visible = getFiles;
                // The zip link can be visible only when isKB is set and getFiles is true.
                hlnkDownloadFVUZip.Visible = isKB ? getFiles : false; 
                bool validEReturn = Common.ConvertToInt(hdnIsValidEReturn.Value) == 1 ? true : false;
                if (isKB)
                {
                    string ZipPath = null;
                    string ZipDest = null;
                    FileInfo factfileinfo = new FileInfo(FolderPath + @"\" + inputExeStatFileName + ".fvu");
                    FileInfo factzipfileinfo = new FileInfo(FolderPath + @"\" + inputExeStatFileName + ".zip");
                    var actfilePath = FolderPath + @"\" + inputExeStatFileName + ".fvu";
                    FileInfo fileInfo = new FileInfo(actfilePath);
                    actfilePath = actfilePath.Substring(0, actfilePath.LastIndexOf("\\"));
                    string actfileName = fileInfo.Name;
                    ZipDest = actfilePath;
                    ZipPath = actfileName.Replace(".fvu", ".zip");
                    // The zip is rebuilt from the current .fvu file on every call, replacing any
                    // existing zip.
                    using (var file = new Ionic.Zip.ZipFile())
                    {
                        file.AddFile(actfilePath + @"\" + actfileName, "");
                        if (File.Exists(ZipDest + @"\" + ZipPath))
                        {
                            File.Delete(ZipDest + @"\" + ZipPath);
                        }
                        file.Save(ZipDest + @"\" + ZipPath);
                    }
                    hlnkDownloadFVUZip.NavigateUrl = "..\\Download\\Download.aspx?URL=" + BasePage.Encrypt_Query_String_Others("~\\UserFiles\\" + finyear + "\\" + BranchId + "\\Correction\\" + _formType + "\\Q" + (int)(_quarter) + "\\" + ZipPath, password, false);
                    hlnkDownloadFVUZip.Text = "Download .ZIP FVU File";

                }
            }

            if (File.Exists(FolderPath + "\\" + inputExeStatFileName + ".html"))
            {
                CorrectionValid = Session["ClearAndStart"] == "1" ? false : true;
                hlnkStatisticsRpt.NavigateUrl = "~\\UserFiles\\" + finyear + "\\" + BranchId + "\\Correction\\" + _formType + "\\Q" + (int)(_quarter) + "\\" + inputExeStatFileName + ".html";
                hlnkStatisticsRpt.Text = "View Statistics Report";
                hlnkStatisticsRpt.Visible = getFiles;
            }

        }
        // UpdateCorrectionDetails(true) is called only when a valid output was found and
        // ClearAndStart is not "1".
        if (CorrectionValid)
        {
            UpdateCorrectionDetails(true);
        }
        // Once hdnisUpdated is "1", both buttons stay disabled. Otherwise they follow
        // CorrectionValid.
        btnUpdate.Enabled = hdnisUpdated.Value == "1" ? false : CorrectionValid;
        btnGetFiles.Enabled = hdnisUpdated.Value == "1" ? false : CorrectionValid;
    }
    #endregion

    /// <summary>
    /// Counts by reading every message into an array. GetAllMessages returns a snapshot and does
    /// not remove messages from the queue.
    /// </summary>
    private int GetMessagesCount(string queuepath)
    {
        MessageQueue objMQ = new MessageQueue(queuepath);
        Message[] messages = objMQ.GetAllMessages();
        return messages.Length;
    }
    private int CheckChallanAmount()
    {
        int squenceNo = 0;
        return squenceNo;
    }
    /// <summary>
    /// Checks the first three '^'-separated lines of a file. The file must have at least three
    /// lines, each with enough fields, or indexing throws. The result comes back in errorMessage:
    /// "" for success, "RRNo", "Confirm", or a readable message. Validation also sets hdnNoOfDays,
    /// may set the TAN hidden fields, and may update the stored acknowledgement number.
    /// </summary>
    private void ValidateForValidFile(string[] filetoCheck, out string errorMessage, bool isValidateTAN, bool CheckRRNo)
    {
        errorMessage = string.Empty;
        string curduration = SessionHelper.Current.FinYear;
        // For year start 2019, curFinYear is "2019" plus "20", giving "201920". It is compared
        // with field 16 of the second line.
        int finyear = System.Convert.ToInt32(SessionHelper.Current.FinYear) + 1;
        string curFinYear = curduration + finyear.ToString().Substring(2, 2);
        string CurrentQuarter = "Q" + (int)(_quarter);
        // With "Q" appended, characters 4 to 6 of the form name are kept. For a form named Form26,
        // "Form26Q" gives "26Q", which is compared with field 4 of the second line.
        string CurrentForm = _formType + "Q";
        CurrentForm = CurrentForm.Substring(4, 3);

        string line = filetoCheck[0].ToString();
        string line2 = filetoCheck[1].ToString();
        string cpjLine = filetoCheck[2].ToString();

        string[] temp = line.Split('^');
        string[] temp2 = line2.Split('^');
        string[] tempCpj = cpjLine.Split('^');

        Deductor DeductorDetail = new DeductorFacade().GetDeductorDetail(SessionHelper.Current.SelectedBranchID, (int)_formType, _quarter);
        Acknowledgement acknowledge = new AcknowledgementFacade().GetAcknowlegment(SessionHelper.Current.SelectedBranchID, (int)_formType, (int)_quarter);
        List<AcknowledgementDetails> reviseAcknoNoList = new CorrectionFacade().GetReviseAcknowlegementNumber(SessionHelper.Current.SelectedBranchID, (int)_formType, (int)_quarter);
        // Field 4 of the first line is read as ddMMyyyy and reshaped to dd/MM/yyyy. Substring
        // throws if the field has fewer than eight characters.
        var filingDate = temp[4].ToString();
        var dateString = filingDate.Substring(0, 2) + "/" + filingDate.Substring(2, 2) + "/" + filingDate.Substring(4, 4);
        var culture = new System.Globalization.CultureInfo("en-US");
        DateTime fDate;
        if ((System.DateTime.TryParseExact(dateString, "dd/MM/yyyy", culture, System.Globalization.DateTimeStyles.None, out fDate)))
        {
            // On a valid date this stores the whole days since filing. Otherwise it stores today's
            // date in dd/MM/yyyy form instead of a count.
            hdnNoOfDays.Value = System.DateTime.Now.Subtract(fDate).Days.ToString();
        }


        else
        {
            hdnNoOfDays.Value = System.DateTime.Now.ToString("dd/MM/yyyy");
        }
        // The "not valid" message is set only when field 8 of the third line is empty.
        if (tempCpj[9].ToString() != "M" || tempCpj[8].ToString() != "P" || tempCpj[8].ToString() != "U")
        {
            if (tempCpj[8].ToString() == string.Empty)
                errorMessage = "Selected File is Not Valid";
        }

        // The file's field 8 of the second line is compared with every earlier revise RR number.
        // Any match gives "RRNo".
        if (errorMessage == string.Empty && CheckRRNo && reviseAcknoNoList.Count > 0)
        {
            foreach (AcknowledgementDetails reviseAcknowlege in reviseAcknoNoList)
            {
                if (reviseAcknowlege.RevRRNO == temp2[8].ToString()) errorMessage = "RRNo";
            }
        }
        if (errorMessage == string.Empty)
        {
            // A TAN mismatch stops validation with "Confirm" only when isValidateTAN is true. It
            // also stores both TANs in upper case so the page can ask the user. With isValidateTAN
            // false, the checks below still run.
            if (temp2[12].ToString() != DeductorDetail.TAN)
            {
                if (isValidateTAN)
                {
                    hdnDeductorTAN.Value = DeductorDetail.TAN.ToUpper();
                    hdntdsTAN.Value = temp2[12].ToString().ToUpper();
                    errorMessage = "Confirm";
                    return;
                }
            }
            // Financial year, form and quarter are checked in that order, and the first mismatch
            // decides the message.
            if (temp2[16].ToString() != curFinYear)
            {
                errorMessage = "Selected file is not in Current Financial Year";
                return;
            }
            else if (temp2[4].ToString() != CurrentForm)
            {
                errorMessage = "Selected file is not in Current Form";
                return;
            }
            else if (temp2[17].ToString() != CurrentQuarter)
            {
                errorMessage = "Selected file is not in Current Quarter";
                return;
            }
            else
            {
                // When every check passes, a differing field 7 of the second line overwrites the
                // stored acknowledgement RR number.
                if (temp2[7].ToString() != acknowledge.RRNO)
                {
                    new AcknowledgementFacade().UpdateAcknowledgementDetail(acknowledge.AckID, temp2[7].ToString());
                }
            }
            errorMessage = "";
        }
    }


    /// <summary>
    /// Reads the batch header with ReadFVUFile and sets hdnFiledDate through ReadTDSFile. It then
    /// saves three records in one SaveFVUFile call: the header, an acknowledgement holding the
    /// original RRR number, and a correction entry holding the previous RRR number. The correction
    /// starts with IsValidCorrEReturn and IsFinalUpdate set to false.
    /// </summary>
    private void CreateObjects(string[] objectList)//Alert for file already uploaded.
    {
        eReturnBatchHeader fvu = ReadFVUFile(objectList);
        ReadTDSFile(objectList);
        Acknowledgement acknowledgeObject = new Acknowledgement();
        acknowledgeObject.BranchID = SessionHelper.Current.SelectedBranchID;
        acknowledgeObject.FormID = Convert.ToInt32(_formType);
        acknowledgeObject.QuarterID = Convert.ToInt32(_quarter);
        acknowledgeObject.RRNO = fvu.OriginalRRRNo;
        acknowledgeObject.RRDate = System.DateTime.Now;
        acknowledgeObject.IsUploaded = true;

        CorrectionDetails correctionDetail = new CorrectionDetails();
        correctionDetail.BranchID = SessionHelper.Current.SelectedBranchID;
        correctionDetail.FormID = Convert.ToInt32(_formType);
        correctionDetail.Quarter = Convert.ToInt32(_quarter);
        correctionDetail.ReviseNumber = Common.ConvertToInt(hdnReviseNumber.Value);
        correctionDetail.IsValidCorrEReturn = false;
        correctionDetail.ReviseRRNo = fvu.PreviousRRRNo;
        correctionDetail.AcknowledgementNo = fvu.OriginalRRRNo;
        correctionDetail.AcknowledgeFiledDate = System.DateTime.Now;
        correctionDetail.IsFinalUpdate = false;

        // Only a true result from SaveFVUFile shows the info row and refreshes the controls.
        if (new CorrectionFacade().SaveFVUFile(fvu, acknowledgeObject, correctionDetail, true))
        {
            BasePage.ShowAlertMessage("Uploaded Successfully.");
            rowInfo.Visible = true;
            UpdateControls();
        }
        else
        {
            BasePage.ShowAlertMessage("Uploading Failed.");
        }
    }
    /// <summary>
    /// Fills the file information panel from fields set earlier, such as noOfDays, fileCreationDate
    /// and the counts, and from the hidden PRN and TAN values. The age notice appears only when the
    /// file is at least 3 days old.
    /// </summary>
    private void SetValues()
    {
        rowInfo.Visible = true;
        fileInfo.InnerHtml = "Information of File as provided during start of correction";
        if (noOfDays >= 3)
        {
            lblMsg.Text = "File is " + noOfDays + " days old.";
        }
        else
        {
            lblMsg.Text = "";
        }
        lblTAN.Text = hdntdsTAN.Value;
        lblDate.Text = fileCreationDate.ToString("dd/MM/yyyy");
        // Characters 4 and 5 of the form name plus "Q", so a form named Form26 shows "26Q".
        lblForm.Text = _formType.ToString().Substring(4, 2) + "Q";
        lblQuarter.Text = "Q" + (int)(_quarter);
        // For year start 2019, "19" becomes 19 + 1 = 20, giving "2019-20".
        lblFinYear.Text = SessionHelper.Current.FinYear + "-" + (Convert.ToInt32(Convert.ToInt32(SessionHelper.Current.FinYear).ToString().Substring(2, 2)) + 1).ToString();
        lblOrgPRN.Text = hdnOrgPRN.Value;
        lblPrePRN.Text = hdnPrePRN.Value;
        // A challan count of 0 is shown as 1.
        lblChallanCount.Text = challanCount.ToString() == "0" ? "1" : challanCount.ToString();
        lblDeductionCount.Text = deductionCount.ToString();
    }

    /// <summary>
    /// Resets every panel label to "NA" and restores the default heading.
    /// </summary>
    private void ClearValues()
    {
        fileInfo.InnerHtml = "File Information";
        lblMsg.Text = "";
        lblTAN.Text = "NA";
        lblDate.Text = "NA";
        lblForm.Text = "NA";
        lblQuarter.Text = "NA";
        lblFinYear.Text = "NA";
        lblOrgPRN.Text = "NA";
        lblPrePRN.Text = "NA";
        lblChallanCount.Text = "NA";
        lblDeductionCount.Text = "NA";
    }

    /// <summary>
    /// Only the first line is read, and objectList must have at least one line. A blank first line,
    /// or one with fewer than five fields, returns an empty header and leaves hdnFiledDate
    /// unchanged. Otherwise FiledDate keeps the raw field, and hdnFiledDate gets either that field,
    /// if it parses as ddMMyyyy, or today's date.
    /// </summary>
    private eReturnFileHeader ReadTDSFile(string[] objectList)
    {
        eReturnFileHeader batch = null;
        string[] line = null;
        batch = new eReturnFileHeader();
        if (objectList[0].Trim().Length > 0)  //Changed for correction
        {
            line = objectList[0].Split('^');
            if (line.Length >= 5)
            {
                batch.FiledDate = line[4];
                var culture = new System.Globalization.CultureInfo("en-US");
                DateTime fDate;

                if ((System.DateTime.TryParseExact(line[4].Trim(), "ddMMyyyy", culture, System.Globalization.DateTimeStyles.None, out fDate)))
                {
                    hdnFiledDate.Value = line[4].Trim();
                }

                else
                {
                    hdnFiledDate.Value = System.DateTime.Now.ToString("ddMMyyyy");
                }


            }
        }
        return batch;
    }

    /// <summary>
    /// Field 1 of each non-blank line is its record type, so such a line must contain a '^'. Every
    /// "CD" record needs at least 41 fields. The first shorter one shows an alert, ends the scan
    /// and makes the method return false. Blank lines are skipped.
    /// </summary>
    private bool ValidateTDSFile(string[] objectList)
    {
        bool isBreak = false;
        bool isCheck = true;
        string[] line = null;
        for (int i = 0; i < objectList.Length; i++)
        {
            if (objectList[i].Trim().Length > 0)
            {
                line = objectList[i].Split('^');
                switch (line[1])
                {
                    case "CD":
                        if (line.Count() < 41)
                        {
                            isCheck = false;
                            BasePage.ShowAlertMessage("The Imported .TDS File is improper");
                            isBreak = true;
                        }
                        break;
                }
                if (isBreak)
                    break;
            }
        }
        return isCheck;
    }
}
