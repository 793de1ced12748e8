namespace Jalsano.Framework
{
    /// <summary>
    /// What a data-entry log entry records (DATAENTRYLOG.LOGSTATUSID).
    /// </summary>
    public enum LogStatus
    {
        Deleted = 3
    }
}
