/*
 * Starts a built program under mono from the test assembly's folder, writes the given standard
 * input and returns its exit code, output and error text. NewFolder gives each caller a fresh
 * temporary folder. Parallel test runs are turned off for the whole assembly, so tests run one at
 * a time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Program.Tests
{
    /// <summary>
    /// Runs one of the built programs under mono, as a user runs it.
    /// </summary>
    internal class ProcessRunner
    {
        public int ExitCode;
        public string Output;
        public string Error;

        public static ProcessRunner Run(string program, string input, params string[] args)
        {
            // Each argument is wrapped in double quotes, so a path containing spaces stays one
            // argument.
            var startInfo = new ProcessStartInfo("mono")
            {
                Arguments = "\"" + Path.Combine(Path.GetDirectoryName(typeof(ProcessRunner).Assembly.Location), program) + "\" " + string.Join(" ", Array.ConvertAll(args, a => "\"" + a + "\"")),
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (Process process = Process.Start(startInfo))
            {
                // Standard error is read in the background while standard output is read to the
                // end, so neither pipe can fill up and stall the child while the other one is
                // being read.
                Task<string> error = process.StandardError.ReadToEndAsync();
                process.StandardInput.Write(input ?? string.Empty);
                // Closing standard input gives the program end of file after the supplied lines,
                // so a further read gets no data rather than waiting.
                process.StandardInput.Close();
                string output = process.StandardOutput.ReadToEnd();
                // A program still running after two minutes fails the test instead of hanging it.
                Assert.True(process.WaitForExit(120000), program + " did not exit");
                return new ProcessRunner { ExitCode = process.ExitCode, Output = output, Error = error.Result };
            }
        }

        public static string NewFolder()
        {
            // The "N" format gives 32 hex digits with no dashes, so each folder name is new and
            // contains only letters and digits.
            string folder = Path.Combine(Path.GetTempPath(), "ProgramTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
