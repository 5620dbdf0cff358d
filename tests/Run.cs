/*
 * Locates build outputs relative to the test assembly and splits captured output into lines. Mono
 * blocks until the child process exits.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace BatteryDiag.Tests
{
    // Runs a built program under Mono as a child process and keeps what it printed.
    class Run
    {
        public string Output;
        public int ExitCode;

        public static string BuildDirectory(params string[] project)
        {
            // Climbs four folders from the test assembly's base directory to the root that holds
            // src, stubs and tests.
            string root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));
            return Path.Combine(Path.Combine(root, Path.Combine(project)), "bin", "Debug", "net48");
        }

        public static Run Mono(string exe, string args, IDictionary<string, string> environment = null)
        {
            // The exe path is quoted so that a path with spaces stays one argument. Variables set
            // below override inherited ones of the same name.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + exe + "\" " + args);
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            if (environment != null)
            {
                foreach (KeyValuePair<string, string> pair in environment)
                {
                    start.EnvironmentVariables[pair.Key] = pair.Value;
                }
            }
            using (Process process = Process.Start(start))
            {
                // Output is read to the end before WaitForExit, so a child that fills the pipe
                // never waits on a reader that is itself waiting.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return new Run { Output = output, ExitCode = process.ExitCode };
            }
        }

        public static string[] Lines(string text)
        {
            // Splitting on '\n' and trimming '\r' handles both line endings, and blank lines are
            // dropped.
            return text.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(line => line.TrimEnd('\r')).ToArray();
        }
    }
}
