namespace Jalsano.TDS.BusinessObjects
{
    /// <summary>
    /// A bank branch, known by its BSR code.
    /// </summary>
    public class Bank
    {
        public int BankId { get; set; }
        public string BankCode { get; set; }
    }
}
