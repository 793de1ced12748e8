using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Jalsano.TDS.BusinessObjects;
using Jalsano.TDS.DataLayer.DataObjects;

namespace Jalsano.TDS.BusinessLayer.Facade
{
    /// <summary>
    /// The banks a challan can be paid at.
    /// </summary>
    public partial class BankFacade
    {
        /// <summary>
        /// All banks, with their BSR codes.
        /// </summary>
        public List<Bank> GetBanksDetail()
        {
            return DB.ExecuteDataTable("SELECT BANKID, BSRCODE FROM BANK ORDER BY BANKID").Rows.Cast<DataRow>()
                .Select(row => new Bank { BankId = Convert.ToInt32(row["BANKID"]), BankCode = Convert.ToString(row["BSRCODE"]) })
                .ToList();
        }
    }
}
