using System.Data;

namespace Jalsano.Framework
{
    /// <summary>
    /// The account and branch tables a callback binds; ErrorMsg is "" when the account was found.
    /// </summary>
    public class PageBindDT
    {
        public string ErrorMsg { get; set; }
        public DataTable AccDT { get; set; }
        public DataTable BranchDT { get; set; }
    }
}
