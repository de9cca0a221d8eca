/*
 * Serves subscribe and unsubscribe requests for serial service events, creating a new instance for
 * each call and handing each request to the SubscriptionManager base for ISerialEvents.
 */
using System;
using System.ServiceModel;
using Omron.Alranor.Modules.ServiceFrameworks;

namespace Omron.Alranor.Modules.Serial
{
    /// <summary>
    /// The class which gives function to subscribe the Serial Service Event.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall)]
    public class SerialSubscriptionService : SubscriptionManager<ISerialEvents>, ISerialSubscriptionService
    {
        #region ISerialSubscriptionService ÉÅÉìÉo

        /// <summary>
        /// Explicit implementation, so it is reachable only through the interface, and base calls
        /// the inherited method instead of recursing.
        /// </summary>
        void ISubscriptionService.Subscribe(string e)
        {
            base.Subscribe(e);
        }

        void ISubscriptionService.Unsubscribe(string e)
        {
            base.Unsubscribe(e);
        }

        #endregion
    }

}
