using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using Omron.Alranor.Modules.NexLicenseProvider;
using Omron.Alranor.Modules.Serial;

namespace Omron.Alranor.Modules.Messaging
{
    /// --------------------------------------------------------------------
    /// <summary>
    /// NXR Connection
    /// </summary>
    /// --------------------------------------------------------------------
    [LicenseProvider(typeof(MwNexLicenseProvider))]
    public class NxrConnection : IConnection
    {
        #region Fields

        /// <summary>
        /// Used when the URI has no protocol= segment. It is also the only protocol value
        /// ValidateNxrUrl accepts, so every accepted URI leaves the agent protocol set to toolbus.
        /// </summary>
        private const string defaultProtocolName = "toolbus";
        /// <summary>
        /// Group looked up in SerialService.GetGroups when the URI has no group= segment.
        /// </summary>
        private const string defaultGroupName = "Coupler";
        /// <summary>
        /// Number of extra sends AgentRequest makes after a timeout, so one request is tried at
        /// most three times.
        /// </summary>
        private const int RetryMax = 2;

        /// <summary>
        /// Static, so all instances share it: the license warning is raised only for the first
        /// failing validation, and mSync guards it.
        /// </summary>
        private static bool mInformed = false;
        private static object mSync = new object();

        /// <summary>
        /// Set by ValidateLicense. It stays null when validation throws or returns another license
        /// type, and Dispose disposes it only when it is set.
        /// </summary>
        private CommonNexLicense license = null;

        #endregion

        #region Members

        /// <summary>Streaming using or not using flag.</summary>
        protected bool mCanStream = false;

        /// <summary>End point address.</summary>
        protected string mBaseAddress = null;

        /// <summary>Timeout value.</summary>
        protected int mTimeout = NxrSystem.DefaultTimeout;

        /// <summary>Connected or not connected flag.</summary>
        protected bool mIsConnected = false;

        /// <summary>Blocking mode flag.</summary>
        protected bool mEnableBlocking = true;

        #endregion

        #region Private

        /// <summary>
        /// Each connection has its own service, which only SetAgent uses to list groups and agents.
        /// </summary>
        private SerialService service = new SerialService();
        /// <summary>
        /// Null until SetAgent finds an agent, and null again after Dispose. AgentOpen and
        /// AgentRequest throw SerialException with NoneConnectableDevice while it is null.
        /// </summary>
        private SerialAgent serialAgent = null;
        /// <summary>
        /// Overwritten by SetPropery from the URI's protocol= and group= segments, and read by
        /// AgentOpen and SetAgent at the next connect.
        /// </summary>
        private string protocolName = defaultProtocolName;
        private string groupName = defaultGroupName;
        #endregion

        /// --------------------------------------------------------------------
        /// <summary>
        /// Initializes a new instance of the NxrConnection.
        /// </summary>
        /// --------------------------------------------------------------------
        /// <param name="uriString">URI</param>
        /// <exception cref="System.ArgumentNullException">Throw if the parameter is NULL.</exception>
        public NxrConnection(string uriString)
        {
            // The license is checked before the URI and never throws out of here. A failure only
            // triggers the one-time warnings, so an unlicensed instance is still built.
            ValidateLicense();
            // ValidateNxrUrl throws ArgumentNullException, FormatException or ArgumentException
            // for a bad URI instead of returning false, so the constructor fails with those. The
            // port is not opened here; that waits for Connect.
            if (ValidateNxrUrl(uriString))
            {
                mBaseAddress = uriString;
                SetPropery(uriString);
            }
        }

        #region Interface

        #region IConnection

        #region Property

        /// --------------------------------------------------------------------
        /// <summary>
        /// IConnection.IsConnected
        /// </summary>
        /// --------------------------------------------------------------------
        public bool IsConnected
        {
            // Only Connect sets this flag and only Close clears it. Dispose on its own leaves it
            // true.
            get { return mIsConnected; }
        }

        /// --------------------------------------------------------------------
        /// <summary>
        /// IConnection.BaseAddress
        /// </summary>
        /// --------------------------------------------------------------------
        /// <value>Address of target to connect.</value>
        /// --------------------------------------------------------------------
        public String BaseAddress
        {
            get
            {
                if (mBaseAddress == null)
                {
                    return null;
                }
                return mBaseAddress;
            }
        }

