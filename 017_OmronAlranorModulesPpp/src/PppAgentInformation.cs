/*
 * Builds a serializable snapshot of one PPP session from a USB device and its RAS connection. The
 * constructor copies the status, error and active flag, takes the display name and hardware key
 * from the device, and takes the entry name from the connection's dial parameters. It fills in
 * host and guest IP addresses only for a connected session, and takes the speed text from the
 * device's product when there is one. Every value is exposed as a data member with a protected
 * setter.
 */
using System.Net;
using System.Runtime.Serialization;
using Omron.Alranor.Modules.Device;

namespace Omron.Alranor.Modules.Ppp
{
    [DataContract]
    public class PppAgentInformation
    {
        #region Members

        private PppAgentStatus status;
        private ErrorInformation error;
        private bool active;
        private string displayname;
        private string hardwarekey;
        private string rasEntryName;
        /// <summary>
        /// Both address fields start as IPAddress.None, but the constructor replaces them on every
        /// path, so a finished object holds either parsed addresses or 0.0.0.0.
        /// </summary>
        private IPAddress hostIPAddress = IPAddress.None;
        private IPAddress guestIPAddress = IPAddress.None;
        /// <summary>
        /// Kept only when the device returns no product; otherwise it is replaced by the product's
        /// DeviceInfo, whatever that string is.
        /// </summary>
        private string speed = "Full";

        #endregion

        #region Constructors

        /// <summary>
        /// Describes one PPP session or PppAgent
        /// </summary>
        /// <param name="status"></param>
        /// <param name="error"></param>
        /// <param name="active"></param>
        /// <param name="device"></param>
        /// <param name="rasConn"></param>
        public PppAgentInformation(PppAgentStatus status, ErrorInformation error, bool active,
            IUsbDevice device, IRasConnection rasConn)
        {
            this.status = status;
            this.error = error;
            this.active = active;
            // The device is cast to IDevice for its name and key, so a device that does not
            // implement IDevice makes the constructor throw InvalidCastException.
            displayname = ((IDevice)device).DisplayName;
            hardwarekey = ((IDevice)device).HardwareKey;
            rasEntryName = rasConn.RasDialParams.szEntryName;

            // Any exception while reading or parsing either address sets both to 0.0.0.0. For
            // example, if the server address parses but the client address text is not a valid IP,
            // the already parsed host address is reset too.
            try
            {
                if (this.status == PppAgentStatus.Connected)
                {
                    this.hostIPAddress =
                        IPAddress.Parse(rasConn.RasPppIP.szServerIpAddress);
                    this.guestIPAddress =
                        IPAddress.Parse(rasConn.RasPppIP.szIpAddress);
                }
                else
                {
                    this.hostIPAddress = IPAddress.Parse("0.0.0.0");
                    this.guestIPAddress = IPAddress.Parse("0.0.0.0");
                }
            }
            catch
            {
                this.hostIPAddress = IPAddress.Parse("0.0.0.0");
                this.guestIPAddress = IPAddress.Parse("0.0.0.0");
            }

            IProduct product = device.GetProduct();
            if (product != null)
            {
                this.speed = product.DeviceInfo;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// All properties are data members with protected setters, so after construction only this
        /// class or a subclass can change them.
        /// </summary>
        [DataMember]
        public virtual PppAgentStatus Status
        {
            get { return status; }
            protected set { status = value; }
        }
        [DataMember]
        public virtual bool Active
        {
            get { return active; }
            protected set { active = value; }
        }
        [DataMember]
        public virtual ErrorInformation Error
        {
            get { return error; }
            protected set { error = value; }
        }
        [DataMember]
        public virtual string DeviceDisplayName
        {
            get { return displayname; }
            protected set { displayname = value; }
        }
        [DataMember]
        public virtual string HardwareKey
        {
            get { return hardwarekey; }
            protected set { hardwarekey = value; }
        }
        [DataMember]
        public virtual string RasEntryName
        {
            get { return rasEntryName; }
            protected set { rasEntryName = value; }
        }
        [DataMember]
        public virtual IPAddress HostIPAddress
        {
            get { return hostIPAddress; }
            protected set { hostIPAddress = value; }
        }
        [DataMember]
        public virtual IPAddress GuestIPAddress
        {
            get { return guestIPAddress; }
            protected set { guestIPAddress = value; }
        }
        [DataMember]
        public virtual string Speed
        {
            get { return speed; }
            protected set { speed = value; }
        }
        #endregion
    }
}
