using System.Web;

/// <summary>
/// What the sign-in puts into the session for the signed-in user.
/// </summary>
public partial class SessionHelper
{
    public static SessionHelper Current
    {
        get { return (SessionHelper)HttpContext.Current.Session["SessionHelper"]; }
        set { HttpContext.Current.Session["SessionHelper"] = value; }
    }

    public int SelectedBranchID { get; set; }

    public string BranchName { get; set; }

    /// <summary>
    /// The first year of the financial year, such as "2019".
    /// </summary>
    public string FinYear { get; set; }

    /// <summary>
    /// The financial year as the licence names it, such as "2019-20".
    /// </summary>
    public string FinancialYear { get; set; }

    public AuthenticationService AuthenticationService { get; set; }
}

public class AuthenticationService
{
    public AuthenticatedUser AuthenticatedUser { get; set; }
}

public class AuthenticatedUser
{
    public int UserID { get; set; }

    public string UserName { get; set; }
}
