/*
 * Reads every stored TDS section, across all forms, in one query ordered by SQLite's rowid, and
 * passes the rows to TaxSectionRows.ToTaxSections.
 */
using System.Collections.Generic;
using Jalsano.TDS.BusinessLayer.Facade;
using Jalsano.TDS.BusinessObjects;
using Jalsano.TDS.DataLayer.DataObjects;

namespace Jalsano.TDS.Facade
{
    /// <summary>
    /// The TDS sections of all forms.
    /// </summary>
    public class TaxSectionFacade
    {
        public List<TaxSections> GetTaxSections()
        {
            return TaxSectionRows.ToTaxSections(DB.ExecuteDataTable("SELECT SECTIONID, TAXNAME, FORMID FROM TAXSECTIONS ORDER BY rowid"));
        }
    }
}
