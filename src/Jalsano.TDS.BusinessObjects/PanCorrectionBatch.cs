using System.Collections.Generic;
using System.Xml.Linq;

namespace Jalsano.TDS.BusinessObjects
{
    /// <summary>
    /// A PAN-correction batch: its deductee records with the corrected PAN, and the validation XML
    /// returned for it.
    /// </summary>
    public class PanCorrectionBatch : Batch
    {
        /// <summary>
        /// The batch's validation XML (null when none is stored).
        /// </summary>
        public XDocument XMLParser { get; set; }

        public List<BatchDeductee> Records { get; set; }
    }
}
