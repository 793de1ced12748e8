using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Jalsano.TDS.CorrectionModel
{
    /// <summary>
    /// The amounts of a correction statement by section, read from its SectionFinAmt elements: the
    /// child element or attribute whose name contains "SECTION" names the section, every other child
    /// with a number is an amount under its element name.
    /// </summary>
    public class CorrectionCriteria
    {
        public CorrectionCriteria(IEnumerable<XElement> sectionFinAmt)
        {
            Sections = new List<SectionAmount>();
            foreach (XElement element in sectionFinAmt)
            {
                SectionAmount section = new SectionAmount();
                XAttribute attribute = element.Attributes().FirstOrDefault(a => IsSection(a.Name.LocalName));
                XElement child = element.Elements().FirstOrDefault(e => IsSection(e.Name.LocalName));
                section.Section = (attribute != null ? attribute.Value : child != null ? child.Value : "").Trim();
                foreach (XElement amount in element.Elements().Where(e => !IsSection(e.Name.LocalName)))
                {
                    decimal value;
                    if (decimal.TryParse(amount.Value.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out value))
                    {
                        section.Amounts.Add(new KeyValuePair<string, decimal>(amount.Name.LocalName, value));
                    }
                }
                Sections.Add(section);
            }
        }

        public List<SectionAmount> Sections { get; private set; }

        private static bool IsSection(string name)
        {
            return name.IndexOf("SECTION", StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }

    /// <summary>
    /// The amounts of one section of the statement.
    /// </summary>
    public class SectionAmount
    {
        public SectionAmount()
        {
            Amounts = new List<KeyValuePair<string, decimal>>();
        }

        public string Section { get; set; }
        public List<KeyValuePair<string, decimal>> Amounts { get; private set; }
    }
}
