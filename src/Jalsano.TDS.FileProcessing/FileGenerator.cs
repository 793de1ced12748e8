using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Jalsano.Framework;
using Jalsano.TDS.BusinessLayer.Facade;
using Jalsano.TDS.BusinessObjects;
using Jalsano.TDS.BusinessObjects.Company;

namespace Jalsano.TDS.FileProcessing
{
    /// <summary>
    /// Writes the TDS return file of the session's return-filing batch
    /// (SessionHelper.Current.TDSReturnFilingCriteria.BatchID): '^'-delimited FH, BH, CD and DD records
    /// in the layout the correction page's import reads, into the ReturnFile folder as
    /// &lt;form&gt;&lt;quarter&gt;_&lt;batch&gt;.txt (such as 26QQ2_7.txt). A deductor file holds only the FH and
    /// BH records. Sets the new acknowledgement number in SessionHelper.Current.ACKNum.
    /// </summary>
    public class FileGenerator : StatusPublisher
    {
        private readonly BatchStatusTypes batchStatusType;
        private readonly FormType formType;
        private readonly Quarter quarter;
        private readonly AOType aoType;
        private readonly bool isDeductorFile;

        public FileGenerator(BatchStatusTypes batchStatusType, FormType formType, Quarter quarter, AOType aoType, bool isDeductorFile)
        {
            this.batchStatusType = batchStatusType;
            this.formType = formType;
            this.quarter = quarter;
            this.aoType = aoType;
            this.isDeductorFile = isDeductorFile;
        }

        /// <summary>
        /// The form as the file names it: 24Q, 26Q, 27Q or 27EQ.
        /// </summary>
        public static string FormCode(FormType form)
        {
            return form == FormType.Form27E ? "27EQ" : form.ToString().Substring(4) + "Q";
        }

        public string Generate()
        {
            int batchId = SessionHelper.Current.TDSReturnFilingCriteria.BatchID;
            ReportStatus(0, "Return file generation for batch " + batchId + " started");
            FacadeLayer facade = new FacadeLayer();
            Batch batch = facade.GetBatch(batchId);
            CompanyBranch branch = facade.CompanyLayer.GetCompanyBranch(batch.BRANCHID) ?? new CompanyBranch();
            List<BatchChallan> challans = isDeductorFile ? new List<BatchChallan>() : facade.BatchesLayer.GetChallans(batchId);
            List<BatchDeductee> deductees = isDeductorFile ? new List<BatchDeductee>() : facade.BatchesLayer.GetDeductees(batchId);
            string today = GeneratedFiles.Date(DateTime.Now);
            string period = "Q" + (int)quarter;
            int yy;
            string financialYear = "", assessmentYear = "";
            if (batch.FinYear != null && batch.FinYear.Length >= 5 && int.TryParse(batch.FinYear.Substring(3, 2), out yy))
            {
                financialYear = "20" + yy.ToString("00") + "20" + (yy + 1).ToString("00");
                assessmentYear = "20" + (yy + 1).ToString("00") + "20" + (yy + 2).ToString("00");
            }

            List<string[]> records = new List<string[]>();
            // FH: line, type, file type, upload type, date, sequence, uploader type, TAN, batch count.
            records.Add(new[] { "FH", "NS1", "R", today, "1", "D", branch.TAN, "1", "", "", "", "", "", "", "", "", "" });
            // BH: line, type, batch, challan count, form, 5-10 RRR fields, last TAN, TAN, filler, PAN,
            // assessment year, financial year, period, name, branch, address, AO approval.
            records.Add(new[] { "BH", "1", challans.Count.ToString(), FormCode(formType), "", "", "", "", "", "", "",
                branch.TAN, "", branch.PAN, assessmentYear, financialYear, period, branch.CompanyName, branch.Code,
                branch.Address, aoType == AOType.AOApproved ? "Y" : "N", "", "", "", "" });
            foreach (BatchChallan challan in challans)
            {
                List<BatchDeductee> under = deductees.Where(d => d.CHALLANNO == challan.CHALLANNO).ToList();
                decimal total = challan.INCOMETAX + challan.SURCHARGE + challan.CESS + challan.INTEREST + challan.OTHERS + challan.FEE;
                // CD: 3 challan no, 4 deductee count, 5 nil challan, 11 challan serial, 15 BSR code,
                // 17 deposit date, 20 section, 21-26 tax, surcharge, cess, interest, others, total,
                // 28 tax deducted of the deductees, 29 fee.
                records.Add(new[] { "CD", "1", challan.CHALLANNO.ToString(), under.Count.ToString(), total == 0 ? "Y" : "N",
                    "", "", "", "", "", challan.CHALLANSERIALNO, "", "", "", challan.BSRCODE, "", GeneratedFiles.Date(challan.DEPOSITDATE),
                    "", "", challan.SECTIONCODE, GeneratedFiles.Amount(challan.INCOMETAX), GeneratedFiles.Amount(challan.SURCHARGE),
                    GeneratedFiles.Amount(challan.CESS), GeneratedFiles.Amount(challan.INTEREST), GeneratedFiles.Amount(challan.OTHERS),
                    GeneratedFiles.Amount(total), "", GeneratedFiles.Amount(under.Sum(d => d.INCOMETAX + d.SURCHARGE + d.CESS)),
                    GeneratedFiles.Amount(challan.FEE), "", "", "", "", "", "", "", "" });
                foreach (BatchDeductee deductee in under)
                {
                    string tax = GeneratedFiles.Amount(deductee.INCOMETAX + deductee.SURCHARGE + deductee.CESS);
                    // DD: 3 challan no, 4 deductee no, 7 deductee code, 9 PAN, 12 name, 13-15 tax,
                    // surcharge, cess, 16 deducted, 18 deposited, 21 amount paid, 22 payment date,
                    // 23 deduction date, 33 section.
                    string[] dd = Enumerable.Repeat("", 41).ToArray();
                    dd[0] = "DD"; dd[1] = "1"; dd[2] = challan.CHALLANNO.ToString(); dd[3] = deductee.DEDUCTEENO.ToString();
                    dd[4] = "O"; dd[6] = formType == FormType.Form24 ? "" : deductee.DEDUCTEECODE.ToString(); dd[8] = deductee.PAN;
                    dd[11] = deductee.NAME; dd[12] = GeneratedFiles.Amount(deductee.INCOMETAX); dd[13] = GeneratedFiles.Amount(deductee.SURCHARGE);
                    dd[14] = GeneratedFiles.Amount(deductee.CESS); dd[15] = tax; dd[17] = tax;
                    dd[20] = GeneratedFiles.Amount(deductee.AMOUNTPAID); dd[21] = GeneratedFiles.Date(deductee.PAYMENTDATE);
                    dd[22] = GeneratedFiles.Date(deductee.PAYMENTDATE); dd[32] = deductee.SECTIONCODE;
                    records.Add(dd);
                }
            }

            string file = Path.Combine(GeneratedFiles.Folder("ReturnFile"), FormCode(formType) + period + "_" + batchId + ".txt");
            File.WriteAllLines(file, records.Select((fields, i) => (i + 1) + "^" + string.Join("^", fields)));
            if (batchStatusType != 0)
            {
                facade.BatchesLayer.UpdateBatchStatus(batchId, (int)batchStatusType);
            }
            SessionHelper.Current.ACKNum = GeneratedFiles.NewAcknowledgementNumber(batchId);
            ReportStatus(100, "Return file for batch " + batchId + " generated");
            return file;
        }
    }
}
