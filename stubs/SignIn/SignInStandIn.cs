// Stand-in for the sign-in of the larger program, which is not rebuilt here: a new session is
// signed in as the user, branch, financial year and theme named in web.config's appSettings.
using System.Configuration;
using System.Web.SessionState;

public static class SignInStandIn
{
    public static void SignIn(HttpSessionState session)
    {
        var settings = ConfigurationManager.AppSettings;
        string finYear = settings["SignInFinYear"];
        session["SessionHelper"] = new SessionHelper
        {
            SelectedBranchID = int.Parse(settings["SignInBranchID"]),
            BranchName = settings["SignInBranchName"],
            FinYear = finYear,
            FinancialYear = finYear + "-" + (int.Parse(finYear) + 1).ToString().Substring(2),
            AuthenticationService = new AuthenticationService
            {
                AuthenticatedUser = new AuthenticatedUser { UserID = int.Parse(settings["SignInUserID"]), UserName = settings["SignInUserName"] }
            }
        };
        session["SelectTheme"] = settings["SignInTheme"];
    }
}
