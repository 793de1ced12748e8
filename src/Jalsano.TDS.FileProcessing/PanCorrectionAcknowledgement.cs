/*
 * Loads the PAN-correction batch and collects the error texts from its validation XML. It then
 * writes the AK, DD and ER lines and saves the status and the acknowledgement number on the batch.
 * Subscribers hear 0 percent at the start and 100 at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Jalsano.TDS.BusinessLayer.Facade;
using Jalsano.TDS.BusinessObjects;
using Jalsano.Utility;

namespace Jalsano.TDS.FileProcessing
{
    /// <summary>
    /// The acknowledgement of a PAN-correction batch's IDS (status 108) or CHUP (status 109) file:
    /// writes ACK_&lt;IDS|CHUP&gt;_&lt;batch&gt;.txt with a new acknowledgement number, the batch's records
    /// and the errors of its validation XML, and stores the number and the status on the batch.
    /// </summary>
    public class PanCorrectionAcknowledgement : StatusPublisher
    {
        private readonly FileProcessingParams parameters;

        public PanCorrectionAcknowledgement(FileProcessingParams parameters)
        {
            this.parameters = parameters;
        }

        public string Generate()
        {
            int batchId = parameters.batchId;
            // Status 108 is named IDS and 109 CHUP; any other status shows as its number, so 110
            // gives ACK_110_<batch>.txt.
            string kind = (int)parameters.BatchStatusType == 108 ? "IDS" : (int)parameters.BatchStatusType == 109 ? "CHUP" : ((int)parameters.BatchStatusType).ToString();
            ReportStatus(0, kind + " acknowledgement for batch " + batchId + " started");

            PanCorrectionBatch batch = new FacadeLayer().GetBatchForPanCorrection(batchId);
            // With the namespaces removed, ERR_LOG_P is matched by its local name. Each element's
            // text holds several errors joined by '#', and blank pieces are dropped, so "E1#E2#"
            // gives two errors.
            List<string> errors = batch.XMLParser == null ? new List<string>()
                : batch.XMLParser.RemoveNamespace().Descendants("ERR_LOG_P")
                    .SelectMany(e => e.Value.Split('#')).Where(e => e.Trim() != "").ToList();
            // Built from the current time to the second plus batchId % 1000, so batch 1234 ends in
            // 234.
            string ackNumber = GeneratedFiles.NewAcknowledgementNumber(batchId);

            List<string> lines = new List<string>();
            // A null branch leaves the TAN field empty.
            lines.Add(string.Join("^", "AK", kind, parameters.Branch == null ? "" : parameters.Branch.TAN, batchId.ToString(),
                ackNumber, GeneratedFiles.Date(DateTime.Now), batch.Records.Count.ToString(), errors.Count.ToString()));
            int n = 0;
            foreach (BatchDeductee record in batch.Records)
            {
                lines.Add(string.Join("^", "DD", (++n).ToString(), record.PAN, record.NEWPAN, record.NAME));
            }
            foreach (string error in errors)
            {
                lines.Add(string.Join("^", "ER", error.Trim()));
            }
            string file = Path.Combine(GeneratedFiles.Folder("PanCorrection"), "ACK_" + kind + "_" + batchId + ".txt");
            File.WriteAllLines(file, lines);

            BatchesFacade batches = new BatchesFacade();
            // The status and the number are saved only after the file is written, so a failed
            // write throws before either is stored.
            batches.UpdateBatchStatus(batchId, (int)parameters.BatchStatusType);
            batches.SaveRetFillingACKnum(batchId, batch.FORMID, batch.QUARTERID, ackNumber);
            ReportStatus(100, kind + " acknowledgement " + ackNumber + " for batch " + batchId + " generated");
            return file;
        }
    }
}
