/*
 * The AutoIP settings, kept in the registry under
 * HKLM\SYSTEM\CurrentControlSet\Services\OMRON_EDC_Manager\Parameters (DWORD values, times in ms),
 * and the adapters' own settings under its subkey Interfaces\<adapter id> (values Id, Active,
 * LastIPAddress). The console writes them with the service stopped; the service reads them on start.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using Microsoft.Win32;

namespace Omron.Alranor.Modules.AutoIP
{
    public class AutoIpSetting
    {
        internal const string KeyPath = @"SYSTEM\CurrentControlSet\Services\OMRON_EDC_Manager\Parameters";
        internal const string InterfacesKeyPath = KeyPath + @"\Interfaces";

        public AutoIpSetting()
        {
            LoadDefault();
        }

        public bool AutoIPEnabled { get; set; }

        /// <summary>
        /// When set, the service stays idle (ApipaEnabled) while the system's own link-local
        /// autoconfiguration is on.
        /// </summary>
        public bool IsCheckApipa { get; set; }

        public int Interval { get; set; }
        public int NicDetectionInterval { get; set; }
        public int ProbeWait { get; set; }
        public int ProbeNum { get; set; }
        public int ProbeMin { get; set; }
        public int ProbeMax { get; set; }
        public int AnnounceWait { get; set; }
        public int MaxConflicts { get; set; }
        public int SendArpRetry { get; set; }
        public int LinkDownMoratrium { get; set; }

        /// <summary>
        /// The defaults: RFC 3927's probe timing, media sensing every 500 ms, adapter detection
        /// every 3 s, no link-down moratorium.
        /// </summary>
        public void LoadDefault()
        {
            AutoIPEnabled = true;
            IsCheckApipa = true;
            Interval = 500;
            NicDetectionInterval = 3000;
            ProbeWait = 1000;
            ProbeNum = 3;
            ProbeMin = 1000;
            ProbeMax = 2000;
            AnnounceWait = 2000;
            MaxConflicts = 10;
            SendArpRetry = 3;
            LinkDownMoratrium = 0;
        }

        public void Load()
        {
            LoadDefault();
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(KeyPath))
            {
                if (key == null)
                {
                    return;
                }
                AutoIPEnabled = Read(key, "AutoIPEnabled", AutoIPEnabled ? 1 : 0) != 0;
                IsCheckApipa = Read(key, "IsCheckApipa", IsCheckApipa ? 1 : 0) != 0;
                Interval = Read(key, "Interval", Interval);
                NicDetectionInterval = Read(key, "NicDetectionInterval", NicDetectionInterval);
                ProbeWait = Read(key, "ProbeWait", ProbeWait);
                ProbeNum = Read(key, "ProbeNum", ProbeNum);
                ProbeMin = Read(key, "ProbeMin", ProbeMin);
                ProbeMax = Read(key, "ProbeMax", ProbeMax);
                AnnounceWait = Read(key, "AnnounceWait", AnnounceWait);
                MaxConflicts = Read(key, "MaxConflicts", MaxConflicts);
                SendArpRetry = Read(key, "SendArpRetry", SendArpRetry);
                LinkDownMoratrium = Read(key, "LinkDownMoratrium", LinkDownMoratrium);
            }
        }

        public void Save()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(KeyPath))
            {
                key.SetValue("AutoIPEnabled", AutoIPEnabled ? 1 : 0, RegistryValueKind.DWord);
                key.SetValue("IsCheckApipa", IsCheckApipa ? 1 : 0, RegistryValueKind.DWord);
                key.SetValue("Interval", Interval, RegistryValueKind.DWord);
                key.SetValue("NicDetectionInterval", NicDetectionInterval, RegistryValueKind.DWord);
                key.SetValue("ProbeWait", ProbeWait, RegistryValueKind.DWord);
                key.SetValue("ProbeNum", ProbeNum, RegistryValueKind.DWord);
                key.SetValue("ProbeMin", ProbeMin, RegistryValueKind.DWord);
                key.SetValue("ProbeMax", ProbeMax, RegistryValueKind.DWord);
                key.SetValue("AnnounceWait", AnnounceWait, RegistryValueKind.DWord);
                key.SetValue("MaxConflicts", MaxConflicts, RegistryValueKind.DWord);
                key.SetValue("SendArpRetry", SendArpRetry, RegistryValueKind.DWord);
                key.SetValue("LinkDownMoratrium", LinkDownMoratrium, RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// Forgets every adapter's setting (the active adapter and its last address).
        /// </summary>
        public static void ClearInterfaces()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(KeyPath, true))
            {
                if (key != null && key.OpenSubKey("Interfaces") != null)
                {
                    key.DeleteSubKeyTree("Interfaces");
                }
            }
        }

        public static IEnumerable<AutoIpInterface> GetInterfaces()
        {
            List<AutoIpInterface> interfaces = new List<AutoIpInterface>();
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(InterfacesKeyPath))
            {
                if (key != null)
                {
                    foreach (string name in key.GetSubKeyNames())
                    {
                        using (RegistryKey sub = key.OpenSubKey(name))
                        {
                            AutoIpInterface item = new AutoIpInterface((string)sub.GetValue("Id", name));
                            item.Active = Read(sub, "Active", 0) != 0;
                            IPAddress address;
                            if (IPAddress.TryParse((string)sub.GetValue("LastIPAddress", "0.0.0.0"), out address))
                            {
                                item.LastIPAddress = address;
                            }
                            interfaces.Add(item);
                        }
                    }
                }
            }
            return interfaces;
        }

        internal static int Read(RegistryKey key, string name, int defaultValue)
        {
            object value = key.GetValue(name);
            return value == null ? defaultValue : System.Convert.ToInt32(value);
        }
    }

    public class AutoIpInterface
    {
        public AutoIpInterface(string id)
        {
            Id = id;
            LastIPAddress = IPAddress.Parse("0.0.0.0");
        }

        public string Id { get; private set; }

        public bool Active { get; set; }

        /// <summary>
        /// The address the adapter held last, tried first on the next link up; 0.0.0.0 for none.
        /// </summary>
        public IPAddress LastIPAddress { get; set; }

        public void Save()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(AutoIpSetting.InterfacesKeyPath + @"\" + Id))
            {
                key.SetValue("Id", Id);
                key.SetValue("Active", Active ? 1 : 0, RegistryValueKind.DWord);
                key.SetValue("LastIPAddress", LastIPAddress.ToString());
            }
        }

        public void SaveLastIPAddress(IPAddress address)
        {
            LastIPAddress = address;
            Save();
        }
    }

    public static class AutoIpUtil
    {
        /// <summary>
        /// The adapters AutoIP serves: Ethernet adapters. (Supports(IPv4) is not asked: under Mono
        /// it is false for an adapter without an IPv4 address, which is the adapter AutoIP serves.)
        /// </summary>
        public static bool ValidateAdapter(NetworkInterface nic)
        {
            return nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet;
        }
    }

    /// <summary>
    /// An adapter as the console lists it, with the service's view of it (null when the service
    /// does not answer for it).
    /// </summary>
    public class NetworkAdapterInfo
    {
        public NetworkAdapterInfo(NetworkInterface nic)
        {
            NetworkInterface = nic;
            try
            {
                AutoIpInfo = new AutoIpInfo(nic.Id);
            }
            catch (System.Exception)
            {
                AutoIpInfo = null;
            }
        }

        public NetworkInterface NetworkInterface { get; private set; }

        public AutoIpInfo AutoIpInfo { get; private set; }

        public override string ToString()
        {
            return NetworkInterface.Name;
        }
    }
}
