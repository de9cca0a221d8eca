/*
 * Tests that drive HttpConnection against a TestPeer on loopback, which answers each request with
 * its method, path and body as text, so each assertion can read back exactly what was sent. They
 * cover the connect and close states, how request addresses are joined to the base address, GET
 * and streamed bodies, how a 404 and timeouts surface, and how the factory picks a connection by
 * URI scheme. Tests that set HTTP values under ConnectionSystem.RootKeyPath, or that count the
 * once-per-process licence notices, run inside Fresh.Run so those values are read anew, and they
 * delete the registry subkey in a finally block.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Microsoft.Win32;
using Omron.Alranor.Modules.Messaging;
using Xunit;

namespace Messaging.Tests
{
    public class HttpTests
    {
        [Fact]
        public void TextAndBytesArePostedToTheBaseAddressAndTheRepliesRead()
        {
            using (var peer = new TestPeer())
            {
                // The base address ends in "echo", and Request with no address of its own posts to
                // the base address, so the peer sees the path "/echo".
                var connection = new HttpConnection(peer.Address + "echo");
                connection.Connect();
                Assert.True(connection.IsConnected);
                using (var response = (HttpResponse)connection.Request("hello"))
                {
                    Assert.Equal("text/plain", response.ContentType);
                    // 16 is the UTF-8 byte count of "POST /echo hello", which the peer sends as
                    // its Content-Length.
                    Assert.Equal(16, response.ContentLength);
                    Assert.Equal("POST /echo hello", response.GetString());
                }
                // The byte overload posts the raw bytes, and the peer decodes them as UTF-8, so
                // 0x41 and 0x42 come back inside the echoed text as "AB".
                using (IResponse response = connection.Request(new byte[] { 0x41, 0x42 }))
                {
                    Assert.Equal(Encoding.UTF8.GetBytes("POST /echo AB"), response.GetBytes());
                }
                connection.Close();
                Assert.False(connection.IsConnected);
                // Once Close has run, a request throws instead of sending anything.
                var closed = Assert.Throws<InvalidOperationException>(() => connection.Request("x"));
                Assert.Equal("Connected Object is closed.", closed.Message);
            }
        }

        [Fact]
        public void GetThroughTheRequestTypeSendsNoBody()
        {
            using (var peer = new TestPeer())
            {
                var connection = new HttpConnection();
                // Connect(address) supplies the base address at connect time, for a connection
                // built without one.
                connection.Connect(peer.Address);
                var get = new HttpRequestType { HttpMethod = HttpRequestType.HttpMethods.GetRequest };
                // With the GET method the text "ignored" is not sent, so the echo has an empty
                // body after "GET / ".
                using (IResponse response = connection.Request("ignored", get))
                {
                    Assert.Equal("GET / ", response.GetStreamReader().ReadToEnd());
                }
                // A request type whose Protocol is not HTTP is refused with ArgumentException.
                Assert.Throws<ArgumentException>(() => connection.Request("x", new OtherRequestType()));
            }
        }

        [Fact]
        public void RequestToJoinsRelativeAddressesWhenConnectedAndNeedsAbsoluteOnesWhenNot()
        {
            using (var peer = new TestPeer())
            {
                var connection = new HttpConnection(peer.Address + "base/");
                // An absolute address works before Connect. A relative one then throws
                // FormatException, because there is no base to join it to. After Connect,
                // "relative" is joined to "base/", giving "/base/relative".
                Assert.Equal("POST /other x", connection.RequestTo(peer.Address + "other", "x").GetString());
                Assert.Throws<FormatException>(() => connection.RequestTo("relative", "x"));
                connection.Connect();
                Assert.Equal("POST /base/relative y", connection.RequestTo("relative", "y").GetString());
            }
        }

        [Fact]
        public void StreamedRequestUploadsTheBodyInPartsAndRefusesGet()
        {
            using (var peer = new TestPeer())
            {
                var connection = new HttpConnection(peer.Address);
                connection.Connect();
                // The 6 here equals the two 3-byte writes below. The peer receives them as the
                // single body "abcdef".
                using (IStreamedRequest upload = connection.GetStreamedRequest(6, "upload", 0))
                {
                    upload.Write(Encoding.UTF8.GetBytes("abc"), 0, 3);
                    upload.Write(Encoding.UTF8.GetBytes("def"), 0, 3);
                    Assert.Equal("POST /upload abcdef", upload.GetResponse().GetString());
                }
                var get = new HttpRequestType { HttpMethod = HttpRequestType.HttpMethods.GetRequest };
                // A streamed request needs a body, so the GET method is refused.
                Assert.Throws<ArgumentException>(() => connection.GetStreamedRequest(1, get));
            }
        }

        [Fact]
        public void NotFoundComesBackAsHttpException()
        {
            using (var peer = new TestPeer())
            {
                var connection = new HttpConnection(peer.Address);
                connection.Connect();
                // The peer answers "/missing" with 404. The connection wraps that in an
                // HttpException whose message carries "[404 NotFound]", keeping the WebException
                // with ProtocolError as its inner exception.
                var error = Assert.Throws<HttpException>(() => connection.RequestTo("missing", "x"));
                Assert.Contains("[404 NotFound]", error.Message);
                Assert.Equal(WebExceptionStatus.ProtocolError, ((WebException)error.InnerException).Status);
            }
        }

        [Fact]
        public void TimeoutAddsUpAndMinusOneIsInfinite()
        {
            using (var peer = new TestPeer())
            {
                var connection = new HttpConnection(peer.Address);
                connection.Connect();
                connection.Timeout = 300;
                // 300 ms is shorter than the 1.5 s the peer waits on "/slow", so the request times
                // out.
                var late = Assert.Throws<WebException>(() => connection.RequestTo("slow", "x"));
                Assert.Equal(WebExceptionStatus.Timeout, late.Status);
                // The per-call timeout is added to the connection's Timeout: 300 + 2000 gives
                // 2300, which outlasts the peer's delay.
                Assert.Equal(2300, connection.RequestTo("slow", "x", 2000).Timeout);
                // A negative per-call value and a Timeout of 0 are rejected. Only -1 is taken as
                // infinite, and it lets the slow request finish.
                Assert.Throws<ArgumentOutOfRangeException>(() => connection.Request("x", -300));
                Assert.Throws<ArgumentOutOfRangeException>(() => connection.Timeout = 0);
                connection.Timeout = -1;
                using (IResponse response = connection.RequestTo("slow", "z"))
                {
                    Assert.Equal(-1, response.Timeout);
                    Assert.Equal("POST /slow z", response.GetString());
                }
            }
        }

        [Fact]
        public void ConnectChecksItsStateAndAddress()
        {
            var connection = new HttpConnection();
            Assert.Equal("BaseAddress has not been specified.",
                Assert.Throws<InvalidOperationException>(() => connection.Connect()).Message);
            // Only the http scheme is accepted, so an ftp address throws FormatException.
            Assert.Throws<FormatException>(() => connection.Connect("ftp://127.0.0.1/"));
            // Connect to port 1 succeeds here. The registry test below shows that the connect
            // check is off by default (it reads 0).
            connection.Connect("http://127.0.0.1:1/");
            Assert.Equal("Connected Object is connected.",
                Assert.Throws<InvalidOperationException>(() => connection.Connect()).Message);
            // Non-blocking mode is not supported by the HTTP connection.
            Assert.Throws<NotSupportedException>(() => connection.EnableBlocking = false);
        }

        [Fact]
        public void FactoryHandsHttpUrisToTheHttpConnection()
        {
            // The factory picks HttpConnection by the http scheme and keeps the full URI as
            // BaseAddress.
            IConnection connection = ConnectionFactory.CreateInstance("http://127.0.0.1:1/x");
            Assert.IsType<HttpConnection>(connection);
            Assert.Equal("http://127.0.0.1:1/x", connection.BaseAddress);
            Assert.Throws<FormatException>(() => ConnectionFactory.CreateInstance("ftp://127.0.0.1/"));
        }

        [Fact]
        public void SystemLimitsComeFromTheRegistry()
        {
            // HttpSystem's limits are read from the registry in a fresh domain, so values read by
            // earlier tests do not mask the ones written here.
            string read = Fresh.Run(() =>
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ConnectionSystem.RootKeyPath + @"\HTTP"))
                {
                    key.SetValue("ConnectionLimit", 3);
                    key.SetValue("DefaultTimeout", 1234);
                    // ConnectionLimit 3 and DefaultTimeout 1234 are taken as written, and 1234
                    // becomes the Timeout of a new connection. MaxIdleTime -5 is replaced by 8000,
                    // and the unset EnableConnectCheck reads 0.
                    key.SetValue("MaxIdleTime", -5);
                }
                try
                {
                    return HttpSystem.ConnectionLimit + " " + new HttpConnection().Timeout + " " + HttpSystem.MaxIdleTime
                        + " " + HttpSystem.EnableConnectCheck;
                }
                finally
                {
                    // Deleting the whole subkey in finally restores the defaults for the other
                    // tests.
                    Registry.LocalMachine.DeleteSubKeyTree(ConnectionSystem.RootKeyPath + @"\HTTP");
                }
            });
            Assert.Equal("3 1234 8000 0", read);
        }

        [Fact]
        public void ConnectCheckProbesThePortOfTheAddress()
        {
            string read = Fresh.Run(() =>
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ConnectionSystem.RootKeyPath + @"\HTTP"))
                {
                    key.SetValue("EnableConnectCheck", 1);
                }
                try
                {
                    using (var peer = new TestPeer("127.0.0.2"))
                    {
                        var connection = new HttpConnection(peer.Address + "echo");
                        connection.Connect();
                        return connection.Request("x").GetString();
                    }
                }
                finally
                {
                    Registry.LocalMachine.DeleteSubKeyTree(ConnectionSystem.RootKeyPath + @"\HTTP");
                }
            });
            Assert.Equal("POST /echo x", read);
        }

        [Fact]
        public void LicenceIsRefusedAndEachConnectionWritesItsNoticeOncePerProcess()
        {
            // A fresh domain makes the per-process notices appear again. Standard error is
            // redirected to collect them while four connections are built: two HTTP and two NXR.
            string notices = Fresh.Run(() =>
            {
                var error = new StringWriter();
                Console.SetError(error);
                new HttpConnection();
                new HttpConnection("http://127.0.0.1/");
                new NxrConnection("nxr://0/;protocol=toolbus");
                ConnectionFactory.CreateInstance("nxr://0/;protocol=toolbus;group=Coupler");
                return error.ToString();
            });
            // Splitting on the marker gives one more part than it has occurrences. Two notices
            // from four connections means one notice per connection class.
            Assert.Equal(2, notices.Split(new[] { "License notice:" }, StringSplitOptions.None).Length - 1);
            Assert.Contains("HttpConnection is not licensed", notices);
            Assert.Contains("NxrConnection is not licensed", notices);
        }

        class OtherRequestType : IRequestType
        {
            public string Protocol { get { return "nxr"; } }
        }
    }
}
