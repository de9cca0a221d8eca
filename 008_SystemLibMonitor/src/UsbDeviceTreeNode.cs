/*
 * Shows a device found on a USB connection. It replaces the base label and tooltip after the base
 * constructor has set them. Outside developer mode the label omits the address and the tooltip
 * omits address and subnet, keeping model, version, PLC name and MAC.
 */
using System;
using Omron.Alranor.Modules.SystemLibrary;

namespace SystemLibMonitor
{
	/// <summary>
	/// Usbデバイス情報を管理するクラス。
	/// </summary>
    public class UsbDeviceTreeNode : DeviceTreeNode
    {
        public UsbDeviceTreeNode(INode node, bool isDevelopper)
            : base(node, isDevelopper)
        {
			// In developer mode the label keeps the base "address [model] name" form; otherwise it
			// becomes "[model] name".
			if ( isDevelopper ) {
				Text = node.Address + " [" + node.Model + "] " + node.Name;
			} else {
				Text = "[" + node.Model + "] " + node.Name;
			}
			ToolTipText = NodeToStr( node, isDevelopper );
        }
		/// <summary>
		/// Uses the same argument order as DeviceTreeNode, so {5} is the link-local address and {9}
		/// the device name.
		/// </summary>
		private String NodeToStr( INode node, bool isDevelopper ) {
			String str = String.Empty;
			// Only developer mode adds the address, with link-local in parentheses, and the subnet
			// lines.
			if( isDevelopper ) {
				str += Properties.Resources.ItemIPAddress + " : {1} ({5})" + Environment.NewLine;
				str += Properties.Resources.ItemSubnet + " : {3}" + Environment.NewLine;
			}
			str += Properties.Resources.ItemModel + " : \"{8}\"" + Environment.NewLine;
			str += Properties.Resources.ItemVersion + " : \"{7}\"" + Environment.NewLine;
			str += Properties.Resources.ItemPlcName + " : \"{9}\"" + Environment.NewLine;
			str += Properties.Resources.ItemMac + " : \"{10}\"";

			return String.Format( str,
				node.Port, node.Address, node.AddressInt32,
				node.SubnetMask, node.SubnetMaskInt32,
				node.LinkLocalAddress, node.LinkLocalAddressInt32,
				node.Version, node.Model, node.Name,
				node.PhysicalAddress );
		}
	}
}
