/*
 * End-to-end tests that start suite programs through ProgramRun or a local shell helper. They
 * check the results in the registry, in written files, in the last output line and in the
 * GacRemove.log written to the working folder.
 */
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace Tools.Tests
{
    public class NewNetworkWindowOffTests
    {
        [Fact]
        public void CreatesTheKeyAndExitsWithOne()
        {
            const string path = @"SYSTEM\CurrentControlSet\Control\Network\NewNetworkWindowOff";
            // With false, a missing key does not throw, so each run starts with the key absent.
            Registry.LocalMachine.DeleteSubKeyTree(path, false);
            string output;
            // Exit code 1, not 0, is the expected result after the key is created.
            Assert.Equal(1, ProgramRun.Run("NewNetworkWindowOff.exe", "", null, out output));
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path))
                Assert.NotNull(key);
        }
    }

    public class LicenseHelperTests
    {
        [Fact]
        public void CreateWritesAnEncryptedLicenceFile()
        {
            string file = Path.Combine(ServiceLab.TempFolder(), "licence.dat");
            string output;
            int code = ProgramRun.Run("LicenseHelper.exe", "/method:create /key:K1 /name:Name /value:V /license:L /out:" + file, null, out output);
            Assert.Equal(0, code);
            byte[] data = File.ReadAllBytes(file);
            // The output must be whole 16-byte blocks and carry no readable XML root tag, as an
            // encrypted file would.
            Assert.Equal(0, data.Length % 16);
            Assert.DoesNotContain("<root", System.Text.Encoding.UTF8.GetString(data));
        }

        [Theory]
        [InlineData("", "Argument Error")]
        [InlineData("nocolon", "Argument Error")]
        [InlineData("/method:delete", "Argument Error")]
        [InlineData("/method:create /key:K", "Error")]
        public void BadArgumentsAreRefused(string arguments, string message)
        {
            string output;
            Assert.NotEqual(0, ProgramRun.Run("LicenseHelper.exe", arguments, null, out output));
            // Trim drops a trailing carriage return, so the comparison holds whether lines end in
            // LF or CRLF. Only the last non-empty line is compared.
            Assert.Equal(message, output.Split('\n').Select(l => l.Trim()).Last(l => l.Length > 0));
        }
    }

    public class GacRemoveTests
    {
        /// <summary>Builds a strong-named assembly and installs it into a private GAC under root.</summary>
        static string InstallProbe(string root)
        {
            File.WriteAllText(Path.Combine(root, "probe.cs"), "public class Probe {}");
            string output;
            Assert.Equal(0, Shell("sn", "-q -k key.snk", root));
            Assert.Equal(0, Shell("mcs", "-t:library -keyfile:key.snk -out:Omron.Alranor.Modules.GacProbe.dll probe.cs", root));
            Assert.Equal(0, Shell("gacutil", "-i Omron.Alranor.Modules.GacProbe.dll -root gacroot", root));
            return Directory.GetFiles(Path.Combine(root, "gacroot"), "Omron.Alranor.Modules.GacProbe.dll", SearchOption.AllDirectories).Single();
        }

        static int Shell(string program, string arguments, string folder)
        {
            var info = new System.Diagnostics.ProcessStartInfo(program, arguments) { UseShellExecute = false, WorkingDirectory = folder, RedirectStandardOutput = true };
            using (var process = System.Diagnostics.Process.Start(info))
            {
                // Output is drained before waiting so that the tool cannot block on a full pipe.
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        /// <summary>
        /// GacRemove reads Assemblies.xml from its working folder. The whereclause matches the
        /// probe's assembly name.
        /// </summary>
        static void WriteProfile(string folder, string target)
        {
            File.WriteAllText(Path.Combine(folder, "Assemblies.xml"),
                "<profile><targets whereclause=\"GacProbe\"><target path=\"" + target.TrimStart('/') + "\" file=\"*.dll\"/></targets></profile>");
        }

        [Fact]
        public void RemovesTheFoundAssembliesFromTheGac()
        {
            string folder = ServiceLab.TempFolder();
            string installed = InstallProbe(folder);
            WriteProfile(folder, Path.Combine(folder, "gacroot"));
            string output;
            Assert.Equal(0, ProgramRun.Run("GacRemove.exe", "", folder, out output));
            Assert.False(File.Exists(installed));
            string log = File.ReadAllText(Path.Combine(folder, "GacRemove.log"));
            Assert.Contains("1 Files found.", log);
            Assert.EndsWith("\tSuccess", log.Trim());
        }

        [Fact]
        public void AFileThatStaysIsAFailure()
        {
            string folder = ServiceLab.TempFolder();
            string installed = InstallProbe(folder);
            // A copy outside the GAC, nested a few folders deep, is found by the profile but is
            // not removed, so the run is expected to fail.
            string loose = Path.Combine(folder, "loose", "a", "b", "c");
            Directory.CreateDirectory(loose);
            File.Copy(installed, Path.Combine(loose, "Omron.Alranor.Modules.GacProbe.dll"));
            WriteProfile(folder, Path.Combine(folder, "loose"));
            string output;
            // On Unix, exit statuses are 0 to 255, so -1 arrives as 255. The sbyte cast turns it
            // back into -1.
            Assert.Equal(-1, (sbyte)ProgramRun.Run("GacRemove.exe", "", folder, out output));
            Assert.EndsWith("\tFailed", File.ReadAllText(Path.Combine(folder, "GacRemove.log")).Trim());
        }

        [Fact]
        public void NothingFoundIsASuccess()
        {
            string folder = ServiceLab.TempFolder();
            // The folder holds only Assemblies.xml, so no dll matches.
            WriteProfile(folder, folder);
            string output;
            Assert.Equal(0, ProgramRun.Run("GacRemove.exe", "", folder, out output));
            Assert.Contains("No File Exists.", File.ReadAllText(Path.Combine(folder, "GacRemove.log")));
        }
    }
}
