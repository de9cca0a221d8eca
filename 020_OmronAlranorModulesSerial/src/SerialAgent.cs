/*
 * A client-side handle on one named agent of the Serial service, reached over WCF. The constructor
 * checks with the service that the agent exists, then Refresh caches an AgentInformation snapshot,
 * which the read-only properties and the serial parameter getters read without contacting the
 * service. The parameter setters change that snapshot and push the whole serial block back to the
 * service. Open, Close and Request each build a fresh channel through GetChannel, start a Begin
 * call, and block on a SerialAsyncResult until the matching On* callback stores the response or
 * exception in shared fields; afterwards proxy and factory are torn down. Every service call runs
 * under the static ChannelHelper.Locker, and the per-instance guid is sent with each call next to
 * the agent name.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO.Ports;
using System.ServiceModel;
using System.ServiceModel.Channels;

using Omron.Alranor.Modules.ServiceFrameworks;

namespace Omron.Alranor.Modules.Serial
{
    /// <summary>
    /// Client agent representation.
    /// </summary>
    public class SerialAgent : IClientAgent, IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the Agent class.
        /// </summary>
        /// <param name="agentName">The agent name.</param>
        public SerialAgent(string agentName)
        {
            // The lock is the static one shared by all agents and by SerialService, so service
            // calls from any instance are serialized. Monitor locks are reentrant, so
            // SerialService.GetAgents can build agents while it already holds this lock.
            lock (ChannelHelper.Locker)
            {
                // Null and empty names both end in ArgumentNullException.
                if (string.IsNullOrEmpty(agentName))
                {
                    throw new ArgumentNullException();
                }

                // Asks the service whether the name is known. If the service is not running,
                // ChannelHelper.Execute throws a SerialException before any channel is opened.
                if (!ChannelHelper.Execute(p => p.IsExistAgent(agentName)))
                {
                    throw new ArgumentException();
                }

                this.agentName = agentName;
            }

            // Refresh runs after the lock is released and loads the snapshot. Without it, every
            // property that reads agent would dereference null.
            Refresh();
        }

        /// <summary>
        /// Finalizes an instance of the Agent class.
        /// </summary>
        ~SerialAgent()
        {
            // Not at the process's exit: the Close call to the service cannot complete then (under
            // Mono no thread is left to run its callback), and the exit would wait for it ~40 s.
            if (!Environment.HasShutdownStarted)
            {
                Dispose();
            }
        }

        /// <summary>
        /// Releases resources held by the object.
        /// </summary>
        public virtual void Dispose()
        {
            // The finalizer also calls this while the process runs, so Close may reach the service
            // from the finalizer thread.
            if (!IsDisposed)
            {
                // Dispose(bool) does not read its argument, so explicit disposal and finalization
                // take the same path.
                Dispose(false);
            }
        }

        /// <summary>
        /// Releases resources held by the object.
        /// </summary>
        /// <param name="disposing">Specifying whether explicitly specify or not.</param>
        public virtual void Dispose(bool disposing)
        {
            try
            {
                try
                {
                    // Close contacts the service and can throw, for example when the service is
                    // not running. Any exception is dropped here so disposal cannot fail.
                    Close();
                }
                catch
                {
                    // Ignore exceptions during close.
                }
            }
            finally
            {
                // Set in finally even if Close failed, so a later Dispose or the finalizer does
                // not try Close again.
                IsDisposed = true;
            }
        }

        [Category("Agent")]
        [Description("Gets the name of agent.")]
        public string Name
        {
            get
            {
                // Reads the cached snapshot. The value can be stale until Refresh is called again.
                return agent.Name;
            }
        }

        [Category("Agent")]
        [Description("Gets the active flag of agent.")]
        public bool Active
        {
            get
            {
                return agent.Active;
            }
        }

        [Category("Agent")]
        [Description("Gets the status of agent.")]
        public SerialAgentStatus Status
        {
            get
            {
                return agent.Status;
            }
        }

        [Category("Agent")]
        [Description("Gets the error of agent.")]
        public ErrorInformation Error
        {
            get
            {
                return agent.Error;
            }
        }

        [Category("Device")]
        [Description("Gets the device display name.")]
        public string Description
        {
            get
            {
                return agent.Device.DisplayName;
            }
        }

        [Category("Device")]
        [Description("Gets the hardwarekey of device.")]
        public string HardwareKey
        {
            get
            {
                return agent.Device.HardwareKey;
            }
        }

        [Category("Device")]
        [Description("Gets the USB speed. (Full : 12.0Mbps  High : 480.0Mbps)")]
        public string Speed
        {
            get
            {
                // Speed comes from the Product part of the snapshot, not from the Device part.
                return agent.Product.Speed;
            }
        }

        [Category("Product")]
        [Description("Gets the product name.")]
        public string ProductName
        {
            get
            {
                return agent.Product.ProductName;
            }
        }

        [Category("Product")]
        [Description("Gets the product number.")]
        public string ProductNumber
        {
            get
            {
                return agent.Product.ProductNumber;
            }
        }

        [Category("Product")]
        [Description("Gets the lot number.")]
        public string LotNumber
        {
            get
            {
                return agent.Product.LotNumber;
            }
        }

        [Category("Serial")]
        [Description("Gets or sets the protocol name.")]
        public string Protocol
        {
            get
            {
                return protocol;
            }
            set
            {
                // Null or empty is rejected, so Open always sends a protocol name.
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentException();
                }

                // Stored lower-case, so "ToolBus" becomes "toolbus". Only Open reads it, so a
                // change applies from the next Open.
                protocol = value.ToLowerInvariant();
            }
        }

        [Category("Serial")]
        [Description("Gets a value indicating the open or closed status of this object.")]
        public bool IsOpen
        {
            get
            {
                bool isOpen;

                lock (ChannelHelper.Locker)
                {
                    // Unlike the other getters, this asks the service on every read. It sends the
                    // name and this instance's guid, and it also opens and closes a channel each
                    // time.
                    isOpen = ChannelHelper.Execute(p => p.IsOpen(agentName, guid));
                }

                return isOpen;
            }
        }

        [Category("Serial")]
        [Description("Gets the port name.")]
        public string PortName
        {
            get
            {
                return agent.Serial.PortName;
            }
        }

        [Category("Serial")]
        [Description("Gets or sets the serial baud rate.")]
        public BaudRate BaudRate
        {
            get
            {
                // The int from the snapshot is cast without a check, so a rate outside the enum
                // comes back as an unnamed BaudRate value.
                return (BaudRate)agent.Serial.BaudRate;
            }
            set
            {
                lock (ChannelHelper.Locker)
                {
                    // The cached snapshot is changed before the service call. If the call throws,
                    // the getter still returns the new rate.
                    agent.Serial.BaudRate = (int)value;

                    // The whole Serial block is sent, not just the changed field, so the other
                    // cached parameters are pushed along with it.
                    ChannelHelper.Execute(p => p.SetSerialParameter(agentName, agent.Serial));
                }
            }
        }

        [Category("Serial")]
        [Description("Gets or sets the parity-checking protocol.")]
        public Parity Parity
        {
            get
            {
                return agent.Serial.Parity;
            }
            set
            {
                lock (ChannelHelper.Locker)
                {
                    agent.Serial.Parity = value;

                    ChannelHelper.Execute(p => p.SetSerialParameter(agentName, agent.Serial));
                }
            }
        }

        [Category("Serial")]
        [Description("Gets or sets the standard length of data bits per byte.")]
        public DataBits DataBits
        {
            get
            {
                return (DataBits)agent.Serial.DataBits;
            }
            set
            {
                lock (ChannelHelper.Locker)
                {
                    agent.Serial.DataBits = (int)value;

                    ChannelHelper.Execute(p => p.SetSerialParameter(agentName, agent.Serial));
                }
            }
        }

        [Category("Serial")]
        [Description("Gets or sets the standard number of stopbits per byte.")]
        public StopBits StopBits
        {
            get
            {
                return agent.Serial.StopBits;
            }
            set
            {
                lock (ChannelHelper.Locker)
                {
                    agent.Serial.StopBits = value;

                    ChannelHelper.Execute(p => p.SetSerialParameter(agentName, agent.Serial));
                }
            }
        }

        /// <summary>
        /// Refreshes the agent status and error.
        /// </summary>
        public void Refresh()
        {
            Trace.WriteLine("[SerialClient] Refresh() called.");

            lock (ChannelHelper.Locker)
            {
                // Replaces the whole snapshot, so every cached property is renewed at once.
                this.agent = ChannelHelper.Execute(p => p.GetAgentInformation(agentName, guid));
            }
        }

        /// <summary>
        /// Opens the serial port.
        /// </summary>
        public void Open()
        {
            lock (ChannelHelper.Locker)
            {
                Trace.WriteLine("[SerialClient] Open() called.");

                // A new wait object and a cleared exception are set before BeginOpen, because
                // OnOpen writes into these same fields.
                async = new SerialAsyncResult(null, null);
                asyncException = null;

                // GetChannel stores the new factory in the factory field, and proxy is kept in a
                // field so that OnOpen can call EndOpen on it.
                proxy = GetChannel();

                try
                {
                    // Sends the current Protocol and the cached serial parameters, so setter
                    // changes made earlier are used for this open.
                    proxy.BeginOpen(agentName, guid, Protocol, agent.Serial, new AsyncCallback(OnOpen), null);

                    // Blocks until OnOpen signals. The static lock is held during the wait, so
                    // service calls from every other agent wait as well.
                    async.AsyncWaitHandle.WaitOne();

                    // If EndOpen threw, that exception is thrown here, so a service fault is
                    // reported as below.
                    if (asyncException != null)
                    {
                        throw asyncException;
                    }

                    // The service can report a failure in the response instead of as a fault; this
                    // turns it into a SerialException.
                    if (async.Response.Error != null)
                    {
                        throw new SerialException(async.Response.Error);
                    }
                }
                catch (FaultException<ErrorInformation> exception)
                {
                    // The wait object is also marked complete on the error path before finally
                    // disposes it.
                    async.OnCompleted();

                    throw new SerialException(exception.Detail);
                }
                catch (Exception)
                {
                    async.OnCompleted();

                    throw;
                }
                finally
                {
                    // Runs on success and failure alike. Each operation uses its channel once, and
                    // the proxy is aborted and the factory closed here.
                    async.Dispose();
                    ((ICommunicationObject)proxy).Abort();
                    ((ICommunicationObject)proxy).Close();
                    factory.Close();
                }
            }
        }

        /// <summary>
        /// Opens a serial port. (Internal processing)
        /// </summary>
        private void OnOpen(IAsyncResult asyncResult)
        {
            try
            {
                Trace.WriteLine("[SerialClient] OnOpen() called.");

                if (proxy != null)
                {
                    // The null check skips EndOpen when no proxy is set. In that case
                    // async.Response stays unset.
                    async.Response = proxy.EndOpen(asyncResult);
                }
            }
            catch (Exception exception)
            {
                Trace.WriteLine("[SerialClient] OnOpen() Exception = " + exception.Message);
                // Stored instead of thrown, because an exception on the callback thread would
                // never reach the caller blocked in Open.
                asyncException = exception;
            }
            finally
            {
                // In finally, so the waiting thread is released even when EndOpen throws.
                async.OnCompleted();
            }
        }

        /// <summary>
        /// Closes the serial port.
        /// </summary>
        public void Close()
        {
            lock (ChannelHelper.Locker)
            {
                Trace.WriteLine("[SerialClient] Close() called.");

                async = new SerialAsyncResult(null, null);
                asyncException = null;

                // GetChannel is called outside the try, so a SerialException for a stopped service
                // or a failed channel open reaches the caller directly.
                proxy = GetChannel();

                try
                {
                    proxy.BeginClose(agentName, guid, new AsyncCallback(OnClose), null);

                    async.AsyncWaitHandle.WaitOne();

                    if (asyncException != null)
                    {
                        throw asyncException;
                    }

                    if (async.Response.Error != null)
                    {
                        throw new SerialException(async.Response.Error);
                    }
                }
                catch (FaultException<ErrorInformation> exception)
                {
                    async.OnCompleted();

                    throw new SerialException(exception.Detail);
                }
                catch (SerialException)
                {
                    // SerialExceptions, including those built from a response error, still reach
                    // the caller.
                    throw;
                }
                catch (Exception)
                {
                    // Exceptions other than service faults and errors are swallowed here, unlike
                    // in Open and Request.
                    async.OnCompleted();
                }
                finally
                {
                    async.Dispose();
                    ((ICommunicationObject)proxy).Abort();
                    ((ICommunicationObject)proxy).Close();
                    factory.Close();
                }
            }
        }

        /// <summary>
        /// Closes the serial port. (Internal processing)
        /// </summary>
        private void OnClose(IAsyncResult asyncResult)
        {
            try
            {
                Trace.WriteLine("[SerialClient] OnClose() called.");

                if (proxy != null)
                {
                    async.Response = proxy.EndClose(asyncResult);
                }
            }
            catch (Exception exception)
            {
                Trace.WriteLine("[SerialClient] OnClose() Exception = " + exception.Message);
                asyncException = exception;
            }
            finally
            {
                async.OnCompleted();
            }
        }

        /// <summary>
        /// Sends data to and receives data from a serial port.
        /// </summary>
        /// <param name="data">Sending data.</param>
        public byte[] Request(RequestData data, int timeout)
        {
            lock (ChannelHelper.Locker)
            {
                Trace.WriteLine("[SerialClient] Request() called.");

                byte[] buffer;

                // Both a null request and a request without a buffer end in ArgumentNullException.
                if (data == null || data.Buffer == null)
                {
                    throw new ArgumentNullException();
                }

                // The limit comes from a newly built NetNamedPipeBinding with default settings
                // (65536 bytes), not from the configured binding. A 70000-byte buffer therefore
                // throws before any channel is opened.
                if (data.Buffer.Length > new NetNamedPipeBinding().MaxReceivedMessageSize)
                {
                    throw new ArgumentOutOfRangeException();
                }

                async = new SerialAsyncResult(null, null);
                asyncException = null;

                proxy = GetChannel();

                try
                {
                    // The relative timeout becomes an absolute local-time deadline. For example,
                    // 500 ms requested at 10:00:00.000 gives a deadline of 10:00:00.500.
                    proxy.BeginRequest(agentName, guid, data, DateTime.Now.AddMilliseconds(timeout), new AsyncCallback(OnRequest), null);

                    async.AsyncWaitHandle.WaitOne();

                    if (asyncException != null)
                    {
                        throw asyncException;
                    }

                    if (async.Response.Error != null)
                    {
                        throw new SerialException(async.Response.Error);
                    }

                    if (async.Response.Buffer == null)
                    {
                        // A response with neither an error nor a buffer is reported as error 520
                        // instead of returning null.
                        throw new SerialException(0, 520, "The response buffer is empty.");
                    }

                    // The result is taken inside the try but returned after finally, so the
                    // channel is torn down before the caller gets the bytes.
                    buffer = async.Response.Buffer;
                }
                catch (FaultException<ErrorInformation> exception)
                {
                    async.OnCompleted();

                    throw new SerialException(exception.Detail);
                }
                catch (Exception)
                {
                    async.OnCompleted();

                    throw;
                }
                finally
                {
                    async.Dispose();
                    ((ICommunicationObject)proxy).Abort();
                    ((ICommunicationObject)proxy).Close();
                    factory.Close();
                }

                return buffer;
            }
        }

        /// <summary>
        /// Sends data to and receives data from a serial port. (Internal processing)
        /// </summary>
        private void OnRequest(IAsyncResult asyncResult)
        {
            try
            {
                Trace.WriteLine("[SerialClient] OnRequest() called.");

                if (proxy != null)
                {
                    // Stores the service response for Request, which waits on the same async
                    // field.
                    async.Response = proxy.EndRequest(asyncResult);
                }
            }
            catch (Exception exception)
            {
                Trace.WriteLine("[SerialClient] OnRequest() Exception = " + exception.Message);
                asyncException = exception;
            }
            finally
            {
                async.OnCompleted();
            }
        }

        /// <summary>
        /// Gets the channel.
        /// </summary>
        private ISerialWcfHost GetChannel()
        {
            // IsServiceRunning itself throws a SerialException with code 1 when the service is not
            // installed. A service that exists but is not running gives code 2 here.
            if (!ChannelHelper.IsServiceRunning())
            {
                throw new SerialException(0, 2, Properties.Resources.IDS_E_ServiceNotRunning);
            }

            try
            {
                // A factory left over from an earlier call that is not open is closed before it is
                // replaced (closing it twice throws under Mono).
                if (factory != null && factory.State != CommunicationState.Opened && factory.State != CommunicationState.Closed)
                {
                    // Only a factory that is neither open nor closed is closed here. Factories
                    // that are still open or already closed are left untouched.
                    factory.Close();
                }

                // The factory field is assigned inside the lambda, so it holds the new factory
                // even if opening the channel then fails. The finally blocks of the callers close
                // it.
                return WcfSetting.Open(() => (factory = ChannelHelper.CreateChannelFactory()).CreateChannel(ChannelHelper.GetEndpointAddress()),
                    ChannelHelper.Setting.OpenTimeout);
            }
            catch (Exception exception)
            {
                // Any failure while creating or opening the channel is reported as a
                // SerialException with code 769, and the cause is kept as the inner exception.
                throw new SerialException(0, 769, Properties.Resources.IDS_E_WcfOpenError, exception);
            }
        }

        #region Field

        /// <summary>Unique identifier for the object.</summary>
        private readonly Guid guid = Guid.NewGuid();

        /// <summary>Device agent name.</summary>
        private readonly string agentName;

        /// <summary>Device agent information</summary>
        private AgentInformation agent;

        /// <summary>Asynchronous communication.</summary>
        private SerialAsyncResult async;

        /// <summary>The exception the End call of the current operation threw, or null.</summary>
        private Exception asyncException;

        /// <summary>WCF channel factory.</summary>
        private ChannelFactory<ISerialWcfHost> factory;

        /// <summary>Protocol name used to open the port.</summary>
        private string protocol = "toolbus";

        /// <summary>Proxy to WCF host object.</summary>
        private ISerialWcfHost proxy;

        /// <summary>
        /// Gets a value indicating the disposed or undisposed status of this object.
        /// </summary>
        protected bool IsDisposed;

        #endregion
    }
}
