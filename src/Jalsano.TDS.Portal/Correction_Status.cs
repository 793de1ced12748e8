/*
 * Runs a processing page that, on each load, starts one kind of file generation chosen by the
 * session's selected tax id and then sets up a callback with TriggerRedirect and an address. For
 * tax id 3 it decrypts batch ids from the query string and walks the KeyVal entries, where the
 * IDS, CHUP, DON, ACK and EXPORTERRLOG keys each run their own step. Tax ids 1 and 2 build a
 * return file from the session's filing criteria, and tax id 4 builds a correction statement. Tax
 * ids 3 and 4 go to the login page unless their session start flag is set. The generator methods
 * subscribe this page before they run, and results flow back through session values,
 * BatchStatus.Current and the returnString slots.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Jalsano.Utility;
using Jalsano.Security;
using Jalsano.TDS.BusinessObjects;
using Jalsano.Framework;
using Jalsano.TDS.BusinessObjects.EReturn;
using Jalsano.TDS.BusinessObjects.Company;
using System.Data;
using System.Xml.Linq;
using System.Data.OleDb;
using System.IO;
using System.Xml.Xsl;
using System.Configuration;
using Jalsano.TDS.FileProcessing;

namespace Jalsano.TDS.Portal
{
public partial class Correction_Status : BasePage, System.Web.UI.ICallbackEventHandler
{


    /// <summary>
    /// Runs on every request, postbacks included, so the generation calls run on each load while
    /// the label text and SMS notices are set only on the first load. The chain tests selectedTaxID
    /// for 3, then 1 or 2, then 4; any other value leaves this method without doing anything.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        

        if (SessionHelper.Current.selectedTaxID == 3)
        {
            if (SessionHelper.Current.IsStartButtonClickForPanCorrection == true)
            {
                string numchup, numchupacknowledgement;
                numchup = Request.QueryString["numchup"];
                numchupacknowledgement = Request.QueryString["numchupacknowledgement"];
                // Each query value is decrypted as sent. The later null checks decide which
                // branches run, and each numeric use goes through Convert.ToInt32, which throws
                // for text that is not a whole number.
                string SelBatchId = EncryptionHelper.Decrypt(numchup);
                string SelBatchIdAcknowledgement = EncryptionHelper.Decrypt(numchupacknowledgement);

                // These two acknowledgement values end the request. The flag is cleared first, so
                // any later load in this session also takes the login redirect below until the
                // flag is set again.
                if (SelBatchIdAcknowledgement == "0006" || SelBatchIdAcknowledgement == "0007")
                {
                    SessionHelper.Current.IsStartButtonClickForPanCorrection = false;
                    Response.Redirect("~/login.aspx");
                    return;
                }
                // Each entry is tested against every key with separate ifs, so entries run in
                // KeyVal order and a key listed twice runs its step twice. Order matters: the ACK
                // branch rewrites TanAreaId in session, which the IDS and CHUP branches read, so
                // an ACK entry placed before them changes which path they take.
                foreach (KeyData keyData in fileGeneration.KeyVal)
                {
                    if (keyData.Key == "IsUbi")
                    {
                        // Convert.ToBoolean accepts True or False text in any case and turns null
                        // into false; any other text throws a FormatException that ends the page
                        // load.
                        isUbi = Convert.ToBoolean(keyData.Value);
                    }
                    if (keyData.Key == "IsServiceEnable")
                    {
                        IsServiceEnable = Convert.ToBoolean(keyData.Value);
                    }
                    if (keyData.Key == "IsCorrectionStarted")
                    {
                        IsCorrectionStarted = Convert.ToBoolean(keyData.Value);
                    }
                    if (keyData.Key == "IDS")
                    {
                        // The trimmed value is stored in ViewState under IsIDS whether or not a
                        // batch id came in the query string.
                        ViewState.Add("IsIDS", keyData.Value.Trim());
                        if (!(SelBatchId == null))
                        {
                            if (!IsPostBack)
                            {
                                lbl_BatchName.Text = "IDS for " + SelBatchId + " batch is Processing";

                                // Get returns null for a missing key, and ToUpper on null throws,
                                // so SendStartMessageToSMS must exist in appSettings whenever a
                                // batch id is present on first load. Only the text YES, in any
                                // case, turns the messages on.
                                if (ConfigurationSettings.AppSettings.Get("SendStartMessageToSMS").ToUpper() == "YES")
                                {
                                    string strSMSPhoneNumbers = ConfigurationSettings.AppSettings.Get("ProcessingStartSMSPhoneNumber").ToString();

                                    System.Collections.ArrayList phoneNumbers = new System.Collections.ArrayList();

                                    // A value such as 111;222 is split into two numbers and each
                                    // gets its own message; a value with no semicolon is used
                                    // whole as a single number.
                                    if (strSMSPhoneNumbers.Contains(";"))
                                    {
                                        foreach (string phoneNo in strSMSPhoneNumbers.Split(';'))
                                            phoneNumbers.Add(phoneNo);
                                    }
                                    else
                                        phoneNumbers.Add(strSMSPhoneNumbers);
                                    foreach (string phone in phoneNumbers)
                                    {
                                        // The company name is uppercased and placed directly
                                        // before the text with no space, so a company named ab and
                                        // batch 42 give ABIDS for batch 42 is Processing.
                                        Jalsano.Framework.Messaging.SMS.Send(phone, string.Format("{0}IDS for batch {1} is Processing.",
                                            SessionHelper.FacadeLayer.GetCompanyName(
                                            SessionHelper.Current.SelectedBranchID).ToUpper(),
                                            SelBatchId), SessionHelper.Current.PeriodID,
                                            (int)SessionHelper.Current.UserID,
                                            SessionHelper.Current.SelectedBranchID);
                                    }
                                    // The request thread pauses for one second after the last
                                    // message, and only when messages are enabled.
                                    System.Threading.Thread.Sleep(1000);
                                }
                            }

                            // For area id 78 the IDS step is skipped entirely, so the batch id is
                            // not stored in Session and IDSStatus is left as it was.
                            if (SessionHelper.Current.TanAreaId != "78")
                            {
                                Session["IdsBatchID"] = SelBatchId;
                                BatchStatus.Current.IDSStatus = 2;
                                // Session IdsBatchID and IDSStatus 2 are set before the call, so
                                // they stay set even if generation throws. GenerateIds loads the
                                // batch itself and overwrites BatchID and TanAreaId in session
                                // from it.
                                GenerateIds(SessionHelper.Current.SelectedBranchID, Convert.ToInt32(SelBatchId));
                            }

                        }

                    }

                    // Unlike IDS, the CHUP branch stores CHUPBatchID for every area id and runs
                    // generation before the SMS notices, so the messages go out only after
                    // TDSCHUPGenerate returns.
                    if (keyData.Key == "CHUP")
                    {
                        ViewState.Add("IsCHUP", keyData.Value.Trim());
                        if (!(SelBatchId == null))
                        {
                            if (!IsPostBack)
                                lbl_BatchName.Text = "CHUP for " + SelBatchId + " batch is Processing";

                            Session["CHUPBatchID"] = SelBatchId;
                            if (SessionHelper.Current.TanAreaId != "78")
                            {
                                GenerateChup(SessionHelper.Current.SelectedBranchID, Convert.ToInt32(SelBatchId));
                            }
                            else
                            {
                                // For area id 78 no generation runs. The label gains extra lines
                                // naming the batch, and returnString slot 11 is set to 2, the same
                                // value the return-filing default case sets.
                                lbl_BatchName.Text = lbl_BatchName.Text + "<br/>(Validation for then " + SelBatchId + "<br/>batch of recipe is under process)";
                                returnString[11] = "2";

                            }
                            if (!IsPostBack)
                            {
                                if (ConfigurationSettings.AppSettings.Get("SendStartMessageToSMS").ToUpper() == "YES")
                                {
                                    string strSMSPhoneNumbers = ConfigurationSettings.AppSettings.Get("ProcessingStartSMSPhoneNumber").ToString();

                                    System.Collections.ArrayList phoneNumbers = new System.Collections.ArrayList();

                                    if (strSMSPhoneNumbers.Contains(";"))
                                    {
                                        foreach (string phoneNo in strSMSPhoneNumbers.Split(';'))
                                            phoneNumbers.Add(phoneNo);
                                    }
                                    else
                                        phoneNumbers.Add(strSMSPhoneNumbers);
                                    foreach (string phone in phoneNumbers)
                                    {
                                        Jalsano.Framework.Messaging.SMS.Send(phone, string.Format("{0}CHUP for batch {1} is Processing.",
                                            SessionHelper.FacadeLayer.GetCompanyName(
                                            SessionHelper.Current.SelectedBranchID).ToUpper(),
                                            SelBatchId), SessionHelper.Current.PeriodID,
                                            (int)SessionHelper.Current.UserID,
                                            SessionHelper.Current.SelectedBranchID);
                                    }
                                    System.Threading.Thread.Sleep(1000);
                                }
                            }

                            // CHUPStatus becomes 2 whenever a batch id is present, including the
                            // area 78 case where no generation ran.
                            BatchStatus.Current.CHUPStatus = 2;

                        }

                    }

                    // The DON branch starts no generator. It shows the key's trimmed value in
                    // lblNilChallan, sends its notices and sets CHUPStatus, the same status field
                    // that the CHUP branch sets.
                    if (keyData.Key == "DON")
                    {
                        if (!(SelBatchId == null))
                        {
                            if (!IsPostBack)
                            {
                                lbl_BatchName.Text = "CH Generation for " + SelBatchId + " batch is Processing";
                            }

                            // Set on every load, postbacks included, unlike the batch label above
                            // it.
                            lblNilChallan.Text = keyData.Value.Trim();
                            if (!IsPostBack)
                            {
                                if (ConfigurationSettings.AppSettings.Get("SendStartMessageToSMS").ToUpper() == "YES")
                                {
                                    string strSMSPhoneNumbers = ConfigurationSettings.AppSettings.Get("ProcessingStartSMSPhoneNumber").ToString();

                                    System.Collections.ArrayList phoneNumbers = new System.Collections.ArrayList();

                                    if (strSMSPhoneNumbers.Contains(";"))
                                    {
                                        foreach (string phoneNo in strSMSPhoneNumbers.Split(';'))
                                            phoneNumbers.Add(phoneNo);
                                    }
                                    else
                                        phoneNumbers.Add(strSMSPhoneNumbers);
                                    foreach (string phone in phoneNumbers)
                                    {
                                        Jalsano.Framework.Messaging.SMS.Send(phone, string.Format("{0}CH generation for batch {1} is Processing.",
                                            SessionHelper.FacadeLayer.GetCompanyName(
                                            SessionHelper.Current.SelectedBranchID).ToUpper(),
                                            SelBatchId), SessionHelper.Current.PeriodID,
                                            (int)SessionHelper.Current.UserID,
                                            SessionHelper.Current.SelectedBranchID);
                                    }
                                    System.Threading.Thread.Sleep(1000);
                                }
                            }
                            BatchStatus.Current.CHUPStatus = 2;

                        }

                    }

                    // AckType is read straight from the query string and is not decrypted. Any
                    // value other than IDS or CHUP still loads the parser and area id below, but
                    // starts no generation.
                    if (keyData.Key == "ACK")
                    {
                        string AckType = Request.QueryString["AckType"];
                        ViewState.Add("IsACK", keyData.Value.Trim());
                        if (!(SelBatchIdAcknowledgement == null))
                        {

                            // ErrLog reads this session parser, so an ACK entry placed ahead of
                            // EXPORTERRLOG in KeyVal supplies its data within the same request.
                            SessionHelper.Current.XMLParserForPanCorrection =
                                SessionHelper.FacadeLayer.GetBatchForPanCorrection(
                                    Convert.ToInt32(SelBatchIdAcknowledgement)).XMLParser;
                            // TanAreaId is replaced with the acknowledgement batch's area code, so
                            // any IDS or CHUP entry after this one in KeyVal tests that value.
                            SessionHelper.Current.TanAreaId = SessionHelper.FacadeLayer.UploadValidation.GetBatchById(
                                Convert.ToInt32(SelBatchIdAcknowledgement)).AREACODE;
                            // The status type passed on is 108 for IDS and 109 for CHUP;
                            // GenerateAcknowledgementForPanCorrection puts it into the processing
                            // parameters unchanged.
                            if (AckType == "IDS")
                            {
                                if (!IsPostBack)
                                    lbl_BatchName.Text = "IDS Acknowledgement generation for " + SelBatchIdAcknowledgement +
                                                         " batch is Processing";
                                GenerateAcknowledgementForPanCorrection(SessionHelper.Current.SelectedBranchID,
                                    Convert.ToInt32(SelBatchIdAcknowledgement), (BatchStatusTypes)108);

                            }
                            else if (AckType == "CHUP")
                            {
                                if (!IsPostBack)
                                    lbl_BatchName.Text = "CHUP Acknowledgement generation for " + SelBatchIdAcknowledgement +
                                                         " batch is Processing";
                                GenerateAcknowledgementForPanCorrection(SessionHelper.Current.SelectedBranchID,
                                    Convert.ToInt32(SelBatchIdAcknowledgement), (BatchStatusTypes)109);
                            }

                        }
                    }


                    if (keyData.Key == "EXPORTERRLOG")
                    {
                        // The job runs unless both ids are null. It uses SelBatchId, or the
                        // acknowledgement batch id when only that one is given.
                        if (!(SelBatchIdAcknowledgement == null && SelBatchId == null))
                        {
                            if (!IsPostBack)
                                lbl_BatchName.Text = "Error Log generation for " + (SelBatchId ?? SelBatchIdAcknowledgement) +
                                                     " batch is Processing";
                            ErrLog(Convert.ToInt32(SelBatchId ?? SelBatchIdAcknowledgement));
                        }

                    }

                }



                // The flag is always true at this point: a false flag takes the else branch below,
                // and the two acknowledgement values that clear it redirect before the loop
                // starts.
                BatchStatus.Current.StartButtonClicked = SessionHelper.Current.IsStartButtonClickForPanCorrection;

                // BatchID is removed from Session, and ProgressEnd and whileLoop are reset to 0 on
                // every load, postbacks included.
                Session["BatchID"] = null;
                ProgressEnd.Value = "0";
                // PortalName is joined to the relative path with no separator, so it must end with
                // a slash: a value of /portal/ gives /portal/Correction/UploadValidation.aspx.
                string UrlString = ConfigurationSettings.AppSettings.Get("PortalName").ToString();
                UrlString = UrlString + "Correction/UploadValidation.aspx";
                InitializeCallBack(TriggerRedirect, UrlString);
                whileLoop.Value = "0";


            }
            else
            {
                // A pan-correction load without the start flag, including one made after the flag
                // was cleared above, goes to the login page.
                Response.Redirect("~/login.aspx");
            }
        }
        else if (SessionHelper.Current.selectedTaxID == 1 || SessionHelper.Current.selectedTaxID == 2)
        {
            // The branch is loaded before the flag test, but its AoType is used only when the
            // return file is generated.
            CompanyBranch branch = SessionHelper.FacadeLayer.CompanyLayer.GetCompanyBranch(SessionHelper.Current.SelectedBranchID);
            if (SessionHelper.Current.IsStartButtonClickForRetfilling == false)
            {
                // With no start flag, only status types 210 and 211 keep a label. Every other type
                // resets the session status type to 0, sets isRefreshed and puts 2 in returnString
                // slot 11.
                switch (SessionHelper.Current.batchStatusTypeForReturnFilling)
                {
                    case (BatchStatusTypes)210:
                    case (BatchStatusTypes)211:
                        lbl_BatchName.Text = "GENERATING SERVICE PORTAL RETURN FILE";
                        break;
                    
                    default:
                        lbl_BatchName.Text = "";
                        SessionHelper.Current.batchStatusTypeForReturnFilling = (BatchStatusTypes)0;
                        isRefreshed = true;
                        returnString[11] = "2";
                        break;
                }
                // This records false, because this branch runs only when the flag is false.
                BatchStatus.Current.StartButtonClicked = SessionHelper.Current.IsStartButtonClickForRetfilling;
            }
            else
            {

                // The deductor-type flag is read from session and passed through to FileGenerator
                // unchanged.
                bool isDeductorFile = SessionHelper.Current.IsRetFillingForDeductorType;
                FormType formTypeRetFilling = (FormType)0;
                // A form outside these four leaves the type as 0, and a quarter outside Q1 to Q4
                // stays All. Those values are passed on to the generator as they are.
                if (SessionHelper.Current.TDSReturnFilingCriteria.Form == FormType.Form24)
                {
                    formTypeRetFilling = FormType.Form24;
                    // isKB belongs to this request's page instance.
                    isKB = SessionHelper.Current.TDSReturnFilingCriteria.IsKeralaBuilding;
                }
                else if (SessionHelper.Current.TDSReturnFilingCriteria.Form == FormType.Form26)
                {
                    formTypeRetFilling = FormType.Form26;
                }
                else if (SessionHelper.Current.TDSReturnFilingCriteria.Form == FormType.Form27)
                {
                    formTypeRetFilling = FormType.Form27;
                }
                else if (SessionHelper.Current.TDSReturnFilingCriteria.Form == FormType.Form27E)
                {
                    formTypeRetFilling = FormType.Form27E;
                }

                Quarter quarterRetFilling = Quarter.All;
                if (SessionHelper.Current.TDSReturnFilingCriteria.Quarter == Quarter.Quarter1)
                {
                    quarterRetFilling = Quarter.Quarter1;
                }
                else if (SessionHelper.Current.TDSReturnFilingCriteria.Quarter == Quarter.Quarter2)
                {
                    quarterRetFilling = Quarter.Quarter2;
                }
                else if (SessionHelper.Current.TDSReturnFilingCriteria.Quarter == Quarter.Quarter3)
                {
                    quarterRetFilling = Quarter.Quarter3;
                }
                else if (SessionHelper.Current.TDSReturnFilingCriteria.Quarter == Quarter.Quarter4)
                {
                    quarterRetFilling = Quarter.Quarter4;
                }



                if (!IsPostBack)
                {
                    if (ConfigurationSettings.AppSettings.Get("SendStartMessageToSMS").ToUpper() == "YES")
                    {
                        string strSMSPhoneNumbers = ConfigurationSettings.AppSettings.Get("ProcessingStartSMSPhoneNumber").ToString();

                        System.Collections.ArrayList phoneNumbers = new System.Collections.ArrayList();

                        if (strSMSPhoneNumbers.Contains(";"))
                        {
                            foreach (string phoneNo in strSMSPhoneNumbers.Split(';'))
                                phoneNumbers.Add(phoneNo);
                        }
                        else
                            phoneNumbers.Add(strSMSPhoneNumbers);
                        foreach (string phone in phoneNumbers)
                        {
                            // This notice reuses the CH generation text and names the BatchID from
                            // the filing criteria rather than a query-string id.
                            Jalsano.Framework.Messaging.SMS.Send(phone, string.Format("{0}CH generation for batch {1} is Processing.",
                                SessionHelper.FacadeLayer.GetCompanyName(
                                SessionHelper.Current.SelectedBranchID).ToUpper(),
                                SessionHelper.Current.TDSReturnFilingCriteria.BatchID), SessionHelper.Current.PeriodID,
                                (int)SessionHelper.Current.UserID,
                                SessionHelper.Current.SelectedBranchID);
                        }
                        System.Threading.Thread.Sleep(1000);
                    }
                }

                if (!IsPostBack)
                    lbl_BatchName.Text = "GENERATING RETURN FILE";

                lblProgress.Visible = true;
                // Status type, form, quarter and AoType go in as ints, and GenerateReturnFile
                // casts them back to their enums. The status type comes from the session's
                // batchStatusTypeForReturnFilling.
                GenerateReturnFile(SessionHelper.Current.SelectedBranchID, (int)SessionHelper.Current.batchStatusTypeForReturnFilling, (int)formTypeRetFilling, (int)quarterRetFilling, (int)(branch.AoType), isDeductorFile);
                // This is copied before the flag is cleared below, so StartButtonClicked records
                // true for this run.
                BatchStatus.Current.StartButtonClicked = SessionHelper.Current.IsStartButtonClickForRetfilling;


            }
            // These steps run for both flag states. Because IsStartButtonClickForRetfilling is
            // cleared, a reload or postback of this page finds the flag false and takes the
            // label-only path instead of generating the file again.
            Session["BatchID"] = null;
            ProgressEnd.Value = "0";
            SessionHelper.Current.IsStartButtonClickForRetfilling = false;
            // Convert.ToInt32 throws if the session value is not numeric. Only the value 1 sends
            // the callback to BatchManagement without the form checks below.
            if (Session["BackButtonClickCondtn"] != null && Convert.ToInt32(Session["BackButtonClickCondtn"]) == 1)
            {
                string UrlString = ConfigurationSettings.AppSettings.Get("PortalName").ToString() + "BatchManagement/BatchManagement.aspx";
                InitializeCallBack(TriggerRedirect, UrlString);
            }
            else
            {
                // TDSReturnFilingCriteria must be present in session here, or this line throws.
                // Form24 in Quarter4 is the only case that goes to the Form27Q eligibility page.
                if (SessionHelper.Current.TDSReturnFilingCriteria.Form == FormType.Form24 && SessionHelper.Current.TDSReturnFilingCriteria.Quarter == Quarter.Quarter4)
                {
                    string UrlString = ConfigurationSettings.AppSettings.Get("PortalName").ToString() + "Form27Q/Form27Q_Eligible.aspx";
                    InitializeCallBack(TriggerRedirect, UrlString);
                }
                else
                {
                    // Only this route stores a SaveRetFillingDetail delegate in session, bound to
                    // the batches layer's SaveRetFillingDetail, before the callback to
                    // BatchManagement.
                    SessionHelper.Current.delegateSaveRetFillingDetail = new SaveRetFillingDetail(SessionHelper.FacadeLayer.BatchesLayer.SaveRetFillingDetail);
                    string UrlString = ConfigurationSettings.AppSettings.Get("PortalName").ToString() + "BatchManagement/BatchManagement.aspx";
                    InitializeCallBack(TriggerRedirect, UrlString);
                }
            }
            whileLoop.Value = "0";



        }
        else if (SessionHelper.Current.selectedTaxID == 4)
        {
            // The rectification path reads its batch id and file status from session, not from the
            // query string.
            if (SessionHelper.Current.IsStartButtonClickForRectification == true)
            {
                int batchid = SessionHelper.Current.RectificationBatchID;
                int filestatus = SessionHelper.Current.Filestatus;
                // Only a file status equal to RecordGenerationForVAGenerated builds the correction
                // statement; any other status puts 1 in returnString slot 11 and generates
                // nothing.
                if(filestatus == (int)BatchStatusTypes.RecordGenerationForVAGenerated)
                {
                    GenerateCorrectionStatement(batchid);
                }
                else
                {
                    returnString[11] = "1";
                }

                // StartButtonClicked is taken from IsStartButtonClickForRetfillingRectification, a
                // different session flag from the one tested above.
                BatchStatus.Current.StartButtonClicked = SessionHelper.Current.IsStartButtonClickForRetfillingRectification;
            }                


            else
            {
                Response.Redirect("~/login.aspx");
            }
        }
    }

    /// <summary>
    /// ErrLog builds the error-log result for a batch from the pan-correction parser in session.
    /// That parser must already be loaded, for example by the ACK branch; if it is null, the call
    /// that reads it throws.
    /// </summary>
    public void ErrLog(int batchID)
    {
        // The batch caches are loaded first. TotalRecordsCount, read below, comes from session as
        // this call and the salary and challan loads leave it.
        SessionHelper.Current.InitializeAllCacheValuesForBatch(batchID);

        CompanyBranch branch = SessionHelper.FacadeLayer.CompanyLayer.GetCompanyBranch(
               SessionHelper.FacadeLayer.SelectedBranchLayer.GetSelectedBranchByPeriodId(
               SessionHelper.Current.PeriodID, (int)SessionHelper.Current.UserID));

        FormType formType = SessionHelper.FacadeLayer.FileGeneration.GetFormTypeFromBatchID(batchID);


        SessionHelper.Current.InitializeAllCacheValuesForSalaryDetails(batchID, Convert.ToInt32(SessionHelper.Current.PeriodID));

        // Challan details load only when the salary load left ListOfSalaries null; when salaries
        // are present, the challan caches are not touched.
        if (SessionHelper.Current.ListOfSalaries == null)
            SessionHelper.Current.InitializeAllCacheValuesForChallanDetails(Convert.ToInt32(SessionHelper.Current.PeriodID), batchID, Convert.ToInt32(SessionHelper.Current.UserID));
        // A null TotalRecordsCount counts as 0.
        BatchStatus.Current.SalariesValidationCount = SessionHelper.Current.TotalRecordsCount ?? 0;


        string[] strErrorLog;

        // Each ERR_LOG_P element found under a ReturnFileValidCheck_CorrectionStat element
        // contributes its text, in document order.
        strErrorLog = SessionHelper.Current.XMLParserForPanCorrection.RemoveNamespace().Descendants("ReturnFileValidCheck_CorrectionStat").Descendants("ERR_LOG_P").Select(element => element.Value).ToArray();
        foreach (string errorLogEntry in strErrorLog)
        {
            // Entries are appended to the current recipeErrorLog field value with no separator.
            recipeErrorLog += errorLogEntry;
        }


        // Trim removes only leading and trailing # characters. Entries E1# and E2# join to E1#E2#,
        // which becomes E1#E2, so a # between entries stays.
        recipeErrorLog = recipeErrorLog.Trim('#');

        returnResult = true;
        uptoResult = true;
      

        if (returnResult == true)
        {
            // Slots 3 to 12 of returnString are filled, so the array needs at least 13 elements.
            // Slots 4 and 5 both get today's server date as day, month and four-digit year joined
            // by dashes.
            returnString[3] = SessionHelper.Current.SelectedBranchID.ToString();
            returnString[4] = System.DateTime.Now.ToString("dd-MM-yyyy");
            returnString[5] = System.DateTime.Now.ToString("dd-MM-yyyy");
            // Slots 6 to 8 carry the IDS status, the CHUP status and the salary validation count
            // as text.
            returnString[6] = BatchStatus.Current.IDSStatus.ToString();
            returnString[7] = BatchStatus.Current.CHUPStatus.ToString();
            returnString[8] = BatchStatus.Current.SalariesValidationCount.ToString();
            returnString[9] = null;
            returnString[10] = recipeErrorLog;
            // Slot 11 becomes 0 here, where other paths on this page set it to 1 or 2.
            returnString[11] = "0";
            returnString[12] = batchID.ToString();

        }

        // After packing, the flags and the session's TotalRecordsCount, DeductorName, ACKNum and
        // CreationDate are reset, so these values do not carry over into the next batch read from
        // session.
        returnResult = false;
        uptoResult = false;
        SessionHelper.Current.TotalRecordsCount = 0;
        SessionHelper.Current.DeductorName = null;
        SessionHelper.Current.ACKNum = null;
        SessionHelper.Current.CreationDate = null;
    }
    /// <summary>
    /// These fields belong to the page instance, so a value set during one user's request is not
    /// seen during another user's request.
    /// </summary>
    private bool isUbi = false;
    private bool IsServiceEnable = false;
    private bool IsCorrectionStarted = false;
    private bool isKB = false;

    /// <summary>
    /// Builds the IDS generator from the branch and the pan-correction batch, then copies that
    /// batch's BATCHID and AREACODE into session. The batch is fetched twice: once for the provider
    /// and once for session.
    /// </summary>
    public void GenerateIds(int branchId, int batchId)
    {


        PanCorrectionsIDSFileGeneratorProvider pIDSFileGeneratorProvider = new PanCorrectionsIDSFileGeneratorProvider(
            SessionHelper.FacadeLayer.CompanyLayer.GetCompanyBranch(branchId),
            SessionHelper.FacadeLayer.GetBatchForPanCorrection(batchId));

        SessionHelper.Current.batchForPanCorrection = SessionHelper.FacadeLayer.GetBatchForPanCorrection(batchId);
        SessionHelper.Current.BatchID = SessionHelper.Current.batchForPanCorrection.BATCHID;
        SessionHelper.Current.TanAreaId = SessionHelper.Current.batchForPanCorrection.AREACODE;

        // Subscribing before Generate lets status updates raised during generation reach this
        // page.
        pIDSFileGeneratorProvider.SubscribeStatusUpdate(this);
        pIDSFileGeneratorProvider.Generate();

    }

    /// <summary>
    /// Uses the same provider type as GenerateIds, but subscribes on its CHUPGenerator and runs
    /// TDSCHUPGenerate, so status updates come from the CHUP generator.
    /// </summary>
    public void GenerateChup(int branchId, int batchId)
    {


        PanCorrectionsIDSFileGeneratorProvider pIDSFileGeneratorProvider = new PanCorrectionsIDSFileGeneratorProvider(
            SessionHelper.FacadeLayer.CompanyLayer.GetCompanyBranch(branchId),
            SessionHelper.FacadeLayer.GetBatchForPanCorrection(batchId));

        SessionHelper.Current.batchForPanCorrection = SessionHelper.FacadeLayer.GetBatchForPanCorrection(batchId);
        SessionHelper.Current.BatchID = SessionHelper.Current.batchForPanCorrection.BATCHID;
        SessionHelper.Current.TanAreaId = SessionHelper.Current.batchForPanCorrection.AREACODE;

        pIDSFileGeneratorProvider.CHUPGenerator.SubscribeStatusUpdate(this);
        pIDSFileGeneratorProvider.TDSCHUPGenerate();


    }

    /// <summary>
    /// Builds a FileGenerator from the given values and runs it, then records the result by form.
    /// Form24 saves the acknowledgement number and sets the batch transaction type to 0 unless the
    /// criteria's BatchStatus is 148, 152 or 155. Form26, Form27 and Form27E always do both steps,
    /// while other forms and a null criteria save nothing.
    /// </summary>
    public void GenerateReturnFile(int branchId, int batchStatusType, int formType, int quarterType, int aoType, bool isDeductorFile)
    {
        FileGenerator pFileGenerator = new FileGenerator((BatchStatusTypes)batchStatusType, (FormType)formType, (Quarter)quarterType, (AOType)aoType, isDeductorFile);
        if (pFileGenerator != null)
        {
            pFileGenerator.SubscribeStatusUpdate(this);
            pFileGenerator.Generate();
            // The acknowledgement number saved is whatever ACKNum holds in session after Generate
            // returns.
            if (SessionHelper.Current.TDSReturnFilingCriteria != null)
            {
                if (SessionHelper.Current.TDSReturnFilingCriteria.Form == FormType.Form24)
                {
                    if (SessionHelper.Current.TDSReturnFilingCriteria.BatchStatus != (BatchStatusTypes)148 && SessionHelper.Current.TDSReturnFilingCriteria.BatchStatus != (BatchStatusTypes)152 && SessionHelper.Current.TDSReturnFilingCriteria.BatchStatus != (BatchStatusTypes)155)
                    {
                        SessionHelper.FacadeLayer.BatchesLayer.SaveRetFillingACKnum(SessionHelper.Current.TDSReturnFilingCriteria.BatchID, SessionHelper.Current.TDSReturnFilingCriteria.Form, SessionHelper.Current.TDSReturnFilingCriteria.Quarter, SessionHelper.Current.ACKNum);
                        SessionHelper.FacadeLayer.BatchesLayer.BulkUpdateBatchTransactionType(SessionHelper.Current.TDSReturnFilingCriteria.BatchID, 0);
                    }
                }
                else if (SessionHelper.Current.TDSReturnFilingCriteria.Form == FormType.Form26 || SessionHelper.Current.TDSReturnFilingCriteria.Form == FormType.Form27)
                {

                    SessionHelper.FacadeLayer.BatchesLayer.SaveRetFillingACKnum(SessionHelper.Current.TDSReturnFilingCriteria.BatchID, SessionHelper.Current.TDSReturnFilingCriteria.Form, SessionHelper.Current.TDSReturnFilingCriteria.Quarter, SessionHelper.Current.ACKNum);
                    SessionHelper.FacadeLayer.BatchesLayer.BulkUpdateBatchTransactionType(SessionHelper.Current.TDSReturnFilingCriteria.BatchID, 0);


                }
                else if (SessionHelper.Current.TDSReturnFilingCriteria.Form == FormType.Form27E)
                {
                    SessionHelper.FacadeLayer.BatchesLayer.SaveRetFillingACKnum(SessionHelper.Current.TDSReturnFilingCriteria.BatchID, SessionHelper.Current.TDSReturnFilingCriteria.Form, SessionHelper.Current.TDSReturnFilingCriteria.Quarter, SessionHelper.Current.ACKNum);
                    SessionHelper.FacadeLayer.BatchesLayer.BulkUpdateBatchTransactionType(SessionHelper.Current.TDSReturnFilingCriteria.BatchID, 0);
                }
            }

        }

    }
    /// <summary>
    /// Packs the branch, batch id and given status type into FileProcessingParams with newFVU true,
    /// returnFile and OnlyChallanFile false and quarter All. It then runs the acknowledgement with
    /// this page subscribed for status updates.
    /// </summary>
    public void GenerateAcknowledgementForPanCorrection(int branchId, int batchId, BatchStatusTypes batchStatusTypeAcknowledgement)
    {
        CompanyBranch branch = SessionHelper.FacadeLayer.CompanyLayer.GetCompanyBranch(branchId);


        FileProcessingParams pFileProcessingParams = new FileProcessingParams();
        pFileProcessingParams.Branch = branch;
        pFileProcessingParams.newFVU = true;
        pFileProcessingParams.batchId = batchId;
        pFileProcessingParams.returnFile = false;
        pFileProcessingParams.OnlyChallanFile = false;
        pFileProcessingParams.BatchStatusType = batchStatusTypeAcknowledgement;
        pFileProcessingParams.Quater = Quarter.All;

        FileProcessing.PanCorrectionAcknowledgement acknowledgement = new FileProcessing.PanCorrectionAcknowledgement(pFileProcessingParams);
        acknowledgement.SubscribeStatusUpdate(this);
        acknowledgement.Generate();

    }

    /// <summary>
    /// Loads the batch, reads the correction XML from a folder chosen by area id and year digits,
    /// and parses it. It then passes the criteria and the document to
    /// CorrectionSettlementGeneration, whose Generate result becomes returnResult.
    /// </summary>
    public void GenerateCorrectionStatement(int batchId)
    {
        Batch batch = SessionHelper.FacadeLayer.GetBatch(batchId);
        // The branch comes from the session's SelectedBranchID, not from the batch.
        CompanyBranch branch = SessionHelper.FacadeLayer.CompanyLayer.GetCompanyBranch(SessionHelper.Current.SelectedBranchID);

        var instance = new CorrectionModel.DBYearInstances();
        instance.Year = batch.FinYear;
        string CXML = "";
        // Area id 78 reads through the settings ending in _ForRecipe; every other area id makes
        // the same layout choice using the plain settings.
        if (SessionHelper.Current.TanAreaId == "78")
        {
            try
            { 
            ftpHelper ftpH = new ftpHelper();
            // The two digits at index 3 and 4 of the year's text select the file layout, so
            // "ABC22X" gives 22. A shorter string, or one whose characters there are not digits,
            // throws; the catch below logs that and throws it on.
            int layoutYear = Convert.ToInt32(instance.Year.Substring(3, 2));
            // Year digits up to 19 read the existing file without a download. Digits 20 and 21 use
            // the 2_1 settings, and 22 or anything higher uses the 2_2 settings, so 23 takes the
            // same path as 22.
            if (layoutYear <= 19)
            { CXML = File.ReadAllText(ConfigurationSettings.AppSettings["CorrectionXMLPathXSD"] + ftpH.GetXMLPath(ConfigurationSettings.AppSettings["CorrectionXMLPath_2_0_ForRecipe"] + batch.NEWFILEPATH)); }
                else if (layoutYear == 20||layoutYear==21)
                {
                    ftpHelper ftpHelp = new ftpHelper();
                    // When the server download returns false, a second call uses the local path as
                    // both source and destination. The file is read whatever that second result
                    // is; if it still does not exist, ReadAllText throws and the catch logs and
                    // rethrows.
                    bool result = ftpHelp.StartDownload(ConfigurationSettings.AppSettings["ServerCorrectionPath_2_1_ForRecipe"] + batch.NEWFILEPATH, ConfigurationSettings.AppSettings["CorrectionXMLPath_2_1_ForRecipe"] + batch.NEWFILEPATH);
                    if (result == false)
                        result = ftpHelp.StartDownload(ConfigurationSettings.AppSettings["CorrectionXMLPath_2_1_ForRecipe"] + batch.NEWFILEPATH, ConfigurationSettings.AppSettings["CorrectionXMLPath_2_1_ForRecipe"] + batch.NEWFILEPATH);
                    // The path read is CorrectionXMLPathXSD joined to whatever GetXMLPath returns
                    // for the local copy, so the two must combine into one valid path.
                    CXML = File.ReadAllText(ConfigurationSettings.AppSettings["CorrectionXMLPathXSD"] + ftpH.GetXMLPath(ConfigurationSettings.AppSettings["CorrectionXMLPath_2_1_ForRecipe"] + batch.NEWFILEPATH));
                }
                else if (layoutYear == 22)
                {
                    ftpHelper ftpHelp = new ftpHelper();
                    bool result = ftpHelp.StartDownload(ConfigurationSettings.AppSettings["ServerCorrectionPath_2_2_ForRecipe"] + batch.NEWFILEPATH, ConfigurationSettings.AppSettings["CorrectionXMLPath_2_2_ForRecipe"] + batch.NEWFILEPATH);
                    if (result == false)
                        result = ftpHelp.StartDownload(ConfigurationSettings.AppSettings["CorrectionXMLPath_2_2_ForRecipe"] + batch.NEWFILEPATH, ConfigurationSettings.AppSettings["CorrectionXMLPath_2_2_ForRecipe"] + batch.NEWFILEPATH);
                    CXML = File.ReadAllText(ConfigurationSettings.AppSettings["CorrectionXMLPathXSD"] + ftpH.GetXMLPath(ConfigurationSettings.AppSettings["CorrectionXMLPath_2_2_ForRecipe"] + batch.NEWFILEPATH));
                }
                else
                {
                        // This last case repeats the year-22 steps for every higher digit pair.
                        ftpHelper ftpHelp = new ftpHelper();
                        bool result = ftpHelp.StartDownload(ConfigurationSettings.AppSettings["ServerCorrectionPath_2_2_ForRecipe"] + batch.NEWFILEPATH, ConfigurationSettings.AppSettings["CorrectionXMLPath_2_2_ForRecipe"] + batch.NEWFILEPATH);
                        if (result == false)
                            result = ftpHelp.StartDownload(ConfigurationSettings.AppSettings["CorrectionXMLPath_2_2_ForRecipe"] + batch.NEWFILEPATH, ConfigurationSettings.AppSettings["CorrectionXMLPath_2_2_ForRecipe"] + batch.NEWFILEPATH);
                        CXML = File.ReadAllText(ConfigurationSettings.AppSettings["CorrectionXMLPathXSD"] + ftpH.GetXMLPath(ConfigurationSettings.AppSettings["CorrectionXMLPath_2_2_ForRecipe"] + batch.NEWFILEPATH));
                   }
            }
            catch (Exception ex)
            {
                // A bare throw rethrows the same exception with its stack trace after Logger.Debug
                // has recorded it.
                Logger.Debug(ex);
                throw;
            }
            
        }
        else
        {
            try
            { 
            ftpHelper ftpH = new ftpHelper();
            int layoutYear = Convert.ToInt32(instance.Year.Substring(3, 2));
            // This is the same layout choice as the area 78 branch, but one ftpHelper instance
            // handles both the download and the path lookup.
            if (layoutYear <= 19)
            { CXML = File.ReadAllText(ConfigurationSettings.AppSettings["CorrectionXMLPathXSD"] + ftpH.GetXMLPath(ConfigurationSettings.AppSettings["CorrectionXMLPath"] + batch.NEWFILEPATH)); }
            else if (layoutYear == 20 || layoutYear==21)
            {

                bool result = ftpH.StartDownload(ConfigurationSettings.AppSettings["ServerCorrectionPath_2_1"] + batch.NEWFILEPATH, ConfigurationSettings.AppSettings["CorrectionXMLPath_2_1"] + batch.NEWFILEPATH);
                        if (result == false)
                            result = ftpH.StartDownload(ConfigurationSettings.AppSettings["CorrectionXMLPath_2_1"] + batch.NEWFILEPATH, ConfigurationSettings.AppSettings["CorrectionXMLPath_2_1"] + batch.NEWFILEPATH);
                  CXML = File.ReadAllText(ConfigurationSettings.AppSettings["CorrectionXMLPathXSD"] + ftpH.GetXMLPath(ConfigurationSettings.AppSettings["CorrectionXMLPath_2_1"] + batch.NEWFILEPATH));
            }
                else if (layoutYear == 22)
                {
                    bool result = ftpH.StartDownload(ConfigurationSettings.AppSettings["ServerCorrectionPath_2_2"] + batch.NEWFILEPATH, ConfigurationSettings.AppSettings["CorrectionXMLPath_2_2"] + batch.NEWFILEPATH);
                        if (result == false)
                            result = ftpH.StartDownload(ConfigurationSettings.AppSettings["CorrectionXMLPath_2_2"] + batch.NEWFILEPATH, ConfigurationSettings.AppSettings["CorrectionXMLPath_2_2"] + batch.NEWFILEPATH);
                 CXML = File.ReadAllText(ConfigurationSettings.AppSettings["CorrectionXMLPathXSD"] + ftpH.GetXMLPath(ConfigurationSettings.AppSettings["CorrectionXMLPath_2_2"] + batch.NEWFILEPATH));
           }
            else
            {

                bool result = ftpH.StartDownload(ConfigurationSettings.AppSettings["ServerCorrectionPath_2_2"] + batch.NEWFILEPATH, ConfigurationSettings.AppSettings["CorrectionXMLPath_2_2"] + batch.NEWFILEPATH);
                        if (result == false)
                            result = ftpH.StartDownload(ConfigurationSettings.AppSettings["CorrectionXMLPath_2_2"] + batch.NEWFILEPATH, ConfigurationSettings.AppSettings["CorrectionXMLPath_2_2"] + batch.NEWFILEPATH);
                 CXML = File.ReadAllText(ConfigurationSettings.AppSettings["CorrectionXMLPathXSD"] + ftpH.GetXMLPath(ConfigurationSettings.AppSettings["CorrectionXMLPath_2_2"] + batch.NEWFILEPATH));
            }
            }
            catch (Exception ex)
            {
                Logger.Debug(ex);
                throw;
            }
           
        }
        // This parse sits outside both try blocks. A failed download or read above has already
        // been thrown on, so the parse runs on the file's text.
        var mainXML = XDocument.Parse(CXML);
        // Descendants is evaluated lazily, so SectionXML is walked only when CorrectionCriteria
        // enumerates it.
        var SectionXML = mainXML.Descendants("SectionFinAmt");
        // Takes the first SUMRY element's DSTRC_NOD text, trimmed and uppercased. With no SUMRY
        // element, FirstOrDefault gives null and ToString throws; a SUMRY without DSTRC_NOD throws
        // at Value.
        string CompanyTAN = mainXML.Descendants("SUMRY").Select(da => da.Element("DSTRC_NOD").Value).AsEnumerable().FirstOrDefault().ToString().Trim().ToUpper();

        // The criteria object is stored in session before generation runs, so it remains there
        // even if Generate throws.
        CorrectionModel.CorrectionCriteria c = new CorrectionModel.CorrectionCriteria(SectionXML);
        SessionHelper.Current.correctionCriteria = c;


        var correctionGeneration = new CorrectionSettlementGeneration(branch, batch, instance, c,mainXML);
        // ErrLog and this method both write the same returnResult field.
        returnResult = correctionGeneration.Generate();
        
        
    }
}
}
