/*
 * Tests the batch status page through BatchClient, one scenario per test. Each test seeds its own
 * batches on branch 90 in the database. It removes any file a run before it left behind, then
 * signs in with the session values that pick the job. It then checks the page label, the generated
 * file, the new tail of the SMS outbox, the stored batch row and the slots of the polling
 * callback. Batch ids differ between tests, including between rows of a theory, so the rows they
 * delete and insert do not meet.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The batch status page: PAN-correction jobs (tax id 3), return filing (1, 2) and the
    /// rectification statement (4). Each test has batches 9100 and up of its own, on branch 90.
    /// </summary>
    public class BatchPageTests
    {
        /// <summary>
        /// Two error entries; the expectations below show each reaching the acknowledgement and the
        /// error log with its surrounding '#' dropped. For example, "#E1 bad PAN#" becomes "ER^E1
        /// bad PAN", and both together become "E1 bad PAN#E2 bad name".
        /// </summary>
        private const string ErrorXml = "<Root xmlns=\"urn:nsdl\"><ReturnFileValidCheck_CorrectionStat>"
            + "<ERR_LOG_P>#E1 bad PAN#</ERR_LOG_P><ERR_LOG_P>E2 bad name#</ERR_LOG_P></ReturnFileValidCheck_CorrectionStat></Root>";

        /// <summary>
        /// A PAN-correction batch with two records under challan 1 and the validation XML with two errors.
        /// </summary>
        private static void PanBatch(int id, string area = "12")
        {
            // Form 26, quarter 1, year FY-21-22 by default; the area decides whether the CHUP and
            // IDS jobs generate anything.
            BatchClient.Batch(id, 26, 1, area: area, xml: ErrorXml);
            // Challan 1, deductee 1, with an old PAN and a new PAN; Deductee stores transaction
            // type 3.
            BatchClient.Deductee(id, 1, 1, "ABCPX1111A", "ABCPX1111B", "RAVI", 10000, 1000);
            BatchClient.Deductee(id, 1, 2, "ABCPX2222A", "ABCPX2222C", "SITA", 20000, 2000);
        }

        /// <summary>
        /// The extra pairs are written into the same dictionary after the fixed ones, so a repeated
        /// name wins. For example, "TanAreaId", "78" replaces the 12 set here.
        /// </summary>
        private static HttpStatusCode StartPan(BatchClient site, string keyVal, params string[] more)
        {
            return site.Start(new[] { "selectedTaxID", "3", "IsStartButtonClickForPanCorrection", "true", "TanAreaId", "12", "KeyVal", keyVal }
                .Concat(more).ToArray()).StatusCode;
        }

        /// <summary>
        /// With the start flag false for tax id 3 or 4, the page answers 302 to the sign-in.
        /// BatchClient does not follow redirects, so the test sees that 302 itself.
        /// </summary>
        [Theory]
        [InlineData("3")]
        [InlineData("4")]
        public void WithoutStartFlagPageSendsToLogin(string taxId)
        {
            using (var site = new BatchClient())
            {
                var response = site.Start("selectedTaxID", taxId, "IsStartButtonClickForPanCorrection", "false", "IsStartButtonClickForRectification", "false");
                Assert.Equal(HttpStatusCode.Found, response.StatusCode);
                Assert.Equal("/login.aspx", response.Headers.Location.ToString());
            }
        }

        [Fact]
        public void ChupWritesTheBatchRecordsSendsStartSmsAndRedirectsWhenDone()
        {
            PanBatch(9101);
            // Delete first, so a file left by an earlier run cannot satisfy the check.
            BatchClient.DeleteGenerated("PanCorrection", "CHUP_9101.txt");
            // The outbox only grows, so the test keeps its length now and compares only what this
            // run appends.
            string sent = BatchClient.Sms();
            using (var site = new BatchClient())
            {
                Assert.Equal(HttpStatusCode.OK, StartPan(site, "CHUP=1", "numchup", "9101"));
                Assert.Equal("CHUP for 9101 batch is Processing", site.Text("lbl_BatchName"));
                // Skip(1) drops the header line. The trailer counts the two DD lines and sums
                // their tax: 1000 + 2000 = 3000.00.
                Assert.Equal(new[]
                {
                    "DD^1^1^1^ABCPX1111A^ABCPX1111B^RAVI^10000.00^1000.00",
                    "DD^2^1^2^ABCPX2222A^ABCPX2222C^SITA^20000.00^2000.00",
                    "TR^2^3000.00"
                }, BatchClient.Generated("PanCorrection", "CHUP_9101.txt").Skip(1));
                Assert.Equal("9800000001\tACME BATCH LTDCHUP for batch 9101 is Processing.\n9800000002\tACME BATCH LTDCHUP for batch 9101 is Processing.\n",
                    BatchClient.Sms().Substring(sent.Length).Replace("\r", ""));
                // Slot 0 "1" means done; slots 1 and 2 tell the page's script to go to the upload
                // validation page.
                string[] poll = site.Poll();
                Assert.Equal(new[] { "1", "redirect", "/Portal/Correction/UploadValidation.aspx" }, poll.Take(3));
            }
        }

        [Fact]
        public void IdsWritesTheBatchRecordsAndAnswersDone()
        {
            PanBatch(9103);
            BatchClient.DeleteGenerated("PanCorrection", "IDS_9103.txt");
            using (var site = new BatchClient())
            {
                Assert.Equal(HttpStatusCode.OK, StartPan(site, "IDS=1", "numchup", "9103"));
                // IDS lines carry only numbers, PANs and name, and the trailer only the count.
                Assert.Equal(new[] { "DD^1^ABCPX1111A^ABCPX1111B^RAVI", "DD^2^ABCPX2222A^ABCPX2222C^SITA", "TR^2" },
                    BatchClient.Generated("PanCorrection", "IDS_9103.txt").Skip(1));
                Assert.Equal(new[] { "1", "redirect", "/Portal/Correction/UploadValidation.aspx" }, site.Poll().Take(3));
            }
        }

        [Fact]
        public void ChupInArea78GeneratesNothingAndAnswersSlot11Two()
        {
            PanBatch(9102, "78");
            BatchClient.DeleteGenerated("PanCorrection", "CHUP_9102.txt");
            using (var site = new BatchClient())
            {
                // The later TanAreaId 78 overrides the 12 that StartPan sets.
                StartPan(site, "CHUP=1", "numchup", "9102", "TanAreaId", "78");
                Assert.Null(BatchClient.Generated("PanCorrection", "CHUP_9102.txt"));
                string[] poll = site.Poll();
                Assert.Equal("1", poll[0]);
                // For area 78 the poll still reports done, with slot 11 set to "2" instead of a
                // file.
                Assert.Equal("2", poll[11]);
            }
        }

        [Theory]
        [InlineData("IDS", 108)]
        [InlineData("CHUP", 109)]
        public void AckWritesTheAcknowledgementOfItsType(string ackType, int status)
        {
            // The batch id is derived from the status: IDS 108 gives 9110 and CHUP 109 gives 9111,
            // so the two rows do not share a batch.
            int id = 9110 + status - 108;
            PanBatch(id);
            BatchClient.DeleteGenerated("PanCorrection", "ACK_" + ackType + "_" + id + ".txt");
            using (var site = new BatchClient())
            {
                StartPan(site, "ACK=1", "numchupacknowledgement", id.ToString(), "AckType", ackType);
                Assert.Equal(ackType + " Acknowledgement generation for " + id + " batch is Processing", site.Text("lbl_BatchName"));
                string[] ack = BatchClient.Generated("PanCorrection", "ACK_" + ackType + "_" + id + ".txt");
                // Header fields are AK, the acknowledgement type, the branch TAN, the batch id and
                // then the acknowledgement number.
                string[] header = ack[0].Split('^');
                Assert.Equal(new[] { "AK", ackType, "MUMA99999Z", id.ToString() }, header.Take(4));
                Assert.Equal(new[] { "DD^1^ABCPX1111A^ABCPX1111B^RAVI", "DD^2^ABCPX2222A^ABCPX2222C^SITA", "ER^E1 bad PAN", "ER^E2 bad name" }, ack.Skip(1));
                DataRow batch = Database.Query("SELECT BATCHSTATUS, ACKNUM FROM BATCH WHERE BATCHID = @p0", id).Rows[0];
                // The stored status is the theory's status: 108 for IDS, 109 for CHUP.
                Assert.Equal(status, Convert.ToInt32(batch["BATCHSTATUS"]));
                // The number written in the file must be the one saved on the batch row.
                Assert.Equal(header[4], batch["ACKNUM"]);
            }
        }

        /// <summary>
        /// The error log answers the poll with slots 3 to 12; the IDS job before it marks the IDS
        /// status (slot 6), except for a batch of area 78.
        /// </summary>
        [Theory]
        [InlineData(9105, "12", "2")]
        [InlineData(9106, "78", "0")]
        public void ErrorLogAnswersThePollWithSlots3To12(int id, string area, string idsStatus)
        {
            PanBatch(id, area);
            string sent = BatchClient.Sms();
            using (var site = new BatchClient())
            {
                // KeyVal lists several jobs separated by ';'; here they are acknowledgement, IDS
                // and error log for the same batch.
                StartPan(site, "ACK=1;IDS=1;EXPORTERRLOG=1", "numchup", id.ToString(), "numchupacknowledgement", id.ToString(), "AckType", "IDS");
                Assert.Contains("ACME BATCH LTDIDS for batch " + id + " is Processing.", BatchClient.Sms().Substring(sent.Length));
                // Slots 4 and 5 are expected to hold today's date in the dd-MM-yyyy form.
                string today = DateTime.Now.ToString("dd-MM-yyyy");
                // Slot 3 is the branch (90), slot 6 the IDS status, slot 10 the error entries
                // joined with '#', and slot 12 the batch id.
                Assert.Equal(new[] { "1", "redirect", "/Portal/Correction/UploadValidation.aspx", "90", today, today, idsStatus, "0", "2", "", "E1 bad PAN#E2 bad name", "0", id.ToString() },
                    site.Poll());
            }
        }

        /// <summary>
        /// With only the acknowledgement batch id, the error log is that batch's.
        /// </summary>
        [Fact]
        public void ErrorLogOfTheAcknowledgementBatchAlone()
        {
            PanBatch(9109);
            using (var site = new BatchClient())
            {
                StartPan(site, "ACK=1;EXPORTERRLOG=1", "numchupacknowledgement", "9109", "AckType", "IDS");
                Assert.Equal("Error Log generation for 9109 batch is Processing", site.Text("lbl_BatchName"));
                string[] poll = site.Poll();
                // Compares slots 8 to 12, the same tail as the combined job above.
                Assert.Equal(new[] { "2", "", "E1 bad PAN#E2 bad name", "0", "9109" }, poll.Skip(8));
            }
        }

        [Fact]
        public void DonShowsTheNilChallanAndSendsStartSms()
        {
            PanBatch(9107);
            string sent = BatchClient.Sms();
            using (var site = new BatchClient())
            {
                // The text after "DON=" becomes the nil challan label checked below.
                StartPan(site, "DON=Nil challan batch", "numchup", "9107");
                Assert.Equal("CH Generation for 9107 batch is Processing", site.Text("lbl_BatchName"));
                Assert.Equal("Nil challan batch", site.Text("lblNilChallan"));
                Assert.Contains("ACME BATCH LTDCH generation for batch 9107 is Processing.", BatchClient.Sms().Substring(sent.Length));
            }
        }

        [Fact]
        public void AcknowledgementSentinelEndsTheFlow()
        {
            PanBatch(9108);
            BatchClient.DeleteGenerated("PanCorrection", "CHUP_9108.txt");
            using (var site = new BatchClient())
            {
                // The acknowledgement batch value "0006" makes the page redirect at once, before
                // the CHUP job runs.
                Assert.Equal(HttpStatusCode.Found, StartPan(site, "CHUP=1", "numchup", "9108", "numchupacknowledgement", "0006"));
                // The start flag is cleared: the next visit goes to the sign-in as well.
                var again = site.Start("numchup", "9108");
                // The second visit has no start pairs of its own, and the page still sends it to
                // the sign-in.
                Assert.Equal("/login.aspx", again.Headers.Location.ToString());
                // No file proves the CHUP job never ran.
                Assert.Null(BatchClient.Generated("PanCorrection", "CHUP_9108.txt"));
            }
        }

        private static HttpStatusCode StartReturnFiling(BatchClient site, int id, string form, string quarter, string status, bool started, params string[] more)
        {
            // bool.ToString gives "True" or "False". The status goes in twice: as the page's
            // status type and as the filing criteria's status.
            return site.Start(new[] { "selectedTaxID", "2", "IsStartButtonClickForRetfilling", started.ToString(), "batchStatusTypeForReturnFilling", status,
                "TDSReturnFilingCriteria.BatchID", id.ToString(), "TDSReturnFilingCriteria.Form", form,
                "TDSReturnFilingCriteria.Quarter", quarter, "TDSReturnFilingCriteria.BatchStatus", status }.Concat(more).ToArray()).StatusCode;
        }

        private static void FilingBatch(int id, int form, int quarter)
        {
            // Form, quarter and id vary; year FY-21-22 and area 12 come from the Batch defaults.
            BatchClient.Batch(id, form, quarter);
            BatchClient.Challan(id, 1, "194C", 3000);
            // A null new PAN, unlike the PAN-correction batches; amounts are 100000 and 200000
            // with tax 1000 and 2000.
            BatchClient.Deductee(id, 1, 1, "ABCPX1111A", null, "RAVI", 100000, 1000);
            BatchClient.Deductee(id, 1, 2, "ABCPX2222A", null, "SITA", 200000, 2000);
        }

        [Fact]
        public void StartedReturnFilingWritesReturnFileAndStoresAcknowledgement()
        {
            FilingBatch(9201, 26, 1);
            string sent = BatchClient.Sms();
            using (var site = new BatchClient())
            {
                Assert.Equal(HttpStatusCode.OK, StartReturnFiling(site, 9201, "Form26", "Quarter1", "120", true));
                Assert.Equal("GENERATING RETURN FILE", site.Text("lbl_BatchName"));
                // The file name is form 26, "Q", quarter 1 and the batch id.
                string[][] records = BatchClient.Generated("ReturnFile", "26QQ1_9201.txt").Select(l => l.Split('^')).ToArray();
                // Field 1 of each line is the record type: file header, batch header, one challan
                // and its two deductees.
                Assert.Equal(new[] { "FH", "BH", "CD", "DD", "DD" }, records.Select(r => r[1]));
                // The year FY-21-22 appears in the batch header as 20212022.
                Assert.Equal(new[] { "26Q", "MUMA99999Z", "20212022", "Q1" }, new[] { records[1][4], records[1][12], records[1][16], records[1][17] });
                // The challan's deposit date 2021-06-07 is written as ddMMyyyy, 07062021, and its
                // tax as 3000.00.
                Assert.Equal(new[] { "1", "2", "07062021", "194C", "3000.00" }, new[] { records[2][3], records[2][4], records[2][17], records[2][20], records[2][21] });
                Assert.Equal(new[] { "ABCPX1111A", "ABCPX2222A" }, records.Skip(3).Select(r => r[9]));
                Assert.Equal(new[] { "100000.00", "200000.00" }, records.Skip(3).Select(r => r[21]));
                Assert.Contains("ACME BATCH LTDCH generation for batch 9201 is Processing.", BatchClient.Sms().Substring(sent.Length));
                DataRow batch = Database.Query("SELECT BATCHSTATUS, ACKNUM FROM BATCH WHERE BATCHID = 9201").Rows[0];
                Assert.Equal(120, Convert.ToInt32(batch["BATCHSTATUS"]));
                Assert.Matches("^[0-9]{15}$", (string)batch["ACKNUM"]);
                // Filing resets the transaction type 3 that Deductee stored to 0.
                Assert.Equal(0, Convert.ToInt32(Database.Query("SELECT MAX(TRANSACTIONTYPE) FROM BATCHDEDUCTEE WHERE BATCHID = 9201").Rows[0][0]));
                Assert.Equal(new[] { "1", "redirect", "/Portal/BatchManagement/BatchManagement.aspx" }, site.Poll().Take(3));
            }
        }

        /// <summary>
        /// Form 24Q keeps no acknowledgement number for the statuses 148, 152 and 155.
        /// </summary>
        [Theory]
        [InlineData(9202, "148", false)]
        [InlineData(9203, "120", true)]
        public void Form24StoresAcknowledgementUnlessItsStatusKeepsNone(int id, string status, bool stored)
        {
            FilingBatch(id, 24, 2);
            using (var site = new BatchClient())
            {
                StartReturnFiling(site, id, "Form24", "Quarter2", status, true);
                Assert.NotNull(BatchClient.Generated("ReturnFile", "24QQ2_" + id + ".txt"));
                // One parameter is used twice; @p0 is both the subquery's and the outer query's
                // batch id.
                DataRow batch = Database.Query("SELECT ACKNUM, (SELECT MAX(TRANSACTIONTYPE) FROM BATCHDEDUCTEE WHERE BATCHID = @p0) AS TT FROM BATCH WHERE BATCHID = @p0", id).Rows[0];
                Assert.Equal(stored, batch["ACKNUM"] != DBNull.Value);
                // Status 148 leaves the acknowledgement null and the type 3, while 120 stores one
                // and resets the type to 0.
                Assert.Equal(stored ? 0 : 3, Convert.ToInt32(batch["TT"]));
            }
        }

        [Theory]
        [InlineData("Form24", "Quarter4", "0", "/Portal/Form27Q/Form27Q_Eligible.aspx")]
        [InlineData("Form24", "Quarter4", "1", "/Portal/BatchManagement/BatchManagement.aspx")]
        [InlineData("Form27E", "Quarter4", "0", "/Portal/BatchManagement/BatchManagement.aspx")]
        public void ReturnFilingRedirectTarget(string form, string quarter, string backButton, string target)
        {
            using (var site = new BatchClient())
            {
                // Batch 9204 is never seeded, and with the flag false only the redirect address is
                // tested.
                StartReturnFiling(site, 9204, form, quarter, "0", false, "BackButtonClickCondtn", backButton);
                // Only Form24 Quarter4 without the back button goes to the Form 27Q eligibility
                // page.
                Assert.Equal(new[] { "1", "redirect", target }, site.Poll().Take(3));
            }
        }

        /// <summary>
        /// Not started: the service portal statuses 210 and 211 keep the label and answer no state;
        /// another status resets and answers slot 11 "2".
        /// </summary>
        [Theory]
        [InlineData("210", "GENERATING SERVICE PORTAL RETURN FILE", "0", "")]
        [InlineData("120", "", "1", "2")]
        public void NotStartedReturnFiling(string status, string label, string done, string slot11)
        {
            using (var site = new BatchClient())
            {
                // Batch 9205 is not seeded either; the status alone decides the label and the
                // poll.
                StartReturnFiling(site, 9205, "Form26", "Quarter1", status, false);
                Assert.Equal(label, site.Text("lbl_BatchName"));
                string[] poll = site.Poll();
                Assert.Equal(done, poll[0]);
                Assert.Equal(slot11, poll[11]);
            }
        }

        /// <summary>
        /// The correction XML is read where the settings of its area and year point: downloaded from
        /// the server folder (2_1, or the recipe 2_2 for area 78), read locally for years up to 19,
        /// or found already local when the server has none.
        /// </summary>
        [Theory]
        [InlineData(9301, "FY-21-22", "12", "CorrectionServer/2_1")]
        [InlineData(9302, "FY-22-23", "78", "CorrectionServer/Recipe/2_2")]
        [InlineData(9303, "FY-18-19", "12", "Correction/Local_2_0")]
        [InlineData(9304, "FY-24-25", "12", "Correction/Local_2_2")]
        public void RectificationWritesSettlementOfTheCorrectionXml(int id, string finYear, string area, string folder)
        {
            string name = "corr" + id + ".xml";
            BatchClient.Batch(id, 26, 1, finYear, file: name);
            // Only the folder named by the theory row gets the XML, so the settlement can come
            // only from that place.
            Directory.CreateDirectory(Path.Combine(BatchClient.AppData, folder));
            File.WriteAllText(Path.Combine(BatchClient.AppData, folder, name),
                "<CorrectionStatement><SUMRY><DSTRC_NOD>MUMA99999Z</DSTRC_NOD></SUMRY>"
                + "<SectionFinAmt><SECTION>194C</SECTION><TDS_AMT>100.50</TDS_AMT><PAID_AMT>1000</PAID_AMT></SectionFinAmt>"
                + "<SectionFinAmt><SECTION>194C</SECTION><TDS_AMT>49.50</TDS_AMT><PAID_AMT>500</PAID_AMT></SectionFinAmt>"
                + "<SectionFinAmt><SECTION>194J</SECTION><TDS_AMT>200</TDS_AMT><PAID_AMT>2000</PAID_AMT></SectionFinAmt></CorrectionStatement>");
            BatchClient.DeleteGenerated("Settlement", "Settlement_" + id + ".csv");
            using (var site = new BatchClient())
            {
                Assert.Equal(HttpStatusCode.OK, site.Start("selectedTaxID", "4", "IsStartButtonClickForRectification", "true",
                    "RectificationBatchID", id.ToString(), "Filestatus", "130", "TanAreaId", area).StatusCode);
                // Rows of the same section are summed. For 194C, 100.50 + 49.50 = 150.00 and 1000
                // + 500 = 1500.00. The total adds 194J: 150 + 200 = 350.00 and 1500 + 2000 =
                // 3500.00.
                Assert.Equal(new[]
                {
                    "Batch," + id + ",TAN,MUMA99999Z,Year," + finYear,
                    "Section,TDS_AMT,PAID_AMT",
                    "194C,150.00,1500.00",
                    "194J,200.00,2000.00",
                    "Total,350.00,3500.00"
                }, BatchClient.Generated("Settlement", "Settlement_" + id + ".csv"));
            }
        }

        [Fact]
        public void RectificationOfAnotherFileStatusAnswersSlot11One()
        {
            // No XML is written for this batch, and file status 131 must not need one.
            BatchClient.Batch(9305, 26, 1, file: "corr9305.xml");
            using (var site = new BatchClient())
            {
                site.Start("selectedTaxID", "4", "IsStartButtonClickForRectification", "true", "RectificationBatchID", "9305", "Filestatus", "131");
                Assert.Null(BatchClient.Generated("Settlement", "Settlement_9305.csv"));
                // Instead of a settlement, the poll answers slot 11 with "1".
                Assert.Equal("1", site.Poll()[11]);
            }
        }
    }
}
