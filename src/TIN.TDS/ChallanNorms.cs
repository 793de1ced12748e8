namespace TIN.TDS
{
    /// <summary>
    /// A challan line reduced to its bank code, for the join with the banks.
    /// </summary>
    public class ChallanNorms
    {
        public string BANKCODE { get; set; }
    }
}
