/*
 * Handles the buttons and client callback of the correction status page. The save handler copies
 * an acknowledgement zip into a temp folder for the current form and quarter and extracts matching
 * text files. It checks their line count and header lines, then uploads each detail line's file
 * through BusinessFacade. The add-data handler parses a posted text file, joins its challan and
 * deductee rows, and saves them. The view handler rebuilds a correction file from stored rows and
 * streams it back as a zip. The callback fills the shared _accountDT and _branchDT tables, and the
 * view handler later reads the financial year from _accountDT.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using Jalsano.Framework;
using System.Text;
using System.Data;
using System.IO;
using Ionic.Zip;

public partial class Correction_Status : BasePage, System.Web.SessionState.IRequiresSessionState, ICallbackEventHandler
{
    #region Control(s) events
    /// <summary>
    /// Checks the inputs, then works in two passes over the extracted text files. The first pass
    /// checks the total line count against the entered value and checks the header lines of the
    /// first file. The second pass uploads one detail file per data line. Any failed check writes a
    /// message and returns before later steps run.
    /// </summary>
    protected void btnSave_Click(object sender, EventArgs e)
    {
        // One reader variable serves every file in turn, and each file is closed before the next
        // one is opened.
        StreamReader _stream;
        // The checks run in a fixed order: token, then path, then path validity, then extension.
        // Only the first failing check is reported.
        if (txtCorrectionTokenNo.Text.Trim().Length == 0)
        {
            WriteMessage("Token number is empty.", true, MessageType.Information);
            return;
        }
        else if (txtFilePath.Text.Trim().Length == 0)
        {
            WriteMessage("File path is empty.", true, MessageType.Information);
            return;
        }
        else if (!Common.ValidatePath(txtFilePath.Text.Trim()))
        {
            WriteMessage("Invalid certificate path.", true, MessageType.Information);
            return;
        }
        else
        {
            string ePath = txtFilePath.Text.Trim();
            // Path.GetExtension keeps the original case, so this exact comparison rejects
            // "ACK.ZIP" while it accepts "ack.zip".
            if (Path.GetExtension(ePath) != ".zip")
            {
                WriteMessage("Invalid file format.", true, MessageType.Information);
                return;
            }
            else
            {
                // The folder depends on _formType and _quarter, so uploads for different forms or
                // quarters do not share extracted files.
                string tmpFolder = BusinessFacade.Instance.GetTempFolder("FVU", _formType, _quarter);
                if (!Directory.Exists(tmpFolder))
                    Directory.CreateDirectory(tmpFolder);
                // Clearing old .txt files first keeps the line count and the file list below
                // limited to what this zip extracts.
                foreach (string stale in Directory.GetFiles(tmpFolder, "*.txt"))
                    File.Delete(stale);
                // The zip is copied under a fixed name with overwrite enabled, so a later upload
                // replaces the earlier copy.
                File.Copy(ePath, tmpFolder + "AckCorrection.zip", true);
                using (ZipFile zip = ZipFile.Read(tmpFolder + "AckCorrection.zip"))
                {
                    foreach (ZipEntry entry in zip)
                    {
                        // Only entries whose name contains the literal marker are extracted.
                        // IsEntryInsideFolder skips any entry whose resolved path would land
                        // outside the temp folder.
                        if (entry.FileName.Contains("PV08352") && IsEntryInsideFolder(tmpFolder, entry.FileName))
                        {
                            entry.Extract(tmpFolder, ExtractExistingFileAction.OverwriteSilently);
                        }
                    }
                }
                // Counts every line in every extracted .txt file, header and batch lines included.
                int count = 0;
                string[] files = System.IO.Directory.GetFiles(tmpFolder, "*.txt");
                foreach (string file in files)
                {
                    if (System.IO.File.Exists(file))
                    {
                        _stream = File.OpenText(tmpFolder + "\\" + Path.GetFileName(file));
                        while ((_stream.ReadLine()) != null)
                        {
                            count++;
                        }
                        _stream.Close();
                    }
                }
                // The comparison is made as text. A count of 12 matches "12" but not "012" or
                // "12.0".
                if (txtCorrectionMonths.Text.Trim() == Convert.ToString(count))
                {
                    string path2;
                    //find the header for the Ack File
                    string refId = "";
                    // Only the first file in the list is scanned for header lines.
                    _stream = File.OpenText(tmpFolder + "\\" + Path.GetFileName(files[0]));
                    bool isFirstLine = true;
                    do
                    {
                        string line = _stream.ReadLine();
                        // The file's first line must be an HD record. Any other first line rejects
                        // the whole upload before anything is sent.
                        if (line.Split(',')[0] != "HD" && isFirstLine)
                        {
                            isFirstLine = false;
                            WriteMessage("This data file cannot be uploaded as it contains Challan Data.  Only Acknowledgement for correction statement can be uploaded.", true, MessageType.Information);
                            _stream.Close();
                            return;
                        }
                        else if (line.Split(',')[0] == "HD")
                        {
                            isFirstLine = false;
                            // The reference id comes from the 15th comma field of the first HD
                            // line, with quotes removed, and later HD lines keep it.
                            if (refId == "")
                                refId = line.Split(',')[14].Replace("\"", "");
                            // An HD line with an empty second field skips the status lookup and
                            // the deal validation.
                            if (line.Split(',')[1].Replace("\"", "") != "")
                            {
                                string status;
                                // Convert.ToInt16 throws on a non-numeric code. Codes outside 1 to
                                // 12 map to an empty status text.
                                switch (System.Convert.ToInt16(line.Split(',')[1].Replace("\"", "")))
                                {
                                    case 1: status = "No Record Found"; break;
                                    case 2: status = "Correction in corrected statement"; break;
                                    case 3: status = "Updation of clean challan"; break;
                                    case 4: status = "Incorrect CINNo"; break;
                                    case 5: status = "Duplicate Correction"; break;
                                    case 6: status = "Wrong Correction"; break;
                                    case 7: status = "Duplicate Data"; break;
                                    case 8: status = "Regular file"; break;
                                    case 9: status = "Consolidated file"; break;
                                    case 10: status = "Challan Mismatch"; break;
                                    case 11: status = "No editable remaining amount"; break;
                                    case 12: status = "No Filing For Quarter Selected"; break;
                                    default: status = ""; break;
                                }
                                string currentFile = Path.GetFileName(files[0]);
                                // All three values are passed by reference, so the control may
                                // change refId, the file name or the status for later HD lines.
                                // Because continue jumps straight to the Peek test, a failed
                                // validation leads on to the next line, the same as a passed one.
                                if (!ucDealCheck.DoDealValidation(ref refId, ref currentFile, ref status))
                                {
                                    continue;
                                }
                            }
                        }
                    } while (_stream.Peek() >= 0);
                    _stream.Close();


                    // Second pass: every line that is neither BH nor HD, in every file, triggers
                    // one upload.
                    foreach (string file in files)
                    {
                        if (System.IO.File.Exists(file))
                        {
                            _stream = File.OpenText(tmpFolder + "\\" + Path.GetFileName(file));
                            while (_stream.Peek() >= 0)
                            {
                                string[] fields = _stream.ReadLine().Split(',');
                                if (fields[0] != "BH" && fields[0] != "HD")
                                {
                                    path2 = tmpFolder + "PV08352";
                                    // The second field names the detail file. For example,
                                    // "\"123\"" becomes the folder name "PV08352" under the temp
                                    // folder, then a file named "PV08352" + "123" + ".txt" inside
                                    // it.
                                    string fvu = path2 + "\\PV08352" + fields[1].Replace("\"", "") + ".txt";
                                    // The posted file name of rFile is passed as the
                                    // acknowledgement file name.
                                    string AckFVU = rFile.FileName;
                                    bool returnVal = BusinessFacade.Instance.UploadCorrectionStatus(currentUser.BranchId, SessionHelper.Current.SelectedBranchID, currentUser.UserRoleId, fvu, tmpFolder, txtCorrectionTokenNo.Text.Trim(), AckFVU);
                                    if (returnVal)
                                    {
                                        // The message is built as a template, and its two
                                        // placeholders are then replaced with text from
                                        // App.GetString. Both form branches below use the same
                                        // lookup key.
                                        _hashtable[1] = string.Format("Correction Statement Acknowledgement ({0}) remaining Amount($Descr(ConstName, PAYMMODE, 1, '')/ $Descr(ConstName, BANKCHALLKEYS, 1, '')) uploaded successfully.", _formType.ToString());
                                        _hashtable[1] = _hashtable[1].ToString().Replace("$Descr(ConstName, PAYMMODE, 1, '')", App.GetString("PAYMMODE"));
                                        //Challan Number
                                        if (_formType == FormType.Form26)
                                            _hashtable[1] = _hashtable[1].ToString().Replace("$Descr(ConstName, BANKCHALLKEYS, 1, '')", App.GetString("BANKCHALLKEYS"));
                                        else
                                            _hashtable[1] = _hashtable[1].ToString().Replace("$Descr(ConstName, BANKCHALLKEYS, 1, '')", App.GetString("BANKCHALLKEYS"));
                                        // Runs after each successful upload and passes 1, the same
                                        // key under which the message was just stored.
                                        ShowChallan(1, txtCorrectionTokenNo.Text);
                                    }
                                    else
                                    {
                                        // The first failed upload stops all remaining lines and
                                        // files. Uploads that already succeeded are not undone.
                                        WriteMessage("Error in uploading certificates.", true, MessageType.Error);
                                        _stream.Close();
                                        return;
                                    }
                                }
                            }
                            _stream.Close();
                        }
                    }


                }
                else
                {
                    // Nothing has been uploaded at this point, but the extracted files are left in
                    // the temp folder.
                    WriteMessage("Number of records does not match.", true, MessageType.Information);
                    return;
                }
            }
        }

    }

    /// <summary>
    /// Tells whether a zip entry name would resolve to a path inside the given folder.
    /// </summary>
    private static bool IsEntryInsideFolder(string folder, string entryName)
    {
        string basePath = Path.GetFullPath(folder);
        // The trailing separator stops a sibling folder from matching by prefix. For example,
        // "C:\tmp\FVUX" does not start with "C:\tmp\FVU\".
        if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            basePath += Path.DirectorySeparatorChar;
        // GetFullPath collapses ".." segments. For example, the entry "..\x.txt" under
        // "C:\tmp\FVU\" resolves to "C:\tmp\x.txt", so the check returns false.
        string target = Path.GetFullPath(Path.Combine(basePath, entryName));
        // The prefix test ignores case.
        return target.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Parses a posted deductee text file and saves one correction row for each challan detail that
    /// matches a deductee. Parsing and conversion errors are caught below and shown as messages.
    /// </summary>
    protected void btnAddData_Click(object sender, EventArgs e)
    {
        try
        {
            // Without write permission the handler returns and writes no message.
            if (!UserHasPermission((int)Permission.Permission_Write))
                return;

            // The flag chooses which '^'-separated columns are read below, for example the section
            // code from column 33 of remain instead of column 20 of challans.
            bool _newFVU = BusinessFacade.Instance.IsNewFVU(SessionHelper.Current.SelectedBranchID);
            // These page fields are reset before every parse.
            iErrorDescription = string.Empty;
            iRecordCount = 0;

            // The name is lowercased first, so ".TXT" is accepted as well.
            if (!fuTextData.PostedFile.FileName.Trim().ToLower().EndsWith(".txt"))
            {
                WriteMessage("Please select a '.txt' data file.", true, MessageType.Information);
                return;
            }

            string text = string.Empty;
            using (StreamReader reader = new StreamReader(fuTextData.PostedFile.InputStream, Encoding.UTF8))
            {
                // The whole stream is read as UTF-8 and trimmed, so a file holding only whitespace
                // counts as empty.
                text = reader.ReadToEnd().Trim();
            }

            if (string.IsNullOrEmpty(text))
            {
                WriteMessage("Data file is empty", true, MessageType.Information);
                return;
            }

            // The parser returns the deductee rows, the deductor row and the statement with its
            // challan details.
            var deducResult = DataProcessor.GetDataObject(text, (int)_formType);
            DataRow[] deductees = deducResult.Deductees;
            var deductor = deducResult.Deductor;
            var statement = deducResult.Statement;

            // A positive short-TAN digit value is saved to the database and cached in both
            // BusinessFacade and the session. This happens before the deductee check, so it is
            // stored even when nothing else is saved.
            if (Common.ConvertToInt(deductor.Field<object>("TAN SHORT LAST DIGITS")) > 0)
            {
                (new JalsanoTDSEntities()).SaveTanShortDigits(SessionHelper.Current.SelectedBranchID, Common.ConvertToInt(deductor.Field<object>("TAN SHORT LAST DIGITS")));
                BusinessFacade.Instance.tanSDigLastDigits = SessionHelper.Current.TanSDigitsLastDigits = Common.ConvertToInt(deductor.Field<object>("TAN SHORT LAST DIGITS"));
            }

            if (deductees == null || deductees.Length == 0)
            {
                WriteMessage("No records to save", true, MessageType.Information);
                return;
            }

            // The server date is the fallback for every blank date field below.
            var currentDate = ServerDateTime.Date;
            var sections = BusinessFacade.Instance.GetSections(_formType);
            // serialNo starts at 1 and increases once for each joined row.
            int serialNo = 1;

            // Joins each challan detail to a deductee on two keys: field 1 of remain against
            // KeyCombination, and field 2 against CINNO. Challan details with no matching deductee
            // produce no row. ToArray runs the query once, so each row gets a single serial number
            // before SaveResults receives the array.
            SaveResults((from c in statement.challanDetails
                         join deductee in deductees
                             on new { KeyCombination = c.remain.Split('^')[1].Trim(), CINNO = c.remain.Split('^')[2].Trim() }
                             equals new { KeyCombination = deductee.Field<string>("KeyCombination"), CINNO = deductee.Field<string>("CINNO") }
                         select new
                         {
                             // Dates are read as ddMMyyyy: "15032017" gives year 2017, month 3 and
                             // day 15. A blank date becomes the server date, and a blank amount
                             // becomes 0. The lower-deduction rate letters map as A=1, B=2, C=3,
                             // T=4, Y=5, S=6, Z=7 and R=8, and anything else maps to 0.
                             // Convert.ToChar accepts only a single-character string. Fields 39 to
                             // 42 are read only for Form26 from financial year 2016 onward.
                             accountId = SessionHelper.Current.SelectedBranchID
                           ,
                             tanType = (int)_formType
                           ,
                             returnType = (int)_quarter
                           ,
                             serialNo = serialNo++
                           ,
                             CorrDeducteeSerialNo = GetNullableValue(-1)
                           ,
                             DeducteeSerialNo = deductee.Field<int>("DEDUCTEESERIALNO")
                           ,
                             CorrFinYear = Convert.ToInt32(c.remain.Split('^')[3])
                           ,
                             CorrQuarter = Convert.ToInt32(c.remain.Split('^')[4])
                           ,
                             SectionId = GetSectionID(_newFVU ? c.remain.Split('^')[33] : c.challans.Split('^')[20], (int)_formType, false, sections)
                           ,
                             ClaimedRelief = 0
                           ,
                             RelDednIncome = Convert.ToDecimal(c.remain.Split('^')[21].Trim() != "" ? c.remain.Split('^')[21] : 0.ToString())
                           ,
                             DateProposedToDivertedA = (c.remain.Split('^')[22].Trim() != "") ? new DateTime(Convert.ToInt32(c.remain.Split('^')[22].Substring(4)), Convert.ToInt32(c.remain.Split('^')[22].Substring(2, 2)), Convert.ToInt32(c.remain.Split('^')[22].Substring(0, 2))) : currentDate
                           ,
                             DividendProposedToBeDivertedA = Convert.ToDecimal(c.remain.Split('^')[25].Trim() != "" ? c.remain.Split('^')[25] : 0.ToString())
                           ,
                             CorrectedINCOMETAX = Convert.ToDecimal(c.remain.Split('^')[13].Trim() != "" ? c.remain.Split('^')[13] : 0.ToString())
                           ,
                             CorrectedSURCHARGE = 0
                           ,
                             CorrectedEDUCATIONCESS = 0
                           ,
                             CorrectedINTEREST = Convert.ToDecimal(c.remain.Split('^')[14].Trim() != "" ? c.remain.Split('^')[14] : 0.ToString())
                           ,
                             CorrectedPENALTY = 0
                           ,
                             CorrectedTDSOnSalary = 0
                           ,
                             CorrectedOTHERS = Convert.ToDecimal(c.remain.Split('^')[15].Trim() != "" ? c.remain.Split('^')[15] : 0.ToString())
                           ,
                             CorrectedCarryForward = 0
                           ,
                             CorrectionFlag = 1
                           ,
                             CorrectedTotal = Convert.ToDecimal(c.remain.Split('^')[25].Trim() != "" ? c.remain.Split('^')[25] : 0.ToString())
                           ,
                             CorrectedFee = Convert.ToDecimal(c.remain.Split('^')[16].Trim() != "" ? c.remain.Split('^')[16] : 0.ToString())
                           ,
                             CorrectedMinorHead = 0
                           ,
                             CorrectedDateTillNoDeducRecd = (c.remain.Split('^')[23].Trim() != "") ? GetNullableDate(new DateTime(Convert.ToInt32(c.remain.Split('^')[23].Substring(4)), Convert.ToInt32(c.remain.Split('^')[23].Substring(2, 2)), Convert.ToInt32(c.remain.Split('^')[23].Substring(0, 2))), currentDate) : GetNullableDate(currentDate, currentDate)
                           ,
                             CorrectedLowerDednReceived = c.remain.Split('^')[27].Trim() == "Y" ? 1 : 0
                           ,
                             CorrectedLowerDednRate = c.remain.Split('^')[29].Trim().ToUpper() == "A" ? 1 : (c.remain.Split('^')[29].Trim().ToUpper() == "B" ? 2 : (c.remain.Split('^')[29].Trim().ToUpper() == "C" ? 3 : (c.remain.Split('^')[29].Trim().ToUpper() == "T" ? 4 : (c.remain.Split('^')[29].Trim().ToUpper() == "Y" ? 5 : (c.remain.Split('^')[29].Trim().ToUpper() == "Z" ? 7 : (c.remain.Split('^')[29].Trim().ToUpper() == "S" ? 6 : (c.remain.Split('^')[29].Trim().ToUpper() == "Z" ? 7 : (c.remain.Split('^')[29].Trim().ToUpper() == "R" ? 8 : 0))))))))
                           ,
                             IsProcessed = c.remain.Split('^')[26].Trim() == "Y" ? 1 : 0
                           ,
                             CIN = ""
                           ,
                             Amount = 0
                           ,
                             DisplayStatus = 1
                           ,
                             CorrChallanSrNo = GetNullableInt(null)
                           ,
                             DeducteeChallanSrNo = GetNullableInt(null)
                           ,
                             LowerDednCertNo = _newFVU ? c.remain.Split('^')[34].Trim() : string.Empty
                           ,
                             IsPANVerified = _newFVU && _formType == FormType.Form26 ? ((c.remain.Split('^')[35].Trim().Length > 0) ? System.Convert.ToChar(c.remain.Split('^')[35].Trim()) : ' ') : ' '
                           ,
                             PANVerificationID = _newFVU && _formType == FormType.Form26 ? c.remain.Split('^')[37].Trim() : string.Empty
                           ,
                             PANReasonCode = _newFVU && _formType == FormType.Form26 ? Common.ConvertToInt(c.remain.Split('^')[36].Trim()) : -1
                           ,
                             AmendedRecordNo = _newFVU && _formType == FormType.Form26 ? Common.ConvertToInt(c.remain.Split('^')[38].Trim()) : -1
                           ,
                             AdjustAmount = Common.ConvertToInt(SessionHelper.Current.FinYear) >= 2016 && _formType == FormType.Form26 ? c.remain.Split('^')[39].Trim() : string.Empty,
                             TaxRefNumber = Common.ConvertToInt(SessionHelper.Current.FinYear) >= 2016 && _formType == FormType.Form26 ? c.remain.Split('^')[40].Trim() : string.Empty,
                             StatementReceivedFromAOandDdate = Common.ConvertToInt(SessionHelper.Current.FinYear) >= 2016 && _formType == FormType.Form26 ? c.remain.Split('^')[41].Trim() : string.Empty,
                             AssesseLastFiledItr = Common.ConvertToInt(SessionHelper.Current.FinYear) >= 2016 && _formType == FormType.Form26 ? c.remain.Split('^')[42].Trim() : string.Empty
                         }
                    ).Select(c => new
                    {
                        c.accountId,
                        c.tanType,
                        c.returnType,
                        c.serialNo,
                        c.CorrDeducteeSerialNo,
                        c.DeducteeSerialNo,
                        c.CorrFinYear,
                        c.CorrQuarter,
                        c.SectionId,
                        c.ClaimedRelief,
                        c.RelDednIncome,
                        c.DateProposedToDivertedA,
                        c.DividendProposedToBeDivertedA,
                        c.CorrectedINCOMETAX,
                        c.CorrectedSURCHARGE,
                        c.CorrectedEDUCATIONCESS,
                        c.CorrectedINTEREST,
                        c.CorrectedPENALTY,
                        c.CorrectedTDSOnSalary,
                        c.CorrectedOTHERS,
                        c.CorrectedCarryForward,
                        c.CorrectionFlag,
                        c.CorrectedTotal,
                        c.CorrectedFee,
                        c.CorrectedMinorHead,
                        c.CorrectedDateTillNoDeducRecd,
                        c.CorrectedLowerDednReceived,
                        c.CorrectedLowerDednRate,
                        c.IsProcessed,
                        c.CIN,
                        c.Amount,
                        c.DisplayStatus,
                        c.CorrChallanSrNo,
                        c.DeducteeChallanSrNo,
                        c.LowerDednCertNo,
                        c.IsPANVerified,
                        c.PANVerificationID,
                        c.PANReasonCode,
                        c.AmendedRecordNo,
                        c.AdjustAmount,
                        c.TaxRefNumber,
                        c.StatementReceivedFromAOandDdate,
                        c.AssesseLastFiledItr
                    }).ToArray());
        }
        catch (DynamicOutOfRangeException ex)
        {
            // A DynamicOutOfRangeException reports its FirstColumnValue as the row of the data
            // file.
            WriteMessage(string.Format("Invalid data file. Row {0}", ex.FirstColumnValue), true, MessageType.Error);

            Log.LogError(ex.ToString());
        }
        catch (Jalsano.Framework.InvalidException)
        {
            // The framework's InvalidException is shown as a general invalid-file message and is
            // not logged.
            WriteMessage("Invalid data file.", true, MessageType.Error);
        }
        catch (ApplicationException ex)
        {
            // The text of an ApplicationException is shown to the user as it is, and the exception
            // is logged.
            WriteMessage(ex.Message, true, MessageType.Error);

            Log.LogError(ex.ToString());
        }
        catch (Exception ex)
        {
            // Any other error, including a failed number or date conversion in the query above,
            // ends here with a generic message.
            WriteMessage("Error in processing data file", true, MessageType.Error);

            Log.LogError(ex.ToString());
        }
    }

    /// <summary>
    /// Rebuilds a correction file from stored rows, wraps it in a zip and sends it as the response.
    /// Tables[1] supplies the header values from its first row and also receives every rebuilt
    /// detail row.
    /// </summary>
    protected void btnView_Click(object sender, EventArgs e)
    {
        try
        {
            DataSet ds;
            ds = BusinessFacade.Instance.GetUploadedCorrFile(SessionHelper.Current.SelectedBranchID, (int)_formType, (int)_quarter);
            // When the facade returns null, nothing is sent and no message is written.
            if (ds != null)
            {
                DataTable dt = ds.Tables[0];
                // Creates the "results" folder under the mapped FilesPath, and the zip file is
                // named from the current time.
                var tmpdestiation = System.IO.Path.Combine(Server.MapPath("FilesPath"), "results");
                if (!Directory.Exists(tmpdestiation))
                {
                    Directory.CreateDirectory(tmpdestiation);
                }
                tmpdestiation = Path.Combine(tmpdestiation, DateTime.Now.ToString("ddmmyyyyhhmmss") + ".zip");
                using (ZipFile fvuzip = new ZipFile(tmpdestiation))
                {
                    MemoryStream fvu;
                    StringBuilder correctionText = new StringBuilder();
                    string s = "";
                    // Header line. For example, Form26 becomes "26Q", followed by the correction
                    // type "C" and the current date and time.
                    s = "HD,\"FVU5.38\",\"" + _formType.ToString().Replace("Form", "") + "Q\",\"C\",";
                    s = s + "\"" + string.Format("{0:ddMMyyyy}", DateTime.Now) + "\",";
                    s = s + "\"" + string.Format("{0:hhmmss}", DateTime.Now) + "\",";
                    s = s + "\"" + ds.Tables[1].Rows[0]["TanNumber"].ToString() + "\",";
                    s = s + "\"" + ds.Tables[1].Rows[0]["PANNumber"].ToString() + "\",";
                    // The year field joins the year before with the stored year. For example, 2016
                    // gives "20152016".
                    s = s + "\"" + System.Convert.ToString(System.Convert.ToInt16(ds.Tables[1].Rows[0]["FinancialYear"]) - 1) + System.Convert.ToString(ds.Tables[1].Rows[0]["FinancialYear"]) + "\",";
                    s = s + "\"" + ds.Tables[1].Rows[0]["Quarter"].ToString() + "\",";
                    s = s + "\"" + "" + "\",";
                    s = s + "\"" + "" + "\",";
                    s = s + "\"" + "2\"";
                    correctionText.Append(s + System.Environment.NewLine);
                    DataView dv;
                    dv = dt.DefaultView;
                    // Sorting by BATCHNO fixes the order of the rows that the batch loop reads.
                    dv.Sort = "BATCHNO ASC";
                    DataTable sortedDT;
                    // The Form26 layout has the extra ADJUSTEDAMOUNT column. Both layouts keep the
                    // other columns in the same order.
                    if (_formType == FormType.Form26)
                    {
                        sortedDT = dv.ToTable(false, "BATCHNO", "KEYCOMB", "CINNO", "PAN", "FY", "QR", "SECTIONCODE", "INCTAX", "SURCHARGE", "CESS", "INT", "OTHERS", "FEE", "MH", "TAXDEDONSAL", "TDSCARRRYFWD", "BSRCODE", "CHALLANNO", "PAIDDATE", "CHEQUENO", "PLACEOFRMTNCERT", "PANVERIFY", "PANVID", "PANREASONCODE", "AMENDEDRECORDNO", "CHALSRNO", "SPLRATES", "LOWERCERT", "LOWERDEDNRECEIVED", "LOWDDEDNRATE", "OTHERRATE", "ADJUSTEDAMOUNT", "DEDUCTEETYPE", "CLAIMEDRELIEF", "RELDEDNINCOME");
                    }
                    else
                    {
                        sortedDT = dv.ToTable(false, "BATCHNO", "KEYCOMB", "CINNO", "PAN", "FY", "QR", "SECTIONCODE", "INCTAX", "SURCHARGE", "CESS", "INT", "OTHERS", "FEE", "MH", "TAXDEDONSAL", "TDSCARRRYFWD", "BSRCODE", "CHALLANNO", "PAIDDATE", "CHEQUENO", "PLACEOFRMTNCERT", "PANVERIFY", "PANVID", "PANREASONCODE", "AMENDEDRECORDNO", "CHALSRNO", "SPLRATES", "LOWERCERT", "LOWERDEDNRECEIVED", "LOWDDEDNRATE", "OTHERRATE", "DEDUCTEETYPE", "CLAIMEDRELIEF", "RELDEDNINCOME");
                    }

                    // Overwritten for each batch, so the footer uses the value from the last batch
                    // written.
                    int remainingRecords = 0;
                    foreach (DataRow dr in sortedDT.Rows)
                    {
                        // Only the first row of each KEYCOMB group starts a batch. Later rows with
                        // the same key are skipped here because they were written with that first
                        // row.
                        if (sortedDT.AsEnumerable().First(r => r["KEYCOMB"].ToString() == dr["KEYCOMB"].ToString()) != dr) continue;
                        correctionText.Append("BH,");
                        int totalRecords = 0;
                        // A BATCHNO of 0 gives 0. Any other value gives one less, for example 5
                        // gives 4.
                        totalRecords = dr["BATCHNO"].ToString() == "0" ? 0 : Convert.ToInt32(dr["BATCHNO"]) - 1;
                        // Each batch takes at most the number of rows given by GetStatusRecords.
                        var batchRows = (from r in sortedDT.AsEnumerable()
                                         where r["KEYCOMB"].ToString() == dr["KEYCOMB"].ToString()
                                         select r).Take(BusinessFacade.Instance.GetStatusRecords());
                        // With BATCHNO 0, the BH count is 0 plus the number of rows taken, for
                        // example 3. Otherwise it is BATCHNO minus one.
                        if (dr["BATCHNO"].ToString() == "0")
                        {
                            correctionText.Append("\"" + (Convert.ToInt32(dr["BATCHNO"]) + batchRows.Count()) + "\",");
                        }
                        else
                        {
                            correctionText.Append("\"" + totalRecords + "\",");
                        }
                        correctionText.Append(System.Environment.NewLine);
                        DataRow cr;
                        foreach (DataRow rows in batchRows)
                        {
                            // NewRow builds each detail row with the schema of Tables[1], which is
                            // the same table that holds the header row.
                            cr = ds.Tables[1].NewRow();
                            cr["Batchno"] = rows["BATCHNO"];
                            cr["DeducteeCode"] = rows["DEDUCTEETYPE"];
                            cr["CorrectionCINReferenceNumber"] = rows["CINNO"];
                            cr["PanOfTheDeductee"] = rows["PAN"];
                            cr["CorrectedDeducteeSerialNumber"] = 1;
                            cr["FinancialYear"] = rows["FY"];
                            cr["Quarter"] = rows["QR"];
                            cr["SectionUnderWhichPaymentMade"] = rows["SECTIONCODE"];
                            cr["RemarksForRelief"] = 0;
                            // Relief values are carried over only for section 192A with a
                            // non-zero, non-null income tax. All other rows get zero relief.
                            if (rows["SECTIONCODE"].ToString() == "192A")
                                if (rows["INCTAX"].Equals(System.DBNull.Value) || rows["INCTAX"].ToString() == "0")
                                {
                                    cr["TaxRelief"] = 0;
                                    cr["RelevantIncome"] = 0;
                                }
                                else
                                {
                                    cr["TaxRelief"] = rows["CLAIMEDRELIEF"];
                                    cr["RelevantIncome"] = rows["RELDEDNINCOME"];
                                }
                            else
                            {
                                cr["TaxRelief"] = 0;
                                cr["RelevantIncome"] = 0;
                            }
                            cr["DateOfCreditOrDeduction"] = null;
                            cr["AmounPaidCrOrDebited"] = 0;
                            cr["IncomeTax"] = rows["INCTAX"];
                            cr["Surcharge"] = rows["SURCHARGE"];
                            cr["EducationCess"] = rows["CESS"];
                            cr["InterestAmount"] = rows["INT"];
                            cr["PenaltyAmount"] = 0;
                            cr["OtherPayments"] = rows["OTHERS"];
                            // The total adds income tax, surcharge, cess, interest and others, and
                            // leaves out the fee.
                            cr["TotalAmount"] = System.Convert.ToDouble(rows["INCTAX"]) + System.Convert.ToDouble(rows["SURCHARGE"]) + System.Convert.ToDouble(rows["CESS"]) + System.Convert.ToDouble(rows["INT"]) + System.Convert.ToDouble(rows["OTHERS"]);
                            cr["FeeAmount"] = rows["FEE"];
                            cr["MinorheadWithDrawalFlag"] = rows["MH"];
                            cr["TaxDeductAtSalary"] = rows["TAXDEDONSAL"];
                            cr["AmountCarryForwardedReduceTax"] = rows["TDSCARRRYFWD"];
                            cr["BsrCode"] = rows["BSRCODE"];
                            cr["ChallanSrNo"] = rows["CHALLANNO"];
                            cr["ChallanPaidDate"] = null;
                            cr["ChequeSerialNoPayDetail"] = rows["CHEQUENO"];
                            cr["ChequeDate"] = null;
                            cr["ReasonForNonAvailability"] = '0';
                            cr["TrackingIdentifier"] = "0";
                            cr["BankAccId"] = 0;
                            // A challan serial of "0" marks the row as not processed ('N'). Any
                            // other value marks it as processed ('Y').
                            cr["ProcessedFlag"] = (rows["CHALSRNO"].ToString() == "0") ? 'N' : 'Y';
                            cr["LowerDednCertNumber"] = rows["LOWERCERT"];
                            // "Y" is stored as 0 and any other value as 1.
                            cr["LowerDednReceivedFlag"] = (rows["LOWERDEDNRECEIVED"].ToString() == "Y") ? 0 : 1;
                            if (_formType == FormType.Form26)
                            {
                                // An empty PAN verification value is stored as a single space.
                                cr["PanVerifyFlag"] = (rows["PANVERIFY"] == null || rows["PANVERIFY"].ToString() == "") ? " " : rows["PANVERIFY"];
                                cr["VerifyingAocaCode"] = rows["PANVID"];
                                cr["PanReasonCode"] = rows["PANREASONCODE"];
                                cr["AmendedRecNo"] = rows["AMENDEDRECORDNO"];
                                // The year comes from _accountDT, which CallbackEvent fills, not
                                // from the session.
                                if (System.Convert.ToInt32(_accountDT.Rows[0]["FYear"]) >= 2016)
                                {
                                    cr["AdjustedAmount"] = rows["ADJUSTEDAMOUNT"];
                                }
                                else
                                {
                                    cr["AdjustedAmount"] = 0;
                                }
                                cr["OtherRateIfAny"] = '0';
                                cr["TaxRefNumber"] = "0";
                                cr["PdfFormOfLetter"] = null;
                                cr["FormOfLetter"] = null;
                                cr["NoForm15G"] = 0;
                            }
                            // Every column of Tables[1] has its read-only flag cleared before the
                            // row is added.
                            foreach (DataColumn col in ds.Tables[1].Columns)
                            {
                                if (col.ReadOnly)
                                    col.ReadOnly = false;
                            }
                            // A row is added only when at least one of income tax, surcharge,
                            // cess, interest, others or fee is non-zero.
                            if (System.Convert.ToDouble(rows["INCTAX"]) != 0 || (System.Convert.ToDouble(rows["SURCHARGE"]) != 0) || (System.Convert.ToDouble(rows["CESS"]) != 0) || (System.Convert.ToDouble(rows["INT"]) != 0) || (System.Convert.ToDouble(rows["OTHERS"]) != 0) || (System.Convert.ToDouble(rows["FEE"]) != 0))
                            {
                                ds.Tables[1].Rows.Add(cr);
                            }
                        }
                        correctionText.Append("BT," + System.Environment.NewLine);
                        // BATCHNO 5 gives 4 above and 5 here. If the batch took 3 rows, the
                        // remainder is 2.
                        totalRecords = (totalRecords == -1) ? 0 : totalRecords + 1;
                        remainingRecords = totalRecords - (batchRows.Count());
                    }
                    // The table passed on holds the header row it already had plus every added
                    // detail row.
                    dt = ds.Tables[1];
                    // The footer count is the last batch's remainder plus 2. For example, a
                    // remainder of 2 gives "4".
                    correctionText.Append(("FT,\"" + (remainingRecords + 2)) + "\"\r\n");
                    // GetFVUStyle receives both the built text and the rows table, along with the
                    // form, quarter and correction type "C".
                    fvu = this.GetFVUStyle(correctionText, _formType, _quarter, dt, "C");
                    fvuzip.AddEntry("CorrectionFile.txt", fvu);
                    // Clears any page output so the response body holds only the zip.
                    Response.Clear();
                    Response.ContentType = "application/zip";
                    Response.AddHeader("Content-Disposition", "attachment;filename=CorrectionFile.zip");
                    fvuzip.Save(Response.OutputStream);
                    Response.Flush();
                    fvu.Flush();
                    fvu.Close();
                    // Response.End raises ThreadAbortException, which the empty catch below
                    // absorbs, so a finished download is not reported as an error.
                    Response.End();
                }
            }

        }
        catch (System.Threading.ThreadAbortException)
        {
        }
        catch (Exception ex)
        {
            WriteMessage("Error occured in downloading Correction file.", true, MessageType.Error);
            Log.LogError(ex.ToString());
        }
    }

    /// <summary>
    /// Builds one log entry with token 0 and the Deleted status, then asks the facade to delete the
    /// correction data for the current branch, form and quarter. The success message is written
    /// without checking any result.
    /// </summary>
    protected void btnDelete_Click(object sender, EventArgs e)
    {
        var objLogDetailCollection = new List<LogDetails>();
        LogDetails objLogDetail = new LogDetails();
        objLogDetail.Reason = "Data deleted through Data Entry";
        objLogDetail.TokenNo = 0;
        objLogDetail.TanTypeId = (int)_formType;
        objLogDetail.QuarterId = (int)_quarter;
        objLogDetail.LogStatusId = (int)LogStatus.Deleted;
        objLogDetail.CreatedDate = DateTime.Now;
        objLogDetailCollection.Add(objLogDetail);
        BusinessFacade.Instance.DeleteCorrectionData(SessionHelper.Current.SelectedBranchID, GetSelectedBranch(), (int)_formType, (int)_quarter, currentUser.UserRoleId, objLogDetailCollection);
        WriteMessage("Data deleted", true, MessageType.Information);

    }

    /// <summary>
    /// Downloads challans first and records a status with IsChallan true. It then downloads the
    /// lists and associations and records a second status with IsChallan false. Both records carry
    /// the same year, quarter, form and batch mode.
    /// </summary>
    protected void btnNext_Click(object sender, EventArgs e)
    {
        deductorDeducteeDetails.DownloadChallan();
        ChallanDownloadStatus objChallanDownloadStatus = new ChallanDownloadStatus();
        objChallanDownloadStatus.FinancialYear = _financialYear;
        objChallanDownloadStatus.Quarter = _quarter;
        objChallanDownloadStatus.IsChallan = true;
        objChallanDownloadStatus.TanSType = _formType;
        objChallanDownloadStatus.NSDLBatchMode = _traceAccess;
        ((Jalsano.TDS.WebModules.WebModulesMaster)Master).UpdateChallanDownloadStatus(objChallanDownloadStatus);

        deductorDeducteeDetails.DownloadList();

        deductorDeducteeDetails.DownloadListAssoc();
        deductorDeducteeDetails.DownloadAssoc();
        objChallanDownloadStatus = new ChallanDownloadStatus();
        objChallanDownloadStatus.FinancialYear = _financialYear;
        objChallanDownloadStatus.Quarter = _quarter;
        objChallanDownloadStatus.IsChallan = false;
        objChallanDownloadStatus.TanSType = _formType;
        objChallanDownloadStatus.NSDLBatchMode = _traceAccess;
        ((Jalsano.TDS.WebModules.WebModulesMaster)Master).UpdateChallanDownloadStatus(objChallanDownloadStatus);

    }

    #endregion

    #region ICallbackEventHandler Members

    /// <summary>
    /// Expects an argument of the form "C#text" or "A#number", split on '#'. A successful bind
    /// stores the account and branch tables for later postbacks and returns the empty error
    /// message.
    /// </summary>
    protected override string CallbackEvent(string eventArgument)
    {
        string[] array = eventArgument.Split('#');
        // "C" passes the text as the second argument along with the selected branch.
        if (array.Length == 2 && array[0] == "C")
        {
            PageBindDT objPageBindDT = BusinessFacade.Instance.BindDataTable(SessionHelper.Current.SelectedBranchID, array[1], (int)currentUser.TanType, (int)currentUser.QuarterId);
            if (objPageBindDT.ErrorMsg != "")
                return objPageBindDT.ErrorMsg;
            else
            {
                _accountDT = objPageBindDT.AccDT;
                _branchDT = objPageBindDT.BranchDT;
                return objPageBindDT.ErrorMsg;
            }
        }
        if (array.Length == 2 && array[0] == "A")
        {
            // "A" parses the number as the first argument, and Convert.ToInt32 throws if it is not
            // numeric.
            PageBindDT objPageBindDT = BusinessFacade.Instance.BindDataTable(Convert.ToInt32(array[1]), "", (int)currentUser.TanType, (int)currentUser.QuarterId);
            if (objPageBindDT.ErrorMsg != "")
                return objPageBindDT.ErrorMsg;
            else
            {
                _accountDT = objPageBindDT.AccDT;
                _branchDT = objPageBindDT.BranchDT;
                return objPageBindDT.ErrorMsg;
            }
        }
        // Any other argument shape, including one with more than one '#', changes nothing and
        // returns an empty string.
        return string.Empty;
    }
    #endregion

}
