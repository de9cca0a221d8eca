using System.Net;

namespace Omron.Alranor.Modules.SystemLibrary
{
	/// <summary>
	/// Browser for gateway networks for EIP
	/// </summary>
	public class EipGatewayNetworkBrowser : GatewayNetworkBrowserBase, INetworkBrowser, IGatewayNetworkBrowser
	{
		/// <summary>
		/// Method for creating gateway network
		/// </summary>
		/// <param name="address"></param>
		/// <param name="port"></param>
		/// <param name="href"></param>
		/// <param name="path"></param>
		/// <returns></returns>
		protected override INetwork CreateGatewayNetwork(IPAddress address, ushort port, string href, string path)
		{
			// Each network node found by the base browser becomes an EipGatewayNetwork bound to
			// the same gateway address and port, with its own href and XPath.
			return new EipGatewayNetwork(address, port, href, path);
		}

        /// <summary>
        /// Returns network types supported by the EipGatewayNetworkBrowser
        /// </summary>
        /// <returns>A string array that contains the supported network types.</returns>
        public string[] GetNetworkTypes()
        {
            // This is the only type string this browser reports.
            return new string[] { "Gateway.EIP" };
        }

		/// <summary>
		/// Returns the network name; EIP
		/// </summary>
		public override string NetworkName
		{
			get { return "EIP"; }
		}
	}
}
