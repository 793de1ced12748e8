/*
 * Drives the data entry part of the correction page with SiteClient and checks the rows stored
 * through Database. Helpers build the inputs: acknowledgement zips of summary and detail files
 * written to temp paths, and caret-delimited data files of DR, DE, CH and CR records. Each test
 * clears the rows of the tokens, tables or form and quarter it checks before acting, so runs do
 * not see each other's data. Alerts, label text, callback replies and downloaded zips are compared
 * with exact strings and fixed counts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The data entry of the correction page: acknowledgement upload, .txt data import, delete,
    /// correction file download, challan download and the account callback.
    /// </summary>
    public class DataEntryTests
    {
        // Acknowledgement zips ----------------------------------------------------------------

        /// <summary>
        /// An acknowledgement zip: the summary PV08352 file (HD line, one line a detail id) and the
        /// folder PV08352 with a detail file of each id. Written to a file the site can read.
        /// </summary>
        private static string AckZip(string summary, params string[] detailIds)
        {
            // Uses the fixed summary name, so callers that need a second summary in one quarter go
            // through NamedAckZip.
            return NamedAckZip("PV08352SUMMARY.txt", summary, detailIds);
        }

        private static string NamedAckZip(string summaryName, string summary, params string[] detailIds)
        {
            // A fresh GUID name keeps every zip apart in the temp folder.
            string path = Path.Combine(Path.GetTempPath(), "ack-" + Guid.NewGuid().ToString("N") + ".zip");
            using (var zip = new Ionic.Zip.ZipFile())
            {
                zip.AddEntry(summaryName, summary);
                foreach (string id in detailIds)
                {
                    // Each detail file holds two quoted DD lines for its id, so every id yields
                    // two stored rows.
                    zip.AddEntry("PV08352/PV08352" + id + ".txt", "\"DD\",\"" + id + "\",\"AAAPA1111A\",\"1000.00\"\r\n\"DD\",\"" + id + "\",\"BBBPB2222B\",\"250.00\"\r\n");
                }
                zip.Save(path);
            }
            return path;
        }

        /// <summary>
        /// HD line whose last quoted field, REF778899, is the reference the page shows.
        /// </summary>
        private const string AckHeader = "HD,\"9\",\"\",\"\",\"\",\"\",\"\",\"\",\"\",\"\",\"\",\"\",\"\",\"\",\"REF778899\"\r\n";

        private static string SaveAck(SiteClient site, string token, string path, string count)
        {
            // Posts the token, path and count together with a one-byte rFile part; the tests vary
            // only the three text fields.
            return site.Click("btnSave", new Dictionary<string, string>
            {
                { "ctl00$MainContent$txtCorrectionTokenNo", token },
                { "ctl00$MainContent$txtFilePath", path },
                { "ctl00$MainContent$txtCorrectionMonths", count }
            }, Tuple.Create("ctl00$MainContent$rFile", "ack.zip", new byte[] { 1 }));
        }

        [Fact]
        public void AcknowledgementZipIsUploaded()
        {
            using (var site = new SiteClient())
            {
                site.Open("Form24", "Quarter1");
                // Clears the tokens this test checks so a rerun starts from no rows.
                Database.Execute("DELETE FROM CORRACKSTATUS WHERE TOKENNO IN ('4400110', '4400111', '4400113')");
                string zip = AckZip(AckHeader + "\"DD\",\"101\"\r\n\"DD\",\"102\"\r\n", "101", "102");
                // The count "3" equals the summary's lines, HD included. The other counts here
                // follow the same rule: 2 for 4400111, 1 for the header-only 4400112, 4 across the
                // two summaries of 4400113; the refusal test passes 5 for a three-line summary.
                SaveAck(site, "4400110", zip, "3");
                Assert.Contains("Correction Statement Acknowledgement (Form24) remaining Amount(Challan/ Bank Challan Number) uploaded successfully. Token number: 4400110.", site.Alerts());
                Assert.Equal("REF778899", site.Text("ucDealCheck_lblReference"));
                // The status comes from the HD line alone, not from the detail ids after it.
                Assert.Equal("Consolidated file", site.Text("ucDealCheck_lblStatus"));
                DataTable rows = Database.Query("SELECT DETAILFILE, LINE FROM CORRACKSTATUS WHERE TOKENNO = '4400110' ORDER BY DETAILFILE, LINENO");
                // Two ids times two lines each gives four rows, two per detail file, ordered by
                // file and then by line.
                Assert.Equal(new[] { "PV08352101.txt", "PV08352101.txt", "PV08352102.txt", "PV08352102.txt" }, rows.Rows.Cast<DataRow>().Select(r => (string)r["DETAILFILE"]));
                // The stored line drops the quotes: the second line of PV08352102.txt,
                // "DD","102","BBBPB2222B","250.00", is kept as DD,102,BBBPB2222B,250.00.
                Assert.Equal("DD,102,BBBPB2222B,250.00", rows.Rows[3]["LINE"]);
                // The next acknowledgement of the quarter is counted on its own summary file.
                SaveAck(site, "4400111", NamedAckZip("PV08352NEXT.txt", AckHeader + "\"DD\",\"103\"\r\n", "103"), "2");
                Assert.Contains("Correction Statement Acknowledgement (Form24) remaining Amount(Challan/ Bank Challan Number) uploaded successfully. Token number: 4400111.", site.Alerts());
                Assert.Equal(2, Database.Query("SELECT * FROM CORRACKSTATUS WHERE TOKENNO = '4400111' AND DETAILFILE = 'PV08352103.txt'").Rows.Count);
                // A summary of the header alone ends at the end of the file.
                SaveAck(site, "4400112", AckZip(AckHeader), "1");
                Assert.Equal("Consolidated file", site.Text("ucDealCheck_lblStatus"));
                // The records of each summary file of the zip are uploaded.
                string two = NamedAckZip("PV08352A.txt", AckHeader + "\"DD\",\"104\"\r\n", "104", "105");
                // Reopens the zip written above and adds a second summary in place, so the archive
                // holds summaries A and B listing 104 and 105, with a detail file for each.
                using (var archive = Ionic.Zip.ZipFile.Read(two))
                {
                    archive.AddEntry("PV08352B.txt", AckHeader + "\"DD\",\"105\"\r\n");
                    archive.Save();
                }
                SaveAck(site, "4400113", two, "4");
                // Two detail files of two lines each give the four rows.
                Assert.Equal(4, Database.Query("SELECT * FROM CORRACKSTATUS WHERE TOKENNO = '4400113'").Rows.Count);
            }
        }

        [Fact]
        public void AcknowledgementWithAnotherRecordCountIsRefused()
        {
            using (var site = new SiteClient())
            {
                site.Open("Form24", "Quarter2");
                Database.Execute("DELETE FROM CORRACKSTATUS WHERE TOKENNO = '4400120'");
                // The summary has three lines and the count given is 5.
                SaveAck(site, "4400120", AckZip(AckHeader + "\"DD\",\"201\"\r\n\"DD\",\"202\"\r\n", "201", "202"), "5");
                Assert.Contains("Number of records does not match.", site.Alerts());
                // A refused upload stores nothing for its token.
                Assert.Equal(0, Database.Query("SELECT * FROM CORRACKSTATUS WHERE TOKENNO = '4400120'").Rows.Count);
            }
        }

        [Fact]
        public void AcknowledgementChecksRefuseBadInput()
        {
            using (var site = new SiteClient())
            {
                site.Open("Form24", "Quarter3");
                Database.Execute("DELETE FROM CORRACKSTATUS WHERE TOKENNO = '4400130'");
                string zip = AckZip(AckHeader + "\"DD\",\"301\"\r\n", "301");
                // Each check is driven by one bad input while the others stay valid: empty token,
                // empty path, a path that does not exist, then a .txt file.
                SaveAck(site, "", zip, "2");
                Assert.Contains("Token number is empty.", site.Alerts());
                SaveAck(site, "4400130", "", "2");
                Assert.Contains("File path is empty.", site.Alerts());
                SaveAck(site, "4400130", zip + ".missing", "2");
                Assert.Contains("Invalid certificate path.", site.Alerts());
                // Same temp name with a .txt extension, holding only "HD".
                string text = Path.ChangeExtension(zip, ".txt");
                File.WriteAllText(text, "HD");
                SaveAck(site, "4400130", text, "1");
                Assert.Contains("Invalid file format.", site.Alerts());
                // A summary that starts with challan data, and an entry that would land outside the folder.
                string challans = Path.Combine(Path.GetTempPath(), "ack-" + Guid.NewGuid().ToString("N") + ".zip");
                using (var archive = new Ionic.Zip.ZipFile())
                {
                    archive.AddEntry("PV08352SUMMARY.txt", "CD,\"301\"\r\nCD,\"302\"\r\n");
                    // A second entry whose name climbs out of its folder with "..".
                    archive.AddEntry("../PV08352OUTSIDE.txt", "x\r\n");
                    archive.Save(challans);
                }
                SaveAck(site, "4400130", challans, "2");
                Assert.Contains("This data file cannot be uploaded as it contains Challan Data.  Only Acknowledgement for correction statement can be uploaded.", site.Alerts());
                // The escaping entry must not have been written under the site's Temp/FVU/Form24
                // folder.
                Assert.False(File.Exists(Path.Combine(Database.Root, "web", "App_Data", "Temp", "FVU", "Form24", "PV08352OUTSIDE.txt")));
                Assert.Equal(0, Database.Query("SELECT * FROM CORRACKSTATUS WHERE TOKENNO = '4400130'").Rows.Count);
            }
        }

        // .txt data files --------------------------------------------------------------------

        /// <summary>
        /// A correction record of the data file: '^'-delimited, with the fields the import reads
        /// (key, CIN, year, quarter, tax, interest, others, fee, total, flags, section).
        /// </summary>
        private static string Correction(int fieldCount, string key, string cin, int quarter, string incomeTax, string section)
        {
            // The record has fieldCount fields; the writes reach index 34, so fieldCount must be
            // at least 35 or an assignment throws IndexOutOfRangeException. With 35 the last field
            // is LDC0001.
            string[] fields = Enumerable.Repeat("", fieldCount).ToArray();
            fields[0] = "CR";
            fields[1] = key;
            fields[2] = cin;
            fields[3] = "2019";
            fields[4] = quarter.ToString();
            fields[13] = incomeTax;
            fields[14] = "0";
            fields[15] = "0";
            fields[16] = "0";
            // The income tax is written at both 13 and 25, with 14 to 16 set to "0".
            fields[25] = incomeTax;
            fields[26] = "Y";
            fields[27] = "Y";
            fields[29] = "A";
            fields[33] = section;
            fields[34] = "LDC0001";
            // Only longer records get index 39; with 43 fields it holds "25" and fields 40 to 42
            // stay empty.
            if (fieldCount > 39)
            {
                fields[39] = "25";
            }
            return string.Join("^", fields);
        }

        private static string Challan(string section)
        {
            // Twenty-one empty fields with the section at the last index, 20.
            string[] fields = Enumerable.Repeat("", 21).ToArray();
            fields[0] = "CH";
            fields[20] = section;
            return string.Join("^", fields);
        }

        /// <summary>
        /// A data file of two deductees under one challan, each with a corrected deduction.
        /// </summary>
        private static string DataFile(int fieldCount, int quarter, string section)
        {
            // Five lines, so the CR record is row 5. The DR line ends in 7, which the import test
            // expects in TANSHORTDIGITS. Both DE lines carry the same key and CIN as the single CR
            // line.
            return "DR^MUMM12345B^MAIN BRANCH^7\r\n"
                + "DE^1^K1^CIN1^AAAPA1111A^FIRST DEDUCTEE\r\n"
                + "DE^2^K1^CIN1^BBBPB2222B^SECOND DEDUCTEE\r\n"
                + Challan(section) + "\r\n"
                + Correction(fieldCount, "K1", "CIN1", quarter, "1500", section) + "\r\n";
        }

        private static void AddData(SiteClient site, string name, string text)
        {
            // Posts no text fields, only the file part fuTextData with the UTF-8 bytes of the
            // text.
            site.Click("btnAddData", null, Tuple.Create("ctl00$MainContent$fuTextData", name, Encoding.UTF8.GetBytes(text)));
        }

        private static DataTable Imported(int form, int quarter)
        {
            // @p0 and @p1 are bound by position to form and quarter.
            return Database.Query("SELECT * FROM CORRDATAENTRY WHERE accountId = 1 AND tanType = @p0 AND returnType = @p1 ORDER BY serialNo", form, quarter);
        }

        [Fact]
        public void DataFileIsImported()
        {
            using (var site = new SiteClient())
            {
                site.Open("Form24", "Quarter1");
                Database.Execute("DELETE FROM CORRDATAENTRY WHERE accountId = 1 AND tanType = 24 AND returnType = 1");
                // With TANSHORTDIGITS cleared, the row checked below can only come from this
                // import.
                Database.Execute("DELETE FROM TANSHORTDIGITS WHERE ACCOUNTID = 1");
                AddData(site, "data.txt", DataFile(35, 1, "192"));
                Assert.Empty(site.Alerts());
                DataTable rows = Imported(24, 1);
                // One row per DE line, with serial numbers 1 and 2.
                Assert.Equal(new[] { 1L, 2L }, rows.Rows.Cast<DataRow>().Select(r => (long)r["DeducteeSerialNo"]));
                Assert.Equal(1500d, Convert.ToDouble(rows.Rows[0]["CorrectedINCOMETAX"]));
                Assert.Equal(2L, rows.Rows[0]["SectionId"]);
                Assert.Equal(1L, rows.Rows[0]["CorrectedLowerDednRate"]);
                Assert.Equal("LDC0001", rows.Rows[0]["LowerDednCertNo"]);
                // The last field of the DR line, 7, is the stored last digits.
                Assert.Equal(7L, Database.Query("SELECT LASTDIGITS FROM TANSHORTDIGITS WHERE ACCOUNTID = 1").Rows[0][0]);
            }
        }

        [Fact]
        public void DataFileChecksRefuseBadFiles()
        {
            using (var site = new SiteClient())
            {
                site.Open("Form24", "Quarter3");
                // A line of only a space is taken as empty.
                AddData(site, "data.txt", " \r\n");
                Assert.Contains("Data file is empty", site.Alerts());
                AddData(site, "data.csv", DataFile(35, 3, "192"));
                Assert.Contains("Please select a \\u0027.txt\\u0027 data file.", site.Alerts());
                // Removing "^LDC0001" leaves the CR record with 34 fields; the error names row 5,
                // the CR line.
                AddData(site, "data.txt", DataFile(35, 3, "192").Replace("^LDC0001", ""));
                Assert.Contains("Invalid data file. Row 5", site.Alerts());
                // A record type of XX after the DR gives the general error without a row.
                AddData(site, "data.txt", "DR^MUMM12345B^MAIN BRANCH^0\r\nXX^1\r\n");
                Assert.Contains("Invalid data file.", site.Alerts());
                // A DR and a challan but no CR give nothing to save.
                AddData(site, "data.txt", "DR^MUMM12345B^MAIN BRANCH^0\r\n" + Challan("192"));
                Assert.Contains("No records to save", site.Alerts());
                // A DE line with no DR first is refused.
                AddData(site, "data.txt", "DE^1^K1^CIN1^AAAPA1111A^FIRST DEDUCTEE\r\n");
                Assert.Contains("The data file has no deductor record (DR).", site.Alerts());
                // Removes permission 2 from role 1 for the next import only; the finally block
                // puts the row back even if the assertion fails, so later tests still have it.
                Database.Execute("DELETE FROM ROLEPERMISSION WHERE USERROLEID = 1 AND PERMISSIONID = 2");
                try
                {
                    AddData(site, "data.txt", DataFile(35, 3, "192"));
                    Assert.Contains("You do not have permission for this action.", site.Alerts());
                }
                finally
                {
                    Database.Execute("INSERT INTO ROLEPERMISSION (USERROLEID, PERMISSIONID) VALUES (1, 2)");
                }
                // None of the refused attempts stored a row for Form 24 quarter 3.
                Assert.Equal(0, Imported(24, 3).Rows.Count);
            }
        }

        [Fact]
        public void DeleteRemovesTheImportedRows()
        {
            using (var site = new SiteClient())
            {
                site.Open("Form24", "Quarter2");
                Database.Execute("DELETE FROM CORRDATAENTRY WHERE accountId = 1 AND tanType = 24 AND returnType = 2");
                AddData(site, "data.txt", DataFile(35, 2, "192"));
                // Two rows, one per deductee.
                Assert.Equal(2, Imported(24, 2).Rows.Count);
                site.Click("btnDelete");
                Assert.Contains("Data deleted", site.Alerts());
                Assert.Equal(0, Imported(24, 2).Rows.Count);
                // The newest log row comes first by LOGID descending and records the reason and
                // the two deleted rows.
                DataTable log = Database.Query("SELECT REASON, RECORDCOUNT FROM DATAENTRYLOG WHERE TANTYPEID = 24 AND QUARTERID = 2 ORDER BY LOGID DESC");
                Assert.Equal("Data deleted through Data Entry", log.Rows[0]["REASON"]);
                Assert.Equal(2L, log.Rows[0]["RECORDCOUNT"]);
            }
        }

        // Correction file download ------------------------------------------------------------

        private static string[] DownloadCorrectionFile(SiteClient site)
        {
            site.Click("btnView");
            Assert.Equal("application/zip", site.Response.Content.Headers.ContentType.MediaType);
            // Blocks on the response body and opens CorrectionFile.txt inside the returned zip.
            using (var zip = Ionic.Zip.ZipFile.Read(new MemoryStream(site.Response.Content.ReadAsByteArrayAsync().Result)))
            using (var reader = new StreamReader(zip["CorrectionFile.txt"].OpenReader()))
            {
                // Splits on CRLF or LF and drops empty parts, so a trailing line break adds no
                // line.
                return reader.ReadToEnd().Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        [Fact]
        public void CorrectionFileHoldsTheImportedRows()
        {
            using (var site = new SiteClient())
            {
                site.Open("Form26", "Quarter1");
                Database.Execute("DELETE FROM CORRDATAENTRY WHERE accountId = 1 AND tanType = 26 AND returnType = 1");
                foreach (string table in new[] { "TRACESDEDUCTEE", "TRACESDEDUCTEEASSOC", "TRACESCHALLAN" })
                {
                    Database.Execute("DELETE FROM " + table + " WHERE BRANCHID = 1 AND FORMID = 26 AND QUARTERID = 1");
                }
                // Both deductees are linked to challan '1' with 1500 each, and the challan holds
                // 3000.
                Database.Execute("INSERT INTO TRACESDEDUCTEE VALUES (1, 2019, 26, 1, 1, 'AAAPA1111A', 'FIRST DEDUCTEE', '02'), (1, 2019, 26, 1, 2, 'BBBPB2222B', 'SECOND DEDUCTEE', '01')");
                Database.Execute("INSERT INTO TRACESDEDUCTEEASSOC VALUES (1, 2019, 26, 1, 1, '1', 1500), (1, 2019, 26, 1, 2, '1', 1500)");
                Database.Execute("INSERT INTO TRACESCHALLAN VALUES (1, 2019, 26, 1, '1', '0510002', '00123', '15072019', 'CIN1', 'K1', 3000)");
                // Account 2 with year 2015 is what the callback A#2 binds later in this test.
                Database.Execute("INSERT OR REPLACE INTO ACCOUNT VALUES (2, 'Old Branch', 'MUMO12345B', 'AAACO1234A', 2015)");
                // 43-field records put "25" at index 39, with section 194C.
                AddData(site, "data.txt", DataFile(43, 1, "194C"));
                string[] lines = DownloadCorrectionFile(site);
                // Header FH, batch BH, one DD per deductee and the trailer FT.
                Assert.Equal(5, lines.Length);
                Assert.StartsWith("1^FH^NS1^C^", lines[0]);
                Assert.EndsWith("^1^D^MUMM12345B^1", lines[0]);
                Assert.Equal("2^BH^1^2^26Q^C^MUMM12345B^AAACM1234A^2020^Q1", lines[1]);
                string[] first = lines[2].Split('^');
                // Section 194C appears as 94C, and the deduction as 1500, in the first eleven
                // fields.
                Assert.Equal(new[] { "3", "DD", "1", "1", "CIN1", "02", "AAAPA1111A", "94C", "2019", "1", "1500" }, first.Take(11));
                Assert.Equal("BBBPB2222B", lines[3].Split('^')[6]);
                Assert.Equal("5^FT^1^2", lines[4]);
                // The "25" placed at index 39 of the CR record ends the first DD line.
                Assert.Equal("25", lines[2].Split('^').Last());
                // An account of a year before 2016, bound by a callback, files no adjusted amount.
                site.Open("Form26", "Quarter1");
                Assert.Equal("", site.Callback("A#2"));
                Assert.Equal("0", DownloadCorrectionFile(site)[2].Split('^').Last());
            }
        }

        // Challan download ---------------------------------------------------------------------

        [Fact]
        public void ChallansAndDeducteesAreDownloaded()
        {
            using (var site = new SiteClient())
            {
                site.Open("Form24", "Quarter3");
                // Clears all five tables so the counts of 1 come from this download alone.
                foreach (string table in new[] { "TRACESCHALLAN", "TRACESDEDUCTEE", "TRACESDEDUCTEEASSOC", "TRACESCHALLANASSOC", "CHALLANDOWNLOADSTATUS" })
                {
                    Database.Execute("DELETE FROM " + table + " WHERE BRANCHID = 1 AND FORMID = 24 AND QUARTERID = 3");
                }
                site.Click("btnNext");
                Assert.Equal("Challans: 1. Deductees: 1. Deductee challans: 1. Challan balances: 1. ", site.Text("deductorDeducteeDetails_lblDownload"));
                DataTable challan = Database.Query("SELECT CINNO, AMOUNT FROM TRACESCHALLAN WHERE BRANCHID = 1 AND FINYEAR = 2019 AND FORMID = 24 AND QUARTERID = 3");
                Assert.Equal("05100020710201900789", challan.Rows[0]["CINNO"]);
                Assert.Equal("ABCPK1234F", Database.Query("SELECT PAN FROM TRACESDEDUCTEE WHERE BRANCHID = 1 AND FORMID = 24 AND QUARTERID = 3").Rows[0][0]);
                DataTable status = Database.Query("SELECT FINANCIALYEAR, ISCHALLAN, NSDLBATCHMODE FROM CHALLANDOWNLOADSTATUS WHERE BRANCHID = 1 AND FORMID = 24 AND QUARTERID = 3 ORDER BY ISCHALLAN DESC");
                // Each row's columns are joined by commas; ISCHALLAN descending puts the challan
                // row, 2019,1,1, before 2019,0,1.
                Assert.Equal(new[] { "2019,1,1", "2019,0,1" }, status.Rows.Cast<DataRow>().Select(r => string.Join(",", r.ItemArray)));
            }
        }

        // Callback binding ---------------------------------------------------------------------

        [Fact]
        public void CallbackBindsTheAccountByName()
        {
            using (var site = new SiteClient())
            {
                site.Open("Form26", "Quarter1");
                Database.Execute("DELETE FROM FORM27A WHERE BRANCHID = 1 AND FORMID = 26 AND QUARTERID = 1");
                // The date is stored as 2019-10-15 and is expected back from the callback as
                // 15/10/2019.
                Database.Execute("INSERT INTO FORM27A VALUES (1, 26, 1, 'CD', 1, 'MUMBAI', '2019-10-15')");
                // A successful bind answers with an empty string; failures answer with a message
                // naming the name or id.
                Assert.Equal("", site.Callback("C#Main Branch"));
                Assert.Equal("No account is named 'Nobody'.", site.Callback("C#Nobody"));
                Assert.Equal("No account has the id 99.", site.Callback("A#99"));
                Assert.Equal("CD|1|MUMBAI|15/10/2019", site.Callback("27A"));
            }
        }
    }
}
