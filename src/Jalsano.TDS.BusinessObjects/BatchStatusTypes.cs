namespace Jalsano.TDS.BusinessObjects
{
    /// <summary>
    /// Processing states of a batch, stored as BATCH.BATCHSTATUS. The batch pages also name states by
    /// number: 108 (IDS acknowledgement), 109 (CHUP acknowledgement), 148, 152 and 155 (24Q statuses
    /// that keep no acknowledgement number), 210 and 211 (return file made by the service portal).
    /// </summary>
    public enum BatchStatusTypes
    {
        RecordGenerationForVAGenerated = 130
    }
}
