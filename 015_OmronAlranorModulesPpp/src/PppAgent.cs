using System;
using System.Net;
using System.ServiceModel;
using System.ServiceProcess;
using Omron.Alranor.Modules.ServiceFrameworks;
using Omron.Alranor.Modules.Ppp.Properties;

namespace Omron.Alranor.Modules.Ppp
{
    /// <summary>
    /// PPP agent
    /// </summary>
    public class PppAgent
    {
        #region Protected variables

        /// <summary>Agent instance for PPP  - object name while creating an instance</summary>
        protected string agentName;

        /// <summary>PPP information</summary>
        protected PppAgentInformation info;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PppAgent"/> class.
        /// </summary>
        /// <param name="agentName">The name of the object (created in the hosting object).</param>
        /// <exception cref="System.ArgumentException">Invalid agent name</exception>
        public PppAgent(string agentName)
        {
            // Null is rejected before any service call; an unknown name gives ArgumentException
            // after the service is checked.
            if (agentName == null)
            {
                throw new ArgumentNullException();
            }

            if (!IsExistAgent(agentName))
            {
                throw new ArgumentException();
            }

            this.agentName = agentName;

            // Loads the agent information so the properties below are valid right after
            // construction.
            Refresh();
        }

        #endregion

        #region Public properties

        /// <summary>Gets the name.</summary>
        /// <value>The name.</value>
        public string Name
        {
            // These properties return the snapshot from the last Refresh and do not contact the
            // service.
            get { return info.RasEntryName; }
        }

        /// <summary>Gets the description.</summary>
        /// <value>The description.</value>
        public string Description
        {
            get { return info.DeviceDisplayName; }
        }

        /// <summary>Gets the NDIS hardware key name.</summary>
        /// <value>The NDIS hrdware key name.</value>
        public string HardwareKey
        {
            get { return info.HardwareKey; }
        }

        /// <summary>Gets the PPP status.</summary>
        /// <value>The PPP status.</value>
        public PppAgentStatus Status
        {
            get { return info.Status; }
        }

        /// <summary>Gets a value indicating whether this <see cref="PppAgent" /> is active.</summary>
        /// <value><c>true</c> if active; otherwise, <c>false</c>.</value>
        public bool Active
        {
            get { return info.Active; }
        }

        /// <summary>Gets the error information.</summary>
        /// <value>The error information.</value>
        public ErrorInformation Error
        {
            get { return info.Error; }
        }

        /// <summary>Gets the guest address.</summary>
        /// <value>The guest address.</value>
        public IPAddress GuestIPAddress
        {
            get { return info.GuestIPAddress; }
        }

        /// <summary>Gets host address.</summary>
        /// <value>The host address.</value>
        public IPAddress HostIPAddress
        {
            get { return info.HostIPAddress; }
        }

        /// <summary>Gets the connection speed.</summary>
        /// <value>The speed.</value>
        public string Speed
        {
            get { return info.Speed; }
        }

        #endregion

        #region Public methods

        /// <summary>Updates this <see cref="PppAgent" /> PPP.</summary>
        public void Refresh()
        {
            // Every service operation first checks that the Windows service is running and reports
            // no error, costing an extra channel per call.
            CheckServiceState();

            IPppWcfHost proxy = GetChannel();
            try
            {
                // The channel is closed on success and aborted on an exception other than a fault.
                info = proxy.GetAgentInformation(agentName);
                ((IClientChannel)proxy).Close();
            }
            catch (FaultException<ErrorInformation> ex)
            {
                // Service faults carrying ErrorInformation are rethrown with that detail; other
                // exceptions pass through unwrapped.
                throw new PppException(ex.Detail);
            }
            catch
            {
                ((IClientChannel)proxy).Abort();
                throw;
            }
        }

        /// <summary>Connects the PPP connection.</summary>
        public void Connect()
        {
            CheckServiceState();

            IPppWcfHost proxy = GetChannel();
            try
            {
                proxy.Connect(agentName);
                ((IClientChannel)proxy).Close();
            }
            catch (FaultException<ErrorInformation> ex)
            {
                throw new PppException(ex.Detail);
            }
            catch
            {
                ((IClientChannel)proxy).Abort();
                throw;
            }
        }

