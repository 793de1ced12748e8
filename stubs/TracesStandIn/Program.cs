// Stand-in for the TRACES/NSDL challan and deductee download service, which cannot be had here: answers
// the site's deductorDeducteeDetails user control from its own data files, one file a TAN.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace TracesStandIn
{
    /// <summary>
    /// Serves GET /challans, /deductees, /deducteeassoc and /challanassoc with the query tan, fy, form
    /// and quarter. Data file &lt;data folder&gt;/&lt;TAN&gt;.txt holds lines KIND^FY^FORM^QUARTER^fields...
    /// (KIND CHALLAN, DEDUCTEE, DEDUCTEEASSOC or CHALLANASSOC; lines starting with # are comments);
    /// the answer is the fields of the lines of that kind, year, form and quarter, one line each.
    /// Usage: TracesStandIn.exe &lt;port&gt; [data folder]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("Usage: TracesStandIn.exe <port> [data folder]");
                return 1;
            }
            int port = int.Parse(args[0]);
            string dataFolder = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "data");
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("TRACES stand-in on port {0}, data in {1}", port, Path.GetFullPath(dataFolder));
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Answer(context, dataFolder);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                    Write(context.Response, 500, ex.Message);
                }
            }
        }

        private static void Answer(HttpListenerContext context, string dataFolder)
        {
            string kind;
            switch (context.Request.Url.AbsolutePath.Trim('/').ToLowerInvariant())
            {
                case "challans": kind = "CHALLAN"; break;
                case "deductees": kind = "DEDUCTEE"; break;
                case "deducteeassoc": kind = "DEDUCTEEASSOC"; break;
                case "challanassoc": kind = "CHALLANASSOC"; break;
                default:
                    Write(context.Response, 404, "Unknown request.");
                    return;
            }
            var query = context.Request.QueryString;
            string tan = (query["tan"] ?? string.Empty).Trim().ToUpperInvariant();
            string fy = (query["fy"] ?? string.Empty).Trim();
            string form = (query["form"] ?? string.Empty).Trim();
            string quarter = (query["quarter"] ?? string.Empty).Trim();
            if (tan.Length != 10 || !tan.All(char.IsLetterOrDigit) || fy.Length == 0 || form.Length == 0 || quarter.Length == 0)
            {
                Write(context.Response, 400, "tan, fy, form and quarter are needed.");
                return;
            }
            string file = Path.Combine(dataFolder, tan + ".txt");
            var answer = new StringBuilder();
            if (File.Exists(file))
            {
                foreach (string line in File.ReadAllLines(file))
                {
                    if (line.StartsWith("#") || line.Trim().Length == 0)
                    {
                        continue;
                    }
                    string[] fields = line.Split('^');
                    if (fields.Length > 4 && fields[0] == kind && fields[1] == fy && fields[2] == form && fields[3] == quarter)
                    {
                        answer.Append(string.Join("^", fields.Skip(4))).Append("\n");
                    }
                }
            }
            Console.WriteLine("{0} {1} {2} {3} {4}: {5} bytes", kind, tan, fy, form, quarter, answer.Length);
            Write(context.Response, 200, answer.ToString());
        }

        private static void Write(HttpListenerResponse response, int status, string text)
        {
            byte[] body = Encoding.UTF8.GetBytes(text);
            response.StatusCode = status;
            response.ContentType = "text/plain; charset=utf-8";
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.OutputStream.Close();
        }
    }
}
