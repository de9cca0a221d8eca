/*
 * Reads and writes a two-byte sequential ID inside NXR protocol messages, finding it through byte
 * positions loaded from an XML configuration file. NxrSettings loads that file, reading the common
 * Length and Version fields and a table of per-version formats, each a FormatSetting made of named
 * FieldSettings with size and position. Nxr reads the version byte of a message, picks the
 * matching format, reads the route path offset byte at that format's position and adds it to the
 * format's route path position to locate the ID. GenerateSequentialID cycles a counter through
 * 0x1001–0x13FF. Constructing Nxr throws SerialException when the configuration is missing or
 * unreadable.
 */
namespace Omron.Alranor.Modules.Serial
{
    using System;
    using System.Xml;
    using System.Xml.Serialization;
    using System.Collections.Generic;
    using System.IO;
    using System.Collections;
    using Omron.Alranor.Modules.Serial.Properties;

    /// <summary>
    /// Protocol NXR
    /// </summary>
    public class Nxr : IProtocol
    {
        private const ushort MinSequentialID = 0x1001;

        private const ushort MaxSequentialID = 0x13ff;

        /// <summary>
        /// Loaded once in the constructor and shared by every lookup; all field positions come from
        /// here rather than from constants.
        /// </summary>
        private readonly NxrSettings setting;

        /// <summary>
        /// Factory pattern, CreateInstance
        /// </summary>
        /// <returns>IProtocol</returns>
        public static IProtocol CreateInstance()
        {
            return new Nxr();
        }

        /// <summary>
        /// Starting at the maximum makes the first GenerateSequentialID call wrap: 0x13FF + 1 =
        /// 0x1400 exceeds the maximum, so the first ID returned is 0x1001.
        /// </summary>
        private ushort sid = MaxSequentialID;

        /// <summary>
        /// Initializes a new instance of the Nxr class.
        /// </summary>
        public Nxr()
        {
            setting = new NxrSettings();
            Name = "nxr";
        }

        /// <summary>
        /// Name
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Encapsulation.GenerateSequentialID.
        /// </summary>
        /// <returns>Sequential ID.</returns>
        public int GenerateSequentialID()
        {
            // Specification.
            // Sequence ID = Fixed between 0x1001-0x13FF.
            sid++;
            // The ushort never overflows here because the maximum is far below 0xFFFF, so this
            // comparison alone keeps the counter in range.
            if (sid > MaxSequentialID)
            {
                sid = MinSequentialID;
            }
            return sid;
        }

        /// <summary>
        /// Encapsulation.SetSequentialID.
        /// </summary>
        /// <param name="request">Request massage.</param>
        /// <param name="id">Sequential number.</param>
        /// <returns>Request massage.</returns>
        public byte[] SetSequentialID(byte[] request, int id)
        {
            // IsValid runs first so a null or short array short-circuits; HasKnownFormat then
            // guarantees the version key and offset position exist before the helpers below index
            // into the data and dictionaries.
            if (IsValid(request) && HasKnownFormat(request))
            {
                int offset = GetRoutePathOffset(request);
                // Example: route path position 12 and offset byte 6 give 18, so the ID is written
                // at bytes 16 and 17.
                int position = GetRoutePathPosition(request) + offset - 2; // SequentialID is last 2 bytes.

                // The offset byte comes from the message itself, so the sum can point past the
                // array and is checked before writing.
                if (position < 0 || position + 1 >= request.Length)
                {
                    Logger.ProtocolTrace.Trace("[NXR] SetSequentialID() position is out of range.");
                    return request;
                }

                // Set a sequential ID to byte.
                byte[] s = BitConverter.GetBytes((ushort)id);
                // BitConverter uses the host byte order, so on a little-endian machine the low
                // byte goes first; GetSequentialID reads with the same converter.
                request[position] = s[0];
                request[position + 1] = s[1];
            }

            // The array is modified in place and the same reference is returned; invalid or
            // unknown input comes back unchanged, null included.
            return request;
        }

