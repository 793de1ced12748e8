using System.Collections.Generic;

namespace Jalsano.TDS.FileProcessing
{
    /// <summary>
    /// One entry of the batch page's job list: a job key (IDS, CHUP, DON, ACK, EXPORTERRLOG) or a
    /// flag (IsUbi, IsServiceEnable, IsCorrectionStarted), with its value.
    /// </summary>
    public class KeyData
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// The jobs and flags the batch-management page chose for the batch page, in order.
    /// </summary>
    public class FileGenerationData
    {
        public FileGenerationData()
        {
            KeyVal = new List<KeyData>();
        }

        public List<KeyData> KeyVal { get; set; }

        /// <summary>
        /// Reads "Key=Value;Key=Value" (a key without '=' has the value "").
        /// </summary>
        public static FileGenerationData Parse(string text)
        {
            FileGenerationData data = new FileGenerationData();
            foreach (string entry in (text ?? "").Split(';'))
            {
                if (entry.Trim() == "")
                {
                    continue;
                }
                int separator = entry.IndexOf('=');
                data.KeyVal.Add(separator < 0
                    ? new KeyData { Key = entry.Trim(), Value = "" }
                    : new KeyData { Key = entry.Substring(0, separator).Trim(), Value = entry.Substring(separator + 1) });
            }
            return data;
        }
    }
}
