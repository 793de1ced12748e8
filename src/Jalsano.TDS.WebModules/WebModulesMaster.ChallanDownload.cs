using Jalsano.Framework;
using Jalsano.TDS.BusinessLayer.Facade;

namespace Jalsano.TDS.WebModules
{
    public partial class WebModulesMaster
    {
        /// <summary>
        /// Records a challan or deductee download of the selected branch.
        /// </summary>
        public void UpdateChallanDownloadStatus(ChallanDownloadStatus status)
        {
            new CorrectionFacade().SaveChallanDownloadStatus(SessionHelper.Current.SelectedBranchID, status);
        }
    }
}