        /// --------------------------------------------------------------------
        /// <summary>
        /// IConnection.Timeout
        /// </summary>
        /// --------------------------------------------------------------------
        /// <value>Timeout value (count by milliseconds)</value>
        /// <exception cref="System.ArgumentOutOfRangeException">Thrown if value <= 0 and value <> -1</exception>
        /// --------------------------------------------------------------------
        public int Timeout
        {
            get
            {
                return mTimeout;
            }
            set
            {
                // Accepts -1 or any positive value; 0 and other negatives throw. This keeps
                // mTimeout in the range that ReviseTimeout and the NxrResponse constructor expect.
                if ((value != -1) && (value <= 0))
                {
                    throw new System.ArgumentOutOfRangeException();
                }
                mTimeout = value;
            }
        }

        /// --------------------------------------------------------------------
        /// <summary>
        /// IConnection.EnableBlocking
        /// </summary>
        /// --------------------------------------------------------------------
        /// <value>
        /// True(fix) : Generate when Request() - Response is received. 
        /// False      : Connection is established when Connect calls and 
        ///              it made NOT to wait for generating IResponse.
        /// </value>
        /// <exception cref="System.NotSupportedException">
        /// Thrown if setting value is FALSE.
        /// </exception>
        /// <remarks>
        /// False setting is not supported.
        /// --------------------------------------------------------------------
        public bool EnableBlocking
        {
            get { return (mEnableBlocking); }
            set
            {
                // True is accepted but not stored, because mEnableBlocking is already true and
                // nothing in the class changes it.
                if (value != true)
                {
                    throw new System.NotSupportedException();
                }
            }

        }

        /// --------------------------------------------------------------------
        /// <summary>
        /// IConnection.CanStream
        /// </summary>
        /// --------------------------------------------------------------------
        /// <value>
        /// always FALSE
        /// </value>
        /// <remarks>
        /// Not to support.
        /// --------------------------------------------------------------------
        public bool CanStream { get { return mCanStream; } }

        /// --------------------------------------------------------------------
        /// <summary>
        /// IConnection.ConnectionOptions
        /// </summary>
        /// --------------------------------------------------------------------
        /// <exception cref="System.NotSupportedException">Thrown always.</exception>
        /// <remarks>
        /// Not to support.
        /// --------------------------------------------------------------------
        public IConnectionOptions ConnectionOptions
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        #endregion

        #region Method

        /// --------------------------------------------------------------------
        /// <summary>
        /// IConnection.Connect
        /// </summary>
        /// --------------------------------------------------------------------
        /// <exception cref="System.InvalidOperationException">
        /// Thrown if Connection is connected
        /// </exception>
        /// --------------------------------------------------------------------
        public void Connect()
        {
            NxrTrace.TraceSource.Trace("NxrConnection.Connect()");

            // A second Connect while connected is refused; the caller must Close first.
            if (mIsConnected)
            {
                throw new System.InvalidOperationException(Omron.Alranor.Modules.Messaging.Properties.Resources.ErrorConnetcted);
            }

            if (mBaseAddress == null)
            {
                throw new System.InvalidOperationException(Omron.Alranor.Modules.Messaging.Properties.Resources.ErrorNoBaseAddress);
            }

            // The agent is looked up again on every connect because Close and Dispose release the
            // previous one. If no agent is found, AgentOpen throws SerialException and the
            // connection stays unconnected.
            SetAgent();
            AgentOpen();
            // Set only after the open succeeds, so a failed open leaves IsConnected false.
            mIsConnected = true;
        }

        /// --------------------------------------------------------------------
        /// <summary>
        /// IConnection.Connect
        /// </summary>
        /// --------------------------------------------------------------------
        /// <param name="uriString">URI</param>
        /// <exception cref="System.InvalidOperationException">
        /// Thrown if Connection is connected
        /// </exception>
        /// --------------------------------------------------------------------
        public void Connect(string uriString)
        {
            // The URI is traced before it is validated, so rejected URIs also appear in the trace.
            NxrTrace.TraceSource.Trace(string.Format("NxrConnection.Connect({0})", uriString));
            if (mIsConnected)
            {
                throw new System.InvalidOperationException(Omron.Alranor.Modules.Messaging.Properties.Resources.ErrorConnetcted);
            }

            // Validation throws on a bad URI rather than returning false, so the body runs
            // whenever this call returns.
            if (ValidateNxrUrl(uriString))
            {
                // Protocol and group are replaced before the open. If SetAgent or AgentOpen then
                // throws, they keep the new values while mBaseAddress and mIsConnected keep the
                // old ones.
                SetPropery(uriString);
                SetAgent();
                AgentOpen();
                // The base address changes only after the agent has opened, so BaseAddress always
                // names the URI of a successful open or of construction.
                mBaseAddress = uriString;
                mIsConnected = true;
            }
        }

