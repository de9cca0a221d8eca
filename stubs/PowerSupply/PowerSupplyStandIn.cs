// Stand-in for the networked power supplies that the Power Supply Monitoring Tool (034) monitors
// and sets up. Each unit answers Modbus/TCP on port 502 of its own loopback address, from the
// values it holds, with the register map written down in
// 034_PowerSupplyMonitoringTool/src/Model/Communication/CreateCommand.cs (the same addresses and
// device codes). The IP setting written to a unit takes effect at its soft reset: the unit then
// answers on the new address. A line "IP key=value,..." on standard input changes a unit's values;
// it runs until its standard input closes.
//
//   mono bin/PowerSupplyStandIn.exe --unit ip=127.0.0.2,code=0x0103,serial=1001 [--unit ...]
//
// Keys: ip, code, serial, major, minor, status, voltage (0.01 V), current (0.01 A), peak (0.01 A),
// life (0.1 year), ratio, total, continuous, temp (0.1 degC). It prints "ready" once listening.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace PowerSupplyStandIn
{
    class Unit
    {
        // The register map of CreateCommand.cs.
        const int AddressProductCode = 0x0100, AddressLoggingInfo = 0x0200, AddressInternalTemperature = 0x0300,
            AddressAutoIP = 0x0400, AddressHostIP = 0x0410, AddressSwitchAutoIP = 0x0420,
            AddressCheckModeChange = 0x0500, AddressSoftReset = 0x0501, AddressIPSetting = 0x0600;

        public readonly Dictionary<string, long> Values = new Dictionary<string, long>
        {
            { "code", 0x0103 }, { "serial", 1001 }, { "major", 1 }, { "minor", 10 }, { "status", 0 },
            { "voltage", 2400 }, { "current", 500 }, { "peak", 600 }, { "life", 100 }, { "ratio", 100 },
            { "total", 12000 }, { "continuous", 3000 }, { "temp", 400 },
        };
        public IPAddress Address;
        public bool ModeChecked;
        int[] _pendingSetting;
        TcpListener _listener;
        readonly List<TcpClient> _clients = new List<TcpClient>();

        public void Set(string settings)
        {
            foreach (string pair in settings.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] kv = pair.Split('=');
                if (kv[0] == "ip")
                    Address = IPAddress.Parse(kv[1]);
                else if (kv[1].StartsWith("0x"))
                    Values[kv[0]] = long.Parse(kv[1].Substring(2), NumberStyles.HexNumber);
                else
                    Values[kv[0]] = long.Parse(kv[1], CultureInfo.InvariantCulture);
            }
        }

        public void Start()
        {
            _listener = new TcpListener(Address, 502);
            // A unit that keeps its address after a reset listens there again at once.
            _listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            _listener.Start();
            TcpListener listener = _listener;
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = listener.AcceptTcpClient();
                        lock (_clients) _clients.Add(client);
                        new Thread(() => Serve(client)) { IsBackground = true }.Start();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        void Stop()
        {
            _listener.Stop();
            lock (_clients)
            {
                foreach (TcpClient client in _clients) client.Close();
                _clients.Clear();
            }
        }

        /// <summary>A soft reset: the unit goes away for a moment and comes back with its new setting.</summary>
        void Restart()
        {
            Stop();
            Thread.Sleep(1000);
            // connect type 0 is a fixed IP address; BOOTP keeps the address (no BOOTP server here).
            if (_pendingSetting != null && _pendingSetting[0] == 0)
                Address = new IPAddress(new[] { (byte)(_pendingSetting[1] >> 8), (byte)_pendingSetting[1], (byte)(_pendingSetting[2] >> 8), (byte)_pendingSetting[2] });
            _pendingSetting = null;
            ModeChecked = false;
            Start();
            Console.WriteLine("restarted " + Address);
        }

        void Serve(TcpClient client)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                while (true)
                {
                    byte[] header = ReadExactly(stream, 7);
                    if (header == null) break;
                    byte[] pdu = ReadExactly(stream, ((header[4] << 8) | header[5]) - 1);
                    if (pdu == null) break;
                    bool reset;
                    byte[] answer = Answer(pdu, out reset);
                    var reply = new List<byte> { header[0], header[1], 0, 0, (byte)((answer.Length + 1) >> 8), (byte)(answer.Length + 1), header[6] };
                    reply.AddRange(answer);
                    stream.Write(reply.ToArray(), 0, reply.Count);
                    if (reset)
                    {
                        new Thread(Restart) { IsBackground = true }.Start();
                        break;
                    }
                }
            }
            catch (Exception) { }
            client.Close();
        }

        static byte[] ReadExactly(NetworkStream stream, int count)
        {
            byte[] data = new byte[count];
            for (int read = 0; read < count;)
            {
                int n = stream.Read(data, read, count - read);
                if (n <= 0) return null;
                read += n;
            }
            return data;
        }

        byte[] Answer(byte[] pdu, out bool reset)
        {
            reset = false;
            byte function = pdu[0];
            int address = (pdu[1] << 8) | pdu[2];
            int count = (pdu[3] << 8) | pdu[4];
            lock (Values)
            {
                if (function == 0x03)
                {
                    int[] registers = Registers(address);
                    if (registers == null || registers.Length != count) return Exception(function, 2);
                    var answer = new List<byte> { function, (byte)(count * 2) };
                    foreach (int r in registers) { answer.Add((byte)(r >> 8)); answer.Add((byte)r); }
                    return answer.ToArray();
                }
                if (function == 0x06)
                {
                    if (address == AddressCheckModeChange) ModeChecked = true;
                    else if (address == AddressSoftReset)
                    {
                        // A reset is refused unless the mode change was checked first.
                        if (!ModeChecked) return Exception(function, 4);
                        reset = true;
                    }
                    else if (address != AddressSwitchAutoIP) return Exception(function, 2);
                    return pdu.Take(5).ToArray();
                }
                if (function == 0x10)
                {
                    int[] words = new int[count];
                    for (int i = 0; i < count && 6 + i * 2 + 1 < pdu.Length; i++) words[i] = (pdu[6 + i * 2] << 8) | pdu[7 + i * 2];
                    if (address == AddressIPSetting && count == 13)
                    {
                        // connect type, IP, subnet, gateway, then the unit's own code, serial and MAC,
                        // which must be this unit's.
                        long serial = ((long)words[8] << 16) | (uint)words[9];
                        if (words[7] != Values["code"] || serial != Values["serial"]) return Exception(function, 3);
                        _pendingSetting = words;
                    }
                    else if (address != AddressHostIP) return Exception(function, 2);
                    return pdu.Take(5).ToArray();
                }
                return Exception(function, 1);
            }
        }

        int[] Registers(int address)
        {
            Func<string, int> v = key => (int)Values[key];
            byte[] ip = Address.GetAddressBytes();
            switch (address)
            {
                case AddressProductCode:
                    long serial = Values["serial"];
                    // MAC 00-00-0A-<last three bytes of the address>
                    return new[] { v("code"), v("major"), v("minor"), (int)(serial >> 16) & 0xFFFF, (int)serial & 0xFFFF,
                        0, 0, 0, 0, 0, 0, 0, 0, 0x000A, (ip[1] << 8) | ip[2], ip[3] << 8 };
                case AddressLoggingInfo:
                    return new[] { v("status"), v("voltage"), v("current"), v("peak"), v("life"), v("ratio"),
                        (int)(Values["total"] >> 16) & 0xFFFF, v("total") & 0xFFFF, (int)(Values["continuous"] >> 16) & 0xFFFF, v("continuous") & 0xFFFF };
                case AddressInternalTemperature:
                    return new[] { v("temp") };
                case AddressAutoIP:
                    return new[] { (ip[0] << 8) | ip[1], (ip[2] << 8) | ip[3] };
            }
            return null;
        }

        static byte[] Exception(byte function, byte code)
        {
            return new[] { (byte)(function | 0x80), code };
        }
    }

    static class Program
    {
        static int Main(string[] args)
        {
            var units = new List<Unit>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] != "--unit") continue;
                var unit = new Unit();
                unit.Set(args[i + 1]);
                if (unit.Address == null || !IPAddress.IsLoopback(unit.Address))
                {
                    Console.Error.WriteLine("each unit needs ip=<a loopback address>");
                    return 2;
                }
                units.Add(unit);
            }
            if (units.Count == 0)
            {
                Console.Error.WriteLine("usage: PowerSupplyStandIn.exe --unit ip=127.0.0.2,code=0x0103,serial=1001 [--unit ...]");
                return 2;
            }
            foreach (Unit unit in units) unit.Start();
            Console.WriteLine("ready");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] parts = line.Trim().Split(new[] { ' ' }, 2);
                Unit unit = units.FirstOrDefault(u => u.Address.ToString() == parts[0]);
                if (unit != null && parts.Length == 2)
                    lock (unit.Values) unit.Set(parts[1]);
            }
            // Standard input closed (end of a test or of the shell): stop.
            return 0;
        }
    }
}
