/*
 * Reads every DEDUCTORTYPE row into a DeductorType, ordered by DEDUCTORTYPEID, and turns the
 * integer ISGOVERNMENT column into a flag.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Jalsano.TDS.BusinessObjects;
using Jalsano.TDS.DataLayer.DataObjects;

namespace Jalsano.TDS.BusinessLayer.Facade
{
    public partial class DeductorFacade
    {
        /// <summary>
        /// The categories of deductor, with the code the e-return file writes.
        /// </summary>
        public List<DeductorType> GetDeductorType()
        {
            // Only an ISGOVERNMENT of exactly 1 gives true; 0 or any other number gives false. A
            // NULL in either integer column makes Convert.ToInt32 throw.
            return DB.ExecuteDataTable("SELECT DEDUCTORTYPEID, CATEGORYCODE, ISGOVERNMENT FROM DEDUCTORTYPE ORDER BY DEDUCTORTYPEID").Rows.Cast<DataRow>()
                .Select(row => new DeductorType
                {
                    DeductorTypeID = Convert.ToInt32(row["DEDUCTORTYPEID"]),
                    CategoryCode = Convert.ToString(row["CATEGORYCODE"]),
                    IsGovernment = Convert.ToInt32(row["ISGOVERNMENT"]) == 1
                })
                .ToList();
        }
    }
}
