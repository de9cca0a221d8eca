/*
 * Shared helpers for the browser. They format "label : value" tooltip lines and map a
 * connection-type string such as "Usb.All" to a tree-node subclass or icon. They also read typed
 * values from appSettings with a fallback, and build one-line text dumps of devices and networks.
 */
using System;
using System.Configuration;
using System.Drawing;
using Omron.Alranor.Modules.SystemLibrary;

namespace SystemLibMonitor {
	public class Utility {
		public static String ToItemString( String item, String value ) {
			return String.Format( "{0} : {1}\r\n", item, value );
		}
		/// <summary>
		/// Type strings must match exactly, case included. Any other string, such as "Ethernet",
		/// gets the plain NetworkTreeNode.
		/// </summary>
		public static NetworkTreeNode CreateNetworkTreeNode( INetwork net, String type, bool developperMode ) {
			switch( type ) {
				case "Usb.All" :
					return new UsbNetworkTreeNode( net, developperMode );
				case "DirectEthernet" :
					return new DirectEtherNetworkTreeNode( net, developperMode );
				case "Gateway.EIP" :
					return new GatewayNetworkTreeNode( net, developperMode );
				case "Serial.Coupler":
					return new SerialNetworkTreeNode( net, developperMode );
				default :
					return new NetworkTreeNode( net, developperMode );
			}
		}

		/// <summary>
		/// Only USB and serial devices get their own class. Direct Ethernet, gateway and unknown
		/// types use the base DeviceTreeNode.
		/// </summary>
		public static DeviceTreeNode CreateDeviceTreeNode( INode node, string type, bool developperMode ) {
			switch( type ) {
				case "Usb.All":
					return new UsbDeviceTreeNode( node, developperMode );
				case "Serial.Coupler" :
					return new SerialDeviceTreeNode( node, developperMode);
				default:
					return new DeviceTreeNode( node, developperMode );
			}
		}

		/// <summary>
		/// Appsettings情報を元にint型の情報を取得するメソッド。
		/// </summary>
		/// <param name="name">appSettingキー名</param>
		/// <param name="defaultValue">取得失敗時の設定値</param>
		/// <returns>取得した設定値</returns>
		public static int GetAppSettingsInt( String name, int defaultValue ) {
			// A missing key gives null, and int.Parse(null) throws. The empty catch then keeps
			// defaultValue, as it does for text that is not a number.
			int value = defaultValue;
			try {
				String temp = ConfigurationManager.AppSettings[name];
				value = int.Parse( temp );
			}
			catch {
			}
			return value;
		}

		/// <summary>
		/// Appsettings情報を元にbool型の情報を取得するメソッド。
		/// </summary>
		/// <param name="name">appSettingキー名</param>
		/// <param name="defaultValue">取得失敗時の設定値</param>
		/// <returns>取得した設定値</returns>
		public static bool GetAppSettingsBool( String name, bool defaultValue ) {
			bool value = defaultValue;
			try {
				String temp = ConfigurationManager.AppSettings[name];
				// bool.Parse accepts "true" or "false" in any case, with surrounding whitespace.
				// Anything else, null included, leaves defaultValue.
				value = bool.Parse( temp );
			}
			catch {
			}
			return value;
		}

		public static Image GetImage( String type ) {
			switch( type ) {
				case "DirectEthernet":
					return Properties.Resources.Ethenet_Connect;
				case "Ethernet":
					return Properties.Resources.Ethenet_HUB_Connect;
				case "Usb.All":
					return Properties.Resources.USB_Connect;
				case "Gateway.EIP":
					return Properties.Resources.USB_Remote_Connect;
				case "Serial.Coupler":
					// Serial couplers get no image, so callers must allow a null result. Unknown
					// types fall back to the USB image.
					return null;
				default:
					return Properties.Resources.USB_Connect;
			}
		}

		public static String NodeToString( INode node ) {
			// A single-line summary, for example: address(subnet) [model(version)] "name" MAC port
			// link-local.
			return String.Format( "{0}({1}) [{2}({3})] \"{4}\" {5} {6} {7}",
				node.Address, node.SubnetMask,
				node.Model, node.Version,
				node.Name,
				node.PhysicalAddress, node.Port, node.LinkLocalAddress );
		}

		public static String NetworkToString( INetwork network ) {
			return String.Format( "{0} {1}({2}) {3} {4} \"{5}\" {6}",
				network.Name, network.InterfaceAddress, network.InterfaceSubnet,
				network.Status,
				network.Active, network.Description, network.Id );
		}
	}
}