        /// --------------------------------------------------------------------
        /// <summary>
        /// Validate NXR URL
        /// </summary>
        /// --------------------------------------------------------------------
        /// <param name="uriString">URI</param>
        /// <returns>true if the URI is valid</returns>
        /// <exception cref="System.ArgumentNullException">Thrown if the parameter is NULL.</exception>
        /// <exception cref="System.FormatException">Thrown if the scheme is not "nxr://".</exception>
        /// <exception cref="System.ArgumentException">Thrown if protocol or port is not supported.</exception>
        /// --------------------------------------------------------------------
        public static bool ValidateNxrUrl(string uriString)
        {
            if (uriString == null)
            {
                throw new System.ArgumentNullException();
            }

            uriString = uriString.ToLowerInvariant();
            if (!uriString.StartsWith("nxr://"))
            {
                throw new System.FormatException();
            }

            foreach (var s in uriString.Split(';'))
            {
                if (s.StartsWith("protocol=") && s != "protocol=toolbus")
                    throw new System.ArgumentException();
                if (s.StartsWith("port="))
                    throw new System.ArgumentException();
            }
            // Invalid input always leaves through an exception, so the method returns only true.
            return true;
        }

        /// --------------------------------------------------------------------
        /// <summary>
        /// IConnection.Close
        /// </summary>
        /// --------------------------------------------------------------------
        public void Close()
        {
            NxrTrace.TraceSource.Trace("NxrConnection.Close()");
            // Cleared before Dispose, so later Requests report ErrorClosed even if releasing the
            // agent throws.
            mIsConnected = false;
            // Dispose closes and releases the agent and disposes the license. A later Connect()
            // still works because SetAgent looks up a new agent.
            Dispose();
        }

        /// --------------------------------------------------------------------
        /// <summary>
        /// IConnection.Request
        /// </summary>
        /// --------------------------------------------------------------------
        /// <param name="textData">string data to access</param>
        /// <returns>IResponse interface</returns>
        /// --------------------------------------------------------------------
        public IResponse Request(string textData)
        {
            // These convenience overloads pass 0 additional time and a null request type, and all
            // reach Request(byte[], int, IRequestType).
            return (Request(textData, 0));
        }

        /// --------------------------------------------------------------------
        /// <summary>
        /// IConnection.Request
        /// </summary>
        /// --------------------------------------------------------------------
        /// <param name="textData">string data to access</param>
        /// <param name="additionalTimeout">additional Timeout</param>
        /// <returns>IResponse interface</returns>
        /// --------------------------------------------------------------------
        public IResponse Request(string textData, int additionalTimeout)
        {
            return (Request(textData, additionalTimeout, null));
        }

        /// --------------------------------------------------------------------
        /// <summary>
        /// IConnection.Request
        /// </summary>
        /// --------------------------------------------------------------------
        /// <param name="textData">string data to access</param>
        /// <param name="requestType">A type of request</param>
        /// <returns>IResponse interface</returns>
        /// --------------------------------------------------------------------
        public IResponse Request(string textData, IRequestType requestType)
        {
            return (Request(textData, 0, requestType));
        }

        /// --------------------------------------------------------------------
        /// <summary>
        /// IConnection.Request
        /// </summary>
        /// --------------------------------------------------------------------
        /// <param name="textData">string data to access</param>
        /// <param name="additionalTimeout">additional Timeout</param>
        /// <param name="requestType">A type of request</param>
        /// <returns>IResponse interface</returns>
        /// --------------------------------------------------------------------
        public IResponse Request(string textData, int additionalTimeout, IRequestType requestType)
        {
            NxrTrace.TraceSource.Trace(string.Format("NxrConnection.Request({0},{1},{2})", textData, additionalTimeout, requestType));

            // Null is checked before conversion. The connected check comes later, in the
            // byte-array overload.
            if (textData == null) { throw new System.ArgumentNullException("textData"); }

            // Pairs of hex digits become bytes, for example "123A" gives {0x12, 0x3A}. A pair that
            // is not hex makes the whole result zero-filled.
            byte[] sData = ConvertToBytes(textData);
            
            // ConvertToBytes returns a zero-filled array when a pair fails to parse, so any text
            // that converts to all zero bytes is rejected here. Empty text gives two empty arrays,
            // which compare equal, so it is rejected too.
            byte[] outOfRange = new byte[sData.Length];
            if (sData.SequenceEqual(outOfRange))
                throw new System.ArgumentException("textData is out of range(0-9,A-F)");

            return (Request(sData, additionalTimeout, requestType));
        }

