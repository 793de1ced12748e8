using Jalsano.TDS.DataLayer.DataObjects;

namespace Jalsano.Framework
{
    /// <summary>
    /// The site's texts by name (table APPSTRING).
    /// </summary>
    public static class App
    {
        /// <summary>
        /// The text of the name, or "" when the site has none.
        /// </summary>
        public static string GetString(string name)
        {
            return Common.ConvertToString(DB.ExecuteScalar("SELECT TEXT FROM APPSTRING WHERE NAME = @p0", name));
        }
    }
}
