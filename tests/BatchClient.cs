using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Web;

namespace Tests
{
    /// <summary>
    /// Drives the batch status page (~/Portal/Correction/Status.aspx): signs the session in through
    /// the sign-in stand-in ~/login.aspx with the values the batch-management pages would set, opens
    /// the page and polls it by callback as its script does. Seeds the batches of branch 90.
    /// </summary>
    public class BatchClient : IDisposable
    {
        public const int Branch = 90;
        public const string Page = "/Portal/Correction/Status.aspx";
        public static readonly string AppData = Path.Combine(Database.Root, "web", "App_Data");

        private readonly HttpClient client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false })
        {
            BaseAddress = new Uri(SiteClient.BaseUrl),
            Timeout = TimeSpan.FromMinutes(5)
        };

        public string Url { get; private set; }
        public string Html { get; private set; }

        /// <summary>
        /// Signs in with the name/value pairs (branch 90, period 5 unless given) and opens the page
        /// the sign-in sends to (the batch page itself when it sends nowhere).
        /// </summary>
        public HttpResponseMessage Start(params string[] pairs)
        {
            var values = new Dictionary<string, string> { { "SelectedBranchID", Branch.ToString() }, { "PeriodID", "5" } };
            for (int i = 0; i < pairs.Length; i += 2)
            {
                values[pairs[i]] = pairs[i + 1];
            }
            HttpResponseMessage signIn = client.PostAsync("/login.aspx", new FormUrlEncodedContent(values)).Result;
            Url = signIn.StatusCode == HttpStatusCode.Found ? signIn.Headers.Location.ToString() : Page;
            HttpResponseMessage response = client.GetAsync(Url).Result;
            Html = response.Content.ReadAsStringAsync().Result;
            return response;
        }

        /// <summary>
        /// The page's polling callback: [0] done, [1] action, [2] address, [3..12] the result slots.
        /// </summary>
        public string[] Poll()
        {
            var values = new Dictionary<string, string>
            {
                { "__EVENTTARGET", "" }, { "__EVENTARGUMENT", "" }, { "__CALLBACKID", "__Page" }, { "__CALLBACKPARAM", "poll" },
                { "__VIEWSTATE", Hidden("__VIEWSTATE") }, { "__EVENTVALIDATION", Hidden("__EVENTVALIDATION") }
            };
            string text = client.PostAsync(Url, new FormUrlEncodedContent(values)).Result.Content.ReadAsStringAsync().Result;
            // The answer is "<length>|<event validation><result>".
            int bar = text.IndexOf('|');
            return text.Substring(bar + 1 + int.Parse(text.Substring(0, bar))).Split('|');
        }

        public string Text(string id)
        {
            Match match = Regex.Match(Html, "id=\"ctl00_MainContent_" + id + "\"[^>]*>(.*?)</", RegexOptions.Singleline);
            return match.Success ? HttpUtility.HtmlDecode(match.Groups[1].Value) : null;
        }

        private string Hidden(string name)
        {
            Match match = Regex.Match(Html, "name=\"" + name + "\" id=\"" + name + "\" value=\"([^\"]*)\"");
            return match.Success ? HttpUtility.HtmlDecode(match.Groups[1].Value) : "";
        }

        /// <summary>
        /// A batch of branch 90 with no records (the branch is stored first).
        /// </summary>
        public static void Batch(int id, int form, int quarter, string finYear = "FY-21-22", string area = "12", string xml = null, string file = null)
        {
            if (Convert.ToInt32(Database.Query("SELECT COUNT(*) FROM sqlite_master").Rows[0][0]) == 0)
            {
                Database.Execute(File.ReadAllText(Path.Combine(AppData, "schema.sql")));
            }
            Database.Execute("INSERT OR REPLACE INTO COMPANYBRANCH (BRANCHID, CODE, COMPANYNAME, TAN, PAN, ADDRESS, AOTYPE) VALUES (@p0, 'B90', 'Acme Batch Ltd', 'MUMA99999Z', 'AAACA9999Z', 'Mumbai', 0)", Branch);
            foreach (string table in new[] { "BATCH", "BATCHCHALLAN", "BATCHDEDUCTEE" })
            {
                Database.Execute("DELETE FROM " + table + " WHERE BATCHID = @p0", id);
            }
            Database.Execute("INSERT INTO BATCH (BATCHID, BRANCHID, PERIODID, FORMID, QUARTERID, FINYEAR, AREACODE, XMLDATA, NEWFILEPATH) VALUES (@p0, @p1, 5, @p2, @p3, @p4, @p5, @p6, @p7)",
                id, Branch, form, quarter, finYear, area, xml, file);
        }

        public static void Challan(int batch, int no, string section, decimal tax)
        {
            Database.Execute("INSERT INTO BATCHCHALLAN (BATCHID, CHALLANNO, SECTIONCODE, BSRCODE, CHALLANSERIALNO, DEPOSITDATE, INCOMETAX) VALUES (@p0, @p1, @p2, '0510002', '00123', '2021-06-07', @p3)",
                batch, no, section, tax);
        }

        /// <summary>
        /// A deductee record under the challan, with transaction type 3.
        /// </summary>
        public static void Deductee(int batch, int challan, int no, string pan, string newPan, string name, decimal amount, decimal tax)
        {
            Database.Execute("INSERT INTO BATCHDEDUCTEE (BATCHID, CHALLANNO, DEDUCTEENO, PAN, NEWPAN, NAME, SECTIONCODE, AMOUNTPAID, PAYMENTDATE, INCOMETAX, TRANSACTIONTYPE) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, '194C', @p6, '2021-05-31', @p7, 3)",
                batch, challan, no, pan, newPan, name, amount, tax);
        }

        /// <summary>
        /// A generated file (under App_Data/Files): its lines, or null when it is not there.
        /// </summary>
        public static string[] Generated(string folder, string name)
        {
            string path = Path.Combine(AppData, "Files", folder, name);
            return File.Exists(path) ? File.ReadAllLines(path) : null;
        }

        public static void DeleteGenerated(string folder, string name)
        {
            string path = Path.Combine(AppData, "Files", folder, name);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// What the SMS stand-in has sent so far ("number\ttext" lines).
        /// </summary>
        public static string Sms()
        {
            string path = Path.Combine(AppData, "sms.txt");
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        public void Dispose()
        {
            client.Dispose();
        }
    }
}
