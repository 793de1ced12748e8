/*
 * Checks how the correction page imports an uploaded statement into branch 1's CORR tables for a
 * form and quarter. Each test opens the page, files the original statement, uploads a TdsFile
 * built from the two-challan sample, and reads the alerts, labels, hidden fields and table rows.
 * Some uploads stop at a confirmation: an old file, a different TAN or a reused RR number. For
 * these, the test answers by posting the event argument the page script would send, and rows are
 * written only after that answer. Parallel runs are turned off for the whole assembly, because
 * every test shares branch 1's rows, the site folders and web.config.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class ImportTests
    {
        /// <summary>
        /// Every upload on this page goes to the fupCorrection control. The caller gives the file
        /// name and the raw bytes, so a .tds or a .zip can be sent.
        /// </summary>
        private static Tuple<string, string, byte[]> Upload(string name, byte[] content)
        {
            return Tuple.Create("ctl00$MainContent$fupCorrection", name, content);
        }

        /// <summary>
        /// Opens the page first and only then files the original statement for the form and quarter
        /// ids. The client is returned open, and the caller disposes it.
        /// </summary>
        private static SiteClient OpenFiled(string form, string quarter, int formID, int quarterID)
        {
            var site = new SiteClient();
            site.Open(form, quarter);
            Database.FileOriginalStatement(formID, quarterID);
            return site;
        }

        [Fact]
        public void UploadedFileIsImported()
        {
            using (var site = OpenFiled("Form26", "Quarter2", 26, 2))
            {
                // The sample holds two challans, three deductees and three deductions, which is
                // what the counts below expect.
                site.Click("btnUpload", null, Upload("statement.tds", TdsFile.TwoChallans().Bytes()));
                Assert.Contains("Data Imported Successfully", site.Alerts());
                Assert.Equal("Under Progress", site.Text("lblStatus"));
                Assert.Equal("MUMA12345B", site.Text("lblTAN"));
                DataTable challans = Database.Query("SELECT * FROM CORRCHALLANDETAIL WHERE BRANCHID = 1 AND FORMTYPE = 26 AND QUARTER = 2 ORDER BY CHALLANERETURNID");
                Assert.Equal(2, challans.Rows.Count);
                DataTable deductees = Database.Query("SELECT PAN FROM CORRDEDUCTEEDETAIL WHERE BRANCHID = 1 AND FORMTYPE = 26 AND QUARTER = 2 ORDER BY PAN");
                Assert.Equal(new[] { "AAAPA1111A", "BBBPB2222B", "CCCPC3333C" }, deductees.Rows.Cast<DataRow>().Select(r => (string)r["PAN"]));
                DataTable deductions = Database.Query("SELECT paymentAmount FROM CORRDEDUCTIONDETAIL WHERE branchID = 1 AND formType = 26 AND quarter = 2 ORDER BY paymentAmount");
                // Rows are sorted by amount, so they compare in order; 100000.37 shows that the
                // fractional part survives the import.
                Assert.Equal(new[] { 50000d, 80000d, 100000.37d }, deductions.Rows.Cast<DataRow>().Select(r => Convert.ToDouble(r["paymentAmount"])));
            }
        }

        [Fact]
        public void ZippedFileImportsTheSame()
        {
            using (var site = OpenFiled("Form26", "Quarter3", 26, 3))
            {
                TdsFile file = TdsFile.TwoChallans();
                file.Quarter = "Q3";
                // The archive is saved into memory, and its bytes are posted under a .zip name.
                var zip = new MemoryStream();
                using (var archive = new Ionic.Zip.ZipFile())
                {
                    archive.AddEntry("statement.tds", file.Bytes());
                    archive.Save(zip);
                }
                site.Click("btnUpload", null, Upload("statement.zip", zip.ToArray()));
                Assert.Contains("Data Imported Successfully", site.Alerts());
                Assert.Equal(3, Database.Query("SELECT * FROM CORRDEDUCTIONDETAIL WHERE branchID = 1 AND formType = 26 AND quarter = 3").Rows.Count);

                // A zip locked with the acknowledgement number, its .tds named apart from the zip.
                site.Click("btnStart");
                // Start has cleared the first import, so a count of 3 after the second upload
                // shows the archive's rows replaced the earlier ones rather than doubling them.
                zip = new MemoryStream();
                using (var archive = new Ionic.Zip.ZipFile())
                {
                    archive.Password = "123456789012345";
                    archive.AddEntry("C26Q3.tds", file.Bytes());
                    archive.Save(zip);
                }
                // The upload name carries an extra dot part and does not match the entry name, yet
                // the import must still read the entry.
                site.Click("btnUpload", null, Upload("statement.q3.zip", zip.ToArray()));
                Assert.Contains("Data Imported Successfully", site.Alerts());
                Assert.Equal(3, Database.Query("SELECT * FROM CORRDEDUCTIONDETAIL WHERE branchID = 1 AND formType = 26 AND quarter = 3").Rows.Count);
            }
        }

        [Fact]
        public void Form24EmployeeRegisteredWithACodeKeepsItsDeduction()
        {
            using (var site = OpenFiled("Form24", "Quarter2", 24, 2))
            {
                // Form 24Q carries no deductee code, so the code the employee is registered with does not count.
                Database.Execute("INSERT INTO CORRDEDUCTEEDETAIL (BRANCHID, FORMTYPE, QUARTER, SERIALNO, NAME, PAN, DEDUCTEECODE) VALUES (1, 24, 2, 1, 'RAVI KUMAR', 'AAAPA1111A', 1)");
                TdsFile file = TdsFile.TwoChallans();
                file.Form = "24Q";
                file.Challans.ForEach(c => c.Section = "92B");
                site.Click("btnUpload", null, Upload("statement.tds", file.Bytes()));
                Assert.Contains("Data Imported Successfully", site.Alerts());
                // Three deductees means the employee inserted above, with serial 1 and code 1, was
                // matched by PAN rather than added again.
                Assert.Equal(3, Database.Query("SELECT * FROM CORRDEDUCTEEDETAIL WHERE BRANCHID = 1 AND FORMTYPE = 24 AND QUARTER = 2").Rows.Count);
                DataTable deductions = Database.Query("SELECT deducteeSerialNo FROM CORRDEDUCTIONDETAIL WHERE branchID = 1 AND formType = 24 AND quarter = 2 AND paymentAmount > 100000");
                // The only deduction above 100000 (the 100000.37 one) must point to serial 1, the
                // row inserted before the upload.
                Assert.Equal(new[] { 1L }, deductions.Rows.Cast<DataRow>().Select(r => Convert.ToInt64(r["deducteeSerialNo"])));
            }
        }

        [Fact]
        public void FileOfAnotherYearIsRefused()
        {
            using (var site = OpenFiled("Form26", "Quarter4", 26, 4))
            {
                TdsFile file = TdsFile.TwoChallans();
                file.Quarter = "Q4";
                // A financial year other than the current one is refused outright, so no challan
                // row is written.
                file.FinancialYear = "201819";
                site.Click("btnUpload", null, Upload("statement.tds", file.Bytes()));
                Assert.Contains("Selected file is not in Current Financial Year", site.Alerts());
                Assert.Equal(0, Database.Query("SELECT * FROM CORRCHALLANDETAIL WHERE BRANCHID = 1 AND FORMTYPE = 26 AND QUARTER = 4").Rows.Count);
            }
        }

        [Fact]
        public void OldFileAsksFirstAndALaterFreshFileDoesNot()
        {
            using (var site = OpenFiled("Form26", "Quarter4", 26, 4))
            {
                TdsFile file = TdsFile.TwoChallans();
                file.Quarter = "Q4";
                // A file dated ten days back makes the page ask before importing. The confirm
                // script is rendered, and hdnNoOfDays carries the age in days, 10 here.
                file.FileDate = DateTime.Today.AddDays(-10);
                site.Click("btnUpload", null, Upload("statement.tds", file.Bytes()));
                Assert.Contains("ShowConfirmForFile();", site.Html);
                Assert.Equal("10", site.Field("ctl00$MainContent$hdnNoOfDays"));

                // Posting doPostBack as the event argument stands for the user's yes and runs the
                // held import.
                site.Post(new Dictionary<string, string> { { "__EVENTARGUMENT", "doPostBack" } });
                Assert.Contains("Data Imported Successfully", site.Alerts());

                // Start clears the correction, so the same sample dated today imports at once
                // without the prompt.
                site.Click("btnStart");
                file.FileDate = DateTime.Today;
                site.Click("btnUpload", null, Upload("statement.tds", file.Bytes()));
                Assert.DoesNotContain("ShowConfirmForFile();", site.Html);
                Assert.Contains("Data Imported Successfully", site.Alerts());
            }
        }

        [Fact]
        public void UnknownBsrCodeGivesTheErrorReport()
        {
            using (var site = OpenFiled("Form27", "Quarter1", 27, 1))
            {
                TdsFile file = TdsFile.TwoChallans();
                file.Form = "27Q";
                file.Quarter = "Q1";
                // Only the second challan gets an unknown BSR code. The whole import is refused,
                // so neither challan is stored.
                file.Challans[1].Bsr = "9999999";
                site.Click("btnUpload", null, Upload("statement.tds", file.Bytes()));
                Assert.Contains("Some Error(s) Found.\\nClick View Error(s) for More Details", site.Alerts());
                Assert.Contains("View Error(s)", site.Html);
                // The error list is written as ErrorList.html in the form and quarter folder, and
                // it must name the unknown code.
                string report = File.ReadAllText(Path.Combine(Database.Root, "web", "UserFiles", "2019-20", "1", "Correction", "Form27", "Q1", "ErrorList.html"));
                Assert.Contains("BSR Code (9999999) Doesn't Exists.", report);
                Assert.Contains("<td>6</td>", report);
                Assert.Equal(0, Database.Query("SELECT * FROM CORRCHALLANDETAIL WHERE BRANCHID = 1 AND FORMTYPE = 27 AND QUARTER = 1").Rows.Count);

                // The View Error(s) link answers with a window.open script for the report viewer.
                // The regex checks only the shape of its rpt, FormNo and quarterID parameters.
                site.Click("lnkErrors");
                Assert.Matches(@"window\.open\('\.\./ReportViewer/ReportViewer\.aspx\?rpt=[\w.-]+&FormNo=[\w.-]+&quarterID=[\w.-]+','Reports'\)", site.Html);
            }
        }

        [Fact]
        public void DifferentTanPromptsAndTheAnswerImports()
        {
            using (var site = OpenFiled("Form27", "Quarter2", 27, 2))
            {
                TdsFile file = TdsFile.TwoChallans();
                file.Form = "27Q";
                // A TAN that differs from the page's holds the import. The page renders
                // doPostBack(), keeps the file's TAN in hdntdsTAN and writes no challan.
                file.Tan = "DELB54321C";
                site.Click("btnUpload", null, Upload("statement.tds", file.Bytes()));
                Assert.Contains("doPostBack();", site.Html);
                Assert.Equal("DELB54321C", site.Field("ctl00$MainContent$hdntdsTAN"));
                Assert.Equal(0, Database.Query("SELECT * FROM CORRCHALLANDETAIL WHERE BRANCHID = 1 AND FORMTYPE = 27 AND QUARTER = 2").Rows.Count);

                // Another user's upload before the answer leaves this user's file to it.
                using (var other = OpenFiled("Form27", "Quarter3", 27, 3))
                {
                    TdsFile otherFile = TdsFile.TwoChallans();
                    otherFile.Form = "27Q";
                    otherFile.Quarter = "Q3";
                    // This quarter 3 upload completes in full while the first client still waits
                    // on its prompt.
                    other.Click("btnUpload", null, Upload("statement.tds", otherFile.Bytes()));
                    Assert.Contains("Data Imported Successfully", other.Alerts());
                }

                // Answering with postback must still import the first user's file and store the
                // file's TAN on its deductor row. This shows the other user's upload did not
                // replace the pending one.
                site.Post(new Dictionary<string, string> { { "__EVENTARGUMENT", "postback" } });
                Assert.Contains("Data Imported Successfully", site.Alerts());
                Assert.Equal("DELB54321C", Database.Query("SELECT TAN FROM CORRDEDUCTOR WHERE BRANCHID = 1 AND FORMID = 27 AND QUARTERID = 2").Rows[0][0]);
            }
        }

        [Fact]
        public void UsedRRNumberAndThenOtherTanPromptInTurn()
        {
            using (var site = OpenFiled("Form27", "Quarter1", 27, 1))
            {
                // An acknowledgement row for revision 1 already holds the RR number the file gives
                // as its previous one, so the upload meets two prompts.
                Database.Execute("INSERT INTO ACKNOWLEDGEMENTDETAILS (BRANCHID, FORMID, QUARTERID, FINYEAR, REVISENUMBER, REVRRNO) VALUES (1, 27, 1, 2019, 1, '999999999999999')");
                TdsFile file = TdsFile.TwoChallans();
                file.Form = "27Q";
                file.Quarter = "Q1";
                file.PreviousRRNo = "999999999999999";
                file.Tan = "DELB54321C";
                site.Click("btnUpload", null, Upload("statement.tds", file.Bytes()));
                // The prompts come one at a time: the RR number prompt first, then the TAN prompt
                // after ReviseRRNo is posted. Nothing is imported until the TAN answer.
                Assert.Contains("ShowConfirmForRRNo();", site.Html);

                site.Post(new Dictionary<string, string> { { "__EVENTARGUMENT", "ReviseRRNo" } });
                Assert.Contains("ShowConfirmForTAN();", site.Html);
                Assert.Equal(0, Database.Query("SELECT * FROM CORRCHALLANDETAIL WHERE BRANCHID = 1 AND FORMTYPE = 27 AND QUARTER = 1").Rows.Count);

                site.Post(new Dictionary<string, string> { { "__EVENTARGUMENT", "TAN" } });
                Assert.Contains("Data Imported Successfully", site.Alerts());
                // Both sample challans are stored once the last prompt is answered.
                Assert.Equal(2, Database.Query("SELECT * FROM CORRCHALLANDETAIL WHERE BRANCHID = 1 AND FORMTYPE = 27 AND QUARTER = 1").Rows.Count);
            }
        }

        [Fact]
        public void StartClearsTheCorrection()
        {
            using (var site = OpenFiled("Form27", "Quarter3", 27, 3))
            {
                TdsFile file = TdsFile.TwoChallans();
                file.Form = "27Q";
                file.Quarter = "Q3";
                site.Click("btnUpload", null, Upload("statement.tds", file.Bytes()));
                Assert.Contains("Data Imported Successfully", site.Alerts());

                // Start empties both the challan rows and the deduction rows of this form and
                // quarter.
                site.Click("btnStart");
                Assert.Equal(0, Database.Query("SELECT * FROM CORRCHALLANDETAIL WHERE BRANCHID = 1 AND FORMTYPE = 27 AND QUARTER = 3").Rows.Count);
                Assert.Equal(0, Database.Query("SELECT * FROM CORRDEDUCTIONDETAIL WHERE branchID = 1 AND formType = 27 AND quarter = 3").Rows.Count);
            }
        }

        [Fact]
        public void SalaryDetailsOfForm24FourthQuarterAreImported()
        {
            using (var site = OpenFiled("Form24", "Quarter4", 24, 4))
            {
                TdsFile file = TdsFile.TwoChallans();
                file.Form = "24Q";
                file.Quarter = "Q4";
                // Form 24 challans go under section 92B. The two salary records added must each
                // reach CORRSALARYDETAIL with their PAN and gross amount.
                file.Challans.ForEach(c => c.Section = "92B");
                file.Salaries.Add(new TdsFile.Salary { Pan = "AAAPA1111A", Name = "RAVI KUMAR", Gross = 900000, Tax = 45000 });
                file.Salaries.Add(new TdsFile.Salary { Pan = "CCCPC3333C", Name = "ANIL SHARMA", Gross = 600000, Tax = 15000 });
                site.Click("btnUpload", null, Upload("statement.tds", file.Bytes()));
                Assert.Contains("Data Imported Successfully", site.Alerts());
                DataTable salaries = Database.Query("SELECT PAN, GROSSSALARY FROM CORRSALARYDETAIL WHERE BRANCHID = 1 AND FORMTYPE = 24 AND QUARTER = 4 ORDER BY PAN");
                Assert.Equal(new[] { "AAAPA1111A", "CCCPC3333C" }, salaries.Rows.Cast<DataRow>().Select(r => (string)r["PAN"]));
                Assert.Equal(900000d, Convert.ToDouble(salaries.Rows[0]["GROSSSALARY"]));
            }
        }

        [Fact]
        public void NextRevisionKeepsMatchedRowsAndAddsNewOnes()
        {
            using (var site = OpenFiled("Form27", "Quarter4", 27, 4))
            {
                TdsFile file = TdsFile.TwoChallans();
                file.Form = "27Q";
                file.Quarter = "Q4";
                site.Click("btnUpload", null, Upload("statement.tds", file.Bytes()));
                Assert.Contains("Data Imported Successfully", site.Alerts());
            }
            // The correction is filed (the update page marks it final) and the next revision starts.
            Database.Execute("UPDATE CORRECTIONDETAILS SET ISFINALUPDATE = 1 WHERE BRANCHID = 1 AND FORMID = 27 AND QUARTERID = 4");
            using (var site = new SiteClient())
            {
                // Opens the same form and quarter as revision 2, now that the first correction is
                // final.
                site.Open("Form27", "Quarter4", reviseNumber: "2");
                TdsFile file = TdsFile.TwoChallans();
                file.Form = "27Q";
                file.Quarter = "Q4";
                // Revision 2 repeats the two sample challans and adds a third challan with two
                // deductions.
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
                site.Click("btnUpload", null, Upload("statement.tds", file.Bytes()));
                Assert.Contains("Data Imported Successfully", site.Alerts());

                DataTable challans = Database.Query("SELECT CHALLANERETURNID, CORRECTIONSTATUS FROM CORRCHALLANDETAIL WHERE BRANCHID = 1 AND FORMTYPE = 27 AND QUARTER = 4 ORDER BY CHALLANERETURNID");
                // Sorted by CHALLANERETURNID, the added challan comes last, so the two matched
                // challans keep status 0 and the new one gets 3.
                Assert.Equal(new[] { 0L, 0L, 3L }, challans.Rows.Cast<DataRow>().Select(r => Convert.ToInt64(r["CORRECTIONSTATUS"])));
                DataTable deductions = Database.Query("SELECT paymentAmount, CORRECTIONSTATUS FROM CORRDEDUCTIONDETAIL WHERE branchID = 1 AND formType = 27 AND quarter = 4 ORDER BY paymentAmount");
                Assert.Equal(new[] { 20000d, 30000d, 50000d, 80000d, 100000.37d }, deductions.Rows.Cast<DataRow>().Select(r => Convert.ToDouble(r["paymentAmount"])));
                // Sorted by amount, the two new deductions (20000 and 30000) come first with
                // status 3, and the three matched ones keep 0.
                Assert.Equal(new[] { 3L, 3L, 0L, 0L, 0L }, deductions.Rows.Cast<DataRow>().Select(r => Convert.ToInt64(r["CORRECTIONSTATUS"])));
                Assert.Contains("C9", site.Html);
            }
        }
    }
}
