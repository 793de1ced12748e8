namespace Jalsano.Framework
{
    /// <summary>
    /// Error codes passed to the home page as ?Er=n.
    /// </summary>
    public enum ErrorType
    {
        DATABASE_CONNECTION_ERROR = 1,
        SERVER_INITILIZATION_ERROR = 2
    }
}
