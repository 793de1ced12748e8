using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Web;

namespace Tests
{
    /// <summary>
    /// Drives the correction page over HTTP as a browser does. The licence refuses every feature, so
    /// it begins behind the licence check: a first postback gives the page's view state and event
    /// validation, and the later postbacks carry the page's inputs with the hidden fields a GET
    /// would have set.
    /// </summary>
    public class SiteClient : IDisposable
    {
        public static readonly string BaseUrl = Environment.GetEnvironmentVariable("SITE_URL") ?? "http://127.0.0.1:8080";

        private readonly HttpClient client;
        private Dictionary<string, string> fields = new Dictionary<string, string>();

        public string Url { get; private set; }
        public string Html { get; private set; }
        public HttpResponseMessage Response { get; private set; }

        public SiteClient()
        {
            client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false })
            {
                BaseAddress = new Uri(BaseUrl),
                Timeout = TimeSpan.FromMinutes(5)
            };
        }

        public HttpResponseMessage Get(string path)
        {
            Response = client.GetAsync(path).Result;
            Html = Response.Content.ReadAsStringAsync().Result;
            return Response;
        }

        /// <summary>
        /// Opens the correction page for the form and quarter by a first postback.
        /// </summary>
        public void Open(string form, string quarter, string finYear = "2019", string reviseNumber = "1")
        {
            OpenAt("/Correction/Status.aspx?FormType=" + form + "&QuarterSelected=" + quarter, finYear, reviseNumber);
        }

        /// <summary>
        /// Opens the correction page at the address (its query names the form and quarter).
        /// </summary>
        public void OpenAt(string url, string finYear = "2019", string reviseNumber = "1")
        {
            Url = url;
            fields = new Dictionary<string, string> { { "__EVENTTARGET", "" }, { "__EVENTARGUMENT", "" } };
            Post(new Dictionary<string, string>());
            fields["ctl00$MainContent$hdnFinYear"] = finYear;
            fields["ctl00$MainContent$hdnReviseNumber"] = reviseNumber;
        }

        /// <summary>
        /// Posts the page back with its current inputs, the given values over them, and files.
        /// </summary>
        public string Post(Dictionary<string, string> values, params Tuple<string, string, byte[]>[] files)
        {
            var content = new MultipartFormDataContent();
            foreach (var pair in fields.Where(f => !values.ContainsKey(f.Key)).Concat(values))
            {
                content.Add(new StringContent(pair.Value ?? ""), pair.Key);
            }
            foreach (var file in files)
            {
                content.Add(new ByteArrayContent(file.Item3), file.Item1, file.Item2);
            }
            Response = client.PostAsync(Url, content).Result;
            Html = Response.Content.ReadAsStringAsync().Result;
            if (Response.StatusCode == HttpStatusCode.OK)
            {
                fields = ReadInputs(Html);
                fields["__EVENTTARGET"] = "";
                fields["__EVENTARGUMENT"] = "";
            }
            return Html;
        }

        /// <summary>
        /// Presses a button of the page (its id within the page content).
        /// </summary>
        public string Click(string buttonId, Dictionary<string, string> values = null, params Tuple<string, string, byte[]>[] files)
        {
            var all = new Dictionary<string, string>(values ?? new Dictionary<string, string>());
            string name = "ctl00$MainContent$" + buttonId;
            all[name] = Field(name) ?? buttonId;
            return Post(all, files);
        }

        public string Field(string name)
        {
            string value;
            return fields.TryGetValue(name, out value) ? value : null;
        }

        /// <summary>
        /// The alerts the page raises through its startup scripts.
        /// </summary>
        public List<string> Alerts()
        {
            return Regex.Matches(Html, @"alert\('((?:[^'\\]|\\.)*)'\);").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
        }

        public string Text(string id)
        {
            Match match = Regex.Match(Html, "id=\"MainContent_" + id + "\"[^>]*>(.*?)</", RegexOptions.Singleline);
            if (!match.Success)
            {
                match = Regex.Match(Html, "id=\"ctl00_MainContent_" + id + "\"[^>]*>(.*?)</", RegexOptions.Singleline);
            }
            return match.Success ? HttpUtility.HtmlDecode(match.Groups[1].Value) : null;
        }

        private static Dictionary<string, string> ReadInputs(string html)
        {
            var inputs = new Dictionary<string, string>();
            foreach (Match input in Regex.Matches(html, @"<input[^>]*>", RegexOptions.IgnoreCase))
            {
                string tag = input.Value;
                string type = Attribute(tag, "type") ?? "text";
                string name = Attribute(tag, "name");
                if (name == null || type == "submit" || type == "button" || type == "file" || type == "image"
                    || (type == "checkbox" && !tag.Contains("checked")))
                {
                    continue;
                }
                inputs[name] = HttpUtility.HtmlDecode(Attribute(tag, "value") ?? (type == "checkbox" ? "on" : ""));
            }
            return inputs;
        }

        private static string Attribute(string tag, string name)
        {
            Match match = Regex.Match(tag, "\\s" + name + "=\"([^\"]*)\"", RegexOptions.IgnoreCase);
            return match.Success ? match.Groups[1].Value : null;
        }

        /// <summary>
        /// Sends a page callback with the argument and the page's current inputs; gives the answer.
        /// </summary>
        public string Callback(string argument)
        {
            var content = new MultipartFormDataContent();
            foreach (var pair in fields.Concat(new Dictionary<string, string> { { "__CALLBACKID", "__Page" }, { "__CALLBACKPARAM", argument } }))
            {
                content.Add(new StringContent(pair.Value ?? ""), pair.Key);
            }
            // The answer is "<length>|<event validation>" and then the result.
            string answer = client.PostAsync(Url, content).Result.Content.ReadAsStringAsync().Result;
            int bar = answer.IndexOf('|');
            return answer.Substring(bar + 1 + int.Parse(answer.Substring(0, bar)));
        }

        public void Dispose()
        {
            client.Dispose();
        }
    }
}
