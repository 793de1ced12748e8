/*
 * Helpers for the correction-upload page, all working on caret-delimited text records. They
 * rebuild correction deduction rows from uploaded deduction and challan records and bulk-insert
 * them. They check challan BSR codes against the bank list and turn any errors into an XML file
 * and then an HTML file that drives the error link. They also read PRN values from an uploaded
 * .tds file, sync the deductor name from a .csi file and hand out NOPAN references from a counter
 * shared across calls. For page callbacks, RaiseCallbackEvent stores a value in returnValue and
 * GetCallbackResult later returns it, so the two must run in that order.
 */
using System;
using System.Data;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;
using System.Reflection;
using Ionic.Zip;

using Jalsano.Framework;
using Jalsano.Framework.Utils;
using Jalsano.Framework.Validations;

using Jalsano.TDS.BusinessObjects;
using Jalsano.TDS.BusinessObjects.EReturn;
using Jalsano.TDS.BusinessLayer.Facade;
using Jalsano.TDS.DataLayer.DataObjects;


using System.Linq;
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;

public partial class Correction_Status : BasePage, System.Web.SessionState.IRequiresSessionState, System.Web.UI.ICallbackEventHandler
{
    private SecureRandom r = new SecureRandom();

    /// <summary>
    /// Joins each remaining deduction record to the challan records whose field 3 is the same, then
    /// to the deductee table by name, PAN, deductee code and PAN reference. Each match becomes a
    /// row marked Original and Remaining, sharing one serial number. The rows are bulk-inserted
    /// into CORRDEDUCTIONDETAIL. Returns true only when the insert reports success. A record that
    /// matches two challan records with the same field 3, or two deductee rows, produces one row
    /// per match.
    /// </summary>
    public bool GetDeductionListForRemainingDeductionForOthers(IEnumerable<string> remainDeductions
                                                        , DateTime currentDate, bool IsNonemployee
                                                        , IEnumerable<string> challanList, string allPan
                                                        , List<TaxSections> sections)
    {
        // The log file sits at the site root, and each stage writes a marker line to it.
        var filepath = Server.MapPath("~");
        filepath += "\\LogCorrUpload.txt";
        WriteLogFile("*******Inside GetDeductionListForRemainingDeduction function********", filepath);
        bool newFVU = Common.ConvertToInt(SessionHelper.Current.FinYear) > 2012;
        BankFacade bankFacade = new BankFacade();
        List<Bank> banks = bankFacade.GetBanksDetail();

        // This one serial number is fetched once and stamped on every row built below.
        Int32 serialNo = new CorrectionFacade().GetCorrDeductionSNo(SessionHelper.Current.SelectedBranchID, (int)_formType, (int)_quarter);

        WriteLogFile("*******Before GetCorrDeducteeDetail function********", filepath);
        DataTable deducteeTable = new CorrectionFacade().GetCorrDeducteeDetail(SessionHelper.Current.SelectedBranchID, (int)_formType, (int)_quarter, IsNonemployee, false, allPan);
        WriteLogFile("*******After GetCorrDeducteeDetail function********", filepath);

        WriteLogFile("*******corrDeduction linq********", filepath);
        // The query is deferred and only runs at ToList below, so parse errors in any record
        // surface there. Records are split on '^' and must have at least 40 fields, because field
        // 39 is read; shorter records throw IndexOutOfRangeException.
        var corrDeduction = (from remain in remainDeductions.AsEnumerable()
                             join challans in challanList on remain.Split('^')[3] equals challans.Split('^')[3]
                             join deductee in deducteeTable.AsEnumerable() on
                             new
                             {
                                 // Both sides of the key are trimmed and upper-cased, so "abc " in
                                 // a record matches "ABC" in the table. For Form24 the code is 0
                                 // on both sides, so matching uses only name, PAN and PAN
                                 // reference.
                                 Name = remain.Split('^')[12].Trim().ToUpper(),
                                 PAN = remain.Split('^')[9].Trim().ToUpper(),
                                 DeducteeCode = (_formType == FormType.Form24) ? 0 : Convert.ToInt32(remain.Split('^')[7]),
                                 PanRef = remain.Split('^')[11].Trim().ToUpper()
                               }

                             equals new
                             {
                                 // The NAME, PAN and PANREFERENCE columns must be non-null, since
                                 // Trim is called on them directly.
                                 Name = deductee.Field<string>("NAME").Trim().ToUpper(),
                                 PAN = deductee.Field<string>("PAN").Trim().ToUpper(),
                                 DeducteeCode = (_formType == FormType.Form24) ? 0 : deductee.Field<int>("CODE"),
                                 PanRef = deductee.Field<string>("PANREFERENCE").Trim().ToUpper(),

                             }

                             select new
                                       {
                                           // Optional fields fall back to 0, Common.DefaultDate or
                                           // a space when empty. A non-empty field that does not
                                           // parse throws.
                                           DeducteeName = remain.Split('^')[12].Trim().ToUpper()
                                           ,
                                           Pan = remain.Split('^')[9].Trim().ToUpper(),
                                           DeducteeCode = (_formType == FormType.Form24) ? 0 : Convert.ToInt32(remain.Split('^')[7]),
                                           CorrectionSerialNo = serialNo
                                           ,
                                           CorrectionStatus = (int)CorrectionStatus.Original
                                           ,
                                           Valuable = (int)Valuation.Remaining,
                                           PaymentDate = (remain.Split('^')[20] != "") ? Convert.ToDateTime(remain.Split('^')[20].Trim()) : Common.DefaultDate,

                                           AmountPaid = Convert.ToDecimal(remain.Split('^')[21]),
                                           Rate = Convert.ToDecimal(remain.Split('^')[22]),

                                           SurchargeAmount = (remain.Split('^')[37] != "") ? Convert.ToDecimal(remain.Split('^')[37].Trim()) : 0,
                                           EducationCessAmount = (remain.Split('^')[38] != "") ? Convert.ToDecimal(remain.Split('^')[38].Trim()) : 0,
                                           SHEducationCessAmount = (remain.Split('^')[39] != "") ? Convert.ToDecimal(remain.Split('^')[39].Trim()) : 0,

                                           IntreastAmount = (remain.Split('^')[23] != "") ? Convert.ToDecimal(remain.Split('^')[23].Trim()) : 0,

                                           FeeAmount = (remain.Split('^')[24] != "") ? Convert.ToDecimal(remain.Split('^')[24].Trim()) : 0,

                                           NoDeducDeposit = (remain.Split('^')[25] != "") ? Convert.ToInt32(remain.Split('^')[25].Trim()) : 0,
                                           DedDepositDate = (remain.Split('^')[26] != "") ? Convert.ToDateTime(remain.Split('^')[26].Trim()) : Common.DefaultDate,

                                           SurchargeDeposit = (remain.Split('^')[35] != "") ? Convert.ToDecimal(remain.Split('^')[35].Trim()) : 0,
                                           EducationCessDeposit = (remain.Split('^')[36] != "") ? Convert.ToDecimal(remain.Split('^')[36].Trim()) : 0,
                                           SHEducationCessDeposit = (remain.Split('^')[37] != "") ? Convert.ToDecimal(remain.Split('^')[37].Trim()) : 0,

                                           InterestDeposit = (remain.Split('^')[27] != "") ? Convert.ToDecimal(remain.Split('^')[27].Trim()) : 0,

                                           FeeDeposit = (remain.Split('^')[28] != "") ? Convert.ToDecimal(remain.Split('^')[28].Trim()) : 0,

                                           NilChallanIndicator = (remain.Split('^')[29] != "") ? Convert.ToInt32(remain.Split('^')[29].Trim()) : 0,
                                           LowerDeductionRate = (remain.Split('^')[16] != "") ? Convert.ToInt32(remain.Split('^')[16].Trim()) : 0,

                                           ModeOfDeduction = (remain.Split('^')[34] != "" ? Convert.ToChar(remain.Split('^')[34].Trim()) : Convert.ToChar(' ')),
                                           DeductedAction = remain.Split('^')[10].Trim().ToUpper(),

                                           Section = remain.Split('^')[8].Trim().ToUpper(),
                                           DeducteeRefNo = ""
                                           ,
                                           VoucherDateTime = DateTime.Now,
                                           IsOldData = 1,
                                           PanRefNumber = Convert.ToString(deductee.Field<string>("PANREFERENCE").Trim().ToUpper())

                                       });

        // The LINQ query executes here, and any conversion exception escapes the method uncaught.
        DataTable changesInDeduction = ToNullDataTable(corrDeduction.ToList());

        WriteLogFile("*******Before Bulk Insert CORRDEDUCTIONDETAIL********", filepath);
        // On failure the method only logs and returns false; no rows are retried or rolled back
        // here.
        if (DB.BulkInsert(changesInDeduction, "CORRDEDUCTIONDETAIL"))
        {
            WriteLogFile("*******Bulk Insert CORRDEDUCTIONDETAIL Done********", filepath);
            changesInDeduction = null;
            return true;
        }
        else
        {
            WriteLogFile("*******Bulk Insert CORRDEDUCTIONDETAIL Failed********", filepath);
        }

        changesInDeduction = null;
        return false;
    }

