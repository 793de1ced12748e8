namespace TIN.TDS
{
    /// <summary>
    /// A deductee as read from a line of the file (row number, name, PAN, code, PAN reference and
    /// the PAN flag and counter), normalised for matching; Sno is the last row of its group.
    /// </summary>
    public class TradDeducteeNorms
    {
        public TradDeducteeNorms()
        {
        }

        public TradDeducteeNorms(int rowNo, string name, string pan, int code, string panRef, char panFlag, int panCounter)
        {
            RowNo = rowNo;
            NAME = name;
            PAN = pan;
            DEDUCTEECODE = code;
            PANREFERENCE = panRef;
            PANFLAG = panFlag;
            PANCOUNTER = panCounter;
        }

        public int RowNo { get; set; }
        public int Sno { get; set; }
        public string NAME { get; set; }
        public string PAN { get; set; }
        public int DEDUCTEECODE { get; set; }
        public string PANREFERENCE { get; set; }
        public char PANFLAG { get; set; }
        public int PANCOUNTER { get; set; }
    }
}
