using System;
using System.IO;

namespace DormeTec
{
    /// <summary>
    /// Reads KEY=VALUE lines under [section] headers of an ini file; names are matched without
    /// regard to case.
    /// </summary>
    class CIINIFile
    {
        private readonly string mPath;

        public CIINIFile(string path)
        {
            mPath = path;
        }

        /// <summary>
        /// Returns the value of key in [section], or null when the section or the key is missing.
        /// </summary>
        public string Read(string key, string section)
        {
            string currentSection = null;
            foreach (string raw in File.ReadAllLines(mPath))
            {
                string line = raw.Trim();
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    currentSection = line.Substring(1, line.Length - 2).Trim();
                }
                else if (equals > 0 && string.Equals(currentSection, section, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(line.Substring(0, equals).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    return line.Substring(equals + 1).Trim();
                }
            }
            return null;
        }
    }
}
