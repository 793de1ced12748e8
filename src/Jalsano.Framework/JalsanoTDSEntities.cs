using Jalsano.TDS.DataLayer.DataObjects;

namespace Jalsano.Framework
{
    /// <summary>
    /// The site's database as the data entry stores into it.
    /// </summary>
    public class JalsanoTDSEntities
    {
        /// <summary>
        /// Keeps the last digits of the account's short TAN; gives the rows written.
        /// </summary>
        public int SaveTanShortDigits(int accountId, int lastDigits)
        {
            return DB.ExecuteNonQuery("INSERT OR REPLACE INTO TANSHORTDIGITS (ACCOUNTID, LASTDIGITS) VALUES (@p0, @p1)", accountId, lastDigits);
        }
    }
}
