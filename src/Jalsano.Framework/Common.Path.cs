using System.IO;

namespace Jalsano.Framework
{
    public static partial class Common
    {
        /// <summary>
        /// True when the text is a full path without invalid characters that names an existing file.
        /// </summary>
        public static bool ValidatePath(string path)
        {
            if (string.IsNullOrEmpty(path) || path.IndexOfAny(Path.GetInvalidPathChars()) >= 0 || !Path.IsPathRooted(path))
            {
                return false;
            }
            return File.Exists(path);
        }
    }
}
