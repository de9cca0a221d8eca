/*
 * Shows a gateway link. The tooltip lists the network name as the port name, then the interface
 * address and subnet; the adapter description is left out. An Unknown status, or a value the base
 * switch does not list, shows the Suspend text instead of Unknown.
 */
using Omron.Alranor.Modules.SystemLibrary;

namespace SystemLibMonitor
{
    public class GatewayNetworkTreeNode : NetworkTreeNode
    {
        public GatewayNetworkTreeNode(INetwork network, bool isDevelopper)
            : base(network, isDevelopper)
        {

        }

        public override void AppendInfo()
        {
            ToolTipText += Utility.ToItemString(Properties.Resources.ItemPortName, Network.Name);
            ToolTipText += Utility.ToItemString(Properties.Resources.ItemIPAddress, Network.InterfaceAddress);
            ToolTipText += Utility.ToItemString(Properties.Resources.ItemSubnet, Network.InterfaceSubnet);
        }

        public override string UnknownStatusString
        {
            get { return Properties.Resources.StatusSuspend; }
        }
    }
}
