using System;
using System.Collections.Generic;
using System.Linq;

namespace Omron.Alranor.Modules.SystemLibrary
{
    /// <summary>
    /// This class is index by network type and is used as a browser to network type objects.
    /// </summary>
    public class UsbNetworkBrowser : INetworkBrowser
    {
        /// <summary>
        /// This method returns a network list of the requested type.
        /// </summary>
        /// <param name="networkType">The network type to return.</param>
        /// <returns>A list of networks for that type.</returns>
        public NetworkCollection GetNetworks(string networkType)
        {
            SysLibTrace.Trace(string.Format("UsbNetworkBrowser.GetNetworks({0})", networkType));

            return GetNetworks(networkType, false);
        }

        /// <summary>
        /// This method returns a network list of the requested type with the network UI state on or off.
        /// </summary>
        /// <param name="networkType">The network type to return.</param>
        /// <param name="all">A flag to return information from explicitly state networks.</param>
        /// <returns>A list of networks for that type.</returns>
        public NetworkCollection GetNetworks(string networkType, bool all)
        {
            SysLibTrace.Trace(string.Format("UsbNetworkBrowser.GetNetworks({0},{1})", networkType, all));

            if (networkType == null)
                throw new ArgumentNullException("networkType");

            // rewrite network type name
            var type = networkType;
            if (networkType == "PLC")
            {
                type = "Controller";
            }

            List<INetwork> networkItems = new List<INetwork>();

            try
            {
                Ppp.PppService service = new Ppp.PppService();

                // Do we have a special "All" type?
                if (type == "All")
                {
                    // Loop through all groups
                    foreach (string group in service.GetGroups())
                    {
                        foreach (Ppp.PppAgent item in service.GetAgents(group, all))
                        {
                            networkItems.Add(new UsbNetwork(item));
                        }
                    }
                }
                else
                {
                    foreach (Ppp.PppAgent item in service.GetAgents(type, all))
                    {
                        networkItems.Add(new UsbNetwork(item));
                    }
                }
            }
            catch (Ppp.PppException ex)
            {
                throw new SysLibException(MainErrorCode.Network, SubErrorCode.Ppp, (int)ex.ErrorInfo.DetailCode, ex.Message, ex);
            }

            return new NetworkCollection(networkItems.OrderBy(network => network.Name).ToList());
        }

        /// <summary>
        /// This method returns a list of valid network types.
        /// </summary>
        /// <returns>List of networks of this type.</returns>
        public string[] GetNetworkTypes()
        {
            SysLibTrace.Trace("UsbNetworkBrowser.GetNetworkTypes()");

            List<string> networkTypeList = new List<string>();

            // Load all network guest names
            try
            {
                Ppp.PppService service = new Ppp.PppService();

                foreach (string group in service.GetGroups())
                {
                    networkTypeList.Add("Usb." + group);
                }
            }
            catch (Ppp.PppException ex)
            {
                throw new SysLibException(MainErrorCode.Network, SubErrorCode.Ppp, (int)ex.ErrorInfo.DetailCode, ex.Message, ex);
            }

            return networkTypeList.ToArray();
        }
    }
}
