// The service's strings (Resources.resx beside this file), embedded as
// Omron.Alranor.Modules.AutoIP.Properties.Resources.
namespace Omron.Alranor.Modules.AutoIP.Properties {
    using System.Globalization;
    using System.Resources;

    internal class Resources {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal static ResourceManager ResourceManager {
            get {
                if (resourceMan == null) {
                    resourceMan = new ResourceManager("Omron.Alranor.Modules.AutoIP.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string ServiceStarting {
            get { return ResourceManager.GetString("ServiceStarting", resourceCulture); }
        }

        internal static string ServiceErrorApipaEnabled {
            get { return ResourceManager.GetString("ServiceErrorApipaEnabled", resourceCulture); }
        }

        internal static string ServiceForcedStart {
            get { return ResourceManager.GetString("ServiceForcedStart", resourceCulture); }
        }

        internal static string WcfErrorCantOpenPublishService {
            get { return ResourceManager.GetString("WcfErrorCantOpenPublishService", resourceCulture); }
        }

        internal static string WcfErrorCantOpenApiService {
            get { return ResourceManager.GetString("WcfErrorCantOpenApiService", resourceCulture); }
        }

        internal static string ServiceStarted {
            get { return ResourceManager.GetString("ServiceStarted", resourceCulture); }
        }

        internal static string ServiceStop {
            get { return ResourceManager.GetString("ServiceStop", resourceCulture); }
        }

        internal static string WcfErrorCantClosePublishService {
            get { return ResourceManager.GetString("WcfErrorCantClosePublishService", resourceCulture); }
        }

        internal static string WcfErrorCantCloseApiService {
            get { return ResourceManager.GetString("WcfErrorCantCloseApiService", resourceCulture); }
        }

        internal static string AgentErrorCantTerminate {
            get { return ResourceManager.GetString("AgentErrorCantTerminate", resourceCulture); }
        }

        internal static string AbortAgentThread {
            get { return ResourceManager.GetString("AbortAgentThread", resourceCulture); }
        }

        internal static string CannotAbortAgentThread {
            get { return ResourceManager.GetString("CannotAbortAgentThread", resourceCulture); }
        }

        internal static string ServiceStopped {
            get { return ResourceManager.GetString("ServiceStopped", resourceCulture); }
        }

        internal static string IPHelperSuccessDeleteIPAddress {
            get { return ResourceManager.GetString("IPHelperSuccessDeleteIPAddress", resourceCulture); }
        }

        internal static string IPHelperFailDeleteIPAddress {
            get { return ResourceManager.GetString("IPHelperFailDeleteIPAddress", resourceCulture); }
        }

        internal static string AgentLostIPAddress {
            get { return ResourceManager.GetString("AgentLostIPAddress", resourceCulture); }
        }

        internal static string IPHelperFailAddIPAddress {
            get { return ResourceManager.GetString("IPHelperFailAddIPAddress", resourceCulture); }
        }

        internal static string AutoIPStop {
            get { return ResourceManager.GetString("AutoIPStop", resourceCulture); }
        }

        internal static string AutoIPSuspend {
            get { return ResourceManager.GetString("AutoIPSuspend", resourceCulture); }
        }

        internal static string AutoIPStart {
            get { return ResourceManager.GetString("AutoIPStart", resourceCulture); }
        }

        internal static string AutoIPSuccess {
            get { return ResourceManager.GetString("AutoIPSuccess", resourceCulture); }
        }

        internal static string IPHelperSuccessAddIPAddress {
            get { return ResourceManager.GetString("IPHelperSuccessAddIPAddress", resourceCulture); }
        }

        internal static string AutoIPFailed {
            get { return ResourceManager.GetString("AutoIPFailed", resourceCulture); }
        }

        internal static string AgentResumeErrorInactive {
            get { return ResourceManager.GetString("AgentResumeErrorInactive", resourceCulture); }
        }

        internal static string AutoIPLinkUp {
            get { return ResourceManager.GetString("AutoIPLinkUp", resourceCulture); }
        }

        internal static string AutoIPLinkDown {
            get { return ResourceManager.GetString("AutoIPLinkDown", resourceCulture); }
        }

        internal static string AutoIPAdapterLost {
            get { return ResourceManager.GetString("AutoIPAdapterLost", resourceCulture); }
        }
    }
}
