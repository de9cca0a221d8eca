/*
 * A throwaway HTTP server for the connection tests, built on HttpListener. The constructor picks a
 * free port, starts listening on the given host and runs an accept loop on a background thread,
 * handing each request to the thread pool so a slow answer does not hold up the others. Dispose
 * closes the listener, which makes the pending GetContext throw and ends the loop.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Messaging.Tests
{
    /// <summary>
    /// A local HTTP peer on 127.0.0.1 (or another loopback address): "/missing" gives 404, "/slow" answers after 1.5 s,
    /// any other path answers "METHOD path body" as text.
    /// </summary>
    sealed class TestPeer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        public readonly string Address;

        public TestPeer(string host = "127.0.0.1")
        {
            // Port 0 lets the system choose a free port. The probe is stopped so that HttpListener
            // can bind that port, even when the host is 127.0.0.2.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Address = "http://" + host + ":" + port + "/";
            listener.Prefixes.Add(Address);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // GetContext throws once the listener is closed. That ends the loop quietly.
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(Answer, context);
            }
        }

        static void Answer(object state)
        {
            var context = (HttpListenerContext)state;
            // The body is read before the path is checked, so every request has its input drained.
            string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
            string path = context.Request.Url.AbsolutePath;
            if (path == "/missing")
            {
                context.Response.StatusCode = 404;
                context.Response.Close();
                return;
            }
            if (path == "/slow")
            {
                Thread.Sleep(1500);
            }
            byte[] reply = Encoding.UTF8.GetBytes(context.Request.HttpMethod + " " + path + " " + body);
            context.Response.ContentType = "text/plain";
            // The Content-Length is the UTF-8 byte count of the reply: 16 for "POST /echo hello".
            context.Response.ContentLength64 = reply.Length;
            try
            {
                // A client that has already given up, such as one with a 300 ms timeout on
                // "/slow", makes the write fail. The failure is ignored.
                context.Response.OutputStream.Write(reply, 0, reply.Length);
                context.Response.Close();
            }
            catch (Exception) { }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
