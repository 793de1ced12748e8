namespace Jalsano.TDS.BusinessObjects
{
    /// <summary>
    /// Whether the branch files its returns with the approval of its Assessing Officer (BH "AO approval").
    /// </summary>
    public enum AOType
    {
        None = 0,
        AOApproved = 1
    }
}
