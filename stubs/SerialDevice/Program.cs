// Stand-in for a USB serial device ("OMRON USB AbstractControl", e.g. a serial coupler) and the
// controller behind it, which this machine does not have:
//   SerialDevice plug COMn [PRODUCT [SERIALNUMBER]]
//     plugs the device in: its line in the setupapi stand-in's device list ($OMRON_DEVICE_LIST,
//     default /tmp/omron-devices.list; stubs/native/setupapi/setupapi.c has the format), present,
//     with instance id USB\VID_0590&PID_00AA\COMn, and its registry values under
//     HKLM\SYSTEM\CurrentControlSet\Enum\<id>\Device Parameters (Mono's registry, so run it with the
//     MONO_REGISTRY_PATH of the service): PortName COMn, DeviceStatus 1 (enabled), Product
//     (default NX-CSG320), SerialNumber (default 00000001), LotNumber, DeviceInfo Full.
//   SerialDevice unplug COMn
//     the device is absent and its DeviceStatus 2 (disabled), as its driver leaves it.
//   SerialDevice serve COMn
//     the device's end of the line: a pseudo-terminal whose slave is linked as
//     $OMRON_COMPORT_DIR/COMn (default /tmp/omron-comports), the name the comport stand-in
//     (bin/libcomport.so, LD_PRELOADed into the service) opens for "COMn". It prints "ready", then
//     answers each Toolbus frame (header, length BE, protocol type LE, data, checksum BE) carrying
//     an NXR request with a Toolbus frame carrying the reply (Reply below) and logs both. While the
//     file $OMRON_COMPORT_DIR/COMn.silent exists it stays silent (the requester times out). It
//     runs until killed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Microsoft.Win32;

namespace SerialDevice
{
    static class Program
    {
        static int Main(string[] args)
        {
            try
            {
                if (args.Length >= 2 && args[0] == "plug") return Plug(args[1], args.Length > 2 ? args[2] : "NX-CSG320", args.Length > 3 ? args[3] : "00000001");
                if (args.Length == 2 && args[0] == "unplug") return Unplug(args[1]);
                if (args.Length == 2 && args[0] == "serve") return Serve(args[1]);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
            Console.Error.WriteLine("usage: SerialDevice plug COMn [PRODUCT [SERIALNUMBER]] | unplug COMn | serve COMn");
            return 2;
        }

        static string PortDir
        {
            get { return Environment.GetEnvironmentVariable("OMRON_COMPORT_DIR") ?? "/tmp/omron-comports"; }
        }

        static string InstanceId(string port)
        {
            return @"USB\VID_0590&PID_00AA\" + port;
        }

        static int Plug(string port, string product, string serialNumber)
        {
            string id = InstanceId(port);
            DeviceList.Plug(string.Join("|", "Ports", id, "OMRON USB AbstractControl", "OMRON USB AbstractControl (" + port + ")",
                "{4d36e978-e325-11ce-bfc1-08002be10318}\\" + port, "OMRON", "usbser"),
                "PortName", port, "Product", product, "SerialNumber", serialNumber, "LotNumber", "000000", "DeviceInfo", "Full");
            Console.WriteLine("plugged " + id);
            return 0;
        }

        static int Unplug(string port)
        {
            string id = InstanceId(port);
            if (!DeviceList.Unplug(id))
            {
                throw new ArgumentException(port + " is not plugged in.");
            }
            Console.WriteLine("unplugged " + id);
            return 0;
        }

        static int Serve(string port)
        {
            int master = posix_openpt(O_RDWR | O_NOCTTY);
            if (master < 0 || grantpt(master) != 0 || unlockpt(master) != 0)
            {
                throw new IOException("No pseudo-terminal: errno " + Marshal.GetLastWin32Error());
            }
            string slave = Marshal.PtrToStringAnsi(ptsname(master));
            // Kept open, so the line stays up while the service closes and reopens its port; raw, so
            // nothing is echoed or translated.
            int own = open(slave, O_RDWR | O_NOCTTY);
            byte[] termios = new byte[256];
            tcgetattr(own, termios);
            cfmakeraw(termios);
            tcsetattr(own, 0, termios);
            Directory.CreateDirectory(PortDir);
            string link = Path.Combine(PortDir, port);
            File.Delete(link);
            if (symlink(slave, link) != 0)
            {
                throw new IOException("Cannot link " + link + ": errno " + Marshal.GetLastWin32Error());
            }
            Console.WriteLine("ready " + link + " -> " + slave);
            var device = new Device();
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(DeviceList.ParametersKey(InstanceId(port))))
            {
                if (key != null)
                {
                    device.Model = (string)key.GetValue("Product", device.Model);
                    device.SerialNumber = (string)key.GetValue("SerialNumber", device.SerialNumber);
                }
            }
            var input = new List<byte>();
            byte[] buffer = new byte[4096];
            while (true)
            {
                int n = read(master, buffer, (IntPtr)buffer.Length);
                if (n <= 0)
                {
                    Thread.Sleep(100);
                    continue;
                }
                input.AddRange(buffer.Take(n));
                byte[] frame;
                while ((frame = TakeFrame(input)) != null)
                {
                    Console.WriteLine("request " + Hex(frame));
                    if (File.Exists(link + ".silent"))
                    {
                        Console.WriteLine("silent");
                        continue;
                    }
                    byte[] data = device.Reply(frame.Skip(5).Take(frame.Length - 7).ToArray());
                    byte[] reply = Toolbus(frame[0], BitConverter.ToUInt16(frame, 3), data);
                    Console.WriteLine("reply   " + Hex(reply));
                    write(master, reply, (IntPtr)reply.Length);
                }
            }
        }

