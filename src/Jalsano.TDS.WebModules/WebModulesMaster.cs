using System.Web.UI;
using System.Web.UI.WebControls;

namespace Jalsano.TDS.WebModules
{
    /// <summary>
    /// The site's master page: the header panel above each page.
    /// </summary>
    public partial class WebModulesMaster : MasterPage
    {
        protected Label lblPanelHeader;

        public string PanelHeader
        {
            get { return lblPanelHeader.Text; }
            set { lblPanelHeader.Text = value; }
        }
    }
}
