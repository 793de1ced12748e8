using Jalsano.Framework;

namespace Jalsano.TDS.BusinessObjects
{
    /// <summary>
    /// A TDS section (e.g. 194C) of a form; TaxName is the code the e-return file writes.
    /// </summary>
    public class TaxSections
    {
        public string TaxName { get; set; }
        public int SectionId { get; set; }
        public FormType FormType { get; set; }
    }
}
