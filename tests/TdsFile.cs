/*
 * Builds the text of a caret-separated TDS return: one FH file header, one BH batch header, then
 * for each challan a CD line followed by one DD line per deduction, and last one SD line per
 * salary. Challan and batch totals are summed from the deductions and salaries, so changing one
 * deduction's tax moves every total built on it. Line numbers are given only at the end, in output
 * order. Bytes gives the ASCII form for upload, and TwoChallans gives a ready sample.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Tests
{
    /// <summary>
    /// Builds a consolidated .tds file (FH, BH, CD, DD, SD lines) in the layout the import reads.
    /// </summary>
    public class TdsFile
    {
        public string Form = "26Q";
        public string Quarter = "Q2";
        /// <summary>
        /// Must start with four digits, since Build parses them to make the following year for BH
        /// field 15.
        /// </summary>
        public string FinancialYear = "201920";
        /// <summary>
        /// Written to both FH field 7 and BH field 12.
        /// </summary>
        public string Tan = "MUMA12345B";
        public string DeductorName = "ACME TRADERS PRIVATE LIMITED";
        public string OriginalRRNo = "123456789012345";
        public string PreviousRRNo = "";
        public DateTime FileDate = DateTime.Today;
        public List<Challan> Challans = new List<Challan>();
        public List<Salary> Salaries = new List<Salary>();

        public class Challan
        {
            public int SerialNo;
            public string Bsr = "0510308";
            public string BankChallanNo = "00123";
            public DateTime PaidDate = new DateTime(2019, 7, 15);
            public string Section = "94C";
            public List<Deduction> Deductions = new List<Deduction>();

            /// <summary>
            /// Sum of the deductions' tax, so a challan with no deductions gives zero; feeds
            /// several CD amounts and the BH total.
            /// </summary>
            public decimal Tax
            {
                get { return Deductions.Sum(d => d.Tax); }
            }
        }

        public class Deduction
        {
            public string Pan;
            public string Name;
            public decimal Amount;
            public decimal Tax;
            /// <summary>
            /// Written to DD field 7 unless Form is "24Q", when that field stays empty.
            /// </summary>
            public string Code = "2";
        }

        public class Salary
        {
            public string Pan;
            public string Name;
            public decimal Gross;
            public decimal Tax;
        }

        /// <summary>
        /// Three deductions: challan 1 carries 1000 + 500 = 1500 tax and challan 2 carries 800, so
        /// BH field 46 reads "2300.00". There are no salaries, so no SD lines are written.
        /// </summary>
        public static TdsFile TwoChallans()
        {
            var file = new TdsFile();
            file.Challans.Add(new Challan
            {
                SerialNo = 1,
                Deductions =
                {
                    new Deduction { Pan = "AAAPA1111A", Name = "RAVI KUMAR", Amount = 100000.37m, Tax = 1000 },
                    new Deduction { Pan = "BBBPB2222B", Name = "SITA DEVI", Amount = 50000, Tax = 500 }
                }
            });
            file.Challans.Add(new Challan
            {
                SerialNo = 2,
                Bsr = "6390340",
                BankChallanNo = "00456",
                PaidDate = new DateTime(2019, 8, 7),
                Deductions =
                {
                    new Deduction { Pan = "CCCPC3333C", Name = "ANIL SHARMA", Amount = 80000, Tax = 800 }
                }
            });
            return file;
        }

        /// <summary>
        /// Invariant culture keeps '.' as the separator with two places: 100000.37m gives
        /// "100000.37", 1000 gives "1000.00".
        /// </summary>
        private static string Money(decimal value)
        {
            return value.ToString("0.00", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Every slot starts empty, so any field left unset becomes nothing between two carets.
        /// Callers pass 0 for the line number of CD, DD and SD lines because Build renumbers all
        /// lines at the end.
        /// </summary>
        private static string[] Fields(int count, int lineNo, string type)
        {
            string[] fields = Enumerable.Repeat(string.Empty, count).ToArray();
            fields[0] = lineNo.ToString();
            fields[1] = type;
            return fields;
        }

        public string Build()
        {
            var lines = new List<string[]>();
            string[] fh = Fields(18, 1, "FH");
            fh[2] = "NS1";
            fh[3] = "R";
            fh[4] = FileDate.ToString("ddMMyyyy");
            fh[5] = "1";
            fh[6] = "D";
            fh[7] = Tan;
            fh[8] = "1";
            lines.Add(fh);

            string[] bh = Fields(62, 2, "BH");
            bh[2] = "1";
            bh[3] = Challans.Count.ToString();
            bh[4] = Form;
            bh[7] = OriginalRRNo;
            bh[8] = PreviousRRNo;
            bh[12] = Tan;
            bh[14] = "AAACA1234A";
            // "201920" gives 2019 + 1 = 2020 followed by "20", so "202020".
            bh[15] = (int.Parse(FinancialYear.Substring(0, 4)) + 1) + FinancialYear.Substring(4) ;
            bh[16] = FinancialYear;
            bh[17] = Quarter;
            bh[18] = DeductorName;
            bh[19] = "MUMBAI";
            bh[20] = "1 MAIN ROAD";
            bh[25] = "19";
            bh[26] = "400001";
            bh[30] = "N";
            bh[31] = "K";
            bh[32] = "RAJ MEHTA";
            bh[33] = "DIRECTOR";
            bh[34] = "1 MAIN ROAD";
            bh[39] = "19";
            bh[40] = "400001";
            bh[42] = "9800000000";
            bh[45] = "N";
            bh[46] = Money(Challans.Sum(c => c.Tax));
            bh[48] = Salaries.Count.ToString();
            bh[49] = Money(Salaries.Sum(s => s.Gross));
            bh[50] = "N";
            bh[58] = "ABCPM1234F";
            lines.Add(bh);

            // Counts across all challans and is never reset per challan, so in TwoChallans the
            // third deduction is numbered 3 though it is the first in challan 2.
            int deductionNo = 0;
            foreach (Challan challan in Challans)
            {
                string[] cd = Fields(41, 0, "CD");
                cd[2] = "1";
                cd[3] = challan.SerialNo.ToString();
                cd[4] = challan.Deductions.Count.ToString();
                cd[5] = "N";
                cd[8] = "P";
                cd[11] = challan.BankChallanNo;
                cd[15] = challan.Bsr;
                cd[17] = challan.PaidDate.ToString("ddMMyyyy");
                cd[20] = challan.Section;
                cd[21] = Money(challan.Tax);
                cd[22] = Money(0);
                cd[23] = Money(0);
                cd[24] = Money(0);
                cd[25] = Money(0);
                cd[26] = Money(challan.Tax);
                cd[28] = Money(challan.Tax);
                cd[29] = Money(challan.Tax);
                cd[30] = Money(0);
                cd[31] = Money(0);
                cd[32] = Money(challan.Tax);
                cd[33] = Money(0);
                cd[34] = Money(0);
                cd[35] = "0";
                cd[36] = "N";
                cd[39] = Money(0);
                cd[40] = "200";
                lines.Add(cd);
                foreach (Deduction deduction in challan.Deductions)
                {
                    string[] dd = Fields(43, 0, "DD");
                    dd[2] = "1";
                    dd[3] = challan.SerialNo.ToString();
                    // Pre-increment makes numbering start at 1, and field 6 reuses the same value.
                    dd[4] = (++deductionNo).ToString();
                    dd[5] = "O";
                    dd[6] = deductionNo.ToString();
                    dd[7] = Form == "24Q" ? "" : deduction.Code;
                    dd[9] = deduction.Pan;
                    dd[12] = deduction.Name;
                    dd[13] = Money(deduction.Tax);
                    dd[14] = Money(0);
                    dd[15] = Money(0);
                    dd[16] = Money(deduction.Tax);
                    dd[18] = Money(deduction.Tax);
                    dd[20] = Money(0);
                    dd[21] = Money(deduction.Amount);
                    // The deduction date is set five days before the challan's payment; 15 July
                    // 2019 gives "10072019".
                    dd[22] = challan.PaidDate.AddDays(-5).ToString("ddMMyyyy");
                    dd[23] = challan.PaidDate.AddDays(-5).ToString("ddMMyyyy");
                    dd[25] = "1.0000";
                    dd[30] = "N";
                    dd[31] = "0";
                    dd[33] = challan.Section;
                    lines.Add(dd);
                }
            }

            int salaryNo = 0;
            foreach (Salary salary in Salaries)
            {
                string[] sd = Fields(79, 0, "SD");
                sd[2] = "1";
                sd[3] = (++salaryNo).ToString();
                sd[4] = "A";
                sd[6] = salary.Pan;
                sd[8] = salary.Name;
                sd[9] = "W";
                sd[10] = "01042019";
                sd[11] = "31032020";
                // Fills fields 12 to 29 with "0.00" first. The writes below then overwrite some of
                // them, fields 14 and 20 with a bare "0", so this loop must stay ahead of them.
                for (int i = 12; i <= 29; i++)
                {
                    sd[i] = Money(0);
                }
                sd[14] = "0";
                sd[20] = "0";
                sd[12] = Money(salary.Gross);
                sd[16] = Money(salary.Gross);
                sd[18] = Money(salary.Gross);
                sd[22] = Money(salary.Gross);
                sd[23] = Money(salary.Tax);
                sd[27] = Money(salary.Tax);
                sd[28] = Money(salary.Tax);
                sd[30] = "N";
                sd[31] = "0";
                lines.Add(sd);
            }

            var text = new StringBuilder();
            // Numbers lines from 1 in output order: FH is 1, BH is 2, the first CD is 3, and its
            // DD lines follow. Every line, the last included, ends with a single "\n".
            for (int i = 0; i < lines.Count; i++)
            {
                lines[i][0] = (i + 1).ToString();
                text.Append(string.Join("^", lines[i])).Append("\n");
            }
            return text.ToString();
        }

        public byte[] Bytes()
        {
            // Encoding.ASCII replaces any non-ASCII character, for instance in a name, with '?'.
            return Encoding.ASCII.GetBytes(Build());
        }
    }
}