        /// --------------------------------------------------------------------
        /// <summary>
        /// IConnection.Request
        /// </summary>
        /// --------------------------------------------------------------------
        /// <param name="binaryData">data of byte stream to access</param>
        /// <returns>IResponse interface</returns>
        /// --------------------------------------------------------------------
        public IResponse Request(byte[] binaryData)
        {
            return (Request(binaryData, 0));
        }

        /// --------------------------------------------------------------------
        /// <summary>
        /// IConnection.Request
        /// </summary>
        /// --------------------------------------------------------------------
        /// <param name="binaryData">data of byte stream to access</param>
        /// <param name="additionalTimeout">additional Timeout</param>
        /// <returns>IResponse interface</returns>
        /// --------------------------------------------------------------------
        public IResponse Request(byte[] binaryData, int additionalTimeout)
        {
            return (Request(binaryData, additionalTimeout, null));
        }

        /// --------------------------------------------------------------------
        /// <summary>
        /// IConnection.Request
        /// </summary>
        /// --------------------------------------------------------------------
        /// <param name="binaryData">data of byte stream to access</param>
        /// <param name="requestType">A type of request</param>
        /// <returns>IResponse interface</returns>
        /// --------------------------------------------------------------------
        public IResponse Request(byte[] binaryData, IRequestType requestType)
        {
            return (Request(binaryData, 0, requestType));
        }

        /// --------------------------------------------------------------------
        /// <summary>
        /// IConnection.Request
        /// </summary>
        /// --------------------------------------------------------------------
        /// <param name="binaryData">data of byte stream to access</param>
        /// <param name="additionalTimeout">additional Timeout</param>
        /// <param name="requestType">A type of request</param>
        /// <returns>IResponse interface</returns>
        /// --------------------------------------------------------------------
        public IResponse Request(byte[] binaryData, int additionalTimeout, IRequestType requestType)
        {
            // A byte array is formatted by its type name, so the trace shows System.Byte[] rather
            // than the contents.
            NxrTrace.TraceSource.Trace(string.Format("NxrConnection.Request({0},{1},{2})", binaryData, additionalTimeout, requestType));

            // Checked before the argument, so a closed connection reports ErrorClosed even when
            // the data is null.
            if (IsConnected == false)
            {
                throw new System.InvalidOperationException(Omron.Alranor.Modules.Messaging.Properties.Resources.ErrorClosed);
            }

            if (binaryData == null)
            {
                throw new System.ArgumentNullException("binaryData");
            }

            // ReviseTimeout runs here first for the trace. An additional timeout that leaves no
            // positive total therefore throws ArgumentOutOfRangeException before anything is sent.
            NxrTrace.TraceSource.Trace(string.Format("Call GetResponse(). Timeout={0}ms (Base={1}ms,Additional={2}ms)"
                                        , ReviseTimeout(additionalTimeout), Timeout, additionalTimeout));

            // Any IRequestType that is not an NxrRequestType becomes null here, and AgentRequest
            // then treats the request as needing a response.
            return (SendRequest(binaryData, additionalTimeout, requestType as NxrRequestType));
        }

        /// --------------------------------------------------------------------
        /// <summary>
        /// IConnection.RequestTo
        /// </summary>
        /// --------------------------------------------------------------------
        /// <param name="address">Not applicable</param>
        /// <param name="textData">string data to access</param>
        /// <returns>IResponse interface</returns>
        /// <exception cref="System.NotSupportedException">Thrown always.</exception>
        /// --------------------------------------------------------------------
        public IResponse RequestTo(string address, string textData)
        {
            throw new System.NotSupportedException();
        }

        /// --------------------------------------------------------------------
        /// <summary>
        /// IConnection.RequestTo
        /// </summary>
        /// --------------------------------------------------------------------
        /// <param name="address">Not applicable</param>
        /// <param name="textData">string data to access</param>
        /// <param name="additionalTimeout">additional Timeout</param>
        /// <returns>IResponse interface</returns>
        /// <exception cref="System.NotSupportedException">Thrown always.</exception>
        /// --------------------------------------------------------------------
        public IResponse RequestTo(string address, string textData, int additionalTimeout)
        {
            throw new System.NotSupportedException();
        }

        /// --------------------------------------------------------------------
        /// <summary>
        /// IConnection.RequestTo
        /// </summary>
        /// --------------------------------------------------------------------
        /// <param name="address">Not applicable</param>
        /// <param name="textData">string data to access</param>
        /// <param name="requestType">A type of request</param>
        /// <returns>IResponse interface</returns>
        /// <exception cref="System.NotSupportedException">Thrown always.</exception>
        /// --------------------------------------------------------------------
        public IResponse RequestTo(string address, string textData, IRequestType requestType)
        {
            throw new System.NotSupportedException();
        }

