/*
 * Shows a direct Ethernet connection. The tooltip always lists the adapter description; interface
 * address and subnet appear only in developer mode. Active networks get the active-name label,
 * inactive ones are greyed. The Connected, Connecting and Suspend statuses use Autoip texts, while
 * Unplugged, Disabled and Unknown keep the base texts.
 */
using System;
using Omron.Alranor.Modules.SystemLibrary;
using System.Drawing;
using System.Windows.Forms;

namespace SystemLibMonitor
{
    public class DirectEtherNetworkTreeNode : NetworkTreeNode
    {
        public DirectEtherNetworkTreeNode(INetwork network, bool isDevelopper)
            : base ( network, isDevelopper)
        {
        }

        public override void AppendInfo()
        {
            // The adapter description is the only line shown outside developer mode.
            ToolTipText += Utility.ToItemString(Properties.Resources.ItemAdapterName, Network.Description);

            if (DevelopperMode)
            {
                ToolTipText += Utility.ToItemString(Properties.Resources.ItemIPAddress, Network.InterfaceAddress);
                ToolTipText += Utility.ToItemString(Properties.Resources.ItemSubnet, Network.InterfaceSubnet);
            }

            if (Network.Active)
            {
                // Changes mDisplayName before the base Refresh copies it into Text.
                mDisplayName = String.Format(Properties.Resources.ActiveNetworkName, Network.Name);
            }
            else
            {
                // ForeColor is only set to grey here, on the inactive branch; Refresh never sets
                // it anywhere else.
                ForeColor = System.Drawing.Color.Gray;
            }
        }

        /// <summary>
        /// These three overrides swap in the Autoip resource texts for the base switch's status
        /// line.
        /// </summary>
        public override string ConnectedStatusString
        {
            get { return Properties.Resources.StatusAutoipConnected; }
        }
        
        public override string ConnectingStatusString
        {
            get { return Properties.Resources.StatusAutoipConnecting; }
        }
        
        public override string SuspendedStatusString
        {
            get { return Properties.Resources.StatusAutoipSuspend; }
        }
    }
}
