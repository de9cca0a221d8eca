/*
 * Shows a serial coupler connection. The tooltip holds the device name and, in developer mode
 * only, a COM port name built from the interface address number. An active network gets the
 * active-name format; an inactive one is greyed out. The Suspend status uses the Autoip suspend
 * text.
 */
using System;


namespace SystemLibMonitor
{
    public class SerialNetworkTreeNode : NetworkTreeNode
    {
        public SerialNetworkTreeNode(Omron.Alranor.Modules.SystemLibrary.INetwork network, bool isDevelopper)
            : base(network, isDevelopper)
        {
        }

        public override void AppendInfo()
        {
            ToolTipText += Utility.ToItemString(Properties.Resources.ItemDeviceName, Network.Description);

            if (DevelopperMode)
            {
                // The port number comes straight from InterfaceAddressInt32; for example, 3 gives
                // "COM3".
                ToolTipText += Utility.ToItemString(Properties.Resources.ItemCOMPort, "COM" + Network.InterfaceAddressInt32.ToString());
            }

            if (Network.Active)
            {
                // ActiveNetworkName is a format string with {0}, which takes the network name.
                mDisplayName = String.Format(Properties.Resources.ActiveNetworkName, Network.Name);
            }
            else
            {
                ForeColor = System.Drawing.Color.Gray;
            }
        }

        public override string SuspendedStatusString
        {
            get { return Properties.Resources.StatusAutoipSuspend; }
        }
    }
}
