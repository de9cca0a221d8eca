// Stand-in devices for the SystemLibrary, which this machine does not have (run them on loopback or
// in a network namespace of your own):
//   DevicePeers fins [--port 9600] CONTROLLER...
//     controllers answering the FINS "network who" query (MRC/SRC 27 68) on UDP. Each CONTROLLER is
//     IP/MASK,MODEL,VERSION,NAME[,MAC[,HTTPPORT[,LINKLOCAL]]]; each listens on IP:port, and on the
//     subnet broadcast address (none with mask 255.255.255.255). A query to a controller's
//     address is answered by it, a broadcast by every controller of that subnet; the reply goes to
//     the query's source address and port.
//   DevicePeers gateway [--listen 127.0.0.1:80] --network NAME,IP,MASK[,UNUSED] --node NETWORK,ADDRESS,MODEL,VERSION,NAME,MAC,MASK,AUTOIP,PORT ...
//     a controller that is an EtherNet/IP gateway: serves /Systems.xml, the Networks file, the EIP
//     networks file and one Nodes file per network, built from the networks and nodes given.
// Each prints "ready" once listening and runs until it is killed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading;

namespace DevicePeers
{
    static class Program
    {
        static int Main(string[] args)
        {
            try
            {
                if (args.Length > 0 && args[0] == "fins") return Fins(args.Skip(1).ToList());
                if (args.Length > 0 && args[0] == "gateway") return Gateway(args.Skip(1).ToList());
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
            Console.Error.WriteLine("usage: DevicePeers fins [--port N] IP/MASK,MODEL,VERSION,NAME[,MAC[,HTTPPORT[,LINKLOCAL]]]...");
            Console.Error.WriteLine("       DevicePeers gateway [--listen IP:PORT] --network NAME,IP,MASK[,UNUSED]... --node NETWORK,ADDRESS,MODEL,VERSION,NAME,MAC,MASK,AUTOIP,PORT...");
            return 2;
        }

        static string Option(List<string> args, string name, string value)
        {
            int i = args.IndexOf(name);
            if (i < 0) return value;
            value = args[i + 1];
            args.RemoveRange(i, 2);
            return value;
        }

        class Controller
        {
            public IPAddress Address, Mask, LinkLocal;
            public byte[] Mac;
            public ushort HttpPort;
            public string Model, Version, Name;
            public UdpClient Socket;

            public IPAddress Broadcast
            {
                get
                {
                    byte[] a = Address.GetAddressBytes(), m = Mask.GetAddressBytes();
                    for (int i = 0; i < 4; i++) a[i] = (byte)(a[i] | ~m[i]);
                    return new IPAddress(a);
                }
            }

            public static Controller Parse(string text)
            {
                string[] f = text.Split(',');
                string[] ip = f[0].Split('/');
                Controller c = new Controller
                {
                    Address = IPAddress.Parse(ip[0]),
                    Mask = IPAddress.Parse(ip.Length > 1 ? ip[1] : "255.255.255.0"),
                    Model = f[1], Version = f[2], Name = f[3],
                };
                byte[] a = c.Address.GetAddressBytes();
                c.Mac = f.Length > 4 && f[4] != "" ? Enumerable.Range(0, 6).Select(i => Convert.ToByte(f[4].Replace(":", "").Replace("_", "").Substring(i * 2, 2), 16)).ToArray()
                    : new byte[] { 0x00, 0x00, 0x0A, a[1], a[2], a[3] };
                c.HttpPort = f.Length > 5 && f[5] != "" ? ushort.Parse(f[5]) : (ushort)80;
                c.LinkLocal = f.Length > 6 && f[6] != "" ? IPAddress.Parse(f[6]) : new IPAddress(new byte[] { 169, 254, a[2], a[3] });
                return c;
            }

            /// <summary>The "network who" reply: FINS header, end code 00 00, then the unit's data.</summary>
            public byte[] Reply(byte[] query)
            {
                List<byte> r = new List<byte> { 0xC0, 0x00, 0x02, 0x00, query[7], query[8], 0x00, Address.GetAddressBytes()[3], 0x00, query[9], 0x27, 0x68, 0x00, 0x00 };
                r.AddRange(Address.GetAddressBytes());
                r.AddRange(Mask.GetAddressBytes());
                r.AddRange(LinkLocal.GetAddressBytes());
                r.AddRange(Mac);
                r.Add((byte)(HttpPort >> 8)); r.Add((byte)HttpPort);
                r.AddRange(Encoding.ASCII.GetBytes(Version.PadRight(20).Substring(0, 20)));
                r.AddRange(Encoding.ASCII.GetBytes(Model.PadRight(20).Substring(0, 20)));
                byte[] name = Encoding.UTF8.GetBytes(Name);
                r.Add((byte)(name.Length >> 8)); r.Add((byte)name.Length);
                r.AddRange(name);
                return r.ToArray();
            }
        }

        static bool IsQuery(byte[] data)
        {
            return data.Length >= 12 && data[10] == 0x27 && data[11] == 0x68 && (data[0] & 0x40) == 0;
        }

        static int Fins(List<string> args)
        {
            int port = int.Parse(Option(args, "--port", "9600"));
            List<Controller> controllers = args.Select(Controller.Parse).ToList();
            if (controllers.Count == 0) throw new ArgumentException("no controller given");
            List<Thread> threads = new List<Thread>();
            foreach (Controller c in controllers)
            {
                c.Socket = new UdpClient(new IPEndPoint(c.Address, port));
                Controller unit = c;
                threads.Add(Listen(c.Socket, () => new[] { unit }));
            }
            // A controller alone on its link (mask 255.255.255.255, behind a USB link) has no broadcast address of its own.
            foreach (IGrouping<IPAddress, Controller> subnet in controllers.GroupBy(c => c.Broadcast).Where(g => !controllers.Any(c => c.Address.Equals(g.Key))))
            {
                Controller[] units = subnet.ToArray();
                UdpClient socket = new UdpClient(new IPEndPoint(subnet.Key, port));
                threads.Add(Listen(socket, () => units));
            }
            Console.WriteLine("ready");
            threads.ForEach(t => t.Join());
            return 0;
        }

        static Thread Listen(UdpClient socket, Func<Controller[]> units)
        {
            Thread thread = new Thread(() =>
            {
                while (true)
                {
                    IPEndPoint from = null;
                    byte[] query = socket.Receive(ref from);
                    if (!IsQuery(query)) continue;
                    foreach (Controller c in units())
                    {
                        c.Socket.Send(c.Reply(query), c.Reply(query).Length, from);
                        Console.WriteLine("{0} answered {1}", c.Address, from);
                    }
                }
            });
            thread.Start();
            return thread;
        }

        static int Gateway(List<string> args)
        {
            string listen = Option(args, "--listen", "127.0.0.1:80");
            List<string[]> networks = new List<string[]>(), nodes = new List<string[]>();
            for (int i = 0; i + 1 < args.Count; i += 2)
            {
                if (args[i] == "--network") networks.Add(args[i + 1].Split(','));
                else if (args[i] == "--node") nodes.Add(args[i + 1].Split(','));
                else throw new ArgumentException("unknown argument " + args[i]);
            }
            Dictionary<string, string> files = new Dictionary<string, string>();
            files["/Systems.xml"] = "<Body><Networks href=\"/Networks.xml\"/></Body>";
            files["/Networks.xml"] = "<Body><Networks><Network abbrevName=\"EIP\" href=\"/Networks/EIP.xml\"/></Networks></Body>";
            StringBuilder eip = new StringBuilder("<Body>");
            foreach (string[] n in networks)
            {
                string href = "/Networks/EIP/" + Uri.EscapeDataString(n[0]) + "/Nodes.xml";
                eip.AppendFormat("<Network addrevName=\"{0}\" name=\"{0}\"><Description>EtherNet/IP {0}</Description>", X(n[0]));
                eip.AppendFormat("<Property ipAddress=\"{0}\" subnetMask=\"{1}\" addressType=\"{2}\"/>", X(n[1]), X(n[2]), n.Length > 3 ? X(n[3]) : "FIXED");
                eip.AppendFormat("<Nodes href=\"{0}\"/></Network>", href);
                StringBuilder list = new StringBuilder("<Body><Nodes>");
                foreach (string[] d in nodes.Where(d => d[0] == n[0]))
                {
                    list.AppendFormat("<Node address=\"{0}\"><Property><CpuInfo model=\"{1}\" version=\"{2}\" name=\"{3}\"/>", X(d[1]), X(d[2]), X(d[3]), X(d[4]));
                    list.AppendFormat("<NetworkInfo macAddress=\"{0}\" subnetMask=\"{1}\" autoipAddress=\"{2}\"/><ToolInfo portNumber=\"{3}\"/></Property></Node>", X(d[5]), X(d[6]), X(d[7]), X(d[8]));
                }
                files[href] = list.Append("</Nodes></Body>").ToString();
            }
            files["/Networks/EIP.xml"] = eip.Append("</Body>").ToString();

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://" + listen + "/");
            listener.Start();
            Console.WriteLine("ready");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string path = context.Request.Url.AbsolutePath, body;
                if (files.TryGetValue(path, out body))
                {
                    byte[] data = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + body);
                    context.Response.ContentType = "text/xml";
                    context.Response.ContentLength64 = data.Length;
                    context.Response.OutputStream.Write(data, 0, data.Length);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                context.Response.Close();
                Console.WriteLine("GET {0} {1}", path, context.Response.StatusCode);
            }
        }

        static string X(string text)
        {
            return SecurityElement.Escape(text);
        }
    }
}