    /// <summary>
    /// Writes the error DataSet as Errors.xml next to filePath. If CorrectionError.xsl exists, it
    /// transforms that XML into ErrorList.html and refreshes the error link.
    /// </summary>
    public void GenerateErrorFile(DataSet dataSet, string filePath, string branchCode)
    {

        DirectoryInfo dirInfo = Directory.GetParent(filePath);
        string errorFolder = dirInfo.FullName;
        // Sets the root element name that WriteXml writes around the tables.
        dataSet.DataSetName = "DocumentElement";
        dataSet.WriteXml(errorFolder + "\\Errors.xml");
        string xslPath = Server.MapPath("~") + @"\Correction\CorrectionError.xsl";
        //To Check whether "CorrectionError.xsl" file exists            
        if (File.Exists(xslPath))
        {
            //To Check whether "Errors.xml" file exists or not
            if (File.Exists(errorFolder + "\\Errors.xml"))
            {
                // XmlWriter.Create creates or overwrites ErrorList.html at once, so the existence
                // check just below passes, and the writer is disposed after the transform.
                using (XmlWriter htmlWriter = XmlWriter.Create(errorFolder + "\\ErrorList.html"))
                {
                    if (File.Exists(errorFolder + "//ErrorList.html"))
                    {
                        //To Transform the xml into requried html using xsl
                        XslCompiledTransform xslt = new XslCompiledTransform();
                        XsltSettings settings = new XsltSettings();
                        // Lets script blocks embedded in the stylesheet compile and run during
                        // Load and Transform.
                        settings.EnableScript = true;
                        xslt.Load(xslPath, settings, null);
                        XPathDocument docs = new XPathDocument(errorFolder + "\\Errors.xml");
                        xslt.Transform(docs, htmlWriter);
                    }
                }
            }
            // Runs whenever the stylesheet exists. When it does not, the link keeps whatever state
            // it had.
            UpdateErrorLink(errorFolder + "\\ErrorList.html");
        }

    }

