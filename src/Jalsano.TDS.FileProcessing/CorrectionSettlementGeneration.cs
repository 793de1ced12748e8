using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Jalsano.TDS.BusinessObjects;
using Jalsano.TDS.BusinessObjects.Company;
using Jalsano.TDS.CorrectionModel;

namespace Jalsano.TDS.FileProcessing
{
    /// <summary>
    /// The settlement of a rectification's correction statement: the statement's amounts summed by
    /// section, written as Settlement/Settlement_&lt;batch&gt;.csv (a line for the batch, TAN and year,
    /// "Section" and the amount names, a line per section, and the totals).
    /// </summary>
    public class CorrectionSettlementGeneration
    {
        private readonly CompanyBranch branch;
        private readonly Batch batch;
        private readonly DBYearInstances year;
        private readonly CorrectionCriteria criteria;
        private readonly XDocument statement;

        public CorrectionSettlementGeneration(CompanyBranch branch, Batch batch, DBYearInstances year, CorrectionCriteria criteria, XDocument statement)
        {
            this.branch = branch;
            this.batch = batch;
            this.year = year;
            this.criteria = criteria;
            this.statement = statement;
        }

        /// <summary>
        /// Writes the settlement; false when the statement has no section amounts.
        /// </summary>
        public bool Generate()
        {
            if (criteria.Sections.Count == 0)
            {
                return false;
            }
            List<string> names = criteria.Sections.SelectMany(s => s.Amounts.Select(a => a.Key)).Distinct().ToList();
            List<string> lines = new List<string>();
            lines.Add(string.Join(",", "Batch", batch.BATCHID.ToString(), "TAN", branch == null ? "" : branch.TAN, "Year", year.Year));
            lines.Add("Section," + string.Join(",", names));
            foreach (IGrouping<string, SectionAmount> section in criteria.Sections.GroupBy(s => s.Section))
            {
                lines.Add(section.Key + "," + string.Join(",", names.Select(name =>
                    GeneratedFiles.Amount(section.SelectMany(s => s.Amounts).Where(a => a.Key == name).Sum(a => a.Value)))));
            }
            lines.Add("Total," + string.Join(",", names.Select(name =>
                GeneratedFiles.Amount(criteria.Sections.SelectMany(s => s.Amounts).Where(a => a.Key == name).Sum(a => a.Value)))));
            File.WriteAllLines(Path.Combine(GeneratedFiles.Folder("Settlement"), "Settlement_" + batch.BATCHID + ".csv"), lines);
            return true;
        }
    }
}
