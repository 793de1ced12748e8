/*
 * Exercises the correction status page through SiteClient sessions, seeding rows with Database and
 * checking rendered HTML, redirects, alerts, callbacks and stored rows. The first test saves Form
 * 27A through a preview and reads it back as one pipe-joined string from the callback. The second
 * follows each edit button's redirect, then reuses the query of the deductor redirect to reopen
 * the page in a fresh session. The third takes a correction with an added challan from a generated
 * return through save to a cancelled statement and then to a nil return.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    public class CorrectionPageTests
    {
        /// <summary>
        /// Builds the four posted Form 27A fields under their full ctl00$MainContent names, in the
        /// order the callback joins them: media, count, place, date.
        /// </summary>
        private static Dictionary<string, string> Form27A(string media, string count, string place, string date)
        {
            return new Dictionary<string, string>
            {
                { "ctl00$MainContent$txtMediaUsed", media },
                { "ctl00$MainContent$txtNoOfMedia", count },
                { "ctl00$MainContent$txtPlace", place },
                { "ctl00$MainContent$txtDate", date }
            };
        }

        [Fact]
        public void PreviewStoresForm27AAndTheCallbackReturnsIt()
        {
            using (var site = new SiteClient())
            {
                site.Open("Form26", "Quarter2");
                Database.FileOriginalStatement(26, 2);
                site.Click("btnPreview", Form27A("CD", "2", "MUMBAI", "15/06/2020"));
                // The preview answers with a script opening the report viewer, with rpt, FormNo,
                // quarterID and CorrCount each a run of word characters, dots or hyphens.
                Assert.Matches(@"window\.open\('\.\./ReportViewer/ReportViewer\.aspx\?rpt=[\w.-]+&FormNo=[\w.-]+&quarterID=[\w.-]+&CorrCount=[\w.-]+','Reports'\)", site.Html);
                // The callback joins the stored fields with '|' in the order Form27A takes them.
                Assert.Equal("CD|2|MUMBAI|15/06/2020", site.Callback("Form27A"));

                // A date that is not one is stored as no date, and the callback leaves it out.
                site.Click("btnPreview", Form27A("DVD", "1", "PUNE", ""));
                Assert.Equal("DVD|1|PUNE|", site.Callback("Form27A"));
            }
        }

        [Fact]
        public void EditButtonsRedirectWithValuesThePageReadsBack()
        {
            // Button name to the path its redirect must point at; btnMaster and btnPANUpdate share
            // one target.
            var targets = new Dictionary<string, string>
            {
                { "btnDeductor", "/Correction/Deductor.aspx" },
                { "btnChallan", "/Correction/Challan.aspx" },
                { "btnMaster", "/Correction/NonEmployee.aspx" },
                { "btnPANUpdate", "/Correction/NonEmployee.aspx" },
                { "btnDeduction", "/Correction/Deduction.aspx" },
                { "btnDisplayLinkedChallans", "/Correction/DisplayLinkedChallans.aspx" },
                { "btnSalary", "/Correction/SalaryDetail.aspx" },
                { "btnUpdate", "/Correction/Update.aspx" }
            };
            // Filled only by the btnDeductor redirect and used after the loop to reopen the page.
            string deductorQuery = null;
            foreach (var target in targets)
            {
                // Each button gets a fresh session, so one redirect cannot leave state behind for
                // the next.
                using (var site = new SiteClient())
                {
                    site.Open("Form27", "Quarter2");
                    site.Click(target.Key);
                    Assert.Equal(HttpStatusCode.Found, site.Response.StatusCode);
                    Uri location = site.Response.Headers.Location;
                    // A relative Uri throws on AbsolutePath, so for a relative Location the path
                    // is the original string cut at the first '?'.
                    Assert.Equal(target.Value, location.IsAbsoluteUri ? location.AbsolutePath : location.OriginalString.Split('?')[0]);
                    if (target.Key == "btnDeductor")
                    {
                        // Keeps the query from the '?' onward, '?' included, so it can be appended
                        // to Status.aspx below. A Location without '?' would make Substring(-1)
                        // throw and fail the test.
                        deductorQuery = location.OriginalString.Substring(location.OriginalString.IndexOf('?'));
                    }
                }
            }

            // Coming back with the encrypted values opens the same form and quarter: the page
            // answers with that statement's Form 27A.
            using (var site = new SiteClient())
            {
                site.Open("Form27", "Quarter2");
                Database.FileOriginalStatement(27, 2);
                site.Click("btnPreview", Form27A("CD", "3", "CHENNAI", "01/07/2020"));
            }
            using (var site = new SiteClient())
            {
                // OpenAt is given only the saved query, not a form and quarter, so the Form 27A
                // seeded in the earlier session must be found through that query.
                site.OpenAt("/Correction/Status.aspx" + deductorQuery);
                Assert.Equal("CD|3|CHENNAI|01/07/2020", site.Callback("Form27A"));
            }
        }

        [Fact]
        public void SaveInvalidatesTheGeneratedReturnAndACancelledStatementLocksTheEditButtons()
        {
            using (var site = GenerationTests.CorrectionWithAddedChallan("Form27", "Quarter3", 27, 3))
            {
                // Reads the button label through Field and, when that gives null, from the value
                // attribute in the HTML.
                Assert.Equal("Save", site.Field("ctl00$MainContent$btnUpload") ?? Regex.Match(site.Html, "name=\"ctl00\\$MainContent\\$btnUpload\" value=\"(\\w+)\"").Groups[1].Value);
                Assert.Contains(">C9<", site.Html);
                // The generate click posts a one-line caret-delimited file as the fileUpload part.
                site.Click("btnCorrectioneReturn", null, Tuple.Create("ctl00$MainContent$fileUpload", "challans.csi",
                    Encoding.ASCII.GetBytes("1^MUMA12345B^ACME TRADERS PRIVATE LIMITED^01042019^31032020^0\r\n")));
                Assert.Equal("Valid e-Return Generated", site.Text("lblStatus"));

                site.Click("btnUpload");
                Assert.Equal("Under Progress", site.Text("lblStatus"));
                // After Save the generated return is flagged invalid in CORRECTIONDETAILS for
                // revise number 2.
                Assert.Equal(0L, Database.Query("SELECT ISVALIDCORRERETURN FROM CORRECTIONDETAILS WHERE BRANCHID = 1 AND FORMID = 27 AND QUARTERID = 3 AND REVISENUMBER = 2").Rows[0][0]);

                // The deductor page cancels the statement.
                Database.Execute("UPDATE CORRDEDUCTOR SET CORRECTIONSTATUS = 5 WHERE BRANCHID = 1 AND FORMID = 27 AND QUARTERID = 3");
                // With CORRECTIONSTATUS 5 written, the next Save shows the cancellation state.
                site.Click("btnUpload");
                Assert.Contains("Cancellation of Statement", site.Html);
                foreach (string button in new[] { "btnChallan", "btnDeduction", "btnPANUpdate", "btnMaster", "btnDisplayLinkedChallans", "btnSalary" })
                {
                    // Each edit button except btnDeductor and btnUpdate must carry a disabled
                    // attribute within its tag.
                    Assert.Matches("name=\"ctl00\\$MainContent\\$" + button + "\"[^>]*disabled", site.Html);
                }
                site.Click("btnCorrectioneReturn");
                Assert.Contains("Cancellation of statement is not allowed.", site.Alerts());

                // A nil return (no deductions) has no PAN update.
                Assert.Contains("btnPANUpdate", site.Html);
                // Removing every deduction row of Form 27 quarter 3 turns the statement into a nil
                // return.
                Database.Execute("DELETE FROM CORRDEDUCTIONDETAIL WHERE branchID = 1 AND formType = 27 AND quarter = 3");
                // An empty post re-renders the page so the button set reflects the emptied
                // deductions.
                site.Post(new Dictionary<string, string>());
                Assert.DoesNotContain("btnPANUpdate", site.Html);
            }
        }
    }
}
