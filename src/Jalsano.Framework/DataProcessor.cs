/*
 * Parses a correction data file in one pass over its lines. Deductor and deductee records become
 * rows of string tables whose first column holds the line number. The latest challan line is
 * remembered, and each correction line is stored with that challan line in the DataStatement. A
 * result is returned only when the file had exactly one deductor record.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Jalsano.Framework
{
    /// <summary>
    /// Reads a correction data file (.txt). Each line is one '^'-delimited record, field 0 its type:
    /// DR^TAN^DEDUCTOR NAME^TAN SHORT LAST DIGITS (the deductor, once);
    /// DE^DEDUCTEESERIALNO^KeyCombination^CINNO^PAN^DEDUCTEE NAME (a deductee);
    /// CH^... (a challan, the challan-detail layout: field 20 is the section);
    /// CR^KeyCombination^CINNO^FY^Quarter^... (a corrected deduction of the challan above it).
    /// </summary>
    public static class DataProcessor
    {
        /// <summary>
        /// Column 0 holds the row number and column i takes field i-1, so a DR record needs 4
        /// fields and a DE record 6.
        /// </summary>
        private static readonly string[] DeductorColumns = { "ROW NO", "RECORD TYPE", "TAN", "DEDUCTOR NAME", "TAN SHORT LAST DIGITS" };
        private static readonly string[] DeducteeColumns = { "ROW NO", "RECORD TYPE", "DEDUCTEESERIALNO", "KeyCombination", "CINNO", "PAN", "DEDUCTEE NAME" };
        /// <summary>
        /// A CH record needs at least this many fields; extra ones are allowed.
        /// </summary>
        private const int ChallanFieldCount = 21;

        /// <summary>
        /// Fields a correction record needs: 35, and 43 for Form 26 (PAN verification, adjusted amount).
        /// </summary>
        public static int CorrectionFieldCount(int formType)
        {
            return formType == (int)FormType.Form26 ? 43 : 35;
        }

        public static DataObject GetDataObject(string text, int formType)
        {
            DataTable deductor = NewTable("Deductor", DeductorColumns);
            DataTable deductees = NewTable("Deductees", DeducteeColumns);
            // Set while the table is still empty, so the serial column holds numbers, not text.
            deductees.Columns["DEDUCTEESERIALNO"].DataType = typeof(int);
            var statement = new DataStatement();
            string challan = null;
            string[] lines = text.Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                // Lines are split on '\n' and a trailing '\r' is removed, so LF and CRLF files
                // read alike.
                string line = lines[i].TrimEnd('\r');
                // The row number is 1-based and counts blank lines, so messages name the line as
                // it stands in the file.
                string rowNo = (i + 1).ToString();
                if (line.Trim().Length == 0)
                {
                    continue;
                }
                string[] fields = line.Split('^');
                // Record types are matched after trimming and upper-casing, so " dr" counts as DR.
                switch (fields[0].Trim().ToUpper())
                {
                    case "DR":
                        // A second DR record stops the read.
                        if (deductor.Rows.Count > 0)
                        {
                            throw new ApplicationException(string.Format("Row {0}: the data file has more than one deductor record.", rowNo));
                        }
                        AddRow(deductor, rowNo, fields);
                        break;
                    case "DE":
                        int serialNo;
                        CheckLength(rowNo, fields, DeducteeColumns.Length - 1);
                        // The serial must be a whole number; it is written back without spaces or
                        // leading zeros, e.g. " 007" becomes "7".
                        if (!int.TryParse(fields[1].Trim(), out serialNo))
                        {
                            throw new ApplicationException(string.Format("Row {0}: the deductee serial number is not a number.", rowNo));
                        }
                        fields[1] = serialNo.ToString();
                        AddRow(deductees, rowNo, fields);
                        break;
                    case "CH":
                        CheckLength(rowNo, fields, ChallanFieldCount);
                        // A new CH replaces the remembered challan, so each CR line belongs to the
                        // nearest CH above it.
                        challan = line;
                        break;
                    case "CR":
                        CheckLength(rowNo, fields, CorrectionFieldCount(formType));
                        if (challan == null)
                        {
                            throw new ApplicationException(string.Format("Row {0}: the correction record comes before any challan record.", rowNo));
                        }
                        // Both lines are stored whole, as read.
                        statement.challanDetails.Add(new ChallanDetail { remain = line, challans = challan });
                        break;
                    default:
                        // Unknown record types raise InvalidException, while the other faults
                        // raise ApplicationException or DynamicOutOfRangeException.
                        throw new InvalidException(string.Format("Row {0}: unknown record type '{1}'.", rowNo, fields[0]));
                }
            }
            // This check means a returned DataObject always has a Deductor row.
            if (deductor.Rows.Count == 0)
            {
                throw new ApplicationException("The data file has no deductor record (DR).");
            }
            return new DataObject
            {
                Deductor = deductor.Rows[0],
                Deductees = deductees.Rows.Cast<DataRow>().ToArray(),
                Statement = statement
            };
        }

        private static DataTable NewTable(string name, string[] columns)
        {
            var table = new DataTable(name);
            foreach (string column in columns)
            {
                table.Columns.Add(column, typeof(string));
            }
            return table;
        }

        private static void CheckLength(string rowNo, string[] fields, int count)
        {
            // Only too few fields fail; fields beyond the count are ignored.
            if (fields.Length < count)
            {
                throw new DynamicOutOfRangeException(rowNo, string.Format("Row {0} has {1} fields; its record type needs {2}.", rowNo, fields.Length, count));
            }
        }

        private static void AddRow(DataTable table, string rowNo, string[] fields)
        {
            CheckLength(rowNo, fields, table.Columns.Count - 1);
            DataRow row = table.NewRow();
            row[0] = rowNo;
            for (int i = 1; i < table.Columns.Count; i++)
            {
                // Values are trimmed; fields past the table's columns are not copied.
                row[i] = fields[i - 1].Trim();
            }
            table.Rows.Add(row);
        }
    }

    /// <summary>
    /// What a correction data file holds: its deductor, its deductees and its corrected deductions.
    /// </summary>
    public class DataObject
    {
        public DataRow Deductor { get; set; }
        public DataRow[] Deductees { get; set; }
        public DataStatement Statement { get; set; }
    }

    /// <summary>
    /// The corrected deductions of a data file, each with the challan it belongs to.
    /// </summary>
    public class DataStatement
    {
        public DataStatement()
        {
            // The list exists from construction and cannot be replaced, so callers can add to it
            // at once.
            challanDetails = new List<ChallanDetail>();
        }

        public List<ChallanDetail> challanDetails { get; private set; }
    }

    /// <summary>
    /// A correction record (remain) and its challan record (challans), both '^'-delimited.
    /// </summary>
    public class ChallanDetail
    {
        public string remain { get; set; }
        public string challans { get; set; }
    }
}
