using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Web.Hosting;

namespace Jalsano.TDS.FileProcessing
{
    /// <summary>
    /// Where the generated files go (appSettings FileGenerationPath, a "~/" path is under the site),
    /// and the common pieces of their records.
    /// </summary>
    public static class GeneratedFiles
    {
        /// <summary>
        /// The sub-folder of the generated files, created when missing.
        /// </summary>
        public static string Folder(string name)
        {
            string root = ConfigurationManager.AppSettings["FileGenerationPath"];
            if (root.StartsWith("~"))
            {
                root = HostingEnvironment.MapPath(root);
            }
            string folder = Path.Combine(root, name);
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// A new 15-digit acknowledgement number for the batch.
        /// </summary>
        public static string NewAcknowledgementNumber(int batchId)
        {
            return DateTime.Now.ToString("yyMMddHHmmss", CultureInfo.InvariantCulture) + (batchId % 1000).ToString("000");
        }

        public static string Amount(decimal value)
        {
            return value.ToString("0.00", CultureInfo.InvariantCulture);
        }

        public static string Date(DateTime value)
        {
            return value.ToString("ddMMyyyy", CultureInfo.InvariantCulture);
        }
    }
}