    /// <summary>
    /// Shows the "View Error(s)" link and sets HasError only when the HTML error file exists on
    /// disk; otherwise it hides the link and clears both.
    /// </summary>
    private void UpdateErrorLink(string errorFilePath)
    {
        int branchNo = SessionHelper.Current.SelectedBranchID;
        int fYear = Convert.ToInt32(SessionHelper.Current.FinYear);
        // For example, FinYear 2013 gives "2013-14".
        string fVear = Convert.ToString(fYear) + "-" + Convert.ToString(fYear + 1).Substring(2);

        if (File.Exists(errorFilePath))
        {
            HasError = true;
            lnkErrors.Visible = true;
            lnkErrors.Text = "View Error(s)";
        }
        else
        {
            HasError = false;
            lnkErrors.Visible = false;
            lnkErrors.Text = string.Empty;
        }
    }

    /// <summary>
    /// Checks the BSR code of each challan row against the banks' codes. Each unknown code becomes
    /// an error at column "16", and an error file is produced only when at least one error is
    /// found. When there are no errors, no file is written and the link is left alone.
    /// </summary>
    private void ValidateBSRCodes(string[] postbackVar, string filePath)
    {

        BankFacade bankFacade = new BankFacade();
        List<Bank> banks = bankFacade.GetBanksDetail();

        List<ErrorList> errorList = new List<ErrorList>();

        // Keeps non-blank rows whose field 1 is "CD" and whose field 15 is not blank after
        // trimming; the evaluation is lazy.
        IEnumerable<string> Rows = postbackVar
                                            .Where(item => item.Trim().Length > 0)
                                            .Where(challans => challans.Split('^')[1] == "CD" && challans.Split('^')[15].Trim() != "");


        /* Get the row number and BSR code of each challan */

        var challanBSRCodes = Rows.Where(bsrCode => bsrCode.Split('^')[36] == "N")
                                    .Select(bsrCode =>
                                    {
                                        int rowNo = Convert.ToInt32(bsrCode.Split('^')[0]);
                                        return new
                                        {
                                            ROWNO = rowNo,
                                            BSRCODE = bsrCode.Split('^')[15]
                                        };
                                    });

        foreach (var item in challanBSRCodes)
        {
            // The lookup uses field 15 untrimmed and compares it exactly, so " 0510308" does not
            // match "0510308". FindIndex returns -1 when no bank matches.
            int bankIndex = banks.FindIndex(xc => xc.BankCode == item.BSRCODE);

            /* Not a valid BSR Code */
            if (bankIndex == -1)
                errorList.Add(CreateError(item.ROWNO, "16", "BSR Code (" + item.BSRCODE + ") Doesn't Exists."));

        }


        /* Create an error dataset */
        if (errorList.Count > 0)
        {
            // Passes the element type of the list, ErrorList, so the converter can build columns
            // from it.
            var dataSet = ListConvertor.ConvertToDataSet(errorList.GetType().GetGenericArguments()[0], errorList);

            /* create a temp dataset with "Errors" DataTable */
            DataSet errors = new DataSet();
            // The table is copied because a DataTable can belong to only one DataSet. Adding the
            // original to a second set throws ArgumentException.
            DataTable error = dataSet.Tables[0].Copy();
            // The table name becomes the element name of each error row in Errors.xml.
            error.TableName = "Errors";
            errors.Tables.Add(error);

            GenerateErrorFile(errors, filePath, "");
        }
    }

