using System;
using System.Collections.Generic;
using Jalsano.TDS.BusinessObjects;
using Jalsano.TDS.DataLayer.DataObjects;

namespace Jalsano.TDS.BusinessLayer.Facade
{
    /// <summary>
    /// What the deductions of a statement refer to.
    /// </summary>
    public partial class DeductionFacade
    {
        /// <summary>
        /// The TDS sections of the statement's form.
        /// </summary>
        public List<TaxSections> GetTaxSections(int branchID, int formID, int quarterID)
        {
            return TaxSectionRows.ToTaxSections(DB.ExecuteDataTable(
                "SELECT SECTIONID, TAXNAME, FORMID FROM TAXSECTIONS WHERE FORMID = @p0 ORDER BY rowid", formID));
        }
    }
}
