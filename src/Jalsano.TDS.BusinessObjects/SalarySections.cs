namespace Jalsano.TDS.BusinessObjects
{
    /// <summary>
    /// A section under which a salary deduction is claimed (section 16, chapter VI-A).
    /// </summary>
    public class SalarySections
    {
        public string SectionName { get; set; }
        public int SectionID { get; set; }
    }
}
