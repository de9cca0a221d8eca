/*
 * One-way WCF callback contract through which status changes reach subscribers as SerialEventArgs.
 */
using System.ServiceModel;

namespace Omron.Alranor.Modules.Serial
{
    [ServiceContract( Namespace = "net.pipe://OMRON_UC_Manager.Subscription" )]
    public interface ISerialEvents
    {
        [OperationContract( IsOneWay = true )]
        void OnStatusChange( SerialEventArgs args );
    }
}
