// Part of the device stand-ins (compiled into stubs/SerialDevice and stubs/DirectLineDevice): a
// device plugged in or out as Windows' device tree shows it to the setupapi stand-in, that is, its
// line in the device list ($OMRON_DEVICE_LIST, default /tmp/omron-devices.list; the format is in
// stubs/native/setupapi/setupapi.c) and its values under HKLM\SYSTEM\CurrentControlSet\Enum\<instance
// id>\Device Parameters in Mono's registry (run with the MONO_REGISTRY_PATH of the service).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;

static class DeviceList
{
    static string FileName
    {
        get
        {
            string file = Environment.GetEnvironmentVariable("OMRON_DEVICE_LIST");
            return string.IsNullOrEmpty(file) ? "/tmp/omron-devices.list" : file;
        }
    }

    public static string ParametersKey(string id)
    {
        return @"SYSTEM\CurrentControlSet\Enum\" + id + @"\Device Parameters";
    }

    /// <summary>
    /// Plugs the device in: its values (name, value, ...) and DeviceStatus 1 (enabled), then its
    /// line (class|instance id|description|friendly name|driver|mfg|service) marked present.
    /// </summary>
    public static void Plug(string line, params object[] values)
    {
        string id = line.Split('|')[1];
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ParametersKey(id)))
        {
            for (int i = 0; i < values.Length; i += 2)
            {
                key.SetValue((string)values[i], values[i + 1]);
            }
            key.SetValue("DeviceStatus", 1);
            // Mono writes the registry out seconds later unless flushed; the list's readers come sooner.
            key.Flush();
        }
        Set(id, line + "|present");
    }

    /// <summary>
    /// Unplugs the device: DeviceStatus 2 (disabled), as its driver leaves it, and its line marked
    /// absent; false when it is not in the list.
    /// </summary>
    public static bool Unplug(string id)
    {
        string line = Lines().FirstOrDefault(l => HasId(l, id));
        if (line == null)
        {
            return false;
        }
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ParametersKey(id)))
        {
            key.SetValue("DeviceStatus", 2);
            key.Flush();
        }
        Set(id, line.Substring(0, line.LastIndexOf('|') + 1) + "absent");
        return true;
    }

    /// <summary>
    /// Replaces the device's line in the list, or adds it.
    /// </summary>
    static void Set(string id, string line)
    {
        List<string> lines = Lines();
        int index = lines.FindIndex(l => HasId(l, id));
        if (index < 0) lines.Add(line); else lines[index] = line;
        File.WriteAllLines(FileName, lines);
    }

    static List<string> Lines()
    {
        return File.Exists(FileName) ? File.ReadAllLines(FileName).ToList() : new List<string>();
    }

    static bool HasId(string line, string id)
    {
        return string.Equals(line.Split('|').ElementAtOrDefault(1), id, StringComparison.OrdinalIgnoreCase);
    }
}
