namespace Jalsano.Framework
{
    /// <summary>
    /// Permissions a user role grants (ROLEPERMISSION.PERMISSIONID).
    /// </summary>
    public enum Permission
    {
        Permission_Write = 2
    }
}