        /// --------------------------------------------------------------------
        /// <summary>
        /// IConnection.RequestTo
        /// </summary>
        /// --------------------------------------------------------------------
        /// <param name="address">Not applicable</param>
        /// <param name="textData">string data to access</param>
        /// <param name="additionalTimeout">additional Timeout</param>
        /// <param name="requestType">A type of request</param>
        /// <returns>IResponse interface</returns>
        /// <exception cref="System.NotSupportedException">Thrown always.</exception>
        /// --------------------------------------------------------------------
        public IResponse RequestTo(string address, string textData, int additionalTimeout, IRequestType requestType)
        {
            throw new System.NotSupportedException();
        }

        /// --------------------------------------------------------------------
        /// <summary>
        /// IConnection.RequestTo
        /// </summary>
        /// --------------------------------------------------------------------
        /// <param name="address">Not applicable</param>
        /// <param name="binaryData">data of byte stream to access</param>
        /// <returns>IResponse interface</returns>
        /// <exception cref="System.NotSupportedException">Thrown always.</exception>
        /// --------------------------------------------------------------------
        public IResponse RequestTo(string address, byte[] binaryData)
        {
            throw new System.NotSupportedException();
        }

        /// --------------------------------------------------------------------
        /// <summary>
        /// IConnection.RequestTo
        /// </summary>
        /// --------------------------------------------------------------------
        /// <param name="address">Not applicable</param>
        /// <param name="binaryData">data of byte stream to access</param>
        /// <param name="additionalTimeout">additional Timeout</param>
        /// <returns>IResponse interface</returns>
        /// <exception cref="System.NotSupportedException">Thrown always.</exception>
        /// --------------------------------------------------------------------
        public IResponse RequestTo(string address, byte[] binaryData, int additionalTimeout)
        {
            throw new System.NotSupportedException();
        }

        /// --------------------------------------------------------------------
        /// <summary>
        /// IConnection.RequestTo
        /// </summary>
        /// --------------------------------------------------------------------
        /// <param name="address">Not applicable</param>
        /// <param name="binaryData">data of byte stream to access</param>
        /// <param name="requestType">A type of request</param>
        /// <returns>IResponse interface</returns>
        /// <exception cref="System.NotSupportedException">Thrown always.</exception>
        /// --------------------------------------------------------------------
        public IResponse RequestTo(string address, byte[] binaryData, IRequestType requestType)
        {
            throw new System.NotSupportedException();
        }

        /// --------------------------------------------------------------------
        /// <summary>
        /// IConnection.RequestTo
        /// </summary>
        /// --------------------------------------------------------------------
        /// <param name="address">Not applicable</param>
        /// <param name="binaryData">data of byte stream to access</param>
        /// <param name="additionalTimeout">additional Timeout</param>
        /// <param name="requestType">A type of request</param>
        /// <returns>IResponse interface</returns>
        /// <exception cref="System.NotSupportedException">Thrown always.</exception>
        /// --------------------------------------------------------------------
        public IResponse RequestTo(string address, byte[] binaryData, int additionalTimeout, IRequestType requestType)
        {
            throw new System.NotSupportedException();
        }

        /// --------------------------------------------------------------------
        /// <summary>
        /// IConnection.GetStreamedRequest
        /// </summary>
        /// --------------------------------------------------------------------
        /// <param name="contentLnegth">Amount of data transmission</param>
        /// <returns>IStreamedRequest interface</returns>
        /// <exception cref="System.NotSupportedException">Thrown always.</exception>
        /// --------------------------------------------------------------------
        public IStreamedRequest GetStreamedRequest(long contentLnegth)
        {
            // Streamed requests are refused in every overload, in line with CanStream: it returns
            // mCanStream, and nothing in the class sets that to true.
            throw new System.NotSupportedException();
        }

        /// --------------------------------------------------------------------
        /// <summary>
        /// IConnection.GetStreamedRequest
        /// </summary>
        /// --------------------------------------------------------------------
        /// <param name="contentLnegth">Amount of data transmission</param>
        /// <param name="additionalTimeout">additional Timeout</param>
        /// <returns>IStreamedRequest interface</returns>
        /// <exception cref="System.NotSupportedException">Thrown always.</exception>
        /// --------------------------------------------------------------------
        public IStreamedRequest GetStreamedRequest(long contentLnegth, int additionalTimeout)
        {
            throw new System.NotSupportedException();
        }