    /// <summary>
    /// Column numbers are strings, for example "16" for the BSR code held in field index 15.
    /// </summary>
    private ErrorList CreateError(int rowNo, string columnNo, string description)
    {
        return new ErrorList()
        {
            RowNo = rowNo,
            ColumnNo = columnNo,
            Description = description
        };

    }

    /// <summary>
    /// Appends one line to UserFiles\log.txt, creating the file if absent. The UserFiles folder
    /// must already exist.
    /// </summary>
    private void WriteToFile(string status)
    {
        StreamWriter tw = new StreamWriter(Server.MapPath("~") + @"\UserFiles\" + "log.txt", true);
        tw.WriteLine(status);
        tw.Close();
        tw.Dispose();
    }

    /// <summary>
    /// Returns the next "NOPAN" reference using the counter spanReference and the last branch seen,
    /// sPanBranchCode, both shared across calls. On a first call, or a change of branch, a
    /// panReference such as "NOPAN00041" seeds the counter to 42. In the same branch the counter
    /// simply increments. For example, a first call with "NOPAN00041" returns "NOPAN00042" and the
    /// next same-branch call returns "NOPAN00043".
    /// </summary>
    public string GetPanRefernce(string panReference, int branchCode)
    {
        if (sPanBranchCode != 0)
        {
            // On a branch change, an empty panReference restarts the count at 1. On the first
            // call, an empty value only increments the current counter.
            if (sPanBranchCode != branchCode)
            {
                sPanBranchCode = branchCode;
                if (panReference != string.Empty)
                {
                    if (panReference.IndexOf("NOPAN") == 0)
                    {
                        // panReference must be at least 10 characters here, or Substring throws
                        // ArgumentOutOfRangeException.
                        spanReference = Common.ConvertToInt(panReference.Substring(5, 5)) + 1;
                    }
                    else
                    {
                        spanReference += 1;
                    }
                }
                else
                {
                    spanReference = 1;
                }
            }
            else
            {
                spanReference += 1;
            }
        }
        else
        {
            sPanBranchCode = branchCode;
            if (panReference != string.Empty)
            {
                if (panReference.IndexOf("NOPAN") == 0)
                {
                    spanReference = Common.ConvertToInt(panReference.Substring(5, 5)) + 1;
                }
                else
                {
                    spanReference += 1;
                }
            }
            else
            {
                spanReference += 1;
            }
        }
        // Left-pads with zeros to at least 5 digits, so 7 becomes "00007". Counts above 99999 are
        // kept in full, giving more than 5 digits.
        string number = Common.ConvertToString(spanReference);
        while (number.Length < 5)
        {
            number = "0" + number;
        }
        return "NOPAN" + number;
    }

    /// <summary>
    /// Looks for UP{form}Q{quarter}.tds under
    /// UserFiles\{finYear}\{branch}\Correction\{form}\Q{quarter} and copies header fields 7 and 8
    /// into hdnOrgPRN and hdnPrePRN. A file with fewer than 2 lines is deleted, and the hidden
    /// fields are left unchanged.
    /// </summary>
    private void GetOrgAndPrePRNNofromTDSFile()
    {
        var filepath = Server.MapPath("~");
        filepath += "\\UserFiles\\LogFile_eReturn.txt";
        WriteLogFile("*******Start of GetOrgAndPrePRNNofromTDSFile********", filepath);
        string srcPath = Server.MapPath("~");
        int branchId = SessionHelper.Current.SelectedBranchID;

        short quarterNo = Convert.ToInt16(_quarter);
        string formType = _formType.ToString();
        int fYear = Common.ConvertToInt(SessionHelper.Current.FinYear);
        string finYear = Common.ConvertToString(fYear) + "-" + Common.ConvertToString(fYear + 1).Substring(2);

        string sourcePath = "";
        sourcePath = srcPath + @"\UserFiles";
        // CreateFolder is called for each path level in turn, from the root outward.
        CreateFolder(sourcePath);

        sourcePath = sourcePath + @"\" + finYear;
        CreateFolder(sourcePath);

        sourcePath = sourcePath + @"\" + branchId;
        CreateFolder(sourcePath);

        sourcePath = sourcePath + @"\Correction";
        CreateFolder(sourcePath);

        sourcePath = sourcePath + @"\" + formType.ToString();
        CreateFolder(sourcePath);

        sourcePath = sourcePath + @"\Q" + quarterNo;
        CreateFolder(sourcePath);

        // For quarter 3 the name is "UP", then the form type name, then "Q3"; the same name is
        // used with the .tds extension below.
        string tdsFilename = "UP" + _formType + "Q" + (int)_quarter;
        WriteLogFile(tdsFilename, filepath);

        if (File.Exists(sourcePath + @"\" + tdsFilename + ".tds"))
        {
            WriteLogFile("***File Exists true***", filepath);
            string[] rows = File.ReadAllLines(sourcePath + @"\" + tdsFilename + ".tds");
            if (rows.Count() < 2)
            {
                File.Delete(sourcePath + @"\" + tdsFilename + ".tds");
                return;

            }
            WriteLogFile(rows.Count().ToString(), filepath);
            // The second line is the header record; it must have at least 9 caret fields, or the
            // indexing throws.
            string[] header = rows[1].Split('^');

            hdnOrgPRN.Value = header[7];
            hdnPrePRN.Value = header[8];
            WriteLogFile(hdnOrgPRN.Value, filepath);
            WriteLogFile(hdnPrePRN.Value, filepath);

            WriteLogFile("***End of File Exists block***", filepath);
                                    
        }
        else
        {
            WriteLogFile("***File Exists false***", filepath);
        
        }


    }


    /// <summary>
    /// Updates the stored deductor name from the first line of the branch's .csi file when the two
    /// differ. That line must have exactly 6 caret fields, with the name in field 2. Any exception
    /// while reading or updating shows a generic alert.
    /// </summary>
    public void checkDeductorName(string BranchFolder)
    {
        // An empty list makes Last() below throw InvalidOperationException, which happens outside
        // the try block.
        List<eReturnBatchHeader> deductorList = new CorrectionFacade().GetCorrDeductorDetails(SessionHelper.Current.SelectedBranchID, (int)_formType, (int)_quarter);
        // Form27E files are named with "Frm27E"; other forms use the enum name as is.
        var type = _formType == FormType.Form27E ? "Frm27E" : _formType.ToString();
        var path = BranchFolder + @"\UP" + type + "Q" + (int)_quarter + ".csi";
        // The name is recovered from the anonymous type's ToString, "{ nam = ABC LTD }". Taking
        // the text after '=', dropping the final '}' and trimming gives "ABC LTD". A name that
        // itself contains '=' is cut at that character.
        var deductor = deductorList.Select(dedctr => new { nam = dedctr.DeductorName }).Last().ToString();
        string storedDeductorName = deductor.Split('=')[1];
        storedDeductorName = storedDeductorName.Substring(0, storedDeductorName.Length - 1).Trim();

        try
        {
            string[] rows = File.ReadAllLines(path);
            string[] deductorRow = rows[0].Split('^');
            if (deductorRow.Count() == 6)
            {
                string tdsDeductorName = deductorRow[2];
                string beforeApostrophe = string.Empty;
                string fromApostrophe = string.Empty;
                if (tdsDeductorName != storedDeductorName)
                {
                    // Only the first apostrophe gets a backslash, so "O'Neil's" becomes
                    // "O\'Neil's". The comparison above uses the name before this change.
                    if (tdsDeductorName.Contains("'"))
                    {
                        int apostropheIndex = tdsDeductorName.IndexOf("'");
                        beforeApostrophe = tdsDeductorName.Substring(0, apostropheIndex);
                        fromApostrophe = "\\" + tdsDeductorName.Substring(apostropheIndex);
                        tdsDeductorName = beforeApostrophe + fromApostrophe;
                    }

                    new CorrectionFacade().SetCorrDeductorName(SessionHelper.Current.SelectedBranchID, (int)_formType, (int)_quarter, tdsDeductorName);
                }
            }
            else
            {
                ShowAlertMessage("CSI file is not the latest one");
                return;
            }
        }
        catch (Exception)
        {
            ShowAlertMessage("Deductor name could not be updated from the CSI file");
        }
    }

    #region "Callback Function"

    /// <summary>
    /// Returns whatever RaiseCallbackEvent last stored in returnValue.
    /// </summary>
    public string GetCallbackResult()
    {
        return returnValue;
    }

    public void RaiseCallbackEvent(string eventArgument)
    {
        // Arguments starting with "C#" or "A#" go to CallbackEvent, and its result becomes the
        // reply.
        if (eventArgument.StartsWith("C#") || eventArgument.StartsWith("A#"))
        {
            this.returnValue = CallbackEvent(eventArgument);
            return;
        }
        string dateFiled = string.Empty;
        Form27A form27A = new EReturnFacade().GetForm27ADetail(SessionHelper.Current.SelectedBranchID, (int)_formType, (int)_quarter);

        if (form27A != null)
        {
            // Everything after the last '|' is the date filed; it is blanked when it converts to
            // Common.DefaultDate. If there is no '|', LastIndexOf gives -1, so the whole string is
            // treated as the date and the prefix is empty.
            dateFiled = Common.ConvertToDateTime(form27A.FormattedValue.Substring(form27A.FormattedValue.LastIndexOf('|') + 1)) == Common.DefaultDate ? string.Empty : form27A.FormattedValue.Substring(form27A.FormattedValue.LastIndexOf('|') + 1);
            // This sets the field that GetCallbackResult returns. If no Form 27A is found, the
            // field keeps its earlier value.
            this.returnValue = form27A.FormattedValue.Substring(0, form27A.FormattedValue.LastIndexOf('|') + 1) + dateFiled;
        }

    }

    #endregion

    /// <summary>
    /// GetFilesToDownload(true) runs only when IsServiceEnable is true; otherwise the click does
    /// nothing.
    /// </summary>
    protected void btnGetFiles_Click(object sender, EventArgs e)
    {
        if (IsServiceEnable)
        {
            GetFilesToDownload(true);
        }
    }

    protected void timer1_OnTick(object sender, EventArgs e)
    {


    }
}
