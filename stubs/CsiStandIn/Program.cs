// Stand-in for the NSDL challan status search (TanSearch), which cannot be had here. It answers the
// search for a TAN and a date range with a challan input (CSI) file made from its own challan data
// (challans.txt beside it: TAN^deductor name^BSR code^date ddMMyyyy^challan serial^amount), and an
// HTML page for a TAN it does not know, as the real search does.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

public static class Program
{
    public static void Main(string[] args)
    {
        string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8091/";
        string dataFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "challans.txt");
        var listener = new HttpListener();
        listener.Prefixes.Add(prefix);
        listener.Start();
        Console.WriteLine("CSI stand-in listening on " + prefix);
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            string answer = Search(File.ReadAllLines(dataFile), context.Request.QueryString);
            byte[] body = Encoding.ASCII.GetBytes(answer);
            context.Response.ContentType = answer.StartsWith("<HTML>") ? "text/html" : "text/plain";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }

    /// <summary>
    /// The CSI file of the TAN's challans paid from TAN_FROM_DT to TAN_TO_DT: a first row of six
    /// fields (TAN, deductor name, the two dates and the challan count), then one row a challan.
    /// </summary>
    public static string Search(string[] data, System.Collections.Specialized.NameValueCollection query)
    {
        string tan = (query["TAN_NO"] ?? string.Empty).Trim().ToUpperInvariant();
        DateTime from = ReadDate(query["TAN_FROM_DT_DD"], query["TAN_FROM_DT_MM"], query["TAN_FROM_DT_YY"]);
        DateTime to = ReadDate(query["TAN_TO_DT_DD"], query["TAN_TO_DT_MM"], query["TAN_TO_DT_YY"]);
        var rows = data.Where(line => line.Trim().Length > 0).Select(line => line.Split('^'))
            .Where(fields => fields[0].ToUpperInvariant() == tan).ToList();
        if (rows.Count == 0)
        {
            return "<HTML><BODY>No challans found for the TAN " + WebUtility.HtmlEncode(tan) + "</BODY></HTML>";
        }
        var challans = rows.Where(fields =>
        {
            DateTime paid = DateTime.ParseExact(fields[3], "ddMMyyyy", CultureInfo.InvariantCulture);
            return paid >= from && paid <= to;
        }).ToList();
        var csi = new StringBuilder();
        csi.Append("1^" + tan + "^" + rows[0][1] + "^" + from.ToString("ddMMyyyy") + "^" + to.ToString("ddMMyyyy") + "^" + challans.Count + "\r\n");
        int serial = 2;
        foreach (string[] challan in challans)
        {
            csi.Append(serial++ + "^" + challan[2] + "^" + challan[3] + "^" + challan[4] + "^" + challan[5] + "\r\n");
        }
        return csi.ToString();
    }

    private static DateTime ReadDate(string day, string month, string year)
    {
        DateTime date;
        return DateTime.TryParseExact((day ?? "") + (month ?? "") + (year ?? ""), "ddMMyyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out date)
            ? date : DateTime.MinValue;
    }
}
