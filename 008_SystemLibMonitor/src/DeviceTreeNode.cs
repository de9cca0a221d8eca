using System;
using System.Windows.Forms;
using Omron.Alranor.Modules.SystemLibrary;

namespace SystemLibMonitor
{
    /// <summary>
    /// デバイス情報を管理するクラス。
    /// </summary>
    public class DeviceTreeNode : TreeNode
    {
        private INode mNode = null;

        /// <summary>
        /// 内部で保持しているノード情報を取得する。
        /// </summary>
        public INode INode
        {
            get
            {
                return mNode;
            }
        }

        /// <summary>
        /// Sets Text to "address [model] name". In developer mode the tooltip also shows the
        /// link-local address.
        /// </summary>
        public DeviceTreeNode(INode node, bool isDevelopper)
        {
            mNode = node;
            Text = node.Address + " [" + node.Model + "] " + node.Name;
            ToolTipText = NodeToStr(node, isDevelopper);
            SelectedImageKey = "NetworkDrive";
            ImageKey = "NetworkDrive";
        }

        /// <summary>
        /// Builds a composite format string whose indexes point into the fixed argument list below:
        /// 0 Port, 1 Address, 2 AddressInt32, 3 SubnetMask, 4 SubnetMaskInt32, 5 LinkLocalAddress,
        /// 6 LinkLocalAddressInt32, 7 Version, 8 Model, 9 Name, 10 PhysicalAddress. String.Format
        /// ignores the arguments the string does not use.
        /// </summary>
        private String NodeToStr(INode node, bool isDevelopper)
        {
            String str = String.Empty;
            if (isDevelopper)
            {
                // In developer mode, {5} adds the link-local address in parentheses after the IP
                // address.
                str += Properties.Resources.ItemIPAddress + " : {1} ({5})" + Environment.NewLine;
            }
            else
            {
                str += Properties.Resources.ItemIPAddress + " : {1}" + Environment.NewLine;
            }
            str += Properties.Resources.ItemSubnet + " : {3}" + Environment.NewLine;
            str += Properties.Resources.ItemModel + " : \"{8}\"" + Environment.NewLine;
            str += Properties.Resources.ItemVersion + " : \"{7}\"" + Environment.NewLine;
            str += Properties.Resources.ItemPlcName + " : \"{9}\"" + Environment.NewLine;
            // The last line has no trailing newline, so the tooltip does not end with an empty
            // line.
            str += Properties.Resources.ItemMac + " : \"{10}\"";

            return String.Format(str,
            node.Port, node.Address, node.AddressInt32,
            node.SubnetMask, node.SubnetMaskInt32,
            node.LinkLocalAddress, node.LinkLocalAddressInt32,
            node.Version, node.Model, node.Name,
            node.PhysicalAddress);
        }
    }
}
