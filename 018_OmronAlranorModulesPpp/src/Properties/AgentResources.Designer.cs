namespace Omron.Alranor.Modules.Ppp.Properties {
    /// <summary>
    ///   厳密に型指定されたリソース クラスなどを検索するためのメソッドが用意されています。
    /// </summary>
    // このクラスは StronglyTypedResourceBuilder によって自動生成されました
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0"), global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class AgentResources {

        private static System.Resources.ResourceManager resourceMan;
        
        private static System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal AgentResources() {
        }
        
        /// <summary>
        ///   このクラスで使用されているキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Omron.Alranor.Modules.Ppp.Properties.AgentResources", typeof(AgentResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   厳密に型指定されたこのリソース クラスを使用して、すべてのリソース ルックアップに対する
        ///   CurrentUICulture プロパティをオーバーライドします。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string IDS_Event_Agent_ApiRasConnect {
            get {
                return ResourceManager.GetString("IDS_Event_Agent_ApiRasConnect", resourceCulture);
            }
        }
        
        public static string IDS_Event_Agent_ApiRasDisconnect {
            get {
                return ResourceManager.GetString("IDS_Event_Agent_ApiRasDisconnect", resourceCulture);
            }
        }
        
        public static string IDS_Event_Agent_DeviceDisconnected {
            get {
                return ResourceManager.GetString("IDS_Event_Agent_DeviceDisconnected", resourceCulture);
            }
        }
        
        public static string IDS_Event_Agent_RasConnected {
            get {
                return ResourceManager.GetString("IDS_Event_Agent_RasConnected", resourceCulture);
            }
        }
        
        public static string IDS_Event_Agent_RasConnectionAccepted {
            get {
                return ResourceManager.GetString("IDS_Event_Agent_RasConnectionAccepted", resourceCulture);
            }
        }
        
        public static string IDS_Event_Agent_RasConnectionRejected {
            get {
                return ResourceManager.GetString("IDS_Event_Agent_RasConnectionRejected", resourceCulture);
            }
        }
        
        public static string IDS_Event_Agent_RasDisconnected {
            get {
                return ResourceManager.GetString("IDS_Event_Agent_RasDisconnected", resourceCulture);
            }
        }
        
        public static string IDS_Event_Agent_RasFailed_Unknown {
            get {
                return ResourceManager.GetString("IDS_Event_Agent_RasFailed_Unknown", resourceCulture);
            }
        }
        
        public static string IDS_Event_Agent_Uninstalled {
            get {
                return ResourceManager.GetString("IDS_Event_Agent_Uninstalled", resourceCulture);
            }
        }
        
        public static string IDS_Information_Agent_Reconnecting {
            get {
                return ResourceManager.GetString("IDS_Information_Agent_Reconnecting", resourceCulture);
            }
        }
        
        public static string IDS_Information_Agent_RecoveryScheme {
            get {
                return ResourceManager.GetString("IDS_Information_Agent_RecoveryScheme", resourceCulture);
            }
        }
    }
}
