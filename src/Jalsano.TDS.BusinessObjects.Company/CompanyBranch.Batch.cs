/*
 * Adds BranchID, CompanyName, TAN, PAN, Address and AoType to CompanyBranch, whose other part
 * holds only Code.
 */
using Jalsano.TDS.BusinessObjects;

namespace Jalsano.TDS.BusinessObjects.Company
{
    public partial class CompanyBranch
    {
        public int BranchID { get; set; }
        public string CompanyName { get; set; }
        public string TAN { get; set; }
        public string PAN { get; set; }
        public string Address { get; set; }
        public AOType AoType { get; set; }
    }
}
