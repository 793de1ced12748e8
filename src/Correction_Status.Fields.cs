/*
 * Declares the state of a page class that also answers ASP.NET client callbacks. It holds the
 * server controls the page works with, hidden fields that carry values between browser and server,
 * session-backed storage for an uploaded file, and counters and flags for a single request. A new
 * page object is built for each request, so its instance fields start again from their
 * initializers each time. The session properties last for one user's session, and the static
 * fields last for the whole application.
 */
using System;
using System.Net.NetworkInformation;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Threading;
using Jalsano.TDS.BusinessObjects;
using Jalsano.TDS.BusinessObjects.EReturn;
using Jalsano.Framework;





public partial class Correction_Status : BasePage, System.Web.UI.ICallbackEventHandler
{
    #region Protected Variable

    /// <summary>
    /// A HiddenField's value goes to the browser and comes back on postback. Values that must
    /// survive between requests are held in these fields, because the instance fields below are
    /// reset on every request.
    /// </summary>
    protected System.Web.UI.WebControls.HiddenField hdnFinYear;
    protected System.Web.UI.WebControls.HiddenField hdnReviseNumber;
    protected System.Web.UI.WebControls.HiddenField hdnIsValidEReturn;
    protected System.Web.UI.WebControls.HiddenField hdnAckNo;
    protected System.Web.UI.WebControls.HiddenField hdnProcess;
    protected System.Web.UI.WebControls.HiddenField hdntdsTAN;
    protected System.Web.UI.WebControls.HiddenField hdnDeductorTAN;
    protected System.Web.UI.WebControls.HiddenField hdnNoOfDays;
    protected System.Web.UI.WebControls.HiddenField hdnOrgPRN;
    protected System.Web.UI.WebControls.HiddenField hdnPrePRN;
    protected System.Web.UI.WebControls.HiddenField hdnFiledDate;
    protected System.Web.UI.WebControls.HiddenField hdnDeletedRecordsCount;
    protected System.Web.UI.WebControls.HiddenField hdnIsCorrectionStarted;
    protected System.Web.UI.WebControls.HiddenField hdnC9Found;
    protected System.Web.UI.WebControls.HiddenField hdnisUpdated;

    /// <summary>
    /// An ASP.NET AJAX Timer posts back on its interval. Inside an UpdatePanel, that postback
    /// refreshes only the panel's part of the page.
    /// </summary>
    protected System.Web.UI.Timer timer1;

    protected System.Web.UI.UpdatePanel UpdatePanel1;

    protected System.Web.UI.WebControls.TextBox txtMediaUsed;

    protected System.Web.UI.WebControls.TextBox txtNoOfMedia;

    protected System.Web.UI.WebControls.TextBox txtPlace;

    protected System.Web.UI.WebControls.TextBox txtDate;

    protected System.Web.UI.WebControls.Button btnPreview;

    protected System.Web.UI.WebControls.Button btnCancel;

    protected System.Web.UI.WebControls.Panel pnlPopUp27A;

    protected System.Web.UI.WebControls.Label lblStatus;

    protected System.Web.UI.WebControls.Label lblCorrCount;

    protected System.Web.UI.WebControls.Button btnStart;

    protected System.Web.UI.WebControls.FileUpload fupCorrection;

    protected System.Web.UI.WebControls.Button btnUpload;

    protected System.Web.UI.HtmlControls.HtmlTableRow rowUpload;

    protected System.Web.UI.WebControls.LinkButton lnkErrors;

    protected System.Web.UI.HtmlControls.HtmlGenericControl fileInfo;

    protected System.Web.UI.WebControls.Label lblMsg;

    protected System.Web.UI.WebControls.Label lblTAN;

    protected System.Web.UI.WebControls.Label lblDate;

    protected System.Web.UI.WebControls.Label lblForm;

    protected System.Web.UI.WebControls.Label lblFinYear;

    protected System.Web.UI.WebControls.Label lblQuarter;

    protected System.Web.UI.WebControls.Label lblOrgPRN;

    protected System.Web.UI.WebControls.Label lblChallanCount;

    protected System.Web.UI.WebControls.Label lblPrePRN;

    protected System.Web.UI.WebControls.Label lblDeductionCount;

    protected System.Web.UI.HtmlControls.HtmlGenericControl Fieldset1;

    protected System.Web.UI.HtmlControls.HtmlTableRow rowInfo;

