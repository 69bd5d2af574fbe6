/*
 * Appends timestamped text lines to a daily log file under the common application data folder, in
 * torsaTix/Log, named by the local date. The static constructor creates the folder, and a failure
 * there is swallowed. Each write looks up today's file, creates it if it is missing, then appends
 * UTF-8 text. If the file check or creation throws, the message is dropped without an error.
 */
using System;
using System.IO;
using System.Text;

namespace torsaTix.Model
{
    public static class LogUtil
    {
        /// <summary>
        /// Longer messages are cut to their first 800 characters before the timestamp is added.
        /// </summary>
        const int LOG_CONTENT_MAX_LENGTH = 800;

        static LogUtil()
        {
            string logDirectoryPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "torsaTix", "Log");
            try
            {
                if (!Directory.Exists(logDirectoryPath))
                {
                    Directory.CreateDirectory(logDirectoryPath);
                }

            }
            catch (Exception)
            {
                return;
            }
        }

        /// <summary>
        /// Returns the path, creating an empty file if needed, or null on any exception, which
        /// makes both writers skip the message.
        /// </summary>
        private static string TestCurrentLogExists()
        {
            // The name comes from the local clock, so writes after local midnight go to a new
            // file.
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "torsaTix", "Log", DateTime.Now.ToString("yyyy-MM-dd") + ".log");
            try
            {
                if (!File.Exists(path))
                {
                    File.Create(path).Close();
                }
                return path;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static void Info(object value)
        {
            WriteLog(value);
        }
        public static void Info(string format, params object[] args)
        {
            WriteLog(format, args);
        }

        private static void WriteLog(object value)
        {
            // A null value throws here, before any file access.
            string content = value.ToString();
            if (content.Length > LOG_CONTENT_MAX_LENGTH) content = content.Substring(0, LOG_CONTENT_MAX_LENGTH);
            string logFileName = TestCurrentLogExists();
            if (logFileName == null) return;

            using (FileStream fs = File.Open(logFileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                // OpenOrCreate starts at position 0, so seeking to the end is what makes this an
                // append.
                fs.Position = fs.Length;
                // The timestamp and content are joined with no separator between them.
                byte[] buffer = Encoding.UTF8.GetBytes(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + content + Environment.NewLine);
                fs.Write(buffer, 0, buffer.Length);
            }
        }

        private static void WriteLog(string format, params object[] args)
        {
            string content = string.Format(format, args);
            if (content.Length > LOG_CONTENT_MAX_LENGTH) content = content.Substring(0, LOG_CONTENT_MAX_LENGTH);

            string logFileName = TestCurrentLogExists();
            if (logFileName == null) return;

            using (FileStream fs = File.Open(logFileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                fs.Position = fs.Length;
                byte[] buffer = Encoding.UTF8.GetBytes(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + content + Environment.NewLine);
                fs.Write(buffer, 0, buffer.Length);
            }
        }


    }
}
