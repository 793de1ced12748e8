namespace Jalsano.TDS.BusinessObjects
{
    /// <summary>
    /// A category of deductor (company, government ...) with the code the e-return file writes.
    /// </summary>
    public class DeductorType
    {
        public string CategoryCode { get; set; }
        public int DeductorTypeID { get; set; }
        public bool IsGovernment { get; set; }
    }
}
