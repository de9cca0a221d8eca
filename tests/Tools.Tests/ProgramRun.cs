using System.Diagnostics;
using System.IO;

namespace Tools.Tests
{
    /// <summary>Starts one of the suite's programs from bin/ under mono, as a user would.</summary>
    static class ProgramRun
    {
        public static readonly string Bin = Path.GetFullPath(Path.Combine(typeof(ProgramRun).Assembly.Location, "../../../../bin"));

        public static int Run(string exe, string arguments, string workingDirectory, out string output)
        {
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, exe) + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = workingDirectory ?? Bin,
            };
            using (Process process = Process.Start(info))
            {
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        public static string TempFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "omron-tests-" + Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