        /// --------------------------------------------------------------------
        /// <summary>
        /// IConnection.GetStreamedRequest
        /// </summary>
        /// --------------------------------------------------------------------
        /// <param name="contentLnegth">Amount of data transmission</param>
        /// <param name="requestType">A type of request</param>
        /// <returns>IStreamedRequest interface</returns>
        /// <exception cref="System.NotSupportedException">Thrown always.</exception>
        /// --------------------------------------------------------------------
        public IStreamedRequest GetStreamedRequest(long contentLnegth, IRequestType requestType)
        {
            throw new System.NotSupportedException();
        }

        /// --------------------------------------------------------------------
        /// <summary>
        /// IConnection.GetStreamedRequest
        /// </summary>
        /// --------------------------------------------------------------------
        /// <param name="contentLnegth">Amount of data transmission</param>
        /// <param name="additionalTimeout">additional Timeout</param>
        /// <param name="requestType">A type of request</param>
        /// <returns>IStreamedRequest interface</returns>
        /// <exception cref="System.NotSupportedException">Thrown always.</exception>
        /// --------------------------------------------------------------------
        public IStreamedRequest GetStreamedRequest(long contentLnegth, int additionalTimeout, IRequestType requestType)
        {
            throw new System.NotSupportedException();
        }

        /// --------------------------------------------------------------------
        /// <summary>
        /// IConnection.GetStreamedRequest
        /// </summary>
        /// --------------------------------------------------------------------
        /// <param name="contentLnegth">Amount of data transmission</param>
        /// <param name="address">Not applicable</param>
        /// <param name="additionalTimeout">additional Timeout</param>
        /// <returns>IStreamedRequest interface</returns>
        /// <exception cref="System.NotSupportedException">Thrown always.</exception>
        /// --------------------------------------------------------------------
        public IStreamedRequest GetStreamedRequest(long contentLnegth, string address, int additionalTimeout)
        {
            throw new System.NotSupportedException();
        }

        /// --------------------------------------------------------------------
        /// <summary>
        /// IConnection.GetStreamedRequest
        /// </summary>
        /// --------------------------------------------------------------------
        /// <param name="contentLnegth">Amount of data transmission</param>
        /// <param name="address">Not applicable</param>
        /// <param name="requestType">A type of request</param>
        /// <returns>IStreamedRequest interface</returns>
        /// <exception cref="System.NotSupportedException">Thrown always.</exception>
        /// --------------------------------------------------------------------
        public IStreamedRequest GetStreamedRequest(long contentLnegth, string address, IRequestType requestType)
        {
            throw new System.NotSupportedException();
        }

        /// --------------------------------------------------------------------
        /// <summary>
        /// IConnection.GetStreamedRequest
        /// </summary>
        /// --------------------------------------------------------------------
        /// <param name="contentLnegth">Amount of data transmission</param>
        /// <param name="address">Not applicable</param>
        /// <param name="additionalTimeout">additional Timeout</param>
        /// <param name="requestType">A type of request</param>
        /// <returns>IStreamedRequest interface</returns>
        /// <exception cref="System.NotSupportedException">Thrown always.</exception>
        /// --------------------------------------------------------------------
        public IStreamedRequest GetStreamedRequest(long contentLnegth, string address, int additionalTimeout, IRequestType requestType)
        {
            throw new System.NotSupportedException();
        }

        #endregion
        #endregion

        #region IDisposable

        /// --------------------------------------------------------------------
        /// <summary>
        /// IDisposable.Dispose
        /// </summary>
        /// --------------------------------------------------------------------
        public void Dispose()
        {
            // The agent is closed before it is released. Both steps do nothing when no agent is
            // held, so Dispose may run before Connect or more than once.
            AgentClose();
            AgentDispose();
            // The license is disposed through its License base type.
            if(license != null)
                ((License)license).Dispose();
        }

        #endregion
        #endregion

        #region Privare Methods

        private void SetPropery(string uriString)
        {
            if (ValidateNxrUrl(uriString))
            {
                foreach (var s in uriString.Split(';'))
                {
                    if (s.StartsWith("protocol="))
                        protocolName = s.Replace("protocol=", string.Empty);
                    else if (s.StartsWith("group="))
                        groupName = s.Replace("group=",string.Empty);
                }
            }
        }