        /// <summary>
        /// Takes the first whole Toolbus frame with a right checksum off the input; bytes that start
        /// no such frame are dropped. Null while the frame is incomplete.
        /// </summary>
        static byte[] TakeFrame(List<byte> input)
        {
            while (input.Count >= 3)
            {
                int length = input[1] << 8 | input[2];
                if (length < 5 || length > 2052)
                {
                    input.RemoveAt(0);
                    continue;
                }
                if (input.Count < 3 + length)
                {
                    return null;
                }
                byte[] frame = input.Take(3 + length).ToArray();
                int sum = frame.Take(frame.Length - 2).Sum(b => b) & 0xFFFF;
                if (sum != (frame[frame.Length - 2] << 8 | frame[frame.Length - 1]))
                {
                    input.RemoveAt(0);
                    continue;
                }
                input.RemoveRange(0, frame.Length);
                return frame;
            }
            return null;
        }

        static byte[] Toolbus(byte header, ushort protocolType, byte[] data)
        {
            var frame = new List<byte> { header, (byte)((data.Length + 4) >> 8), (byte)(data.Length + 4) };
            frame.AddRange(BitConverter.GetBytes(protocolType));
            frame.AddRange(data);
            int sum = frame.Sum(b => b) & 0xFFFF;
            frame.Add((byte)(sum >> 8));
            frame.Add((byte)sum);
            return frame.ToArray();
        }

        static string Hex(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", " ");
        }

        const int O_RDWR = 2, O_NOCTTY = 0x100;

