/*
 * Serves subscription requests over WCF with a new service instance per call; the two explicit
 * ISubscriptionService methods forward the key string to the inherited Subscribe and Unsubscribe.
 */
using Omron.Alranor.Modules.ServiceFrameworks;
using System.ServiceModel;

namespace Omron.Alranor.Modules.Ppp
{
    /// <summary>
    /// WCF の Service としての動作を実装します。
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall)]
    public class PppSubscriptionService : SubscriptionManager<IPppEvents>, IPppSubscriptionService
    {
        void ISubscriptionService.Subscribe(string keyString)
        {
            Subscribe(keyString);
        }

        void ISubscriptionService.Unsubscribe(string keyString)
        {
            Unsubscribe(keyString);
        }
    }
}
