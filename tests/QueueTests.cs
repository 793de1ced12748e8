/*
 * Runs correction generation through the queue. The constructor adds the MSMQCorrName key to the
 * site's web.config, and Dispose writes the saved text back, each followed by a wait and a page
 * GET. A test presses generate, expects the accepted alert, then polls the ACKNOWLEDGEMENT row
 * until ISREQUESTACTIVE clears. It then checks Get Files and the output files.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The generation through the correction queue: web.config names the queue (MSMQCorrName)
    /// while these tests run, and the correction queue service started with the site serves it.
    /// </summary>
    public class QueueTests : IDisposable
    {
        private static readonly string Config = Path.Combine(Database.Root, "web", "web.config");
        /// <summary>
        /// The web.config text as read before the change, which Dispose writes back unchanged.
        /// </summary>
        private readonly string original;

        public QueueTests()
        {
            original = File.ReadAllText(Config);
            // The key goes right after the opening appSettings tag. xUnit builds a new instance
            // for every test, so this change and its restore wrap each test.
            File.WriteAllText(Config, original.Replace("<appSettings>", "<appSettings>\n    <add key=\"MSMQCorrName\" value=\"TDSCorrection\" />"));
            RefreshSettings();
        }

        public void Dispose()
        {
            File.WriteAllText(Config, original);
            RefreshSettings();
        }

        /// <summary>
        /// The site restarts on a changed web.config; a GET of the page reads the queue setting again.
        /// </summary>
        private static void RefreshSettings()
        {
            // The pause gives the site time to pick up the changed web.config before the GET.
            Thread.Sleep(3000);
            using (var site = new SiteClient())
            {
                site.Get("/Correction/Status.aspx?FormType=Form24&QuarterSelected=Quarter3");
            }
        }

        private static Tuple<string, string, byte[]> Csi()
        {
            return Tuple.Create("ctl00$MainContent$fileUpload", "challans.csi",
                Encoding.ASCII.GetBytes("1^MUMA12345B^ACME TRADERS PRIVATE LIMITED^01042019^31032020^0\r\n"));
        }

        [Fact]
        public void RequestIsQueuedAndGetFilesShowsTheOutputs()
        {
            using (var site = GenerationTests.CorrectionWithAddedChallan("Form24", "Quarter3", 24, 3, file => file.Challans.ForEach(c => c.Section = "92B")))
            {
                site.Click("btnCorrectioneReturn", null, Csi());
                Assert.Contains("Correction e-Return request has been accepted.\\nIt will take around 1 minute(s) to process. \\n\\n"
                    + "You can wait for the process to complete or come back to this page later.\\n\\nClick on\"Get Files\" button to view the Generated Files.",
                    site.Alerts());

                string folder = Path.Combine(Database.Root, "web", "UserFiles", "2019-20", "1", "Correction", "Form24", "Q3");
                // Polls at most 60 times, 500 ms apart (about 30 seconds), while the request is
                // still active; the assert below fails if it never finished.
                for (int i = 0; i < 60 && Active(); i++)
                {
                    Thread.Sleep(500);
                }
                Assert.False(Active());
                Assert.True(File.Exists(Path.Combine(folder, "C24Q302.fvu")));

                site.Click("btnGetFiles");
                Assert.Contains("Download FVU File", site.Html);
                Assert.Contains("C24Q302.html", site.Html);
                Assert.Contains("^DDDPD4444D^", File.ReadAllText(Path.Combine(folder, "C24Q302.txt")));

                // A request still being processed holds off the next one.
                Database.Execute("UPDATE ACKNOWLEDGEMENT SET ISREQUESTACTIVE = 1 WHERE BRANCHID = 1 AND FORMID = 24 AND QUARTERID = 3");
                site.Click("btnCorrectioneReturn", null, Csi());
                Assert.Contains("Request is being processed.\\nPlease wait...", site.Alerts());
            }
        }

        [Fact]
        public void RejectedStatementShowsTheErrorLink()
        {
            using (var site = GenerationTests.CorrectionWithAddedChallan("Form24", "Quarter2", 24, 2, file =>
            {
                file.Challans.ForEach(c => c.Section = "92B");
                file.Challans[2].Deductions[0].Pan = "DDD4444";
            }))
            {
                site.Click("btnCorrectioneReturn", null, Csi());
                // Only the first alert is checked, and only its opening sentence.
                Assert.Contains("Correction e-Return request has been accepted.", site.Alerts()[0]);
                for (int i = 0; i < 60 && Active(2); i++)
                {
                    Thread.Sleep(500);
                }
                site.Click("btnGetFiles");
                // Once validation rejects the statement, Get Files lists the error report and
                // offers no FVU download.
                Assert.Contains("C24Q202err.html", site.Html);
                Assert.DoesNotContain("Download FVU File", site.Html);
            }
        }

        [Fact]
        public void DownloadedChallanFileNamesTheDeductor()
        {
            using (var site = GenerationTests.CorrectionWithAddedChallan("Form24", "Quarter1", 24, 1, file =>
            {
                file.DeductorName = "ACME";
                file.Challans.ForEach(c => c.Section = "92B");
            }))
            {
                site.Click("btnCorrectioneReturn", new Dictionary<string, string> { { "ctl00$MainContent$chkCIN", "on" } });
                Assert.Contains("Correction e-Return request has been accepted.", site.Alerts()[0]);
                for (int i = 0; i < 60 && Active(1); i++)
                {
                    Thread.Sleep(500);
                }
                Assert.Equal("ACME TRADERS PRIVATE LIMITED",
                    Database.Query("SELECT DEDUCTORNAME FROM CORRDEDUCTOR WHERE BRANCHID = 1 AND FORMID = 24 AND QUARTERID = 1 AND CORRECTIONSTATUS <> 0").Rows[0][0]);
                string folder = Path.Combine(Database.Root, "web", "UserFiles", "2019-20", "1", "Correction", "Form24", "Q1");
                // The second line of the generated statement must carry the deductor's full name.
                Assert.Contains("^ACME TRADERS PRIVATE LIMITED^", File.ReadAllLines(Path.Combine(folder, "C24Q102.txt"))[1]);
                // The search covers the year's challans (July and August 2019).
                Assert.Contains("^6390340^07082019^", File.ReadAllText(Path.Combine(folder, "UPForm24Q1.csi")));
            }
        }

        /// <summary>
        /// True while any branch 1, form 24 acknowledgement row for the quarter is marked active;
        /// the default of 3 suits the first test.
        /// </summary>
        private static bool Active(int quarter = 3)
        {
            return Database.Query("SELECT * FROM ACKNOWLEDGEMENT WHERE BRANCHID = 1 AND FORMID = 24 AND QUARTERID = @p0 AND ISREQUESTACTIVE = 1", quarter).Rows.Count > 0;
        }
    }
}
