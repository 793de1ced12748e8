using System;

namespace Jalsano.TDS.BusinessObjects
{
    /// <summary>
    /// Records the filing of a batch's return (acknowledgement number and date); kept in the session
    /// for the step that confirms the filing.
    /// </summary>
    public delegate bool SaveRetFillingDetail(int batchId, string ackNum, DateTime filingDate);
}
