/*
 * Shows a USB connection. The tooltip labels the description as the device name rather than the
 * adapter name, and adds interface address and subnet only in developer mode. Active networks show
 * the active-name format; inactive ones are greyed. Suspend uses the Autoip suspend text.
 */
using System;
using Omron.Alranor.Modules.SystemLibrary;
using System.Windows.Forms;
using System.Drawing;

namespace SystemLibMonitor
{
    public class UsbNetworkTreeNode : NetworkTreeNode
    {
        public UsbNetworkTreeNode(INetwork network, bool isDevelopper)
            : base ( network, isDevelopper)
        {
        }

        public override void AppendInfo()
        {
            // Same value as the base adapter line, but labelled with ItemDeviceName.
            ToolTipText += Utility.ToItemString(Properties.Resources.ItemDeviceName, Network.Description);

            if (DevelopperMode)
            {
                ToolTipText += Utility.ToItemString(Properties.Resources.ItemIPAddress, Network.InterfaceAddress);
                ToolTipText += Utility.ToItemString(Properties.Resources.ItemSubnet, Network.InterfaceSubnet);
            }

            if (Network.Active)
            {
                // The active label replaces mDisplayName, so a later RefreshText adds the child
                // count to this form.
                mDisplayName = String.Format(Properties.Resources.ActiveNetworkName, Network.Name);
            }
            else
            {
                ForeColor = System.Drawing.Color.Gray;
            }
        }
        
        /// <summary>
        /// Only Suspend is overridden; the other statuses keep the base texts.
        /// </summary>
        public override string SuspendedStatusString
        {
            get { return Properties.Resources.StatusAutoipSuspend; }
        }
    }
}
