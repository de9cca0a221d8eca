using System;

namespace Omron.Alranor.Modules.Messaging
{
    /// --------------------------------------------------------------------
    /// <summary>
    /// NXR request type
    /// </summary>
    /// --------------------------------------------------------------------
    public class NxrRequestType : IRequestType
    {
        #region Constructor

        /// --------------------------------------------------------------------
        /// <summary>
        /// Default Constructor
        /// </summary>
        /// --------------------------------------------------------------------
        /// <param name="protocol">The Protocol to use.
        /// Protocol can specify only "toolbus".
        /// <exception cref="System.ArgumentNullException">Throw if the parameter protocol is NULL. </exception>
        /// <exception cref="System.ArgumentException">Throw if the parameter protocol was not "toolbus".</exception>
        /// --------------------------------------------------------------------
        public NxrRequestType(string protocol)
        {
            if (protocol == null)
            {
                throw new System.ArgumentNullException();
            }
            if (protocol != "toolbus")
            {
                throw new System.ArgumentException();
            }
            this.Protocol = protocol;
            this.IsNeedResponse = true;
        }
        #endregion

        #region Members

        /// --------------------------------------------------------------------
        /// <summary>
        /// Property to Get or Set Protocol.
        /// </summary>
        /// --------------------------------------------------------------------
        public string Protocol
        {
            get;
            private set;
        }
        /// --------------------------------------------------------------------
        /// <summary>
        /// Property to Get or Set Whether or not need response.
        /// </summary>
        /// --------------------------------------------------------------------
        public bool IsNeedResponse
        {
            get;
            set; 
        }
        #endregion
    }
}
