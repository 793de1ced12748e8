using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Jalsano.Framework;
using Jalsano.TDS.BusinessLayer.Facade;
using Jalsano.TDS.BusinessObjects;
using Jalsano.TDS.CorrectionModel;
using Jalsano.TDS.FileProcessing;

/// <summary>
/// What the batch-management pages of the larger program put into the session for the batch status
/// page, and the batch caches it loads.
/// </summary>
public partial class SessionHelper
{
    /// <summary>
    /// The facades of the batch pages.
    /// </summary>
    public static FacadeLayer FacadeLayer
    {
        get { return new FacadeLayer(); }
    }

    /// <summary>
    /// The batch job chosen: 1 or 2 return filing, 3 PAN correction, 4 rectification.
    /// </summary>
    public int selectedTaxID { get; set; }

    public bool IsStartButtonClickForPanCorrection { get; set; }
    public bool IsStartButtonClickForRetfilling { get; set; }
    public bool IsStartButtonClickForRectification { get; set; }
    public bool IsStartButtonClickForRetfillingRectification { get; set; }
    public bool IsRetFillingForDeductorType { get; set; }
    public BatchStatusTypes batchStatusTypeForReturnFilling { get; set; }
    public TDSReturnFilingCriteria TDSReturnFilingCriteria { get; set; }
    public SaveRetFillingDetail delegateSaveRetFillingDetail { get; set; }

    /// <summary>
    /// The jobs and flags the batch status page runs for the batch.
    /// </summary>
    public FileGenerationData FileGeneration { get; set; }

    public long PeriodID { get; set; }

    /// <summary>
    /// The signed-in user's id.
    /// </summary>
    public long UserID
    {
        get { return AuthenticationService.AuthenticatedUser.UserID; }
    }

    public string TanAreaId { get; set; }
    public XDocument XMLParserForPanCorrection { get; set; }
    public PanCorrectionBatch batchForPanCorrection { get; set; }
    public int BatchID { get; set; }
    public int RectificationBatchID { get; set; }
    public int Filestatus { get; set; }
    public CorrectionCriteria correctionCriteria { get; set; }

    /// <summary>
    /// The deductee records of the batch loaded as salary details (Form 24Q); null when the batch has none.
    /// </summary>
    public List<BatchDeductee> ListOfSalaries { get; set; }

    public List<BatchChallan> ListOfChallans { get; set; }

    /// <summary>
    /// The number of records of the batch loaded last.
    /// </summary>
    public int? TotalRecordsCount { get; set; }

    public string DeductorName { get; set; }
    public string ACKNum { get; set; }
    public DateTime? CreationDate { get; set; }

    /// <summary>
    /// Loads the batch's deductor name, acknowledgement number and creation date.
    /// </summary>
    public void InitializeAllCacheValuesForBatch(int batchId)
    {
        Batch batch = FacadeLayer.GetBatch(batchId);
        if (batch == null)
        {
            DeductorName = null;
            ACKNum = null;
            CreationDate = null;
            return;
        }
        DeductorName = FacadeLayer.GetCompanyName(batch.BRANCHID);
        ACKNum = batch.ACKNUM == "" ? null : batch.ACKNUM;
        DateTime created = Common.ConvertToDateTime(batch.CREATEDDATE);
        CreationDate = created == Common.DefaultDate ? (DateTime?)null : created;
    }

    /// <summary>
    /// Loads the batch's deductee records as salary details when the batch is a Form 24Q batch;
    /// otherwise ListOfSalaries is null.
    /// </summary>
    public void InitializeAllCacheValuesForSalaryDetails(int batchId, int periodId)
    {
        ListOfSalaries = null;
        if (FacadeLayer.FileGeneration.GetFormTypeFromBatchID(batchId) == FormType.Form24)
        {
            List<BatchDeductee> salaries = FacadeLayer.BatchesLayer.GetDeductees(batchId);
            if (salaries.Count > 0)
            {
                ListOfSalaries = salaries;
                TotalRecordsCount = salaries.Count;
            }
        }
    }

    /// <summary>
    /// Loads the batch's challans; the record count is the number of deductee records under them.
    /// </summary>
    public void InitializeAllCacheValuesForChallanDetails(int periodId, int batchId, int userId)
    {
        ListOfChallans = FacadeLayer.BatchesLayer.GetChallans(batchId);
        TotalRecordsCount = FacadeLayer.BatchesLayer.GetDeductees(batchId).Count;
    }
}