        [DllImport("libc", SetLastError = true)] static extern int posix_openpt(int flags);
        [DllImport("libc", SetLastError = true)] static extern int grantpt(int fd);
        [DllImport("libc", SetLastError = true)] static extern int unlockpt(int fd);
        [DllImport("libc", SetLastError = true)] static extern IntPtr ptsname(int fd);
        [DllImport("libc", SetLastError = true)] static extern int open(string path, int flags);
        [DllImport("libc", SetLastError = true)] static extern int symlink(string target, string link);
        [DllImport("libc", SetLastError = true)] static extern int read(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc", SetLastError = true)] static extern int write(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc")] static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc")] static extern int tcsetattr(int fd, int action, byte[] termios);
        [DllImport("libc")] static extern void cfmakeraw(byte[] termios);
    }

    /// <summary>
    /// The controller behind the coupler: it keeps a word memory per area and answers NXR requests.
    /// An NXR message is: length (LE, of what follows it), version (1) at 2, the route path's
    /// length R at 6, the route path at 8..8+R (a request's sequence ID in its last two bytes), then
    /// the body. A request body has the command MRC, SRC at 6, 7 and its parameters from 8; a reply
    /// body is the sequence ID (LE) at 0, the request's bytes 2..5, MRC, SRC, the end code (2 bytes,
    /// 0 = normal), 4 zero bytes, the data length (LE) at 14 and the data from 16.
    /// </summary>
    class Device
    {
        private readonly Dictionary<int, byte> memory = new Dictionary<int, byte>();

        // The coupler's own identity, which its NAS reads (0241) give: the Product and SerialNumber
        // its plug wrote, and unit version 1.0.0.
        public string Model = "NX-CSG320", SerialNumber = "00000001";

        public byte[] Reply(byte[] request)
        {
            int header = request.Length > 6 ? 8 + request[6] : int.MaxValue;
            if (request.Length < header + 8 || request[2] != 1)
            {
                return Answer(request, header, 0, 0, 0x1001, new byte[0]);   // command format error
            }
            byte mrc = request[header + 6], src = request[header + 7];
            byte[] parameters = request.Skip(header + 8).ToArray();
            if (mrc == 0x01 && (src == 0x01 || src == 0x02) && parameters.Length >= 6)
            {
                // Memory area read (0101) / write (0102): area, word address (BE), bit, word count (BE)
                // [, the words].
                int area = parameters[0], address = parameters[1] << 8 | parameters[2], count = parameters[4] << 8 | parameters[5];
                int start = area << 24 | address * 2;
                if (src == 0x01)
                {
                    byte[] words = Enumerable.Range(start, count * 2).Select(a => memory.ContainsKey(a) ? memory[a] : (byte)0).ToArray();
                    return Answer(request, header, mrc, src, 0, words);
                }
                if (parameters.Length < 6 + count * 2)
                {
                    return Answer(request, header, mrc, src, 0x1003, new byte[0]);   // not enough data
                }
                for (int i = 0; i < count * 2; i++)
                {
                    memory[start + i] = parameters[6 + i];
                }
                return Answer(request, header, mrc, src, 0, new byte[0]);
            }
            if (mrc == 0x02 && src == 0x41 && parameters.Length >= 3 && parameters[0] == 0x00 && parameters[1] == 0x10)
            {
                // NAS read of the coupler unit: model (target 00 10 02, 20 ASCII characters), unit
                // version (00 10 06, major in the last byte) or serial number (00 10 07, LE).
                if (parameters[2] == 0x02) return Answer(request, header, mrc, src, 0, Encoding.ASCII.GetBytes(Model.PadRight(20)));
                if (parameters[2] == 0x06) return Answer(request, header, mrc, src, 0, new byte[] { 0, 0, 1 });
                if (parameters[2] == 0x07) return Answer(request, header, mrc, src, 0, BitConverter.GetBytes(Convert.ToUInt32(SerialNumber, 16)));
            }
            return Answer(request, header, mrc, src, 0x0401, new byte[0]);   // command not supported
        }

        private static byte[] Answer(byte[] request, int header, byte mrc, byte src, int endCode, byte[] data)
        {
            var reply = new List<byte>(request.Take(Math.Min(header, request.Length)));
            if (reply.Count < 8)
            {
                reply.AddRange(new byte[8 - reply.Count]);
            }
            header = reply.Count;
            reply.AddRange(request.Skip(header - 2).Take(2));                       // sequence ID
            reply.AddRange(request.Skip(header + 2).Take(4).Concat(new byte[4]).Take(4));
            reply.AddRange(new[] { mrc, src, (byte)(endCode >> 8), (byte)endCode, (byte)0, (byte)0, (byte)0, (byte)0 });
            reply.AddRange(BitConverter.GetBytes((ushort)data.Length));
            reply.AddRange(data);
            byte[] length = BitConverter.GetBytes((ushort)(reply.Count - 2));
            reply[0] = length[0];
            reply[1] = length[1];
            return reply.ToArray();
        }
    }
}
