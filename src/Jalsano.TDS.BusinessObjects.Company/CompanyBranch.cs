namespace Jalsano.TDS.BusinessObjects.Company
{
    /// <summary>
    /// A branch of the deductor company.
    /// </summary>
    public partial class CompanyBranch
    {
        public string Code { get; set; }
    }
}
