/*
 * Settings of the serial management service, read by the service and by the client's GetGroups
 * from SerialService\Omron.Alranor.Modules.Serial.SerialSettings.xml below %SystemFolder_Omron%
 * (the current folder where that machine variable is unset, as under Mono):
 *
 *   <Settings>
 *     <Connections><Connection group="Coupler" singleton="true"/></Connections>
 *     <Devices>
 *       <Device name="OMRON USB AbstractControl" pid="PID_00AA">
 *         <Agent name=".." class=".." assembly=".."/>
 *         <Groups><Group name="Coupler"><Product name="NX*"/></Group></Groups>
 *         <Products>
 *           <Product name="NX*"><Protocol name="toolbus" class=".." assembly=".."/></Product>
 *         </Products>
 *       </Device>
 *     </Devices>
 *   </Settings>
 *
 * A device matches by its name and a hardware key that contains pid; a product name matches a
 * pattern where "*" is any text.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Omron.Alranor.Modules.Serial.Properties;

namespace Omron.Alranor.Modules.Serial
{
    public class ServiceSettings
    {
        public ServiceSettings()
        {
            string path = System.Environment.GetEnvironmentVariable("SystemFolder_Omron", System.EnvironmentVariableTarget.Machine) + @"SerialService\Omron.Alranor.Modules.Serial.SerialSettings.xml".Replace('\\', Path.DirectorySeparatorChar);
            if (!File.Exists(path))
            {
                throw new SerialException((uint)SubCode.Service, (uint)ServiceError.SettingFileNotFound, Resources.IDS_E_SystemConfigurationNotFound);
            }
            try
            {
                XmlDocument document = new XmlDocument();
                document.XmlResolver = null;
                document.Load(path);
                XmlNode settings = document.SelectSingleNode("Settings");
                Connections = new ConnectionSettings(settings.SelectSingleNode("Connections"));
                Devices = new DeviceSettings(settings.SelectSingleNode("Devices"));
            }
            catch (System.Exception ex)
            {
                throw new SerialException((uint)SubCode.Service, (uint)ServiceError.SettingFileFormat, Resources.IDS_E_SystemConfigurationCantRead, ex);
            }
        }

        public ConnectionSettings Connections { get; private set; }

        public DeviceSettings Devices { get; private set; }

        internal static bool Matches(string pattern, string name)
        {
            return name != null && Regex.IsMatch(name, "^" + Regex.Escape(pattern).Replace(@"\*", ".*") + "$");
        }
    }

    public class ConnectionSettings
    {
        public ConnectionSettings(XmlNode node)
        {
            Connection = node.SelectNodes("Connection").Cast<XmlElement>().Select(e => new ConnectionSetting(e)).ToArray();
        }

        public ConnectionSetting[] Connection { get; private set; }

        public string[] GetGroupNames()
        {
            return Connection.Select(c => c.Group).ToArray();
        }
    }

    public class ConnectionSetting
    {
        public ConnectionSetting(XmlElement element)
        {
            Group = element.GetAttribute("group");
            // Only "false" turns the arbitration off: one device of the group is accepted at a time.
            Singleton = element.GetAttribute("singleton").ToLowerInvariant() != "false";
        }

        public string Group { get; private set; }

        public bool Singleton { get; private set; }
    }

    public class DeviceSettings
    {
        private readonly DeviceSetting[] devices;

        public DeviceSettings(XmlNode node)
        {
            devices = node.SelectNodes("Device").Cast<XmlElement>().Select(e => new DeviceSetting(e)).ToArray();
        }

        /// <summary>
        /// The group of the first device setting that lists the product, or null (unsupported).
        /// </summary>
        public string GetGroupName(string productName)
        {
            return devices.SelectMany(d => d.Groups)
                .Where(g => g.Products.Any(p => ServiceSettings.Matches(p, productName)))
                .Select(g => g.Name).FirstOrDefault();
        }

        /// <summary>
        /// The groups of the device, or null when no device setting matches.
        /// </summary>
        public string[] GetGroupNames(string deviceName, string hardwareKey)
        {
            DeviceSetting device = Find(deviceName, hardwareKey);
            return device == null ? null : device.Groups.Select(g => g.Name).ToArray();
        }

        public AgentSetting GetAgentSetting(string deviceName, string hardwareKey)
        {
            DeviceSetting device = Find(deviceName, hardwareKey);
            return device == null ? null : device.Agent;
        }

        /// <summary>
        /// The first product setting whose name matches, or null.
        /// </summary>
        public ProductSetting GetProduct(string productName)
        {
            return devices.SelectMany(d => d.Products).FirstOrDefault(p => ServiceSettings.Matches(p.Name, productName));
        }

        private DeviceSetting Find(string deviceName, string hardwareKey)
        {
            return devices.FirstOrDefault(d => d.Name == deviceName && hardwareKey != null &&
                hardwareKey.ToUpperInvariant().Contains(d.Pid.ToUpperInvariant()));
        }
    }

    public class DeviceSetting
    {
        public DeviceSetting(XmlElement element)
        {
            Name = element.GetAttribute("name");
            Pid = element.GetAttribute("pid");
            Agent = new AgentSetting((XmlElement)element.SelectSingleNode("Agent"));
            Groups = element.SelectNodes("Groups/Group").Cast<XmlElement>().Select(e => new GroupSetting(e)).ToArray();
            Products = element.SelectNodes("Products/Product").Cast<XmlElement>().Select(e => new ProductSetting(e)).ToArray();
        }

        public string Name { get; private set; }

        public string Pid { get; private set; }

        public AgentSetting Agent { get; private set; }

        public GroupSetting[] Groups { get; private set; }

        public ProductSetting[] Products { get; private set; }
    }

    public class GroupSetting
    {
        public GroupSetting(XmlElement element)
        {
            Name = element.GetAttribute("name");
            Products = element.SelectNodes("Product").Cast<XmlElement>().Select(e => e.GetAttribute("name")).ToArray();
        }

        public string Name { get; private set; }

        /// <summary>
        /// Product name patterns.
        /// </summary>
        public string[] Products { get; private set; }
    }

    /// <summary>
    /// A plug-in class: Name, Class and the Assembly file beside the service exe.
    /// </summary>
    public class AgentSetting
    {
        public AgentSetting(XmlElement element)
        {
            Name = element.GetAttribute("name");
            Class = element.GetAttribute("class");
            Assembly = element.GetAttribute("assembly");
        }

        public string Name { get; private set; }

        public string Class { get; private set; }

        public string Assembly { get; private set; }
    }

    public class ProtocolSetting : AgentSetting
    {
        public ProtocolSetting(XmlElement element)
            : base(element)
        {
        }
    }

    public class ProductSetting
    {
        public ProductSetting(XmlElement element)
        {
            Name = element.GetAttribute("name");
            Protocols = element.SelectNodes("Protocol").Cast<XmlElement>().Select(e => new ProtocolSetting(e)).ToArray();
        }

        public string Name { get; private set; }

        /// <summary>
        /// The connections of the product's agents; the first is the default.
        /// </summary>
        public ProtocolSetting[] Protocols { get; private set; }
    }
}
