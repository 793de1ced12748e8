using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Configuration;
using Ionic.Zip;

namespace Jalsano.Utility
{
    /// <summary>
    /// Brings the correction files from the file server: an ftp:// address, or a folder path.
    /// </summary>
    public class ftpHelper
    {
        /// <summary>
        /// Copies the file at source to target (creating the target folder). A source equal to the
        /// target only checks that the file is there. False when the file cannot be had.
        /// </summary>
        public bool StartDownload(string source, string target)
        {
            try
            {
                string folder = Path.GetDirectoryName(Path.GetFullPath(target));
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                if (source.StartsWith("ftp://", StringComparison.OrdinalIgnoreCase))
                {
                    using (WebClient client = new WebClient())
                    {
                        client.DownloadFile(source, target);
                    }
                    return true;
                }
                if (!File.Exists(source))
                {
                    return false;
                }
                if (!string.Equals(Path.GetFullPath(source), Path.GetFullPath(target), StringComparison.Ordinal))
                {
                    File.Copy(source, target, true);
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Debug(ex);
                return false;
            }
        }

        /// <summary>
        /// Puts the XML of a downloaded correction file (the file itself, or the .xml entry of a zip)
        /// into the folder CorrectionXMLPathXSD and returns its name there.
        /// </summary>
        public string GetXMLPath(string localFile)
        {
            string xmlFolder = ConfigurationManager.AppSettings["CorrectionXMLPathXSD"];
            if (!Directory.Exists(xmlFolder))
            {
                Directory.CreateDirectory(xmlFolder);
            }
            string name = Path.GetFileNameWithoutExtension(localFile) + ".xml";
            string target = Path.Combine(xmlFolder, name);
            if (string.Equals(Path.GetExtension(localFile), ".zip", StringComparison.OrdinalIgnoreCase))
            {
                using (ZipFile zip = ZipFile.Read(localFile))
                {
                    ZipEntry entry = zip.Entries.First(e => !e.IsDirectory && e.FileName.EndsWith(".xml", StringComparison.OrdinalIgnoreCase));
                    using (FileStream stream = File.Create(target))
                    {
                        entry.Extract(stream);
                    }
                }
            }
            else if (!string.Equals(Path.GetFullPath(localFile), Path.GetFullPath(target), StringComparison.Ordinal))
            {
                File.Copy(localFile, target, true);
            }
            return name;
        }
    }
}
