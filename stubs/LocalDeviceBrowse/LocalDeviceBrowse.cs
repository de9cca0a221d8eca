// Stand-in for the simulator's local device-browse service (Omron.Alranor.Modules.LocalDeviceBrowse),
// which this machine does not have. The simulated devices are the lines of the file named by the
// environment variable LOCALDEVICEBROWSE_DEVICES, one device a line:
//   ipaddress,subnetmask,linklocal,mac,name,model,unitversion,port
// With the variable unset or the file missing there is no simulator, and GetService returns null.
using System;
using System.Collections.Generic;
using System.IO;

namespace Omron.Alranor.Modules.LocalDeviceBrowse
{
    public interface ILocalDeviceBrowseInfo
    {
        string IPAddress { get; }
        string SubnetMask { get; }
        string LinkLocalIPAddress { get; }
        string PhysicalAddress { get; }
        string Name { get; }
        string Model { get; }
        string UnitVersion { get; }
        string Port { get; }
    }

    public interface ILocalDeviceBrowseService
    {
        IEnumerable<ILocalDeviceBrowseInfo> EnumLocalDeviceBrowseInfo();
    }

    public static class LocalDeviceBrowseServiceManager
    {
        public static ILocalDeviceBrowseService GetService()
        {
            string file = Environment.GetEnvironmentVariable("LOCALDEVICEBROWSE_DEVICES");
            return string.IsNullOrEmpty(file) || !File.Exists(file) ? null : new FileDeviceBrowseService(file);
        }

        private class FileDeviceBrowseService : ILocalDeviceBrowseService
        {
            private readonly string mFile;

            public FileDeviceBrowseService(string file) { mFile = file; }

            public IEnumerable<ILocalDeviceBrowseInfo> EnumLocalDeviceBrowseInfo()
            {
                foreach (string line in File.ReadAllLines(mFile))
                {
                    string[] f = line.Split(',');
                    if (f.Length >= 8) yield return new DeviceInfo(f);
                }
            }
        }

        private class DeviceInfo : ILocalDeviceBrowseInfo
        {
            private readonly string[] mFields;

            public DeviceInfo(string[] fields) { mFields = fields; }

            public string IPAddress { get { return mFields[0].Trim(); } }
            public string SubnetMask { get { return mFields[1].Trim(); } }
            public string LinkLocalIPAddress { get { return mFields[2].Trim(); } }
            public string PhysicalAddress { get { return mFields[3].Trim(); } }
            public string Name { get { return mFields[4].Trim(); } }
            public string Model { get { return mFields[5].Trim(); } }
            public string UnitVersion { get { return mFields[6].Trim(); } }
            public string Port { get { return mFields[7].Trim(); } }
        }
    }
}
