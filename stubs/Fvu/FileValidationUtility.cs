// Stand-in for the NSDL File Validation Utility (FVU), a program of its own that cannot be had here.
// It checks a statement file (record types, field counts, TAN and PAN shapes, the batch header's
// counts and totals against its challan and deduction lines) and writes what the FVU writes beside
// it: <name>.fvu when valid, or <name>.err and <name>err.html listing each fault by line; the
// statistics report <name>.html; and the Form 27A PDF.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace NsdlFvu
{
    public static class FileValidationUtility
    {
        private static readonly Dictionary<string, int> FieldCounts = new Dictionary<string, int>
        {
            { "FH", 5 }, { "BH", 62 }, { "CD", 41 }, { "DD", 33 }, { "SD", 33 }, { "S16", 7 }, { "C6A", 7 }
        };

        private static readonly Regex TanShape = new Regex("^[A-Z]{4}[0-9]{5}[A-Z]$");
        private static readonly Regex PanShape = new Regex("^([A-Z]{5}[0-9]{4}[A-Z]|PANNOTAVBL|PANAPPLIED|PANINVALID)$");

        /// <summary>
        /// Validates the statement and writes the outputs; returns true when it is valid.
        /// </summary>
        public static bool Validate(string statementPath, int financialYear)
        {
            // Unlike the real FVU, which checks each field's value against the statement file
            // format and also takes a challan status (CSI) file to verify challans, this stub
            // takes only the path and year. It checks only the line sequence, the record type, a
            // minimum field count per type, the TAN and PAN shapes, and the batch and challan
            // counts and totals.
            string[] lines = File.ReadAllLines(statementPath).Where(line => line.Trim().Length > 0).ToArray();
            List<string[]> records = lines.Select(line => line.Split('^')).ToList();
            List<string> faults = new List<string>();
            for (int i = 0; i < records.Count; i++)
            {
                faults.AddRange(CheckRecord(records[i], i + 1).Select(fault => "Line " + (i + 1) + ": " + fault));
            }
            string[] header = records.FirstOrDefault(r => r.Length > 1 && r[1] == "BH");
            if (header == null)
            {
                faults.Add("Line 2: the batch header (BH) is missing.");
            }
            else if (header.Length >= FieldCounts["BH"])
            {
                faults.AddRange(CheckTotals(header, records));
            }

            string folder = Path.GetDirectoryName(statementPath);
            string name = Path.GetFileNameWithoutExtension(statementPath);
            if (faults.Count == 0)
            {
                File.WriteAllText(Path.Combine(folder, name + ".fvu"), string.Join("\r\n", lines) + "\r\n");
            }
            else
            {
                File.WriteAllLines(Path.Combine(folder, name + ".err"), faults);
                File.WriteAllText(Path.Combine(folder, name + "err.html"), Html("Errors in " + name,
                    "<ol>" + string.Concat(faults.Select(f => "<li>" + WebUtility.HtmlEncode(f) + "</li>")) + "</ol>"));
            }
            File.WriteAllText(Path.Combine(folder, name + ".html"), Html("Statistics of " + name, Statistics(records)));
            if (header != null && header.Length >= FieldCounts["BH"])
            {
                WriteForm27A(folder, header, records, financialYear);
            }
            return faults.Count == 0;
        }

        private static IEnumerable<string> CheckRecord(string[] record, int lineNo)
        {
            if (record[0] != lineNo.ToString(CultureInfo.InvariantCulture))
            {
                yield return "line number " + record[0] + " out of sequence.";
            }
            int count;
            if (record.Length < 2 || !FieldCounts.TryGetValue(record[1], out count))
            {
                yield return "unknown record type " + (record.Length > 1 ? record[1] : "") + ".";
                yield break;
            }
            if (record.Length < count)
            {
                yield return record[1] + " record has " + record.Length + " fields, at least " + count + " expected.";
                yield break;
            }
            if (record[1] == "BH" && !TanShape.IsMatch(record[12]))
            {
                yield return "TAN (" + record[12] + ") is not valid.";
            }
            if (record[1] == "DD" && !PanShape.IsMatch(record[9]))
            {
                yield return "deductee PAN (" + record[9] + ") is not valid.";
            }
            if (record[1] == "SD" && !PanShape.IsMatch(record[6]))
            {
                yield return "employee PAN (" + record[6] + ") is not valid.";
            }
        }

        private static IEnumerable<string> CheckTotals(string[] header, List<string[]> records)
        {
            List<string[]> challans = records.Where(r => r.Length >= FieldCounts["CD"] && r[1] == "CD").ToList();
            if (Number(header[3]) != challans.Count)
            {
                yield return "Line " + header[0] + ": the batch header counts " + header[3] + " challans, the file has " + challans.Count + ".";
            }
            decimal total = challans.Sum(c => Number(c[26]));
            if (Number(header[46]) != total)
            {
                yield return "Line " + header[0] + ": the batch header's challan total " + header[46] + " differs from the challans' total " + total + ".";
            }
            foreach (string[] challan in challans)
            {
                List<string[]> deductions = records.Where(r => r.Length >= FieldCounts["DD"] && r[1] == "DD" && r[3] == challan[3]).ToList();
                if (Number(challan[4]) != deductions.Count)
                {
                    yield return "Line " + challan[0] + ": the challan counts " + challan[4] + " deductions, the file has " + deductions.Count + ".";
                }
            }
        }

        private static string Statistics(List<string[]> records)
        {
            var rows = new StringBuilder("<table border=\"1\"><tr><th>Record type</th><th>Records</th><th>Amount</th></tr>");
            foreach (var group in records.Where(r => r.Length > 1).GroupBy(r => r[1]))
            {
                decimal amount = group.Sum(r => Amount(r));
                rows.Append("<tr><td>" + WebUtility.HtmlEncode(group.Key) + "</td><td>" + group.Count() + "</td><td>"
                    + amount.ToString("0.00", CultureInfo.InvariantCulture) + "</td></tr>");
            }
            return rows.Append("</table>").ToString();
        }

        /// <summary>
        /// The amount a record carries: a challan's total, a deduction's tax deducted, a salary's
        /// total taxable income.
        /// </summary>
        private static decimal Amount(string[] record)
        {
            switch (record[1])
            {
                case "CD":
                    return record.Length > 26 ? Number(record[26]) : 0;
                case "DD":
                    return record.Length > 16 ? Number(record[16]) : 0;
                case "SD":
                    return record.Length > 22 ? Number(record[22]) : 0;
                default:
                    return 0;
            }
        }

        private static void WriteForm27A(string folder, string[] header, List<string[]> records, int financialYear)
        {
            string form = header[4].Length > 2 ? header[4].Substring(0, 2) : header[4];
            string quarter = header[17];
            string year = financialYear + (financialYear + 1).ToString(CultureInfo.InvariantCulture).Substring(2);
            List<string[]> challans = records.Where(r => r.Length > 26 && r[1] == "CD").ToList();
            List<string[]> deductions = records.Where(r => r.Length > 16 && r[1] == "DD").ToList();
            // The Form 27A that the real FVU produces also carries the deductor's address and the
            // responsible person's details. This stub prints only the TAN, the deductor's name,
            // the form, quarter and year, and the counts and totals of challans and deductions.
            string[] text =
            {
                "FORM 27A",
                "TAN: " + header[12],
                "Deductor: " + header[18],
                "Form: " + header[4] + "   Quarter: " + quarter + "   Financial year: " + header[16],
                "Challans: " + challans.Count + "   Amount: " + challans.Sum(c => Number(c[26])).ToString("0.00", CultureInfo.InvariantCulture),
                "Deductions: " + deductions.Count + "   Tax deducted: " + deductions.Sum(d => Number(d[16])).ToString("0.00", CultureInfo.InvariantCulture)
            };
            File.WriteAllBytes(Path.Combine(folder, "27A_" + header[12] + "_" + form + "Q_" + quarter + "_" + year + ".pdf"), Pdf(text));
        }

        /// <summary>
        /// A one-page PDF showing the lines of text.
        /// </summary>
        private static byte[] Pdf(string[] lines)
        {
            var content = new StringBuilder("BT /F1 12 Tf 50 780 Td 16 TL");
            foreach (string line in lines)
            {
                content.Append(" (" + line.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ") '");
            }
            content.Append(" ET");
            string[] objects =
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
                "<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>"
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Length; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append((i + 1) + " 0 obj\n" + objects[i] + "\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append("xref\n0 " + (objects.Length + 1) + "\n0000000000 65535 f \n");
            foreach (int offset in offsets)
            {
                pdf.Append(offset.ToString("D10", CultureInfo.InvariantCulture) + " 00000 n \n");
            }
            pdf.Append("trailer\n<< /Size " + (objects.Length + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }

        private static string Html(string title, string body)
        {
            return "<html><head><title>" + WebUtility.HtmlEncode(title) + "</title></head><body><h3>" + WebUtility.HtmlEncode(title)
                + "</h3>" + body + "</body></html>";
        }

        private static decimal Number(string value)
        {
            decimal number;
            return decimal.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out number) ? number : 0;
        }
    }
}
