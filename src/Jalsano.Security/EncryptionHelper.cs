namespace Jalsano.Security
{
    /// <summary>
    /// The query-string encryption of the batch pages: the site's query-string cipher under the key
    /// "batch".
    /// </summary>
    public static class EncryptionHelper
    {
        private const string Key = "batch";

        public static string Encrypt(string value)
        {
            return BasePage.Encrypt_Query_String_Others(value, Key, false);
        }

        /// <summary>
        /// The plain value; null for a missing or unreadable value.
        /// </summary>
        public static string Decrypt(string value)
        {
            return BasePage.Decrypt_Query_String_Others(value, false);
        }
    }
}
