/*
 * Shows a device found behind a serial coupler. The base constructor first sets the IP-style label
 * and tooltip, then this constructor overwrites both. Outside developer mode the address is
 * dropped from the label. The tooltip lists only model, version and serial number.
 */
using System;
using Omron.Alranor.Modules.SystemLibrary;

namespace SystemLibMonitor {
	/// <summary>
	/// Serialデバイス情報を管理するクラス。
	/// </summary>
	public class SerialDeviceTreeNode : DeviceTreeNode {

		public SerialDeviceTreeNode( INode node, bool isDevelopper ) :
			base( node, isDevelopper ) {
			// In developer mode the label stays the same as the base one; otherwise it becomes
			// "[model] name".
			if( isDevelopper ) {
				Text = node.Address + " [" + node.Model + "] " + node.Name;
			} else {
				Text = "[" + node.Model + "] " + node.Name;
			}
			// Calls this class's private NodeToStr, not the base one, because private methods are
			// not virtual.
			ToolTipText = NodeToStr( node, isDevelopper );
		}

		private String NodeToStr( INode node, bool isDevelopper ) {
			String str = String.Empty;
			str += Properties.Resources.ItemModel + " : \"{8}\"" + Environment.NewLine;
			str += Properties.Resources.ItemVersion + " : \"{7}\"" + Environment.NewLine;
			// Index {11} is SerialNumber, an extra argument the base list does not have. Indexes 0
			// to 10 match the base order.
			str += Properties.Resources.ItemSerialNumber + " : \"{11}\"";

			return String.Format( str,
				node.Port, node.Address, node.AddressInt32,
				node.SubnetMask, node.SubnetMaskInt32,
				node.LinkLocalAddress, node.LinkLocalAddressInt32,
				node.Version, node.Model, node.Name,
				node.PhysicalAddress, node.SerialNumber );
		}
	}
}
