using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Jalsano.Framework;
using Jalsano.TDS.DataLayer.DataObjects;

/// <summary>
/// The controls and helpers of the data-entry handlers (Correction_Status.DataEntryHandlers.cs).
/// </summary>
public partial class Correction_Status : BasePage
{
    #region Data entry controls

    protected TextBox txtCorrectionTokenNo;
    protected TextBox txtFilePath;
    protected TextBox txtCorrectionMonths;
    protected FileUpload rFile;
    protected FileUpload fuTextData;
    protected Button btnSave;
    protected Button btnAddData;
    protected Button btnView;
    protected Button btnDelete;
    protected Button btnNext;
    protected UserControls_DealCheck ucDealCheck;
    protected UserControls_DeductorDeducteeDetails deductorDeducteeDetails;

    #endregion

    /// <summary>
    /// Messages of the data entry by key, shown by ShowChallan.
    /// </summary>
    private Hashtable _hashtable = new Hashtable();

    private string iErrorDescription;
    private int iRecordCount;

    /// <summary>
    /// The signed-in user as the data entry names it.
    /// </summary>
    private class DataEntryUser
    {
        public int BranchId { get; set; }
        public int UserRoleId { get; set; }
        public FormType TanType { get; set; }
        public Quarter QuarterId { get; set; }
    }

    /// <summary>
    /// The page's log of errors; its lines go to WriteLogFile.
    /// </summary>
    private class DataEntryLog
    {
        private readonly Action<string> write;

        public DataEntryLog(Action<string> write)
        {
            this.write = write;
        }

        public void LogError(string message)
        {
            write(message);
        }
    }

    private DataEntryLog Log
    {
        get { return new DataEntryLog(WriteLogFile); }
    }

    private DataEntryUser currentUser
    {
        get
        {
            return new DataEntryUser
            {
                BranchId = SessionHelper.Current.SelectedBranchID,
                UserRoleId = Common.ConvertToInt(DB.ExecuteScalar("SELECT USERROLEID FROM USERROLE WHERE USERID = @p0", SessionHelper.Current.AuthenticationService.AuthenticatedUser.UserID)),
                TanType = _formType,
                QuarterId = _quarter
            };
        }
    }

    private int GetSelectedBranch()
    {
        return SessionHelper.Current.SelectedBranchID;
    }

    /// <summary>
    /// The form and quarter of the page, for its user controls.
    /// </summary>
    internal FormType DataEntryFormType
    {
        get { return _formType; }
    }

    internal Quarter DataEntryQuarter
    {
        get { return _quarter; }
    }

    private string _financialYear
    {
        get { return SessionHelper.Current.FinYear; }
    }

    /// <summary>
    /// True when the challans and deductees are downloaded from the TRACES service (its address is set).
    /// </summary>
    private bool _traceAccess
    {
        get { return !string.IsNullOrEmpty(ConfigurationManager.AppSettings[UserControls_DeductorDeducteeDetails.ServiceUrlKey]); }
    }

    /// <summary>
    /// The account bound by the last callback, kept in the session for the next postback; the
    /// selected account when no callback bound one.
    /// </summary>
    private DataTable _accountDT
    {
        get
        {
            if (Session["DataEntryAccountDT"] == null)
            {
                PageBindDT bind = BusinessFacade.Instance.BindDataTable(SessionHelper.Current.SelectedBranchID, "", (int)_formType, (int)_quarter);
                Session["DataEntryAccountDT"] = bind.AccDT;
                Session["DataEntryBranchDT"] = bind.BranchDT;
            }
            return (DataTable)Session["DataEntryAccountDT"];
        }
        set { Session["DataEntryAccountDT"] = value; }
    }

    private DataTable _branchDT
    {
        get { return (DataTable)Session["DataEntryBranchDT"]; }
        set { Session["DataEntryBranchDT"] = value; }
    }

    /// <summary>
    /// Shows the message to the user (an alert).
    /// </summary>
    private void WriteMessage(string message, bool isAlert, MessageType messageType)
    {
        ShowAlertMessage(HttpUtility.JavaScriptStringEncode(message));
    }

    /// <summary>
    /// Shows the message kept under the key, with the token number it concerns.
    /// </summary>
    private void ShowChallan(int key, string tokenNo)
    {
        WriteMessage(Convert.ToString(_hashtable[key]) + " Token number: " + tokenNo.Trim() + ".", true, MessageType.Information);
    }

