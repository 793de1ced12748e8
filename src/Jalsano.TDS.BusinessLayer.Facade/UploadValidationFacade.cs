using Jalsano.TDS.BusinessObjects;

namespace Jalsano.TDS.BusinessLayer.Facade
{
    /// <summary>
    /// The batches as the upload validation sees them.
    /// </summary>
    public partial class UploadValidationFacade
    {
        public Batch GetBatchById(int batchId)
        {
            return new FacadeLayer().GetBatch(batchId);
        }
    }
}