        /// <summary>Disconnects the PPP connection.</summary>
        public void Disconnect()
        {
            CheckServiceState();

            IPppWcfHost proxy = GetChannel();
            try
            {
                // The service contract spells this operation as shown.
                proxy.Disonnect(agentName);
                ((IClientChannel)proxy).Close();
            }
            catch (FaultException<ErrorInformation> ex)
            {
                throw new PppException(ex.Detail);
            }
            catch
            {
                ((IClientChannel)proxy).Abort();
                throw;
            }
        }

        /// <summary>Releases unmanaged and - optionally - managed resources</summary>
        public void Dispose()
        {
        }

        #endregion

        #region Private methods

        /// <summary>Checks if the service is running and working</summary>
        /// <exception cref="PppException"><b>Error code:</b><br />
        /// 1 - Cannot find the service<br />
        /// 2 - The service is not running<br />
        /// 3 - The service is not working<br /></exception>
        private void CheckServiceState()
        {
            ServiceController service = null;

            try
            {
                // The service is looked up by name on the local machine; a missing service makes
                // Status throw InvalidOperationException.
                service = new ServiceController("OMRON_UC_Manager", ".");
                if (service.Status != ServiceControllerStatus.Running)
                {
                    // Thrown inside the try, but as a PppException it is not caught by the
                    // InvalidOperationException handler below.
                    throw new PppException((uint)SubCode.Service, (uint)ServiceError.ServiceNotRunning, Resources.IDS_E_ServiceNotRunning);
                }
            }
            catch (InvalidOperationException ex)
            {
                // Error 1 means the service cannot be found; error 2 above means it is installed
                // but not running.
                throw new PppException((uint)SubCode.Service, (uint)ServiceError.ServiceNotFound, Resources.IDS_E_ServiceNotFound, ex);
            }
            finally
            {
                if (service != null)
                {
                    service.Close();
                }
            }

            // Check if the config file is read without error.
            IPppWcfHost proxy = GetChannel();
            ErrorInformation serverError;
            try
            {
                serverError = proxy.GetError();
            }
            catch
            {
                ((IClientChannel)proxy).Abort();
                throw;
            }
            // A non-null error from the service means it started but failed to read its
            // configuration, reported as error 3.
            if (serverError != null)
            {
                ((IClientChannel)proxy).Close();
                throw new PppException((uint)SubCode.Service, (uint)ServiceError.ServiceNotWorking, Resources.IDS_E_ServiceNotWorking);
            }
            else
            {
                ((IClientChannel)proxy).Close();
            }
        }

        /// <summary>Gets the PPP service channel.</summary>
        /// <returns>PPP service channel</returns>
        /// <exception cref="PppException"><b>Error code:</b><br />
        /// 769 - wcf service open error<br /> </exception>
        private IPppWcfHost GetChannel()
        {
            try
            {
                // Channel creation and open failures from communication or timeout become error
                // 769.
                return ClientChannelBase<IPppWcfHost, PppWcfSetting>.GetChannel();
            }
            catch (CommunicationException commEx)
            {
                throw new PppException((uint)SubCode.Service, (uint)ServiceError.WcfOpen, Resources.IDS_E_WcfOpenError, commEx);
            }
            catch (System.TimeoutException timeEx)
            {
                throw new PppException((uint)SubCode.Service, (uint)ServiceError.WcfOpen, Resources.IDS_E_WcfOpenError, timeEx);
            }
        }

        /// <summary>Determines whether there is already a specified object running.</summary>
        /// <param name="agentName">Name of object</param>
        /// <returns>
        /// The whether there is a running PPP object.
        /// </returns>
        /// <exception cref="PppException"><b>Error code:</b><br />
        /// 1 - Cannot find the service<br />
        /// 2 - The service is not running<br />
        /// 3 - The service is not working<br /></exception>
        private bool IsExistAgent(string agentName)
        {
            CheckServiceState();

            IPppWcfHost proxy = GetChannel();
            try
            {
                bool bExist = proxy.IsExistAgent(agentName);
                ((IClientChannel)proxy).Close();
                return bExist;
            }
            catch (FaultException<ErrorInformation> ex)
            {
                throw new PppException(ex.Detail);
            }
            catch
            {
                ((IClientChannel)proxy).Abort();
                throw;
            }
        }

        #endregion
    }
}
