using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Jalsano.TDS.BusinessObjects;
using Jalsano.TDS.DataLayer.DataObjects;

namespace Jalsano.TDS.BusinessLayer.Facade
{
    /// <summary>
    /// The salary details of Form 24Q.
    /// </summary>
    public partial class SalaryDetailsFacade
    {
        /// <summary>
        /// The sections under which salary deductions are claimed.
        /// </summary>
        public List<SalarySections> GetSalarySections()
        {
            return DB.ExecuteDataTable("SELECT SECTIONID, SECTIONNAME FROM SALARYSECTIONS ORDER BY SECTIONID").Rows.Cast<DataRow>()
                .Select(row => new SalarySections { SectionID = Convert.ToInt32(row["SECTIONID"]), SectionName = Convert.ToString(row["SECTIONNAME"]) })
                .ToList();
        }
    }
}
