/*
 * Runs a suite program from ServiceLab.Bin under mono and returns its exit code along with
 * everything it wrote to standard output.
 */
using System.Diagnostics;
using System.IO;

namespace Tools.Tests
{
    /// <summary>Starts one of the suite's programs from bin/ under mono, as a user would.</summary>
    static class ProgramRun
    {
        public static int Run(string exe, string arguments, string workingDirectory, out string output)
        {
            // The exe path is quoted so that a bin path with spaces stays one argument. A null
            // working directory means bin itself.
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(ServiceLab.Bin, exe) + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = workingDirectory ?? ServiceLab.Bin,
            };
            using (Process process = Process.Start(info))
            {
                // Output is read to the end before waiting, because a child blocked on a full pipe
                // would never exit.
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }
}
