namespace Jalsano.TDS.BusinessObjects
{
    /// <summary>
    /// The roles a user holds in the licensed modules.
    /// </summary>
    public class UserRoles
    {
        public int UserID { get; set; }

        public string RoleName { get; set; }
    }
}
