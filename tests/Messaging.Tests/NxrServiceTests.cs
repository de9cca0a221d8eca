using System;
using System.IO;
using System.Linq;
using Omron.Alranor.Modules.Messaging;
using Omron.Alranor.Modules.Serial;
using Xunit;

namespace Messaging.Tests
{
    /// <summary>The running Serial service with its device stand-in on COM9 (tests/Lab/).</summary>
    public sealed class SerialLab : SerialServiceLab
    {
        public SerialLab()
        {
            // Plugs the device in, serves it and starts the service, once for the whole class.
            Setup(() =>
            {
                Plug("COM9");
                Serve("COM9");
                StartService();
            });
        }
    }

    /// <summary>NXR requests through the running Serial service to the device stand-in.</summary>
    public class NxrServiceTests : IClassFixture<SerialLab>
    {
        // NXR frames: length, route path, command header, then MRC/SRC 01 02 (write) or 01 01 (read),
        // area 82, word 100, bit 0, 2 words (and the words written)
        const string Write = "2200010000000A0810000200000000000000000000000600010282006400000212345678";
        const string Read = "1E00010000000A08100002000000000000000000000006000101820064000002";
        readonly SerialLab lab;

        public NxrServiceTests(SerialLab lab)
        {
            this.lab = lab;
        }

        [Fact]
        public void RequestReachesTheDeviceAndItsReplyIsRead()
        {
            IConnection nxr = ConnectionFactory.CreateInstance("nxr://0/;protocol=toolbus;group=Coupler");
            nxr.Connect();
            Assert.True(nxr.IsConnected);
            // The write reply is checked only by its trailing digits.
            Assert.EndsWith("0000000000", nxr.Request(Write).GetString());
            // The read is sent as bytes with a per-call timeout of 1000. The words 12345678 that
            // the write stored come back at the end of its reply.
            IResponse reply = nxr.Request(ToBytes(Read), 1000);
            Assert.EndsWith("000000040012345678", reply.GetString());
            Assert.Equal(reply.ContentLength, reply.GetBytes().Length);
            nxr.Close();
            Assert.False(nxr.IsConnected);
            Assert.Throws<InvalidOperationException>(() => nxr.Request(Read));
        }

        [Fact]
        public void SilentDeviceTimesOutAfterTwoRetries()
        {
            IConnection nxr = new NxrConnection("nxr://0/;protocol=toolbus");
            nxr.Timeout = 300;
            nxr.Connect();
            string silent = lab.SilentFile("COM9");
            // An empty file at the lab's silent path keeps the device from answering until the
            // file is deleted in finally.
            File.WriteAllText(silent, "");
            try
            {
                int before = Requests();
                var timeout = Assert.Throws<SerialException>(() => nxr.Request(Read));
                Assert.Equal(StatusCode.Timeout, timeout.Status);
                // Three requests reach the device: the first one and two retries, before the
                // Timeout status is raised.
                Assert.Equal(before + 3, Requests());
            }
            finally
            {
                File.Delete(silent);
                nxr.Close();
            }
        }

        [Fact]
        public void ConnectFindsNoAgentInAnUnknownGroup()
        {
            IConnection nxr = new NxrConnection("nxr://0/;protocol=toolbus;group=Nowhere");
            // Connect fails with this message when no agent serves the named group.
            Assert.Equal("NXR Coupler already connected by other application.",
                Assert.Throws<SerialException>(() => nxr.Connect()).Message);
        }

        int Requests()
        {
            // The lock guards DeviceLog while the lab adds lines to it. Null entries are skipped
            // before the "request" lines are counted.
            lock (lab.DeviceLog) return lab.DeviceLog.Count(l => l != null && l.StartsWith("request"));
        }

        static byte[] ToBytes(string hex)
        {
            // Each byte comes from two hex characters, so "1E00" gives { 0x1E, 0x00 }. Integer
            // division drops a trailing odd character.
            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(2 * i, 2), 16)).ToArray();
        }
    }
}
