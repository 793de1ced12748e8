/*
 * Tests generating a correction e-return from the page. CorrectionWithAddedChallan files the
 * original statement and uploads it as revision 1. It checks that generating then finds nothing to
 * correct and marks that correction final. It returns a client holding revision 2, which adds a
 * third challan of two deductions. Each test presses generate on that client and checks the
 * alerts, the status label, the page links and the files written under the form and quarter
 * folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Xunit;

namespace Tests
{
    public class GenerationTests
    {
        /// <summary>
        /// Builds one posted file as (field name, file name, ASCII bytes). The control id gets the
        /// content page prefix, so File("fileUpload", ...) posts under
        /// ctl00$MainContent$fileUpload.
        /// </summary>
        private static Tuple<string, string, byte[]> File(string control, string name, string content)
        {
            return Tuple.Create("ctl00$MainContent$" + control, name, Encoding.ASCII.GetBytes(content));
        }

        /// <summary>
        /// Output folder under the data root; for example, Folder("Form24", 2) ends in
        /// Correction/Form24/Q2.
        /// </summary>
        private static string Folder(string form, int quarter)
        {
            return Path.Combine(Database.Root, "web", "UserFiles", "2019-20", "1", "Correction", form, "Q" + quarter);
        }

        /// <summary>
        /// A filed correction (revision 1, the statement as filed) and the next revision that adds a
        /// challan with two deductions: the page then has correction rows to generate.
        /// </summary>
        public static SiteClient CorrectionWithAddedChallan(string form, string quarter, int formID, int quarterID, Action<TdsFile> change = null)
        {
            TdsFile file = TdsFile.TwoChallans();
            // Form and quarter follow the numeric ids, so formID 26 and quarterID 1 give "26Q" and
            // "Q1", matching the form and quarter the page is opened with.
            file.Form = formID + "Q";
            file.Quarter = "Q" + quarterID;
            using (var site = new SiteClient())
            {
                site.Open(form, quarter);
                Database.FileOriginalStatement(formID, quarterID);
                site.Click("btnUpload", null, File("fupCorrection", "statement.tds", file.Build()));
                Assert.Contains("Data Imported Successfully", site.Alerts());
                // Generating from revision 1 must fail with the no-correction-type alert, since
                // that revision only repeats the statement just filed.
                site.Click("btnCorrectioneReturn", null, File("fileUpload", "challans.csi", "1^MUMA12345B^ACME^01042019^31032020^0\r\n"));
                Assert.Contains("Atleast one correction type should be there for generating correction ereturn", site.Alerts());
            }
            // Marks revision 1 final after the first client is disposed, so the revision 2 page
            // opened below starts the next correction.
            Database.Execute("UPDATE CORRECTIONDETAILS SET ISFINALUPDATE = 1 WHERE BRANCHID = 1 AND FORMID = @p0 AND QUARTERID = @p1", formID, quarterID);
            file.Challans.Add(new TdsFile.Challan
            {
                SerialNo = 3,
                BankChallanNo = "00789",
                PaidDate = new DateTime(2019, 9, 6),
                Deductions =
                {
                    new TdsFile.Deduction { Pan = "DDDPD4444D", Name = "MEERA IYER", Amount = 20000, Tax = 200 },
                    new TdsFile.Deduction { Pan = "EEEPE5555E", Name = "JOHN DSOUZA", Amount = 30000, Tax = 300 }
                }
            });
            // The change runs after the third challan is added, so it can reach that challan as
            // Challans[2]. It affects only the revision 2 upload, because revision 1 was already
            // built.
            if (change != null)
            {
                change(file);
            }
            // The caller owns and disposes this client.
            var next = new SiteClient();
            next.Open(form, quarter, reviseNumber: "2");
            next.Click("btnUpload", null, File("fupCorrection", "statement.tds", file.Build()));
            Assert.Contains("Data Imported Successfully", next.Alerts());
            return next;
        }

        [Fact]
        public void CorrectionStatementIsGeneratedAndValidated()
        {
            using (var site = CorrectionWithAddedChallan("Form26", "Quarter1", 26, 1))
            {
                site.Click("btnCorrectioneReturn", null, File("fileUpload", "challans.txt", "1^MUMA12345B^ACME^01042019^31032020^0\r\n"));
                Assert.Contains("Upload only .csi extension file", site.Alerts());

                site.Click("btnCorrectioneReturn", null, File("fileUpload", "challans.csi", "1^MUMA12345B^ACME TRADERS PRIVATE LIMITED^01042019^31032020^0\r\n"));
                Assert.Contains("File validation is successful.\\nCheck statistics report for the details.", site.Alerts());
                Assert.Equal("Valid e-Return Generated", site.Text("lblStatus"));
                // Output names are C, the form number, Q, the quarter and 02, so Form26 Q1 gives
                // C26Q102. The 27A PDF checked below repeats these parts with the TAN.
                Assert.Contains("C26Q102.txt", site.Html);
                Assert.Contains("C26Q102.html", site.Html);
                string folder = Folder("Form26", 1);
                string statement = System.IO.File.ReadAllText(Path.Combine(folder, "C26Q102.txt"));
                Assert.Contains("^DD^1^3^", statement);
                Assert.Contains("^DDDPD4444D^", statement);
                // The section must be written as 94C, and 194C must not appear anywhere in the
                // statement.
                Assert.Contains("^94C^", statement);
                Assert.DoesNotContain("^194C^", statement);
                // The FVU link, resolved from the page as a browser does (its '\' read as '/').
                string link = HttpUtility.HtmlDecode(Regex.Match(site.Html, "hlnkDownloadFvu\" href=\"([^\"]*)\"").Groups[1].Value);
                // Resolves the link against the site base and the current page URL, as a browser
                // does, and fetches only its path and query. The response body must equal the FVU
                // file written to disk.
                site.Get(new Uri(new Uri(new Uri(SiteClient.BaseUrl), site.Url), link.Replace('\\', '/')).PathAndQuery);
                Assert.Equal(System.IO.File.ReadAllBytes(Path.Combine(folder, "C26Q102.fvu")), site.Response.Content.ReadAsByteArrayAsync().Result);
                Assert.Contains("<td>CD</td><td>3</td><td>2800.00</td>", System.IO.File.ReadAllText(Path.Combine(folder, "C26Q102.html")));
                Assert.True(System.IO.File.Exists(Path.Combine(folder, "27A_MUMA12345B_26Q_Q1_201920_02.pdf")));
            }
        }

        [Fact]
        public void DownloadedChallanFileNamesTheDeductor()
        {
            using (var site = CorrectionWithAddedChallan("Form24", "Quarter1", 24, 1, file =>
            {
                file.DeductorName = "ACME";
                file.Challans.ForEach(c => c.Section = "92B");
            }))
            {
                // No challan file is posted here, only the CIN box checked. Validation still
                // succeeds, and the corrected deductor row (CORRECTIONSTATUS not 0) must hold the
                // full name rather than the short one the statement carried.
                site.Click("btnCorrectioneReturn", new Dictionary<string, string> { { "ctl00$MainContent$chkCIN", "on" } });
                Assert.Contains("File validation is successful.\\nCheck statistics report for the details.", site.Alerts());
                Assert.Equal("ACME TRADERS PRIVATE LIMITED",
                    Database.Query("SELECT DEDUCTORNAME FROM CORRDEDUCTOR WHERE BRANCHID = 1 AND FORMID = 24 AND QUARTERID = 1 AND CORRECTIONSTATUS <> 0").Rows[0][0]);
            }
        }

        [Fact]
        public void StatementTheValidationRejectsGivesTheErrorReport()
        {
            using (var site = CorrectionWithAddedChallan("Form24", "Quarter2", 24, 2, file =>
            {
                file.Challans.ForEach(c => c.Section = "92B");
                // Only the first deduction of the added challan gets a malformed PAN, and the
                // error report must quote that value.
                file.Challans[2].Deductions[0].Pan = "DDD4444";
            }))
            {
                site.Click("btnCorrectioneReturn", null, File("fileUpload", "challans.csi", "1^MUMA12345B^ACME TRADERS PRIVATE LIMITED^01042019^31032020^0\r\n"));
                Assert.Contains("File validation is unsuccessful.\\nCheck error report for the details.", site.Alerts());
                Assert.Contains("C24Q202err.html", site.Html);
                string report = System.IO.File.ReadAllText(Path.Combine(Folder("Form24", 2), "C24Q202err.html"));
                Assert.Contains("deductee PAN (DDD4444) is not valid.", report);
            }
        }
    }
}
