namespace Jalsano.TDS.BusinessObjects.EReturn
{
    /// <summary>
    /// The FH record of an e-return file.
    /// </summary>
    public class eReturnFileHeader
    {
        /// <summary>
        /// The file creation date as written in the file (ddMMyyyy).
        /// </summary>
        public string FiledDate { get; set; }
    }
}