    protected System.Web.UI.WebControls.Button btnDeductor;

    protected System.Web.UI.WebControls.Button btnChallan;

    protected System.Web.UI.WebControls.Button btnMaster;

    protected System.Web.UI.WebControls.Button btnPANUpdate;

    protected System.Web.UI.WebControls.Button btnDeduction;

    protected System.Web.UI.WebControls.Button btnDisplayLinkedChallans;

    protected System.Web.UI.WebControls.Button btnSalary;

    protected System.Web.UI.WebControls.Repeater rptCorrectionSummary;

    protected System.Web.UI.WebControls.Panel navPanel;

    protected System.Web.UI.WebControls.FileUpload fileUpload;

    protected System.Web.UI.WebControls.CheckBox chkCIN;

    protected System.Web.UI.WebControls.Button btnCorrectioneReturn;

    protected System.Web.UI.WebControls.Button btnGetFiles;

    protected System.Web.UI.WebControls.HyperLink lnkForm27A;

    protected System.Web.UI.WebControls.HyperLink hlnkOpenOutput;

    protected System.Web.UI.WebControls.HyperLink hlnkDownloadFvu;

    protected System.Web.UI.WebControls.HyperLink hlnkDownloadFVUZip;

    protected System.Web.UI.WebControls.HyperLink hlnkStatisticsRpt;

    protected System.Web.UI.WebControls.HyperLink hlnkHtmlError;

    protected System.Web.UI.WebControls.Label lblProcess;

    protected System.Web.UI.WebControls.Button btnUpdate;

    protected System.Web.UI.WebControls.Panel pnlCorrection;
    #endregion

    #region Local Variable

    /// <summary>
    /// Stays null until code assigns it. Any member that reads it earlier gets null.
    /// </summary>
    UserRoles _userLicences = null;
    FormType _formType;

    /// <summary>
    /// The uploaded file's lines and path are kept in the user's session, so the postback that
    /// answers a prompt about the file reads this user's file.
    /// </summary>
    string[] postbackVar { get { return (string[])Session["postbackVar"]; } set { Session["postbackVar"] = value; } }
    /// <summary>
    /// This field and the counters and totals below live only for the current request. Their
    /// initial values of zero come back on each postback.
    /// </summary>
    int noOfDays;
    double tdsChallanTotal = 0;
    /// <summary>
    /// A missing session key yields null through this cast rather than an exception. A value of
    /// another type stored under the same key would throw an InvalidCastException when read.
    /// </summary>
    string filePath { get { return (string)Session["filePath"]; } set { Session["filePath"] = value; } }
    /// <summary>
    /// Left unassigned, this holds DateTime.MinValue, the default for the type.
    /// </summary>
    private DateTime fileCreationDate;
    int deductionCount = 0;
    string message;
    int challanCount = 0;
    /// <summary>
    /// Set by the BSR-code check when it finds errors.
    /// </summary>
    private bool HasError = false;
    /// <summary>
    /// Starts as false on every request. Whatever code sets it must run in the same request as the
    /// code that reads it.
    /// </summary>
    private bool isCsiFileRequired = false;
    private int deductorStatus = 0;

    /// <summary>
    /// Starts as Quarter.All until a specific quarter is assigned.
    /// </summary>
    private Jalsano.Framework.Quarter _quarter = Quarter.All;

    /// <summary>
    /// These fields are static, so one value is shared by every request and every user in the
    /// application domain. A value set during one user's request can still be seen during another
    /// user's request. The form and quarter of the query string are the request's own.
    /// </summary>
    private static bool isUbi = false;
    private static bool IsServiceEnable = false;
    private static bool IsCorrectionStarted = false;
    private static int spanReference = 0;
    private static int sPanBranchCode = 0;
    private static bool isKB = false;
    /// <summary>
    /// This string and the typed _formType field are separate fields. Nothing in these declarations
    /// keeps them in step, so each must be set where it is used.
    /// </summary>
    private string formType = "";
    /// <summary>
    /// Likewise independent of _quarter, which holds the typed quarter.
    /// </summary>
    private string quarter = "";

    /// <summary>
    /// For a client callback, ASP.NET calls RaiseCallbackEvent and then GetCallbackResult on the
    /// same page object. A field such as this can therefore pass a result from the first call to
    /// the second.
    /// </summary>
    private string returnValue;
    #endregion
}
