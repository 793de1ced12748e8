/*
 * Holds the settings of one file processing job: the branch, batch id, quarter and batch status
 * type, plus flags for the FVU, return file and challan-only output.
 */
using Jalsano.Framework;
using Jalsano.TDS.BusinessObjects;
using Jalsano.TDS.BusinessObjects.Company;

namespace Jalsano.TDS.FileProcessing
{
    /// <summary>
    /// What a file processing job works on.
    /// </summary>
    public class FileProcessingParams
    {
        public CompanyBranch Branch { get; set; }
        public bool newFVU { get; set; }
        public int batchId { get; set; }
        public bool returnFile { get; set; }
        public bool OnlyChallanFile { get; set; }
        public BatchStatusTypes BatchStatusType { get; set; }
        public Quarter Quater { get; set; }
    }
}
