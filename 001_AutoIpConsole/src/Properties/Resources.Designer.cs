// The console's strings and picture (Resources.resx beside this file), embedded as
// AutoIpConsole.Properties.Resources.
namespace AutoIpConsole.Properties {
    using System.Drawing;
    using System.Globalization;
    using System.Resources;

    internal class Resources {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal static ResourceManager ResourceManager {
            get {
                if (resourceMan == null) {
                    resourceMan = new ResourceManager("AutoIpConsole.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string WarningNoNetworkAdapter {
            get { return ResourceManager.GetString("WarningNoNetworkAdapter", resourceCulture); }
        }

        internal static string ItemCable {
            get { return ResourceManager.GetString("ItemCable", resourceCulture); }
        }

        internal static string StatusCableConnected {
            get { return ResourceManager.GetString("StatusCableConnected", resourceCulture); }
        }

        internal static string StatusCableDisconnected {
            get { return ResourceManager.GetString("StatusCableDisconnected", resourceCulture); }
        }

        internal static string ItemIPAddress {
            get { return ResourceManager.GetString("ItemIPAddress", resourceCulture); }
        }

        internal static string ItemStatus {
            get { return ResourceManager.GetString("ItemStatus", resourceCulture); }
        }

        internal static string StatusDisabled {
            get { return ResourceManager.GetString("StatusDisabled", resourceCulture); }
        }

        internal static string StatusConnecting {
            get { return ResourceManager.GetString("StatusConnecting", resourceCulture); }
        }

        internal static string StatusConnected {
            get { return ResourceManager.GetString("StatusConnected", resourceCulture); }
        }

        internal static string StatusUnplugged {
            get { return ResourceManager.GetString("StatusUnplugged", resourceCulture); }
        }

        internal static string StatusSuspended {
            get { return ResourceManager.GetString("StatusSuspended", resourceCulture); }
        }

        internal static string ItemAdapterName {
            get { return ResourceManager.GetString("ItemAdapterName", resourceCulture); }
        }

        internal static Bitmap Ethenet_Connect {
            get { return (Bitmap)ResourceManager.GetObject("Ethenet_Connect", resourceCulture); }
        }
    }
}
