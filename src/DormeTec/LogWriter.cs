/*
 * Appends text lines to a log file, by default one named beside the executing assembly, through a
 * lazily created shared instance or separate ones. Each WriteLine opens the current target path,
 * appends and closes it, so the path can change between calls.
 */
using System;
using System.IO;
using System.Text;
using System.Reflection;

namespace DormeTec
{
    class LogWriter : TextWriter
    {
        private readonly string mFilename;
        private readonly string mPath;
        private string mFullPath;
        private readonly string mCallerName;

        private static LogWriter __globalInstance;
        public static LogWriter GlobalInstance
        {
            get
            {
                // Built on first access and reused after that.
                if (__globalInstance == null)
                {
                    __globalInstance = new LogWriter();
                }
                return __globalInstance;
            }
        }
        public LogWriter()
        {
            mFilename = "EPS.log";
            mPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // Directory errors are swallowed, so a bad path only shows up when a write fails.
            try
            {
                if (!Directory.Exists(mPath))
                {
                    Directory.CreateDirectory(mPath);
                }
            }
            catch { }
            mFullPath = Path.Combine(mPath, mFilename);
        }
        public void SetFullPath(string fullPath)
        {
            this.mFullPath = fullPath;
        }
        public override Encoding Encoding
        {
            get { return System.Text.Encoding.UTF8; }
        }
        public void WriteLine(string logContent, string fullPath)
        {
            // This changes the instance's target for good, so later plain WriteLine calls also go
            // to fullPath.
            SetFullPath(fullPath);
            WriteLine(logContent);
        }
        public override void WriteLine(string logContent)
        {
            try
            {
                using (StreamWriter writer = File.AppendText(mFullPath))
                {
                    // Each entry ends with a tab before the newline.
                    string head = $"{logContent}\t";
                    writer.WriteLine(head);
                    writer.Flush();
                    writer.Close();
                }
            }
            catch (Exception ex)
            {
                // Write failures are printed to the console instead of being thrown to the caller.
                Console.WriteLine(ex.Message);
            }
        }
    }
}
