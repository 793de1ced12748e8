namespace Jalsano.TDS.CorrectionModel
{
    /// <summary>
    /// The financial year a correction statement is read and settled for, as the batch names it
    /// (such as "FY-21-22").
    /// </summary>
    public class DBYearInstances
    {
        public string Year { get; set; }
    }
}