        /// <summary>
        /// Encapsulation.GetSequentialID.
        /// </summary>
        /// <param name="respose">Response massage.</param>
        /// <returns>Sequential ID</returns>
        public int GetSequentialID(byte[] respose)
        {
            if (IsValid(respose) && HasKnownFormat(respose))
            {
                int offset = GetRoutePathOffset(respose);
                // Reads the two bytes starting at route path position plus offset, with no
                // adjustment.
                int position = GetRoutePathPosition(respose) + offset;
                if (position < 0 || position + 1 >= respose.Length)
                {
                    Logger.ProtocolTrace.Trace("[NXR] GetSequentialID() position is out of range.");
                    // -1 marks failure and cannot clash with a real ID, since a ushort is never
                    // negative.
                    return -1;
                }
                return BitConverter.ToUInt16(respose, position);
            }
            return -1;
        }

        /// <summary>
        /// Check that the version and route path offset of the data can be read.
        /// </summary>
        /// <param name="data">response or request</param>
        /// <returns>result</returns>
        private bool HasKnownFormat(IList<byte> data)
        {
            int versionPosition = setting.Fields["Version"].Position;
            // The version byte is used directly as the Formats key; an unknown version stops
            // processing before GetFormatSetting could throw.
            if (versionPosition < 0 || versionPosition >= data.Count || !setting.Formats.ContainsKey(data[versionPosition]))
            {
                Logger.ProtocolTrace.Trace("[NXR] HasKnownFormat() version is unknown.");
                return false;
            }

            // The version is known to be present at this point, so GetFormatSetting cannot fail on
            // the lookup; a format lacking a RoutePathOffset child still throws
            // KeyNotFoundException.
            int offsetPosition = GetFormatSetting(data).Fields["RoutePathOffset"].Position;
            if (offsetPosition < 0 || offsetPosition >= data.Count)
            {
                Logger.ProtocolTrace.Trace("[NXR] HasKnownFormat() route path offset is out of range.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Check Valid for data.
        /// </summary>
        /// <param name="data">response or request</param>
        /// <returns>result</returns>
        private static bool IsValid(ICollection<byte> data)
        {
            if (data == null)
            {
                Logger.ProtocolTrace.Trace("[NXR] IsValid() data is null.");
                return false;
            }

            // Length Max of Version is [4] - min of Length is [9] + end of Length is [10]
            const int MinLength = 10;
            // ICollection lets arrays and lists share this check; a 10-byte message passes, a
            // 9-byte one does not.
            if (data.Count < MinLength)
            {
                Logger.ProtocolTrace.Trace("[NXR] IsValid() data length is small.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Get format version.
        /// </summary>
        /// <param name="data">Response massage.</param>
        /// <returns>version</returns>
        private int GetVersion(IList<byte> data)
        {
            // No bounds check here; callers rely on HasKnownFormat having verified this position
            // first.
            int position = setting.Fields["Version"].Position;
            return data[position];
        }

        /// <summary>
        /// Get Format Setting
        /// </summary>
        /// <param name="data">Response massage.</param>
        /// <returns>FormatSetting</returns>
        private FormatSetting GetFormatSetting(IList<byte> data)
        {
            int version = this.GetVersion(data);
            // Throws KeyNotFoundException for a version that has no FormatVersion entry.
            return this.setting.Formats[version];
        }

        /// <summary>
        /// Get RoutePath Offset
        /// </summary>
        /// <param name="data">Response massage.</param>
        /// <returns>offset</returns>
        private int GetRoutePathOffset(IList<byte> data)
        {
            int position = GetFormatSetting(data).Fields["RoutePathOffset"].Position;
            // The offset is a single unsigned byte, so it adds 0–255 to the route path position.
            return data[position];
        }

        /// <summary>
        /// Get RoutePath Position
        /// </summary>
        /// <param name="data">Response massage.</param>
        /// <returns>position</returns>
        private int GetRoutePathPosition(IList<byte> data)
        {
            // This position is fixed by the configuration, unlike the offset, which varies per
            // message.
            return GetFormatSetting(data).Fields["RoutePath"].Position;
        }
    }

    /// <summary>
    /// NxrSettings
    /// </summary>
    public class NxrSettings
    {
        /// <summary>
        /// NxrSettings
        /// </summary>
        public NxrSettings()
        {
            // The path is a plain concatenation, so the machine-level variable's value must end
            // with a separator; backslashes in the relative part are converted for the running
            // platform.
            string file = Environment.GetEnvironmentVariable("SystemFolder_Omron", EnvironmentVariableTarget.Machine) + @"SerialService\Omron.Alranor.Modules.Serial.Nxr.xml".Replace('\\', Path.DirectorySeparatorChar);
            if (!File.Exists(file))
            {
                throw new SerialException(
                    (uint)SerialErrorSource.ProtocolSource,
                    (uint)SerialErrorType.ConfigurationNotFound,
                    Omron.Alranor.Modules.Serial.Properties.Resources.IDS_E_SystemConfigurationNotFound);
            }

            // Missing nodes, unparsable numbers, failed casts and duplicate versions all raise
            // exceptions here and are wrapped as ConfigurationCantRead with the original as inner
            // exception.
            try
            {
                XmlDataDocument xmldoc = new XmlDataDocument();
                // With no resolver, external resources referenced by the document are not fetched
                // during Load.
                xmldoc.XmlResolver = null;
                xmldoc.Load(file);
                XmlNode settingNode = xmldoc.SelectSingleNode("Settings").SelectSingleNode("Format");

                // Only Length and Version are read at the top level; all other fields come from
                // each FormatVersion element.
                this.Fields = new Dictionary<string, FieldSetting> { { "Length", new FieldSetting(settingNode.SelectSingleNode("Length")) }, { "Version", new FieldSetting(settingNode.SelectSingleNode("Version")) } };

                this.Formats = new Dictionary<int, FormatSetting>();
                XmlNodeList formatNodeList = settingNode.SelectNodes("FormatVersion");
                foreach (XmlNode xn in formatNodeList)
                {
                    string at = ((XmlElement)xn).GetAttribute("version");
                    // Dictionary.Add throws on a repeated version attribute, which the catch turns
                    // into ConfigurationCantRead.
                    this.Formats.Add(int.Parse(at), new FormatSetting(xn));
                }
            }
            catch (Exception e)
            {
                throw new SerialException(
                    (uint)SerialErrorSource.ProtocolSource,
                    (uint)SerialErrorType.ConfigurationCantRead,
                    Omron.Alranor.Modules.Serial.Properties.Resources.IDS_E_SystemConfigurationCantRead,
                    e);
            }
        }

        /// <summary>
        /// Fields dictionary.
        /// </summary>
        public Dictionary<string, FieldSetting> Fields { get; private set; }

        /// <summary>
        /// Formats dictionary.
        /// </summary>
        public Dictionary<int, FormatSetting> Formats { get; private set; }
    }

    /// <summary>
    /// FormatSetting
    /// </summary>
    public class FormatSetting
    {
        /// <summary>
        /// FormatSetting
        /// </summary>
        /// <param name="xn">XmlNode</param>
        public FormatSetting(XmlNode xn)
        {
            XmlElement xe = (XmlElement)xn;
            this.Format = xe.GetAttribute("format");

            this.Fields = new Dictionary<string, FieldSetting>();
            // Fields are keyed by element name, so two children with the same name make Add throw.
            foreach (XmlNode childNode in xn.ChildNodes)
            {
                this.Fields.Add(childNode.Name, new FieldSetting(childNode));
            }
        }

        /// <summary>
        /// Format
        /// </summary>
        public string Format { get; private set; }

        /// <summary>
        /// Fields
        /// </summary>
        public Dictionary<string, FieldSetting> Fields { get; private set; }
    }

    /// <summary>
    /// FieldSetting
    /// </summary>
    public class FieldSetting
    {
        /// <summary>
        /// FieldSetting
        /// </summary>
        /// <param name="xn">XmlNode</param>
        public FieldSetting(XmlNode xn)
        {
            XmlElement xe = (XmlElement)xn;
            // Both attributes must parse as integers; a parse failure propagates to the caller,
            // which NxrSettings wraps.
            this.Size = int.Parse(xe.GetAttribute("size"));
            this.Position = int.Parse(xe.GetAttribute("position"));
        }

        /// <summary>
        /// Size
        /// </summary>
        public int Size { get; private set; }

        /// <summary>
        /// Position
        /// </summary>
        public int Position { get; private set; }
    }
}
