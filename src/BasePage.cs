using System;
using System.Configuration;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.UI;

/// <summary>
/// Base of the site's pages: alerts, the query-string encryption and the page callback.
/// </summary>
public partial class BasePage : Page, ICallbackEventHandler
{
    private string callbackResult;

    /// <summary>
    /// The site's master page, typed.
    /// </summary>
    public new Jalsano.TDS.WebModules.WebModulesMaster Master
    {
        get { return (Jalsano.TDS.WebModules.WebModulesMaster)base.Master; }
    }

    /// <summary>
    /// Shows a JavaScript alert on the current page, also after an UpdatePanel postback.
    /// </summary>
    public static void ShowAlertMessage(string msg)
    {
        Page page = HttpContext.Current.Handler as Page;
        if (page != null)
        {
            ScriptManager.RegisterStartupScript(page, typeof(Page), Guid.NewGuid().ToString(), "alert('" + msg + "');", true);
        }
    }

    /// <summary>
    /// Encrypts a query-string value with the given key; the result is URL-safe and carries the
    /// key, which alone does not decrypt it without the site's secret.
    /// </summary>
    public static string Encrypt_Query_String_Others(string value, string key, bool isEncoded)
    {
        using (Aes aes = CreateCipher(key))
        using (ICryptoTransform encryptor = aes.CreateEncryptor())
        {
            byte[] plain = Encoding.UTF8.GetBytes(value ?? string.Empty);
            byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
            return key + "-" + Convert.ToBase64String(cipher).TrimEnd('=').Replace('+', '.').Replace('/', '_');
        }
    }

    /// <summary>
    /// Decrypts a value made by Encrypt_Query_String_Others; a missing or unreadable value gives null.
    /// </summary>
    public static string Decrypt_Query_String_Others(string value, bool isEncoded)
    {
        int separator = value == null ? -1 : value.IndexOf('-');
        if (separator < 1)
        {
            return null;
        }
        try
        {
            string text = value.Substring(separator + 1).Replace('.', '+').Replace('_', '/');
            byte[] cipher = Convert.FromBase64String(text.PadRight(text.Length + (4 - text.Length % 4) % 4, '='));
            using (Aes aes = CreateCipher(value.Substring(0, separator)))
            using (ICryptoTransform decryptor = aes.CreateDecryptor())
            {
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }
        catch (FormatException)
        {
            return null;
        }
        catch (CryptographicException)
        {
            return null;
        }
        catch (ArgumentException)
        {
            // Mono's decryptor throws this for a cipher that is not a whole number of blocks.
            return null;
        }
    }

    /// <summary>
    /// Decrypts a value sent by the master pages, which encrypt the same way.
    /// </summary>
    public string Decrypt_Query_String_Master(string value)
    {
        return Decrypt_Query_String_Others(value, false);
    }

    private static Aes CreateCipher(string key)
    {
        Aes aes = Aes.Create();
        using (SHA256 sha = SHA256.Create())
        {
            byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(ConfigurationManager.AppSettings["QueryStringSecret"] + key));
            byte[] iv = new byte[16];
            Array.Copy(hash, iv, 16);
            aes.Key = hash;
            aes.IV = iv;
        }
        return aes;
    }

    /// <summary>
    /// True when the audited events of the site (appSettings AuditEvents) name the event.
    /// </summary>
    public bool FindString(string eventCode)
    {
        string events = ConfigurationManager.AppSettings["AuditEvents"];
        return events != null && events.Contains(eventCode);
    }

    /// <summary>
    /// Answers a page callback; pages override it.
    /// </summary>
    protected virtual string CallbackEvent(string eventArgument)
    {
        return null;
    }

    public void RaiseCallbackEvent(string eventArgument)
    {
        callbackResult = CallbackEvent(eventArgument);
    }

    public string GetCallbackResult()
    {
        return callbackResult;
    }
}
