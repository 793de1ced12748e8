namespace Jalsano.Framework
{
    /// <summary>
    /// Quarters of a financial year; (int) gives 1 to 4 for the folders and file names (Q1..Q4).
    /// All stands for no quarter chosen yet.
    /// </summary>
    public enum Quarter
    {
        All = 0,
        Quarter1 = 1,
        Quarter2 = 2,
        Quarter3 = 3,
        Quarter4 = 4
    }
}
