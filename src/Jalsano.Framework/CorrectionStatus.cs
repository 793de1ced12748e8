namespace Jalsano.Framework
{
    /// <summary>
    /// The state of a record of a correction statement. Regular is the statement as filed;
    /// Complete marks an updated record, CompleteRevised an added one, Tan a deleted one, and
    /// Cancelled the cancellation of the whole statement. Original marks a record taken over
    /// unchanged from the filed statement.
    /// </summary>
    public enum CorrectionStatus
    {
        Regular = 0,
        Original = 1,
        Complete = 2,
        CompleteRevised = 3,
        Tan = 4,
        Cancelled = 5
    }
}
