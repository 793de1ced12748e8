using System.Web.UI;
using System.Web.UI.WebControls;

/// <summary>
/// The deal check of an acknowledgement upload (~/UserControls/DealCheck.ascx): shows the
/// reference, file and status of the acknowledgement being uploaded.
/// </summary>
public class UserControls_DealCheck : UserControl
{
    protected Label lblReference;
    protected Label lblFile;
    protected Label lblStatus;

    /// <summary>
    /// Trims and shows the acknowledgement's reference id, file name and status; true when the
    /// acknowledgement carries a reference id.
    /// </summary>
    public bool DoDealValidation(ref string refId, ref string fileName, ref string status)
    {
        refId = (refId ?? string.Empty).Trim();
        fileName = (fileName ?? string.Empty).Trim();
        status = (status ?? string.Empty).Trim();
        lblReference.Text = refId;
        lblFile.Text = fileName;
        lblStatus.Text = status;
        return refId.Length > 0;
    }
}