        /// --------------------------------------------------------------------
        /// <summary>
        /// License
        /// </summary>
        /// --------------------------------------------------------------------
        private void ValidateLicense()
        {
            // mSync is static, so instances created on different threads validate one at a time
            // and read mInformed consistently.
            lock (mSync)
            {
                try
                {
                    // The cast gives null if the provider returns another license type.
                    // license.IsLicensed then throws, and the catch below treats that as having no
                    // license.
                    license = LicenseManager.Validate(typeof(NxrConnection), this) as CommonNexLicense;
                    // An invalid license only produces a warning, through the event log, a dialog
                    // and the trace; construction continues.
                    if ((license.IsLicensed == false) && (mInformed == false))
                    {
                        mInformed = true;
                        license.WriteEvenLog();
                        license.ShowLicense();
                        NxrTrace.TraceSource.TraceWarning("License Error:" + license.License);
                    }
                }
                catch
                {
                    // Any failure of LicenseManager.Validate ends up here. The static flag is
                    // shared with the branch above, so only one of the two warnings is ever shown
                    // across all instances.
                    if (mInformed == false)
                    {
                        mInformed = true;
                        CommonNexLicense.WriteNoLicenseEvenLog(typeof(NxrConnection));
                        CommonNexLicense.ShowNoLicenseWarning(typeof(NxrConnection));
                        NxrTrace.TraceSource.TraceWarning("No License");
                    }
                }
            }
        }

        /// <summary>
        /// Combines the base timeout with the per-request addition. With mTimeout 2000, an addition
        /// of 500 gives 2500, 0 gives 2000 and -500 gives 1500. An addition of -2000 gives 0 and
        /// throws ArgumentOutOfRangeException. A -1 on either side gives -1.
        /// </summary>
        private int ReviseTimeout(int additionalTimeout)
        {
            int revisedTimeout = 0;

            if ((mTimeout == -1) || additionalTimeout == -1)
            {
                revisedTimeout = -1;
            }
            else if (additionalTimeout > 0)
            {
                // Added as long so that a large sum clamps to int.MaxValue instead of wrapping
                // negative, for example int.MaxValue - 10 plus 100.
                long timeout = (long)mTimeout + (long)additionalTimeout;
                if (timeout > int.MaxValue)
                {
                    revisedTimeout = int.MaxValue;
                }
                else
                {
                    revisedTimeout = (int)timeout;
                }
            }
            else
            {
                // Here the addition is 0 or a negative other than -1 and mTimeout is positive, so
                // the int sum cannot overflow. Only the sign check is needed.
                revisedTimeout = mTimeout + additionalTimeout;
                if (revisedTimeout <= 0)
                {
                    throw new System.ArgumentOutOfRangeException();
                }
            }

            return revisedTimeout;
        }

        private IResponse SendRequest(byte[] binaryData, int additionalTimeout, IRequestType requestType)
        {
            IResponse response = null;
            try
            {
                // The timeout is revised again for the send, giving the same value that Request
                // traced.
                response = AgentRequest(binaryData, ReviseTimeout(additionalTimeout), requestType as NxrRequestType);
            }
            catch (SerialException ex)
            {
                // Only a closed port is recovered. The agent is reopened with the current protocol
                // and the request is sent once more. A second failure, or any other status, passes
                // to the caller.
                if (ex.Status == StatusCode.PortNotOpened)
                {
                    AgentOpen();
                    response = AgentRequest(binaryData, ReviseTimeout(additionalTimeout), requestType as NxrRequestType);
                }
                else
                    throw;
            }
            return response;
        }

        private void SetAgent()
        {
            try
            {
                // Cleared first, so a missing group or an empty agent list leaves no agent, and
                // the following AgentOpen throws NoneConnectableDevice.
                serialAgent = null;

                var groups = service.GetGroups();
                NxrTrace.TraceSource.Trace(string.Format("NxrConnection.SetAgent() group = {0}", groupName));
                
                if (groups.Contains(groupName))
                {
                    // The second argument is passed as false, and only the first agent in the
                    // result is used.
                    SerialAgent[] foundAgents = service.GetAgents(groupName, false);

                    if (foundAgents.Length > 0)
                        serialAgent = foundAgents[0];
                }
            }
            catch
            {
                // Exceptions from the service reach Connect unchanged.
                throw;
            }
        }

        private void AgentOpen()
        {
            // With no agent, opening fails with a SerialException carrying NoneConnectableDevice,
            // which Connect lets through.
            if (serialAgent == null)
                throw new SerialException((uint)SubCode.Agent, (uint)StatusCode.NoneConnectableDevice, Properties.Resources.ErrorNoneConnectableDevice);
            // Protocol and baud rate are applied only when opening, so an agent that is already
            // open keeps its current settings.
            if (serialAgent.IsOpen == false)
            {
                serialAgent.Protocol = protocolName;
                serialAgent.BaudRate = BaudRate.BaudRate_115200;
                serialAgent.Open();
            }
        }

