/*
 * Fetches caret-separated rows of four kinds from the web service under TracesServiceUrl and
 * passes them to CorrectionFacade.SaveTracesRows. Each public method only picks a path segment,
 * table, column list and title for the shared Download routine. That routine takes branch and year
 * from the session and form and quarter from the hosting page. It appends each outcome to one
 * label, so successive calls accumulate there.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Web.UI;
using System.Web.UI.WebControls;
using Jalsano.TDS.BusinessLayer.Facade;

/// <summary>
/// Downloads the challans, deductees and their associations of the deductor from the TRACES
/// service (~/UserControls/DeductorDeducteeDetails.ascx) and stores them.
/// </summary>
public class UserControls_DeductorDeducteeDetails : UserControl
{
    /// <summary>
    /// The appSettings key of the service's address.
    /// </summary>
    public const string ServiceUrlKey = "TracesServiceUrl";

    /// <summary>
    /// Each array's length is the fewest '^' fields a returned line needs to be kept.
    /// </summary>
    private static readonly string[] ChallanColumns = { "CHALLANSRNO", "BSRCODE", "CHALLANNO", "PAIDDATE", "CINNO", "KEYCOMB", "AMOUNT" };
    private static readonly string[] DeducteeColumns = { "DEDUCTEESERIALNO", "PAN", "NAME", "DEDUCTEETYPE" };
    private static readonly string[] DeducteeAssocColumns = { "DEDUCTEESERIALNO", "CHALLANSRNO", "AMOUNT" };
    private static readonly string[] ChallanAssocColumns = { "CHALLANSRNO", "CLAIMEDAMOUNT", "BALANCEAMOUNT" };

    protected Label lblDownload;

    public void DownloadChallan()
    {
        Download("challans", "TRACESCHALLAN", ChallanColumns, "Challans");
    }

    public void DownloadList()
    {
        Download("deductees", "TRACESDEDUCTEE", DeducteeColumns, "Deductees");
    }

    public void DownloadListAssoc()
    {
        Download("deducteeassoc", "TRACESDEDUCTEEASSOC", DeducteeAssocColumns, "Deductee challans");
    }

    public void DownloadAssoc()
    {
        Download("challanassoc", "TRACESCHALLANASSOC", ChallanAssocColumns, "Challan balances");
    }

    /// <summary>
    /// Asks the service for one kind of rows of the deductor's TAN, year, form and quarter and
    /// stores them; the label tells how many came, or why none did.
    /// </summary>
    private void Download(string kind, string table, string[] columns, string title)
    {
        // The control must sit on a Correction_Status page; on any other page this cast throws
        // InvalidCastException.
        var page = (Correction_Status)Page;
        int branchId = SessionHelper.Current.SelectedBranchID;
        string finYear = SessionHelper.Current.FinYear;
        var facade = new CorrectionFacade();
        string tan = facade.GetAccountTAN(branchId);
        string address = ConfigurationManager.AppSettings[ServiceUrlKey];
        // Without an address or a TAN nothing is requested, and the label tells why.
        if (string.IsNullOrEmpty(address) || tan.Length == 0)
        {
            lblDownload.Text += title + ": no TRACES address or TAN. ";
            return;
        }
        // Form and quarter are sent as their enum numbers.
        string url = address.TrimEnd('/') + "/" + kind + "?tan=" + Uri.EscapeDataString(tan) + "&fy=" + Uri.EscapeDataString(finYear)
            + "&form=" + (int)page.DataEntryFormType + "&quarter=" + (int)page.DataEntryQuarter;
        string text;
        try
        {
            using (var client = new WebClient())
            {
                text = client.DownloadString(url);
            }
        }
        catch (WebException ex)
        {
            // Only WebException is caught; nothing is saved for this kind.
            lblDownload.Text += title + ": " + ex.Message + " ";
            return;
        }
        // Trailing '\r' and blank lines are dropped. Shorter lines are discarded and extra fields
        // kept, so for the seven challan columns a six-field line is skipped.
        List<string[]> rows = text.Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.Trim().Length > 0)
            .Select(l => l.Split('^')).Where(f => f.Length >= columns.Length).ToList();
        int saved = facade.SaveTracesRows(table, columns, branchId, finYear, (int)page.DataEntryFormType, (int)page.DataEntryQuarter, rows);
        // The label shows what SaveTracesRows returns, not the parsed line count.
        lblDownload.Text += title + ": " + saved + ". ";
    }
}
