namespace Jalsano.Framework
{
    /// <summary>
    /// The kind of a message shown to the user.
    /// </summary>
    public enum MessageType
    {
        Information = 1,
        Error = 2
    }
}
