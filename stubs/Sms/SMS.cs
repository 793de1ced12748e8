// Stand-in for the SMS gateway of Jalsano.Framework.Messaging, which cannot be had here: each message
// "sent" is appended as a line "number<TAB>text" to the file named by appSettings SmsOutboxFile
// (a "~/" path is under the site).
using System;
using System.Configuration;
using System.IO;
using System.Web.Hosting;

namespace Jalsano.Framework.Messaging
{
    public static class SMS
    {
        private static readonly object OutboxLock = new object();

        public static bool Send(string phoneNumber, string message, long periodId, int userId, int branchId)
        {
            string file = ConfigurationManager.AppSettings["SmsOutboxFile"];
            if (file.StartsWith("~"))
            {
                file = HostingEnvironment.MapPath(file);
            }
            lock (OutboxLock)
            {
                File.AppendAllText(file, phoneNumber + "\t" + message + Environment.NewLine);
            }
            return true;
        }
    }
}
