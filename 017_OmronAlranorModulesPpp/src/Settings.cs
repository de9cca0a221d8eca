/*
 * Loads the PPP service's XML settings file into a tree of read-only objects: connection groups
 * with a singleton flag, devices with their agent class and product groups, and IP routing entries
 * with gateways. PppSettings locates the file, selects the Settings root and hands it to each
 * section's constructor, which walks its child elements. Lookups such as group name or IP routing
 * id search devices, then groups, then product name patterns, returning the first match or
 * null/-1. Parameterless constructors build a one-entry default instead of reading XML, and
 * numeric attributes stay strings until read.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml;
using Omron.Alranor.Modules.Ppp.Properties;

namespace Omron.Alranor.Modules.Ppp
{

    /// <summary>
    /// 
    /// </summary>
    public class PppSettings
    {
        private ConnectionSettings connections;
        private DeviceSettings devices;
        private IPRoutingSettings iproutings;

        /// <summary>
        /// <see cref="Omron.Alranor.Modules.Ppp.PppSettings"/> クラスの新しいインスタンスを初期化します。
        /// </summary>
        public PppSettings()
        {
            PppLogger.SettingsTrace.Trace("PppSettings Loading xml file.");
            // 設定ファイル読み込み
            string getPath = System.Environment.GetEnvironmentVariable("SystemFolder_Omron", System.EnvironmentVariableTarget.Machine) + @"PppService\Omron.Alranor.Modules.Ppp.PppSettings.xml".Replace('\\', System.IO.Path.DirectorySeparatorChar);

            // A missing file is reported as SettingFileNotFound; this throw is outside the try, so
            // it is not rewrapped as a format error.
            if (false == System.IO.File.Exists(getPath))
            {
                // 存在を確認できなかった場合は例外を返却する
                throw new PppException((uint)SubCode.Service, (uint)ServiceError.SettingFileNotFound, Resources.IDS_E_SystemConfigurationNotFound);
            }
            try
            {
                XmlDataDocument settingsDocument = new XmlDataDocument();
                // With no resolver, external DTDs and entities referenced by the file are not
                // fetched while loading.
                settingsDocument.XmlResolver = null;
                settingsDocument.Load(getPath);

                // Selected relative to the document, so the root element must be named Settings;
                // otherwise node is null and the first section constructor throws. Each section
                // constructor also requires its own container element. Any such failure, or
                // malformed XML, is reported by the catch as SettingFileFormat with the original
                // as the inner exception.
                XmlNode node = settingsDocument.SelectSingleNode(@"Settings");
                this.connections = new ConnectionSettings(node);
                this.devices = new DeviceSettings(node);
                this.iproutings = new IPRoutingSettings(node);
            }
            catch (System.Exception excep)
            {
                // 例外を再スローする
                throw new PppException((uint)SubCode.Service, (uint)ServiceError.SettingFileFormat, Resources.IDS_E_SystemConfigurationCantRead, excep);
            }
            PppLogger.SettingsTrace.Trace("PppSettings Loaded xml file.");
        }

        /// <summary>
        /// 
        /// </summary>
        public ConnectionSettings Connections
        {
            get
            {
                return this.connections;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public DeviceSettings Devices
        {
            get
            {
                return this.devices;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public IPRoutingSettings IPRoutings
        {
            get
            {
                return this.iproutings;
            }
        }

    }
    /// <summary>
    /// Settings
    /// </summary>
    public class ConnectionSettings
    {
        /// <summary>
        /// Starts empty: the XML constructor adds only what it finds, and the parameterless one
        /// adds a single default.
        /// </summary>
        private List<ConnectionSetting> connection = new List<ConnectionSetting>();

        /// <summary>
        /// 
        /// </summary>
        public ConnectionSettings()
        {
            this.connection.Clear();
            // Default: one connection for group "PLC" with singleton set.
            this.connection.Add(new ConnectionSetting());
        }

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="parent"></param>
        public ConnectionSettings(XmlNode parent)
        {
            // The Connections element must exist, or node is null and SelectNodes throws. Zero
            // Connection children leave the list empty rather than falling back to the default.
            XmlNode node = parent.SelectSingleNode(@"Connections");
            XmlNodeList nodes = node.SelectNodes(@"Connection");
            foreach (XmlNode n in nodes)
            {
                this.connection.Add(new ConnectionSetting(n));
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public ConnectionSetting[] Connection
        {
            get
            {
                // Returns a new array on each read, so callers cannot change the stored list.
                return this.connection.ToArray();
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public string[] GetGroupNames()
        {
            // Names come back in file order with duplicates kept; a Connection without a group
            // attribute contributes an empty string, since GetAttribute returns that for a missing
            // attribute.
            List<string> names = new List<string>();
            foreach (ConnectionSetting setting in this.connection)
            {
                names.Add(setting.Group);
            }
            return names.ToArray();
        }
    }
    /// <summary>
    /// 
    /// </summary>
    public class ConnectionSetting
    {
        private string group;
        private bool singleton = true;

        /// <summary>
        /// 
        /// </summary>
        public ConnectionSetting()
        {
            this.group = "PLC";
            this.singleton = true;

        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="xn"></param>
        public ConnectionSetting(XmlNode xn)
        {
            XmlElement xe = (XmlElement)xn;
            this.group = xe.GetAttribute("group");
            // Singleton is true unless the attribute reads "false" in any letter case: "False"
            // gives false, while a missing attribute or "no" gives true.
            this.singleton = xe.GetAttribute("singleton").ToLowerInvariant() != "false";
            return;
        }

        /// <summary>
        /// 
        /// </summary>
        public string Group
        {
            get
            {
                return this.group;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public bool Singleton
        {
            get
            {
                return this.singleton;
            }
        }

    }

    /// <summary>
    /// 
    /// </summary>
    public class DeviceSettings
    {
        private List<DeviceSetting> device = new List<DeviceSetting>();

        /// <summary>
        /// 
        /// </summary>
        public DeviceSettings()
        {
            this.device.Clear();
            this.device.Add(new DeviceSetting());
        }

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="parent"></param>
        public DeviceSettings(XmlNode parent)
        {
            // As with connections, the Devices element is required, and one with no Device
            // children yields no devices.
            XmlNode node = parent.SelectSingleNode(@"Devices");
            XmlNodeList nodes = node.SelectNodes(@"Device");
            foreach (XmlNode n in nodes)
            {
                this.device.Add(new DeviceSetting(n));
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public DeviceSetting[] Device
        {
            get
            {
                return this.device.ToArray();
            }
        }

        /// <summary>
        /// デバイス名とハードウェアキーのペアから、AgentSettingを取得します。
        /// </summary>
        /// <param name="deviceName">デバイス名(FriendlyName)</param>
        /// <param name="hardwareKey">ハードウェアキー</param>
        /// <returns>見つかった場合は<see cref="AgentSetting"/>保持するインスタンス。見つからなかった場合はnull。</returns>
        public AgentSetting GetAgentSetting(string deviceName, string hardwareKey)
        {
            // Devices are tried in file order. The first whose Name equals deviceName exactly and
            // whose Pid occurs anywhere in hardwareKey wins, e.g. Pid "0088" matches a key
            // "ABC0088XYZ", and an empty Pid matches every key. An empty list reaches the same
            // null return as no match.
            if (this.device.Count > 0)
            {
                foreach (DeviceSetting d in this.device)
                {
                    // デバイス名と、pidに適合するかどうか判別する
                    if ((d.Name == deviceName) && (hardwareKey.Contains(d.Pid)))
                    {
                        // Returns the AgentSetting held by that device, built once when it was
                        // loaded.
                        return d.Argent;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// プロダクト名から、グループ名を取得します。
        /// </summary>
        /// <param name="ProductName">GetString_Productで取得したプロダクト名。</param>
        /// <returns>対応するグループ名。見つからなかった場合はnull。</returns>
        public string GetGroupName(string ProductName)
        {
            // Unlike GetAgentSetting, device name and Pid are ignored here: the first device whose
            // groups hold a product pattern matching ProductName supplies the group name.
            if (this.device.Count > 0)
            {
                foreach (DeviceSetting d in this.device)
                {
                    string groupName = d.GetGroupName(ProductName);
                    if (groupName != null)
                    {
                        return groupName;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// デバイス名、ハードウェアキーのペアからグループ名取得
        /// </summary>
        /// <param name="DeviceName"></param>
        /// <param name="hardwareKey"></param>
        /// <returns></returns>
        public string[] GetGroupNames(string DeviceName, string hardwareKey)
        {
            // Uses the same name-and-Pid match as GetAgentSetting and returns all group names of
            // the first matching device. It returns null when no device matches, or when that
            // device has no groups.
            if (this.device.Count > 0)
            {
                foreach (DeviceSetting d in this.device)
                {
                    // デバイス名と、pidに適合するかどうか判別する
                    if ((d.Name == DeviceName) && (hardwareKey.Contains(d.Pid)))
                    {
                        return d.GetGroupNames();
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// プロダクト名からIPRoutingIdを取得する。
        /// </summary>
        /// <param name="ProductName"></param>
        /// <returns></returns>
        public int GetIPRoutingId(string ProductName)
        {
            // -1 means not found. A device whose matching product has no iprouting value also
            // yields -1, so the search moves on to the next device. E.g. if the first device's
            // product lacks iprouting and the second's says "2", the result is 2.
            if (this.device.Count > 0)
            {
                foreach (DeviceSetting d in this.device)
                {
                    int id = d.GetIPRoutingId(ProductName);
                    if (id != -1)
                    {
                        return id;
                    }
                }
            }
            return -1;
        }
    }

    /// <summary>
    /// 
    /// </summary>
    public class DeviceSetting
    {
        /// <summary>
        /// 
        /// </summary>
        public DeviceSetting()
        {
            // Used when no XML is read: one device with this name and Pid, the default agent and
            // the default "PLC" group.
            this.Name = "OMRON USB DirectLine";
            this.Pid = "0088";

            this.Argent = new AgentSetting();
            this.Groups = new GroupSettings();
            return;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="xn"></param>
        public DeviceSetting(XmlNode xn)
        {
            XmlElement xe = (XmlElement)xn;
            this.Name = xe.GetAttribute("name");
            this.Pid = xe.GetAttribute("pid");
            // The Agent and Groups child elements of the Device element are both required; a
            // missing one throws during loading.
            this.Argent = new AgentSetting(xe);
            this.Groups = new GroupSettings(xe);
            return;
        }

        /// <summary>
        /// 
        /// </summary>
        public string Name
        {
            get;
            private set;
        }

        /// <summary>
        /// 
        /// </summary>
        public string Pid
        {
            get;
            private set;
        }

        /// <summary>
        /// 
        /// </summary>
        public AgentSetting Argent
        {
            get;
            private set;
        }

        /// <summary>
        /// 
        /// </summary>
        public GroupSettings Groups
        {
            get;
            private set;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="ProductName"></param>
        /// <returns></returns>
        public string GetGroupName(string ProductName)
        {
            if (this.Groups == null)
            {
                return null;
            }
            return this.Groups.GetGroupName(ProductName);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public string[] GetGroupNames()
        {
            if (this.Groups == null)
            {
                return null;
            }
            return this.Groups.GetGroupNames();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="ProductName"></param>
        /// <returns></returns>
        public int GetIPRoutingId(string ProductName)
        {
            if (this.Groups == null)
            {
                return -1;
            }
            return this.Groups.GetIPRoutingId(ProductName);
        }
    }

    /// <summary>
    /// 
    /// </summary>
    public class AgentSetting
    {
        private string name;
        private string classname;
        private string assembly;

        /// <summary>
        /// 
        /// </summary>
        public AgentSetting()
        {
            // Default agent name, class and assembly paired with the default device.
            this.name = "PppUsbAgent";
            this.classname = "Omron.Alranor.Modules.Ppp.PppUsbAgent";
            this.assembly = "Omron.Alranor.Modules.Ppp.PppUsbAgent.dll";
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="parent"></param>
        public AgentSetting(XmlNode parent)
        {
            // Agent must be a direct child element; if it is absent, xe is null and reading its
            // attributes throws, which PppSettings reports as a format error. Missing attributes
            // become empty strings.
            XmlElement xe = (XmlElement)parent.SelectSingleNode(@"Agent");
            this.name = xe.GetAttribute("name");
            this.classname = xe.GetAttribute("class");
            this.assembly = xe.GetAttribute("assembly");
        }

        /// <summary>
        /// 
        /// </summary>
        public string Name
        {
            get
            {
                return this.name;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public string Class
        {
            get
            {
                return this.classname;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public string Assembly
        {
            get
            {
                return this.assembly;
            }
        }
    }

    /// <summary>
    /// 
    /// </summary>
    public class GroupSettings
    {
        private List<GroupSetting> group = new List<GroupSetting>();

        /// <summary>
        /// 
        /// </summary>
        public GroupSettings()
        {
            this.group.Clear();
            this.group.Add(new GroupSetting());
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="parent"></param>
        public GroupSettings(XmlNode parent)
        {
            // The Groups element is required; with no Group children the list stays empty and
            // GetGroupNames returns null.
            XmlNode node = parent.SelectSingleNode(@"Groups");
            XmlNodeList nodes = node.SelectNodes(@"Group");
            foreach (XmlNode n in nodes)
            {
                this.group.Add(new GroupSetting(n));
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public GroupSetting[] Group
        {
            get
            {
                return this.group.ToArray();
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="ProductName"></param>
        /// <returns></returns>
        public string GetGroupName(string ProductName)
        {
            // Groups are tried in file order. The first group with any product pattern matching
            // ProductName wins, and its Name is returned.
            if (this.group.Count > 0)
            {
                foreach (GroupSetting setting in this.group)
                {
                    if (setting.GetProduct(ProductName) != null)
                    {
                        return setting.Name;
                    }
                }
            }
            return null;
        }
        
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public string[] GetGroupNames()
        {
            // Returns null rather than an empty array when there are no groups.
            if (this.group.Count > 0)
            {
                List<string> names = new List<string>();
                foreach (GroupSetting setting in this.group)
                {
                    names.Add(setting.Name);
                }
                return names.ToArray();
            }
            return null;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="ProductName"></param>
        /// <returns></returns>
        public int GetIPRoutingId(string ProductName)
        {
            // Stops at the first group with a matching product and returns that product's
            // IPRouting as it is, even -1. Only DeviceSettings.GetIPRoutingId moves on to other
            // entries after a -1.
            if (this.group.Count > 0)
            {
                foreach (GroupSetting setting in this.group)
                {
                    ProductSetting product = setting.GetProduct(ProductName);
                    if (product != null)
                    {
                        return product.IPRouting;
                    }
                }
            }
            return -1;
        }
    }

    /// <summary>
    /// 
    /// </summary>
    public class GroupSetting
    {
        private string name;
        private List<ProductSetting> product = new List<ProductSetting>();

        /// <summary>
        /// 
        /// </summary>
        public GroupSetting()
        {
            // Default group "PLC" holding the default product pattern "SYSMAC-NJ".
            this.name = @"PLC";
            this.product.Clear();
            this.product.Add(new ProductSetting());
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="xn"></param>
        public GroupSetting(XmlNode xn)
        {
            XmlElement xe = (XmlElement)xn;
            this.name = xe.GetAttribute("name");
            // Product elements are read directly under this Group element; a group with none
            // matches no product name.
            XmlNodeList nodes = xn.SelectNodes(@"Product");
            foreach (XmlNode n in nodes)
            {
                this.product.Add(new ProductSetting(n));
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public string Name
        {
            get
            {
                return this.name;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public ProductSetting[] Product
        {
            get
            {
                return this.product.ToArray();
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="ProductName"></param>
        /// <returns></returns>
        public ProductSetting GetProduct(string ProductName)
        {

            if (this.product.Count > 0)
            {
                foreach (ProductSetting setting in this.product)
                {
                    // 正規表現に置き換える("." => ".?", "*" => ".*")
                    string regText = setting.Name.Replace(".", ".?");
                    // "." is replaced before "*", because the "." that the "*" rule inserts would
                    // otherwise become ".?", giving ".?*", which Regex rejects as a nested
                    // quantifier. E.g. "NJ.5" becomes "NJ.?5" and "NJ*" becomes "NJ.*"; any other
                    // character passes through as regex syntax.
                    regText = regText.Replace("*", ".*");

                    // IsMatch is not anchored, so the pattern may match anywhere: "SYSMAC-NJ"
                    // matches "SYSMAC-NJ501". An invalid pattern throws ArgumentException, and a
                    // null ProductName throws ArgumentNullException.
                    if (Regex.IsMatch(ProductName, regText))
                    {
                        return setting;
                    }
                }
            }
            return null;
        }
    }

    /// <summary>
    /// 
    /// </summary>
    public class ProductSetting
    {
        private string name;
        private string iprouting;
        /// <summary>
        /// 
        /// </summary>
        public ProductSetting()
        {
            // The default product leaves iprouting null, so its IPRouting is -1.
            this.name = @"SYSMAC-NJ";
            return;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="xn"></param>
        public ProductSetting(XmlNode xn)
        {
            XmlElement xe = (XmlElement)xn;
            this.name = xe.GetAttribute("name");
            this.iprouting = xe.GetAttribute("iprouting");
            return;
        }

        /// <summary>
        /// 
        /// </summary>
        public string Name
        {
            get
            {
                return this.name;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public int IPRouting
        {
            get
            {
                // A missing or empty iprouting attribute means -1. Any other text is parsed on
                // each read, so a non-numeric value throws FormatException here rather than when
                // the file is loaded.
                if ((this.iprouting == null) || (this.iprouting == ""))
                {
                    return -1;
                }

                return int.Parse(this.iprouting);
            }
        }
    }




    /// <summary>
    /// 
    /// </summary>
    public class IPRoutingSettings
    {
        private List<IPRoutingSetting> iproutings = new List<IPRoutingSetting>();

        /// <summary>
        /// 
        /// </summary>
        public IPRoutingSettings()
        {
            this.iproutings.Clear();
            this.iproutings.Add(new IPRoutingSetting());
        }

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="parent"></param>
        public IPRoutingSettings(XmlNode parent)
        {
            // The IPRoutings element is required; each IPRouting child becomes one entry in file
            // order.
            XmlNode node = parent.SelectSingleNode(@"IPRoutings");
            XmlNodeList nodes = node.SelectNodes(@"IPRouting");
            foreach (XmlNode n in nodes)
            {
                this.iproutings.Add(new IPRoutingSetting(n));
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public IPRoutingSetting[] IPRouting
        {
            get
            {
                return this.iproutings.ToArray();
            }
        }


    }

    /// <summary>
    /// 
    /// </summary>
    public class IPRoutingSetting
    {
        private string id;
        private string metric;
        private string samplinginterval;
        private List<GatewaySetting> gateways = new List<GatewaySetting>();
        /// <summary>
        /// 
        /// </summary>
        public IPRoutingSetting()
        {
            this.gateways.Clear();
            this.gateways.Add(new GatewaySetting());
            // Defaults: id 0, metric 100, sampling interval 5000 and one default gateway.
            this.id = "0";
            this.metric = "100";
            this.samplinginterval = "5000";

            return;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="xn"></param>
        public IPRoutingSetting(XmlNode xn)
        {
            XmlElement xe = (XmlElement)xn;
            this.id = xe.GetAttribute("id");
            this.metric = xe.GetAttribute("metric");
            this.samplinginterval = xe.GetAttribute("samplinginterval");
            // Gateway elements are read directly under this IPRouting element, in file order.
            XmlNodeList nodes = xn.SelectNodes(@"Gateway");
            foreach (XmlNode n in nodes)
            {
                this.gateways.Add(new GatewaySetting(n));
            }
            return;
        }

        /// <summary>
        /// 
        /// </summary>
        public GatewaySetting[] Gateways
        {
            get
            {
                return this.gateways.ToArray();
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public int ID
        {
            get
            {
                // Parsed on every read. A missing attribute yields an empty string, and int.Parse
                // then throws FormatException, as it also does for Metric and SamplingInterval.
                return int.Parse(this.id);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public int Metric
        {
            get
            {
                return int.Parse(this.metric);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public int SamplingInterval
        {
            get
            {
                return int.Parse(this.samplinginterval);
            }
        }
    }

    /// <summary>
    /// 
    /// </summary>
    public class GatewaySetting
    {

        private string name;

        /// <summary>
        /// 
        /// </summary>
        public GatewaySetting()
        {
            // Default gateway name, paired with the default routing entry.
            this.name = @"Gateway.EIP";
            return;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="xn"></param>
        public GatewaySetting(XmlNode xn)
        {
            XmlElement xe = (XmlElement)xn;
            this.name = xe.GetAttribute("name");
            return;
        }

        /// <summary>
        /// 
        /// </summary>
        public string Name
        {
            get
            {
                return this.name;
            }
        }
    }
}
