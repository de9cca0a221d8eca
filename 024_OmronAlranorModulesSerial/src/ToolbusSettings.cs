/*
 * Loads the serial port and target configuration from one XML file in the folder named by a
 * machine-level environment variable. The constructor reads the Settings element's attribute and
 * child elements into privately set properties. It then builds a TargetSetting for each Target
 * element, and each TargetSetting builds a ProtocolTypeSetting for each ProtocolType element
 * beneath it. All reading happens in the constructor, and it either completes or throws a
 * SerialException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Xml;
using Omron.Alranor.Modules.Serial.Properties;
using System.Reflection;

namespace Omron.Alranor.Modules.Serial
{
    public class ToolbusSettings
    {
        public ToolbusSettings()
        {
            /*--------------------------------------------------------------
             * 設定ファイルパス生成
             *-------------------------------------------------------------*/
            string path = Environment.GetEnvironmentVariable("SystemFolder_Omron", EnvironmentVariableTarget.Machine) +
                          ("SerialService" + @"\" + "Omron.Alranor.Modules.Serial.Toolbus.xml").Replace('\\', Path.DirectorySeparatorChar);

            // The variable's value is joined to the relative path with no separator added, so it
            // must end in one; backslashes in the relative part are switched to the platform
            // separator.
            if (!File.Exists(path))
            {
                // Code 0x101 (1 << 8 | 0x01) means the file is missing, as distinct from 0x102 for
                // a file that exists but cannot be read or parsed.
                throw new SerialException(0x00, 1 << 8 | 0x01, Resources.IDS_E_SystemConfigurationNotFound);
            }

            /*--------------------------------------------------------------
             * 設定値の読み込み
             *-------------------------------------------------------------*/
            try
            {
                XmlDataDocument xmlDoc = new XmlDataDocument();
                // With a null resolver, the loader does not fetch external DTDs or entities that
                // the file refers to.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(path);

                // Settings must be the document element; if it is not, settings is null, the next
                // lines throw, and the catch turns that into code 0x102.
                XmlNode settings = xmlDoc.SelectSingleNode("Settings");

                XmlElement se = settings as XmlElement;
                this.Name = se.GetAttribute("name");
                this.Handshake = this.GetHandshake(settings);

                this.BaudRate = this.GetBaudRate(settings);
                this.Parity = this.GetParity(settings);
                this.DataBits = this.GetDataBits(settings);
                this.StopBits = this.GetStopBits(settings);

                this.Retry = this.GetRetry(settings);

                List<TargetSetting> targets = new List<TargetSetting>();
                XmlNodeList setting = settings.SelectNodes("Target");
                // Target elements are taken in document order, and if there are none the result is
                // an empty array rather than null.
                foreach (XmlNode target in setting)
                {
                    TargetSetting t = new TargetSetting(target);
                    targets.Add(t);
                }
                this.Targets = targets.ToArray();
            }
            catch (Exception e)
            {
                // The caught exception is passed along as the inner exception, so the cause of a
                // 0x102 error stays visible.
                throw new SerialException(0x00, 1 << 8 | 0x02, Resources.IDS_E_SystemConfigurationCantRead, e);
            }
        }

        public string Name
        {
            get;
            private set;
        }

        public Handshake Handshake
        {
            get;
            private set;
        }

        public int BaudRate
        {
            get;
            private set;
        }

        public Parity Parity
        {
            get;
            private set;
        }

        public int DataBits
        {
            get;
            private set;
        }

        public StopBits StopBits
        {
            get;
            private set;
        }

        public int Retry
        {
            get;
            private set;
        }

        public TargetSetting[] Targets
        {
            get;
            private set;
        }

        /// <summary>
        /// Each Get helper reads the value attribute of the named child of Settings. A missing
        /// element or an unparsable value throws, and the constructor reports either case as code
        /// 0x102.
        /// </summary>
        private Handshake GetHandshake(XmlNode xn)
        {
            XmlElement element = xn.SelectSingleNode("Handshake") as XmlElement;
            // Enum.Parse accepts a member name or its number as text and is case-sensitive by
            // default, so for example value="None" works.
            return (Handshake)Enum.Parse(typeof(Handshake), element.GetAttribute("value"));
        }

        private int GetBaudRate(XmlNode xn)
        {
            XmlElement element = xn.SelectSingleNode("BaudRate") as XmlElement;
            return int.Parse(element.GetAttribute("value"));
        }

        private Parity GetParity(XmlNode xn)
        {
            XmlElement element = xn.SelectSingleNode("Parity") as XmlElement;
            return (Parity)Enum.Parse(typeof(Parity), element.GetAttribute("value"));
        }

        private int GetDataBits(XmlNode xn)
        {
            XmlElement element = xn.SelectSingleNode("DataBits") as XmlElement;
            return int.Parse(element.GetAttribute("value"));
        }

        private StopBits GetStopBits(XmlNode xn)
        {
            XmlElement element = xn.SelectSingleNode("StopBits") as XmlElement;
            return (StopBits)Enum.Parse(typeof(StopBits), element.GetAttribute("value"));
        }

        private int GetRetry(XmlNode xn)
        {
            XmlElement element = xn.SelectSingleNode("Retry") as XmlElement;
            return int.Parse(element.GetAttribute("value"));
        }
    }

    /// <summary>
    /// Holds one Target element: its name, the header code that Toolbus matches against the first
    /// byte of a frame, and its protocol types.
    /// </summary>
    public class TargetSetting
    {
        public TargetSetting(XmlNode xn)
        {
            XmlElement s = (XmlElement)xn;
            this.Name = s.GetAttribute("name");
            // byte.Parse reads decimal text from 0 to 255, so headercode="16" means 0x10; hex
            // notation or a missing attribute throws.
            this.Headercode = byte.Parse(s.GetAttribute("headercode"));

            List<ProtocolTypeSetting> protocolTypes = new List<ProtocolTypeSetting>();
            // Only the direct ProtocolType children of this Target are selected.
            XmlNodeList setting = xn.SelectNodes("ProtocolType");
            foreach (XmlNode node in setting)
            {
                ProtocolTypeSetting p = new ProtocolTypeSetting(node);
                protocolTypes.Add(p);
            }
            this.ProtocolTypes = protocolTypes.ToArray();
        }

        public string Name
        {
            get;
            private set;
        }

        public byte Headercode
        {
            get;
            private set;
        }

        public ProtocolTypeSetting[] ProtocolTypes
        {
            get;
            private set;
        }
    }

    /// <summary>
    /// Holds one ProtocolType element: the type number carried in the frame and the plug-in class
    /// and file that handle it.
    /// </summary>
    public class ProtocolTypeSetting
    {
        public ProtocolTypeSetting(XmlNode xn)
        {
            XmlElement e = (XmlElement)xn;
            this.Name = e.GetAttribute("name");
            // Parsed as decimal in the range 0 to 65535; Toolbus compares it with the frame's
            // protocol-type field, read in host byte order.
            this.Type = ushort.Parse(e.GetAttribute("type"));
            // Class is the full type name passed to Assembly.GetType, and Assembly is a file name
            // resolved against the entry assembly's folder.
            this.Class = e.GetAttribute("class");
            this.Assembly = e.GetAttribute("assembly");
        }

        public string Name
        {
            get;
            private set;
        }

        public ushort Type
        {
            get;
            private set;
        }

        public string Class
        {
            get;
            private set;
        }

        public string Assembly
        {
            get;
            private set;
        }
    }
}
