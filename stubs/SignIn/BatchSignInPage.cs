// Stand-in for the sign-in page ~/login.aspx of the larger program and for the batch-management
// pages that set the session before they send the user to the batch status page. A POST signs the
// session in with the values posted: any SessionHelper property by its name (selectedTaxID,
// IsStartButtonClickForPanCorrection, TanAreaId, PeriodID, RectificationBatchID, Filestatus,
// batchStatusTypeForReturnFilling, ...), "KeyVal" as "Key=Value;Key=Value" (the page's job list),
// "TDSReturnFilingCriteria.<property>" (BatchID, Form, Quarter, BatchStatus, IsKeralaBuilding) and
// "BackButtonClickCondtn". When numchup or numchupacknowledgement (plain batch ids) are posted, it
// redirects to the batch status page with them encrypted, and AckType, as the batch-management
// pages do; otherwise it answers "Signed in". A GET answers the sign-in page.
using System;
using System.Configuration;
using System.Reflection;
using System.Web;
using System.Web.UI;
using Jalsano.Security;
using Jalsano.TDS.BusinessObjects;
using Jalsano.TDS.FileProcessing;

public class BatchSignInPage : Page
{
    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        Response.ContentType = "text/plain";
        if (Request.HttpMethod != "POST")
        {
            Response.Write("Sign in");
            return;
        }
        if (SessionHelper.Current == null)
        {
            SignInStandIn.SignIn(Session);
        }
        SessionHelper current = SessionHelper.Current;
        Session["BatchStatus"] = null;
        foreach (string key in Request.Form.AllKeys)
        {
            if (key == null)
            {
                continue;
            }
            string value = Request.Form[key];
            if (key == "KeyVal")
            {
                current.FileGeneration = FileGenerationData.Parse(value);
            }
            else if (key == "BackButtonClickCondtn")
            {
                Session["BackButtonClickCondtn"] = value;
            }
            else if (key.StartsWith("TDSReturnFilingCriteria."))
            {
                if (current.TDSReturnFilingCriteria == null)
                {
                    current.TDSReturnFilingCriteria = new TDSReturnFilingCriteria();
                }
                SetProperty(current.TDSReturnFilingCriteria, key.Substring("TDSReturnFilingCriteria.".Length), value);
            }
            else
            {
                SetProperty(current, key, value);
            }
        }

        string numchup = Request.Form["numchup"];
        string numchupacknowledgement = Request.Form["numchupacknowledgement"];
        if (!string.IsNullOrEmpty(numchup) || !string.IsNullOrEmpty(numchupacknowledgement))
        {
            string url = ConfigurationManager.AppSettings["PortalName"] + "Correction/Status.aspx?";
            if (!string.IsNullOrEmpty(numchup))
            {
                url += "numchup=" + HttpUtility.UrlEncode(EncryptionHelper.Encrypt(numchup)) + "&";
            }
            if (!string.IsNullOrEmpty(numchupacknowledgement))
            {
                url += "numchupacknowledgement=" + HttpUtility.UrlEncode(EncryptionHelper.Encrypt(numchupacknowledgement)) + "&";
            }
            if (!string.IsNullOrEmpty(Request.Form["AckType"]))
            {
                url += "AckType=" + HttpUtility.UrlEncode(Request.Form["AckType"]) + "&";
            }
            Response.Redirect(url.TrimEnd('&', '?'), false);
            return;
        }
        Response.Write("Signed in");
    }

    private static void SetProperty(object target, string name, string value)
    {
        PropertyInfo property = target.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
        if (property == null || !property.CanWrite)
        {
            return;
        }
        Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
        object converted;
        if (type.IsEnum)
        {
            converted = Enum.Parse(type, value, true);
        }
        else if (type == typeof(bool))
        {
            converted = value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase)
                || value.Equals("yes", StringComparison.OrdinalIgnoreCase) || value.Equals("on", StringComparison.OrdinalIgnoreCase);
        }
        else if (type == typeof(string) || type.IsPrimitive || type == typeof(decimal))
        {
            converted = Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
        }
        else
        {
            return;
        }
        property.SetValue(target, converted, null);
    }
}
