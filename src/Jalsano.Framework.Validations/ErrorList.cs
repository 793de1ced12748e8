namespace Jalsano.Framework.Validations
{
    /// <summary>
    /// One fault found in a row of an uploaded file.
    /// </summary>
    public class ErrorList
    {
        public int RowNo { get; set; }
        public string ColumnNo { get; set; }
        public string Description { get; set; }
    }
}