        private void AgentClose()
        {
            if (serialAgent == null)
                return;
            serialAgent.Close();
        }

        private void AgentDispose()
        {
            if (serialAgent == null)
                return;
            serialAgent.Dispose();
            // Cleared after disposal, so repeated Dispose calls skip the agent and the next
            // Connect must run SetAgent again.
            serialAgent = null;
        }

        private IResponse AgentRequest(byte[] sdata, int timeout, NxrRequestType requestType)
        {
            // This path is taken when Dispose ran without Close, because only Close clears
            // mIsConnected.
            if (serialAgent == null)
                throw new SerialException((uint)SubCode.Agent, (uint)StatusCode.NoneConnectableDevice, Properties.Resources.ErrorNoneConnectableDevice);

            RequestData rd = new RequestData();
            // The agent gets a copy, so the caller may change its own array while the request is
            // sent or retried.
            rd.Buffer = (byte[])sdata.Clone();
            // With no NxrRequestType a response is always requested; otherwise the request type's
            // IsNeedResponse decides.
            if (requestType == null)
                rd.IsNeedResponse = true;
            else
                rd.IsNeedResponse = requestType.IsNeedResponse;
            // These two fixed parameters go with every request, alongside the buffer.
            rd.Parameters.Add("headercode", (Byte)(0xAD));
            rd.Parameters.Add("protocoltype", (UInt16)(0x0001));

            byte[] ret = null;
            int count = 0;

            // Allows up to RetryMax + 1 = 3 sends, and only Timeout status is retried. count goes
            // 0 to 1 to 2 on the first two timeouts, and the third timeout is rethrown; any other
            // SerialException ends the loop at once.
            while (count < RetryMax + 1)
            {
                try
                {
                    // The same RequestData and timeout are reused for every retry.
                    ret = serialAgent.Request(rd, timeout);
                }
                catch (SerialException ex)
                {
                    // Every SerialException is traced before the retry decision, so each timed-out
                    // attempt leaves a warning.
                    NxrTrace.TraceSource.TraceWarning(string.Format("Caught Exception - {0} {1}", ex.GetType(), ex.Message));

                    if (ex.Status == StatusCode.Timeout)
                    {
                        if (count < RetryMax)
                            count++;
                        else
                            throw;
                    }
                    else
                        throw;
                    // Goes back to resend after a timeout has been counted.
                    continue;
                }
                // Reached only after a send that did not throw.
                break;
            }
            // A null result from the agent becomes a null response, so callers of Request must
            // allow for null.
            if (ret == null)
                return null;
            // The response records the revised timeout. ReviseTimeout keeps it positive or -1, as
            // the NxrResponse constructor requires.
            return new NxrResponse(ret, timeout);
        }

        /// <summary>
        /// Reads hex digit pairs from the start of the text. With an odd length, the last single
        /// digit becomes the final byte: "123" gives {0x12, 0x03}, "123A" gives {0x12, 0x3A}, and
        /// "" gives an empty array.
        /// </summary>
        private byte[] ConvertToBytes(string commandText)
        {
            // Sequence of Convert char -> byte is below,
            // "123A"(string) -> {0x01,0x02,0x03,0x0A}(byte[]) -> "123A"(return string)
            int bl = commandText.Length;
            byte[] retData = null;
            Int32 divCount = bl / 2;
            try
            {
                if ((bl % 2) == 1)
                {
                    retData = new byte[divCount + 1];
                    string checkTargetString = commandText.Substring(bl-1,1);
                    // The trailing digit is converted before the pairs, into the last slot.
                    // Base-16 conversion accepts upper- and lower-case digits.
                    retData[divCount] = Convert.ToByte(checkTargetString, 16);
                }
                else
                {
                    retData = new byte[divCount];
                }

                for (int i = 0; i < divCount; i++)
                {
                    string targetString = commandText.Substring(2 * i, 2);
                    // Pair i covers characters 2i and 2i+1, so the byte order follows the text
                    // order.
                    retData[i] = Convert.ToByte(targetString, 16);
                }
            }
            catch
            {
                // If any pair fails to parse, the partly filled array is replaced by a zero-filled
                // one of the same length, which Request then rejects.
                retData = new byte[retData.Length];
            }

            return retData;
        }
        #endregion

    }
}
