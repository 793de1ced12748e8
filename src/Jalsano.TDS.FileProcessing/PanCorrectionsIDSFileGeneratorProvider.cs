using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Jalsano.TDS.BusinessObjects;
using Jalsano.TDS.BusinessObjects.Company;

namespace Jalsano.TDS.FileProcessing
{
    /// <summary>
    /// Makes the files of a PAN-correction batch: the IDS file (the deductees' identification: PAN,
    /// corrected PAN, name) and, through CHUPGenerator, the CHUP file (the records under their
    /// challans with the corrected PAN and the amounts).
    /// </summary>
    public class PanCorrectionsIDSFileGeneratorProvider : StatusPublisher
    {
        private readonly CompanyBranch branch;
        private readonly PanCorrectionBatch batch;

        public PanCorrectionsIDSFileGeneratorProvider(CompanyBranch branch, PanCorrectionBatch batch)
        {
            this.branch = branch;
            this.batch = batch;
            CHUPGenerator = new TDSCHUPGenerator(branch, batch);
        }

        public TDSCHUPGenerator CHUPGenerator { get; private set; }

        /// <summary>
        /// Writes IDS_&lt;batch&gt;.txt into the PanCorrection folder and returns its path.
        /// </summary>
        public string Generate()
        {
            ReportStatus(0, "IDS generation for batch " + batch.BATCHID + " started");
            List<string> lines = new List<string>();
            lines.Add(string.Join("^", "HD", "IDS", branch.TAN, branch.Code, batch.BATCHID.ToString(),
                GeneratedFiles.Date(DateTime.Now), batch.Records.Count.ToString()));
            int n = 0;
            foreach (BatchDeductee record in batch.Records)
            {
                lines.Add(string.Join("^", "DD", (++n).ToString(), record.PAN, record.NEWPAN, record.NAME));
            }
            lines.Add(string.Join("^", "TR", batch.Records.Count.ToString()));
            string file = Path.Combine(GeneratedFiles.Folder("PanCorrection"), "IDS_" + batch.BATCHID + ".txt");
            File.WriteAllLines(file, lines);
            ReportStatus(100, "IDS file for batch " + batch.BATCHID + " generated");
            return file;
        }

        /// <summary>
        /// Writes the batch's CHUP file (see TDSCHUPGenerator).
        /// </summary>
        public string TDSCHUPGenerate()
        {
            return CHUPGenerator.Generate();
        }
    }

    /// <summary>
    /// Writes CHUP_&lt;batch&gt;.txt: a header, one DD line per record (challan, record, PAN, corrected
    /// PAN, name, amount paid, tax) and a trailer with the count and the total tax.
    /// </summary>
    public class TDSCHUPGenerator : StatusPublisher
    {
        private readonly CompanyBranch branch;
        private readonly PanCorrectionBatch batch;

        public TDSCHUPGenerator(CompanyBranch branch, PanCorrectionBatch batch)
        {
            this.branch = branch;
            this.batch = batch;
        }

        public string Generate()
        {
            ReportStatus(0, "CHUP generation for batch " + batch.BATCHID + " started");
            List<string> lines = new List<string>();
            lines.Add(string.Join("^", "HD", "CHUP", branch.TAN, branch.Code, batch.BATCHID.ToString(),
                GeneratedFiles.Date(DateTime.Now), batch.Records.Count.ToString()));
            int n = 0;
            foreach (BatchDeductee record in batch.Records)
            {
                lines.Add(string.Join("^", "DD", (++n).ToString(), record.CHALLANNO.ToString(), record.DEDUCTEENO.ToString(),
                    record.PAN, record.NEWPAN, record.NAME, GeneratedFiles.Amount(record.AMOUNTPAID),
                    GeneratedFiles.Amount(record.INCOMETAX + record.SURCHARGE + record.CESS)));
            }
            lines.Add(string.Join("^", "TR", batch.Records.Count.ToString(),
                GeneratedFiles.Amount(batch.Records.Sum(r => r.INCOMETAX + r.SURCHARGE + r.CESS))));
            string file = Path.Combine(GeneratedFiles.Folder("PanCorrection"), "CHUP_" + batch.BATCHID + ".txt");
            File.WriteAllLines(file, lines);
            ReportStatus(100, "CHUP file for batch " + batch.BATCHID + " generated");
            return file;
        }
    }
}
