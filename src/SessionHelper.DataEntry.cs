/// <summary>
/// What the data entry keeps in the session.
/// </summary>
public partial class SessionHelper
{
    /// <summary>
    /// The last digits of the short TAN the latest data file gave.
    /// </summary>
    public int TanSDigitsLastDigits { get; set; }
}
