namespace Jalsano.Framework
{
    /// <summary>
    /// How the tax of a challan was paid.
    /// </summary>
    public enum ModeOfPayment
    {
        Cash = 1,
        Cheque = 2,
        TDS = 3,
        Challan = 4,
        E_Banking = 5,
        Transfer = 6,
        BookEntry = 7
    }
}
