/*
 * Turns each TAXSECTIONS row, in the table's order, into a TaxSections.
 * DeductionFacade.GetTaxSections feeds it a query selecting exactly the three columns read here.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Jalsano.Framework;
using Jalsano.TDS.BusinessObjects;

namespace Jalsano.TDS.BusinessLayer.Facade
{
    /// <summary>
    /// Reads rows of TAXSECTIONS into TaxSections.
    /// </summary>
    public static class TaxSectionRows
    {
        public static List<TaxSections> ToTaxSections(DataTable table)
        {
            return table.Rows.Cast<DataRow>().Select(row => new TaxSections
            {
                SectionId = Convert.ToInt32(row["SECTIONID"]),
                TaxName = Convert.ToString(row["TAXNAME"]),
                FormType = (FormType)Convert.ToInt32(row["FORMID"])
            }).ToList();
        }
    }
}
