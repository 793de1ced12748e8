using System.Web.UI.WebControls;

namespace Jalsano.TDS.Portal
{
    /// <summary>
    /// The batch status page (~/Portal/Correction/Status.aspx): its controls and its polling callback.
    /// </summary>
    public partial class Correction_Status : BasePage
    {
        protected Label lbl_BatchName;
        protected Label lblNilChallan;
        protected Label lblProgress;
        protected HiddenField ProgressEnd;
        protected HiddenField whileLoop;

        /// <summary>
        /// Answers the client's polling callback with the batch state (see BasePage.BatchCallbackResult).
        /// </summary>
        protected override string CallbackEvent(string eventArgument)
        {
            return BatchCallbackResult();
        }
    }
}
