// Stand-in for the e-return correction service behind the EReturnServiceReference client (a WCF
// service of its own, which cannot be had here). The client runs the generation in-process: it
// writes the correction statement of the branch, form, quarter and revision from the database into
// FolderPath and runs the FVU stand-in on it.
using Jalsano.Framework;

namespace EReturnServiceReference
{
    public class GroupedInput
    {
        public int BranchID { get; set; }
        public Quarter QuarterID { get; set; }
        public FormType formType { get; set; }
        public string FolderPath { get; set; }
        public string JavaFilePath { get; set; }
        public int CorrectionNumber { get; set; }
        public string VersionNumber { get; set; }
        public string OriginalRRRNo { get; set; }
        public string PreviousRRRNo { get; set; }
        public int FinancialYear { get; set; }
    }

    public class GroupedOutput
    {
        /// <summary>
        /// The base name of the files written, such as C26Q201.
        /// </summary>
        public string GeneratedFileName { get; set; }
    }

    public class EReturnClient
    {
        public GroupedOutput GenerateCorrectionFile(GroupedInput input)
        {
            string name = CorrectionStatementWriter.Generate(Jalsano.TDS.DataLayer.DataObjects.DB.ConnectionString, input.BranchID, input.formType,
                input.QuarterID, input.CorrectionNumber, input.FinancialYear, input.FolderPath);
            return new GroupedOutput { GeneratedFileName = name };
        }
    }
}
