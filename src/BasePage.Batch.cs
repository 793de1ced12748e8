using System;
using System.Web.UI;
using Jalsano.TDS.FileProcessing;

/// <summary>
/// The batch pages' polling callback: the page fills returnString while it runs its jobs, the
/// generators report their progress to it, and the client's callback is answered with
/// "done|action|address|slot 3|...|slot 12". Done is "1" once a generator has reported completion
/// or a slot 11 state is set; the client then takes the action (TriggerRedirect: go to the address).
/// </summary>
public partial class BasePage : IStatusUpdate
{
    /// <summary>
    /// The client action that sends the browser to the InitializeCallBack address when the job is done.
    /// </summary>
    protected const string TriggerRedirect = "redirect";

    protected string[] returnString = new string[13];
    protected bool returnResult;
    protected bool uptoResult;
    protected bool isRefreshed;
    protected string recipeErrorLog = string.Empty;

    private string callBackAction = string.Empty;
    private string callBackUrl = string.Empty;
    private int statusPercent = -1;
    private string statusMessage = string.Empty;

    /// <summary>
    /// The jobs and flags of the batch page, as the batch-management page left them in the session.
    /// </summary>
    protected FileGenerationData fileGeneration
    {
        get { return SessionHelper.Current.FileGeneration ?? new FileGenerationData(); }
    }

    /// <summary>
    /// Registers the polling callback (client function BatchCallServer(arg), answered to
    /// BatchCallResult(result)) and the action to take, at the given address, once the job is done.
    /// </summary>
    protected void InitializeCallBack(string action, string url)
    {
        callBackAction = action;
        callBackUrl = url.StartsWith("~") ? ResolveUrl(url) : url;
        string reference = ClientScript.GetCallbackEventReference(this, "arg", "BatchCallResult", "null", true);
        ClientScript.RegisterClientScriptBlock(typeof(BasePage), "BatchCallServer",
            "function BatchCallServer(arg) { " + reference + "; }", true);
    }

    public void StatusUpdate(int percent, string message)
    {
        statusPercent = percent;
        statusMessage = message;
    }

    /// <summary>
    /// The answer to the polling callback of a batch page.
    /// </summary>
    protected string BatchCallbackResult()
    {
        bool done = statusPercent >= 100 || returnString[11] != null;
        returnString[0] = done ? "1" : "0";
        returnString[1] = done ? callBackAction : string.Empty;
        returnString[2] = done ? callBackUrl : statusMessage;
        return string.Join("|", returnString);
    }
}
