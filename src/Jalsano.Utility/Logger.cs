/*
 * Appends each exception, stamped with the local time, to debug.log.
 */
using System;
using System.IO;
using System.Web.Hosting;

namespace Jalsano.Utility
{
    /// <summary>
    /// The site's debug log: App_Data/debug.log.
    /// </summary>
    public static class Logger
    {
        private static readonly object LogLock = new object();

        public static void Debug(Exception ex)
        {
            // MapPath gives null outside a hosted site, so the log then goes to the application's
            // base folder.
            string folder = HostingEnvironment.MapPath("~/App_Data") ?? AppDomain.CurrentDomain.BaseDirectory;
            // Keeps concurrent writes from this process apart.
            lock (LogLock)
            {
                File.AppendAllText(Path.Combine(folder, "debug.log"), DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss") + " " + ex + Environment.NewLine);
            }
        }
    }
}
