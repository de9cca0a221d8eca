// Test helper: the lab of the Serial service (OMRON_USC_Manager), run under mono-service with the
// comport stand-in, and of serial devices (bin/SerialDevice.exe) plugged in and served on COM ports.
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

public class SerialServiceLab : ServiceLab
{
    public const string ServiceExe = "Omron.Alranor.Serial.SerialManagementService.exe";

    /// <summary>
    /// The service's port (and the next one, its subscriptions') on this machine for this test
    /// run: the client reads it once.
    /// </summary>
    private static readonly int Port = FreePorts();

    public SerialServiceLab(string ns = null)
        : base(ns)
    {
        if (ns == null) SetPort("OMRON_USC_Manager", Port);
    }

    public string LockFile
    {
        get { return LockFileOf("OMRON_USC_Manager"); }
    }

    /// <summary>While this file is there the device on the port stays silent.</summary>
    public string SilentFile(string port)
    {
        return Path.Combine(Environment["OMRON_COMPORT_DIR"], port + ".silent");
    }

    public static string HardwareKey(string port)
    {
        return @"SYSTEM\CurrentControlSet\Enum\USB\VID_0590&PID_00AA\" + port;
    }

    /// <summary>Plugs the device in on the port, with its product and serial number when given ("NX-CSG320 1234ABCD").</summary>
    public void Plug(string port, string identity = "")
    {
        Shell("mono " + Path.Combine(Bin, "SerialDevice.exe") + " plug " + port + " " + identity);
    }

    public void Unplug(string port)
    {
        Shell("mono " + Path.Combine(Bin, "SerialDevice.exe") + " unplug " + port);
    }

    /// <summary>Starts the device stand-in on the port.</summary>
    public void Serve(string port)
    {
        Device("SerialDevice.exe", "serve " + port);
    }

    /// <summary>Starts the service, run in the folder given (bin/ by default); on this machine, waits until it answers.</summary>
    public void StartService(string folder = null)
    {
        StartService("OMRON_USC_Manager", ServiceExe, "libcomport.so", folder);
        Assert.True(Ns != null || Within(30000, () => { new TcpClient("127.0.0.1", Port).Close(); return true; }), "the serial service does not answer");
        // Its endpoint answers while OnStart still runs; the clients here see it Running through
        // the ServiceController stand-in once OnStart has returned.
        if (Ns == null) Within(30000, () => new System.ServiceProcess.ServiceController("OMRON_USC_Manager").Status == System.ServiceProcess.ServiceControllerStatus.Running);
    }

    public bool StopService()
    {
        return StopService("OMRON_USC_Manager");
    }

    private static int FreePorts()
    {
        while (true)
        {
            var first = new TcpListener(IPAddress.Loopback, 0);
            first.Start();
            int port = ((IPEndPoint)first.LocalEndpoint).Port;
            try
            {
                var second = new TcpListener(IPAddress.Loopback, port + 1);
                second.Start();
                second.Stop();
                return port;
            }
            catch (SocketException)
            {
            }
            finally
            {
                first.Stop();
            }
        }
    }
}
