/*
 * Keeps one status object per ASP.NET session, so values set during a batch job survive from one
 * request to the next.
 */
using System.Web;

namespace Jalsano.TDS.BusinessObjects
{
    /// <summary>
    /// The state of the session's batch job that the polling callback reports.
    /// </summary>
    public class BatchStatus
    {
        public static BatchStatus Current
        {
            get
            {
                // Needs a request with session state; the first access in a session creates a
                // zeroed instance and stores it, and later accesses return that same object.
                BatchStatus status = HttpContext.Current.Session["BatchStatus"] as BatchStatus;
                if (status == null)
                {
                    status = new BatchStatus();
                    HttpContext.Current.Session["BatchStatus"] = status;
                }
                return status;
            }
        }

        public int IDSStatus { get; set; }
        public int CHUPStatus { get; set; }
        public bool StartButtonClicked { get; set; }
        public int SalariesValidationCount { get; set; }
    }
}
