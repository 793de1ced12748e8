namespace Jalsano.Framework
{
    /// <summary>
    /// How a correction row stands against the filed statement.
    /// </summary>
    public enum Valuation
    {
        Remaining = 1
    }
}
