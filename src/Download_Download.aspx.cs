using System;
using System.IO;
using System.Web.UI;

/// <summary>
/// The download page (~/Download/Download.aspx): sends the file of the site named by its URL value,
/// made by BasePage.Encrypt_Query_String_Others, as an attachment. A value that does not decrypt,
/// or a file that is not there, gets a 404.
/// </summary>
public class Download_Download : Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        string path = BasePage.Decrypt_Query_String_Others(Request.QueryString["URL"], false);
        // The value is a site path written with '\' (~\UserFiles\...).
        string file = path == null ? null : Server.MapPath(path.Replace('\\', '/'));
        if (file == null || !File.Exists(file))
        {
            Response.StatusCode = 404;
            return;
        }
        Response.ContentType = "application/octet-stream";
        Response.AddHeader("Content-Disposition", "attachment;filename=" + Path.GetFileName(file));
        Response.TransmitFile(file);
    }
}
