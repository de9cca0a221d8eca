// Stand-in for an "OMRON USB DirectLine" device: a controller plugged in by USB, seen by Windows as
// a modem, that answers a PPP dial-up. This machine has none, so:
//   DirectLineDevice [--name "OMRON USB DirectLine #2"] [--id USB\VID_0590&PID_0088\1]
//                    [--port COM3] [--product NJ501-1500] [--info Full]
//                    [--address 127.0.77.2] [--pc 127.0.77.1]
// plugs the device in while it runs: it writes the device's registry keys (Device Parameters of
// the device under HKLM\SYSTEM\CurrentControlSet\Enum\<id>, its driver key, in the registry of
// MONO_REGISTRY_PATH), lists it in the SetupAPI stand-in's device file (MODEM class) and opens its
// modem line, the Unix socket $DIRECTLINE_DIR/<name> (default folder /tmp/directline) that the
// rasapi32 stand-in dials. A dial ("ATD...") is answered "CONNECT" and then "IP <pc> <address>":
// the PC side and device side addresses of the link (loopback addresses by default, which need
// no set-up here). One line at a time; the line ends when either side closes it. It prints
// "ready" once plugged in; "hangup" on its input ends the call and leaves it plugged in; "quit" on
// its input, SIGINT (Ctrl+C) or SIGTERM ends the call, unplugs it (its line marked absent,
// DeviceStatus 2 = disabled, its modem line removed) and ends it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using Mono.Unix;
using Mono.Unix.Native;

namespace DirectLineDevice
{
    static class Program
    {
        static int Main(string[] args)
        {
            var options = new Dictionary<string, string>
            {
                { "--name", "OMRON USB DirectLine" }, { "--id", @"USB\VID_0590&PID_0088\1" }, { "--port", "COM3" },
                { "--product", "NJ501-1500" }, { "--info", "Full" }, { "--address", "127.0.77.2" }, { "--pc", "127.0.77.1" },
            };
            for (int i = 0; i < args.Length; i += 2)
            {
                if (!options.ContainsKey(args[i]) || i + 1 == args.Length)
                {
                    Console.Error.WriteLine("usage: DirectLineDevice [--name NAME] [--id DEVICE-ID] [--port COMn] [--product NAME] [--info Full] [--address DEVICE-IP] [--pc PC-IP]");
                    return 2;
                }
                options[args[i]] = args[i + 1];
            }
            var device = new Device(options);
            device.Plug();
            var done = new ManualResetEvent(false);
            // Signals are caught by Mono.Posix: Mono's CancelKeyPress is not raised without a
            // terminal (a background job started with </dev/null).
            new Thread(() =>
            {
                UnixSignal.WaitAny(new[] { new UnixSignal(Signum.SIGINT), new UnixSignal(Signum.SIGTERM) });
                done.Set();
            }) { IsBackground = true }.Start();
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                {
                    if (line.Trim() == "hangup") device.HangUp();
                }
                if (line != null) done.Set();
            }) { IsBackground = true }.Start();
            Console.WriteLine("ready");
            done.WaitOne();
            device.Unplug();
            return 0;
        }
    }

    class Device
    {
        readonly string name, id, port, product, info, address, pc, socketPath, driver;
        Socket listener, call;

        public Device(Dictionary<string, string> options)
        {
            name = options["--name"];
            id = options["--id"];
            port = options["--port"];
            product = options["--product"];
            info = options["--info"];
            address = options["--address"];
            pc = options["--pc"];
            string dir = Environment.GetEnvironmentVariable("DIRECTLINE_DIR");
            socketPath = Path.Combine(string.IsNullOrEmpty(dir) ? "/tmp/directline" : dir, name);
            driver = @"{4d36e96d-e325-11ce-bfc1-08002be10318}\" + port.Replace("COM", "").PadLeft(4, '0');
        }

        public void Plug()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Control\Class\" + driver))
            {
                key.SetValue("AttachedTo", port);
                key.SetValue("UserInit", "");
            }
            DeviceList.Plug("MODEM|" + id + "|OMRON USB DirectLine|" + name + "|" + driver + "|OMRON|usbser", "PortName", port, "Product", product, "DeviceInfo", info);

            Directory.CreateDirectory(Path.GetDirectoryName(socketPath));
            File.Delete(socketPath);
            listener = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
            listener.Bind(new Mono.Unix.UnixEndPoint(socketPath));
            listener.Listen(1);
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Ends the call in progress, if any, as the device's side of the line.
        /// </summary>
        public void HangUp()
        {
            lock (this)
            {
                if (call != null) call.Shutdown(SocketShutdown.Both);
            }
        }

        public void Unplug()
        {
            // Unplugged: still installed, absent, and its driver reports it disabled; then the line ends.
            DeviceList.Unplug(id);
            listener.Close();
            File.Delete(socketPath);
            HangUp();
        }

        void Serve()
        {
            while (true)
            {
                Socket line;
                try
                {
                    line = listener.Accept();
                    lock (this) call = line;
                }
                catch (Exception)
                {
                    return;
                }
                using (line)
                using (var stream = new NetworkStream(line))
                {
                    try
                    {
                        string command = ReadCommand(stream);
                        if (command == null || !command.StartsWith("ATD", StringComparison.OrdinalIgnoreCase))
                        {
                            Write(stream, "ERROR\r\n");
                            continue;
                        }
                        Console.WriteLine("dialled " + command.Substring(3) + ": link " + pc + " - " + address);
                        Write(stream, "CONNECT\r\n" + "IP " + pc + " " + address + "\r\n");
                        byte[] buffer = new byte[256];
                        while (stream.Read(buffer, 0, buffer.Length) > 0) { }
                        Console.WriteLine("hung up");
                    }
                    catch (IOException)
                    {
                        Console.WriteLine("hung up");
                    }
                    finally
                    {
                        lock (this) call = null;
                    }
                }
            }
        }

        static string ReadCommand(Stream stream)
        {
            var text = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) >= 0 && b != '\r' && b != '\n')
            {
                text.Append((char)b);
            }
            return b < 0 ? null : text.ToString();
        }

        static void Write(Stream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
