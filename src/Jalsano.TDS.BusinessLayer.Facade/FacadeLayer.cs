/*
 * Gives the batch pages one entry point: properties hand out facades, and methods read
 * COMPANYBRANCH and BATCH. GetBatch and GetBatchForPanCorrection both pass their BATCH row to
 * ReadBatch, which fills the common fields. The PAN-correction path then adds the XML and the
 * deductee records. No field is kept, so each call reads the database afresh.
 */
using System.Data;
using System.Xml.Linq;
using Jalsano.Framework;
using Jalsano.TDS.BusinessObjects;
using Jalsano.TDS.DataLayer.DataObjects;

namespace Jalsano.TDS.BusinessLayer.Facade
{
    /// <summary>
    /// The facades of the batch pages, reached through SessionHelper.FacadeLayer.
    /// </summary>
    public partial class FacadeLayer
    {
        /// <summary>
        /// Every get builds a new facade, so two reads of the same property never return the same
        /// instance and no state passes between them.
        /// </summary>
        public CompanyFacade CompanyLayer { get { return new CompanyFacade(); } }
        public SelectedBranchFacade SelectedBranchLayer { get { return new SelectedBranchFacade(); } }
        public UploadValidationFacade UploadValidation { get { return new UploadValidationFacade(); } }
        public FileGenerationFacade FileGeneration { get { return new FileGenerationFacade(); } }
        public BatchesFacade BatchesLayer { get { return new BatchesFacade(); } }

        /// <summary>
        /// The company name of the branch ("" for an unknown branch).
        /// </summary>
        public string GetCompanyName(int branchId)
        {
            return Common.ConvertToString(DB.ExecuteScalar("SELECT COMPANYNAME FROM COMPANYBRANCH WHERE BRANCHID = @p0", branchId));
        }

        /// <summary>
        /// The batch, or null when there is none.
        /// </summary>
        public Batch GetBatch(int batchId)
        {
            DataTable table = DB.ExecuteDataTable("SELECT * FROM BATCH WHERE BATCHID = @p0", batchId);
            return table.Rows.Count == 0 ? null : ReadBatch(table.Rows[0], new Batch());
        }

        /// <summary>
        /// The PAN-correction batch with its deductee records and its validation XML, or null when
        /// there is none.
        /// </summary>
        public PanCorrectionBatch GetBatchForPanCorrection(int batchId)
        {
            DataTable table = DB.ExecuteDataTable("SELECT * FROM BATCH WHERE BATCHID = @p0", batchId);
            if (table.Rows.Count == 0)
            {
                return null;
            }
            // The cast holds because ReadBatch returns the very object it was given, here a new
            // PanCorrectionBatch.
            PanCorrectionBatch batch = (PanCorrectionBatch)ReadBatch(table.Rows[0], new PanCorrectionBatch());
            string xml = Common.ConvertToString(table.Rows[0]["XMLDATA"]);
            // A blank or whitespace-only XMLDATA leaves XMLParser null. Any other text must be
            // well-formed XML, or XDocument.Parse throws.
            batch.XMLParser = xml.Trim() == "" ? null : XDocument.Parse(xml);
            // Deductees come through a fresh BatchesFacade, in a separate query made after the
            // BATCH row was read.
            batch.Records = BatchesLayer.GetDeductees(batchId);
            return batch;
        }

        /// <summary>
        /// Fills the object in place and returns the same instance, so the caller's subtype
        /// survives. FORMID and QUARTERID are cast to the enums without checks, so an unknown
        /// number yields an undefined enum value.
        /// </summary>
        internal static Batch ReadBatch(DataRow row, Batch batch)
        {
            batch.BATCHID = Common.ConvertToInt(row["BATCHID"]);
            batch.BRANCHID = Common.ConvertToInt(row["BRANCHID"]);
            batch.FORMID = (FormType)Common.ConvertToInt(row["FORMID"]);
            batch.QUARTERID = (Quarter)Common.ConvertToInt(row["QUARTERID"]);
            batch.FinYear = Common.ConvertToString(row["FINYEAR"]);
            batch.NEWFILEPATH = Common.ConvertToString(row["NEWFILEPATH"]);
            batch.AREACODE = Common.ConvertToString(row["AREACODE"]);
            batch.BATCHSTATUS = Common.ConvertToInt(row["BATCHSTATUS"]);
            batch.ACKNUM = Common.ConvertToString(row["ACKNUM"]);
            batch.CREATEDDATE = Common.ConvertToString(row["CREATEDDATE"]);
            return batch;
        }
    }
}
