// Stand-in for System.EnterpriseServices.Internal.Publish, which Mono declares but does not
// implement. Only GacRemove(path) is called: the assembly at path is removed from the GAC that
// holds it (<root>/mono/gac/<name>/<version>/<file>) with Mono's gacutil.
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace GacRemove
{
    public class Publish
    {
        public void GacRemove(string path)
        {
            string fullName = AssemblyName.GetAssemblyName(path).FullName;
            DirectoryInfo gac = new FileInfo(path).Directory.Parent.Parent;
            string root = gac.Parent.Parent.FullName;
            var info = new ProcessStartInfo("gacutil", string.Format("-u \"{0}\" -root \"{1}\"", fullName, root));
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            using (Process process = Process.Start(info))
            {
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
            }
        }
    }
}