    /// <summary>
    /// True when a role of the signed-in user grants the permission; otherwise says so.
    /// </summary>
    private bool UserHasPermission(int permission)
    {
        object granted = DB.ExecuteScalar(
            "SELECT COUNT(*) FROM USERROLE u JOIN ROLEPERMISSION p ON p.USERROLEID = u.USERROLEID WHERE u.USERID = @p0 AND p.PERMISSIONID = @p1",
            SessionHelper.Current.AuthenticationService.AuthenticatedUser.UserID, permission);
        if (Common.ConvertToInt(granted) > 0)
        {
            return true;
        }
        WriteMessage("You do not have permission for this action.", true, MessageType.Information);
        return false;
    }

    /// <summary>
    /// Stores the corrected rows of a data file (table CORRDATAENTRY, one column a property).
    /// </summary>
    private void SaveResults<T>(T[] rows)
    {
        DataTable table = ToNullDataTable(rows);
        foreach (DataColumn column in table.Columns.Cast<DataColumn>().Where(c => c.DataType == typeof(char)).ToList())
        {
            // SQLite would store a char as its code; keep it as text.
            DataColumn text = table.Columns.Add(column.ColumnName + "_", typeof(string));
            foreach (DataRow row in table.Rows)
            {
                row[text] = Convert.ToString(row[column]);
            }
            int ordinal = column.Ordinal;
            table.Columns.Remove(column);
            text.ColumnName = text.ColumnName.TrimEnd('_');
            text.SetOrdinal(ordinal);
        }
        DB.BulkInsert(table, "CORRDATAENTRY");
        iRecordCount = rows.Length;
    }

    /// <summary>
    /// Registers a button of the data entry for a full postback, as file uploads and downloads need
    /// inside the update panel.
    /// </summary>
    protected void DataEntryPostBackControl_Init(object sender, EventArgs e)
    {
        ScriptManager manager = ScriptManager.GetCurrent(Page);
        if (manager != null)
        {
            manager.RegisterPostBackControl((Control)sender);
        }
    }

    /// <summary>
    /// Writes the NSDL correction file ('^'-delimited, one record a line) from the text of the
    /// handler (HD, BH,"count", BT, FT lines) and the table whose first row is the header and whose
    /// other rows are the deductee details, in batch order. The stream is at its start.
    /// </summary>
    private MemoryStream GetFVUStyle(StringBuilder text, FormType formType, Quarter quarter, DataTable details, string uploadType)
    {
        DataRow header = details.Rows[0];
        string form = formType.ToString().Replace("Form", "") + "Q";
        string[] lines = text.ToString().Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
        int batches = lines.Count(l => l.StartsWith("BH,"));
        var output = new StringBuilder();
        int lineNo = 0;
        int batchNo = 0;
        int detail = 1;
        int detailCount = 0;
        foreach (string line in lines)
        {
            string[] fields = line.Split(',').Select(f => f.Trim().Trim('"')).ToArray();
            switch (fields[0])
            {
                case "HD":
                    output.AppendLine(string.Join("^", ++lineNo, "FH", "NS1", uploadType, fields[4], "1", "D", header["TanNumber"], batches));
                    break;
                case "BH":
                    int count = Math.Min(Common.ConvertToInt(fields[1]), details.Rows.Count - detail);
                    batchNo++;
                    output.AppendLine(string.Join("^", ++lineNo, "BH", batchNo, count, form, uploadType, header["TanNumber"], header["PANNumber"],
                        header["FinancialYear"], header["Quarter"]));
                    for (int i = 1; i <= count; i++, detail++)
                    {
                        DataRow row = details.Rows[detail];
                        var record = new object[]
                        {
                            ++lineNo, "DD", batchNo, i, row["CorrectionCINReferenceNumber"], row["DeducteeCode"], row["PanOfTheDeductee"],
                            row["SectionUnderWhichPaymentMade"], row["FinancialYear"], row["Quarter"], row["IncomeTax"], row["Surcharge"],
                            row["EducationCess"], row["InterestAmount"], row["OtherPayments"], row["TotalAmount"], row["FeeAmount"],
                            row["MinorheadWithDrawalFlag"], row["BsrCode"], row["ChallanSrNo"], row["ProcessedFlag"], row["LowerDednCertNumber"],
                            row["LowerDednReceivedFlag"]
                        };
                        if (formType == FormType.Form26)
                        {
                            record = record.Concat(new[] { row["PanVerifyFlag"], row["VerifyingAocaCode"], row["PanReasonCode"], row["AmendedRecNo"], row["AdjustedAmount"] }).ToArray();
                        }
                        output.AppendLine(string.Join("^", record));
                        detailCount++;
                    }
                    break;
                case "FT":
                    output.AppendLine(string.Join("^", ++lineNo, "FT", batchNo, detailCount));
                    break;
            }
        }
        var stream = new MemoryStream(Encoding.ASCII.GetBytes(output.ToString()));
        stream.Position = 0;
        return stream;
    }
}
