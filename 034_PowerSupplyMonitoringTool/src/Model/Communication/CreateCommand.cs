using System;
using System.Collections.Generic;
using System.Net;

namespace Power_Supply_Monitoring_Tool.Model.Communication
{
    /// <summary>
    /// コマンド生成: builds the Modbus/TCP frames (ADU) the tool sends to a power supply.
    /// Each method returns the whole frame, or a one-byte array when it cannot be built.
    /// </summary>
    /// <remarks>
    /// Frame: transaction id (2) = 0, protocol id (2) = 0, length (2, big-endian, the bytes
    /// after it), unit id (1) = 0, function code (1), then the function's data, all big-endian.
    ///
    /// Register map (chosen for this tool; the power-supply stand-in in stubs/PowerSupply keys on
    /// the same addresses, and the device codes are those of <see cref="DeviceCode"/>):
    /// <code>
    /// what                      function  address  registers  data
    /// AutoIPSetting (UDP)       0x03      0x0400   2          the unit's IPv4 address
    /// ProductCode               0x03      0x0100   16         device code, major, minor, serial (2),
    ///                                                         8 reserved, MAC (3)
    /// LoggingInfo               0x03      0x0200   10         status, voltage 0.01 V, current 0.01 A,
    ///                                                         peak 0.01 A, life 0.1 year, life ratio,
    ///                                                         total time (2), continuous time (2)
    /// InternalTemperature       0x03      0x0300   1          0.1 degC
    /// host IP announce (UDP)    0x10      0x0410   2          the PC's IPv4 address
    /// SwitchAutoIP (UDP)        0x06      0x0420   1          value 1
    /// CheckModeChange           0x06      0x0500   1          value 1
    /// SoftReset                 0x06      0x0501   1          value 1
    /// IP setting                0x10      0x0600   13         connect type, IP (2), subnet (2),
    ///                                                         gateway (2), device code, serial (2),
    ///                                                         MAC (3)
    /// </code>
    /// A write takes effect in the unit at its next soft reset.
    /// </remarks>
    class CreateCommand
    {
        public const byte FunctionRead = 0x03;
        public const byte FunctionWriteSingle = 0x06;
        public const byte FunctionWriteMultiple = 0x10;

        public const int AddressProductCode = 0x0100;
        public const int AddressLoggingInfo = 0x0200;
        public const int AddressInternalTemperature = 0x0300;
        public const int AddressAutoIP = 0x0400;
        public const int AddressHostIP = 0x0410;
        public const int AddressSwitchAutoIP = 0x0420;
        public const int AddressCheckModeChange = 0x0500;
        public const int AddressSoftReset = 0x0501;
        public const int AddressIPSetting = 0x0600;

        /// <summary>
        /// ホストIPアナウンス (UDP)
        /// </summary>
        public byte[] CreateWriteIPAddrCommand(byte[] hostIp4)
        {
            if (hostIp4 == null || hostIp4.Length != 4)
            {
                return new byte[1];
            }
            return WriteMultiple(AddressHostIP, hostIp4);
        }

        /// <summary>
        /// 読み出しコマンド
        /// </summary>
        public byte[] CreateReadLoggingCommand(ReadLoggingCommandType type)
        {
            switch (type)
            {
                case ReadLoggingCommandType.AutoIPSetting:
                    return Read(AddressAutoIP, 2);
                case ReadLoggingCommandType.ProductCode:
                    return Read(AddressProductCode, 16);
                case ReadLoggingCommandType.LoggingInfo:
                    return Read(AddressLoggingInfo, 10);
                case ReadLoggingCommandType.InternalTemperature:
                    return Read(AddressInternalTemperature, 1);
            }
            return new byte[1];
        }

        /// <summary>
        /// 制御コマンド
        /// </summary>
        public byte[] CreateWriteActOrderCommand(WriteActOrderCommandType type)
        {
            switch (type)
            {
                case WriteActOrderCommandType.SwitchAutoIP:
                    return WriteSingle(AddressSwitchAutoIP, 1);
                case WriteActOrderCommandType.CheckModeChange:
                    return WriteSingle(AddressCheckModeChange, 1);
                case WriteActOrderCommandType.SoftReset:
                    return WriteSingle(AddressSoftReset, 1);
            }
            return new byte[1];
        }

        /// <summary>
        /// IP設定書き込みコマンド
        /// </summary>
        public byte[] CreateWriteIPSettingCommand(BasicSettingInformation config)
        {
            long serial;
            IPAddress ip = config == null ? null : Address(config.ipAddress);
            IPAddress subnet = config == null ? null : Address(config.subnetmask);
            IPAddress gateway = config == null ? null : Address(config.defaultGateway);
            if (ip == null || subnet == null || gateway == null)
            {
                return new byte[1];
            }
            long.TryParse(config.serialNumber ?? "", out serial);
            byte[] mac = new byte[6];
            string macText = config.macAddress ?? "";
            for (int i = 0; i < 6 && macText.Length >= (i + 1) * 2; i++)
            {
                byte.TryParse(macText.Substring(i * 2, 2), System.Globalization.NumberStyles.HexNumber, null, out mac[i]);
            }

            var data = new List<byte>();
            data.AddRange(Word((int)config.connectType));
            data.AddRange(ip.GetAddressBytes());
            data.AddRange(subnet.GetAddressBytes());
            data.AddRange(gateway.GetAddressBytes());
            data.AddRange(Word(config.deviceCode));
            data.AddRange(Word((int)(serial >> 16)));
            data.AddRange(Word((int)serial));
            data.AddRange(mac);
            return WriteMultiple(AddressIPSetting, data.ToArray());
        }

        /// <summary>
        /// An empty address (BOOTP leaves it to the server) is sent as 0.0.0.0; null when not an IPv4 address.
        /// </summary>
        private static IPAddress Address(string text)
        {
            IPAddress address;
            if (string.IsNullOrEmpty(text))
            {
                return IPAddress.Any;
            }
            if (IPAddress.TryParse(text, out address) && address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
            {
                return address;
            }
            return null;
        }

        private static byte[] Read(int address, int count)
        {
            var pdu = new List<byte> { FunctionRead };
            pdu.AddRange(Word(address));
            pdu.AddRange(Word(count));
            return Frame(pdu);
        }

        private static byte[] WriteSingle(int address, int value)
        {
            var pdu = new List<byte> { FunctionWriteSingle };
            pdu.AddRange(Word(address));
            pdu.AddRange(Word(value));
            return Frame(pdu);
        }

        private static byte[] WriteMultiple(int address, byte[] data)
        {
            var pdu = new List<byte> { FunctionWriteMultiple };
            pdu.AddRange(Word(address));
            pdu.AddRange(Word(data.Length / 2));
            pdu.Add((byte)data.Length);
            pdu.AddRange(data);
            return Frame(pdu);
        }

        /// <summary>
        /// MBAP header (transaction 0, protocol 0, length, unit 0) before the PDU.
        /// </summary>
        private static byte[] Frame(List<byte> pdu)
        {
            var frame = new List<byte> { 0, 0, 0, 0 };
            frame.AddRange(Word(pdu.Count + 1));
            frame.Add(0);
            frame.AddRange(pdu);
            return frame.ToArray();
        }

        private static byte[] Word(int value)
        {
            return new byte[] { (byte)(value >> 8), (byte)value };
        }
    }
}
