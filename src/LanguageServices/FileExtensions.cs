/*
 * Reads a file's last-write time as UTC ticks, or its whole text. Neither throws when the file
 * does not exist: the timestamp becomes -1 and the text becomes an empty string.
 */
using System.IO;

namespace ShaderlabVSPro.LanguageServices
{
    internal static class FileExtensions
    {
        public static long GetFileTimestamp(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return -1;
            }

            // Errors from reading the time, such as denied access, are swallowed here and also end
            // in -1.
            try
            {
                var utcDateTime = File.GetLastWriteTimeUtc(filePath);
                return utcDateTime.Ticks;
            }
            catch
            {
            }

            return -1;
        }

        public static string ReadFile(string filePath)
        {
            if (File.Exists(filePath))
            {
                var content = string.Empty;
                // FileShare.ReadWrite lets the read succeed while another process still has the
                // file open for writing.
                using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (var streamReader = new StreamReader(fileStream))
                    {
                        content = streamReader.ReadToEnd();
                    }
                }
                return content;
            }

            return string.Empty;
        }
    }
}
