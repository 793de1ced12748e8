using Jalsano.Framework;

namespace Jalsano.TDS.BusinessObjects
{
    /// <summary>
    /// A batch of a branch: a return statement (form, quarter, financial year) handled as one job.
    /// </summary>
    public class Batch
    {
        public int BATCHID { get; set; }
        public int BRANCHID { get; set; }
        public FormType FORMID { get; set; }
        public Quarter QUARTERID { get; set; }

        /// <summary>
        /// The financial year as the batch pages name it, such as "FY-21-22"; its characters 3 and 4
        /// are the two digits of the year the statement's layout depends on.
        /// </summary>
        public string FinYear { get; set; }

        /// <summary>
        /// The name of the batch's correction file on the file server and in the local folders.
        /// </summary>
        public string NEWFILEPATH { get; set; }

        public string AREACODE { get; set; }
        public int BATCHSTATUS { get; set; }
        public string ACKNUM { get; set; }
        public string CREATEDDATE { get; set; }
    }
}
