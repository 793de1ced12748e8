using Jalsano.Framework;
using Jalsano.TDS.DataLayer.DataObjects;

namespace Jalsano.TDS.BusinessLayer.Facade
{
    /// <summary>
    /// What the file generation needs to know of a batch.
    /// </summary>
    public partial class FileGenerationFacade
    {
        public FormType GetFormTypeFromBatchID(int batchId)
        {
            return (FormType)Common.ConvertToInt(DB.ExecuteScalar("SELECT FORMID FROM BATCH WHERE BATCHID = @p0", batchId));
        }
    }
}
