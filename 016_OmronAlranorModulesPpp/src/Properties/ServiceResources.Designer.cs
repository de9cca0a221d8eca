namespace Omron.Alranor.Modules.Ppp.Properties {
    /// <summary>
    ///   ローカライズされた文字列などを検索するための、厳密に型指定されたリソース クラスです。
    /// </summary>
    // このクラスは StronglyTypedResourceBuilder クラスが ResGen
    // または Visual Studio のようなツールを使用して自動生成されました。
    // メンバを追加または削除するには、.ResX ファイルを編集して、/str オプションと共に
    // ResGen を実行し直すか、または VS プロジェクトをビルドし直します。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class ServiceResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ServiceResources() {
        }
        
        /// <summary>
        ///   このクラスで使用されているキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Omron.Alranor.Modules.Ppp.Properties.ServiceResources", typeof(ServiceResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   厳密に型指定されたこのリソース クラスを使用して、すべての検索リソースの
        ///   現在のスレッドの CurrentUICulture プロパティをオーバーライドします。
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
        
        /// <summary>
        ///   AgentManagerが接続状態に遷移した時に発生するメッセージ。 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_Event_AgentManager_Connected {
            get {
                return ResourceManager.GetString("IDS_Event_AgentManager_Connected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   AgentManagerが切断状態に遷移した時に発生するメッセージ。 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_Event_AgentManager_Disconnected {
            get {
                return ResourceManager.GetString("IDS_Event_AgentManager_Disconnected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   AgentManagerがインストールされた時に発生するメッセージ。 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_Event_AgentManager_Installed {
            get {
                return ResourceManager.GetString("IDS_Event_AgentManager_Installed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   AgentManagerが再インストールされた時に発生するメッセージ。 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_Event_AgentManager_Reinstalled {
            get {
                return ResourceManager.GetString("IDS_Event_AgentManager_Reinstalled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   AgentManagerがサスペンド復帰した時に発生するメッセージ。 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_Event_AgentManager_Resume {
            get {
                return ResourceManager.GetString("IDS_Event_AgentManager_Resume", resourceCulture);
            }
        }
        
        /// <summary>
        ///   AgentManagerがサスペンドした時に発生するメッセージ。 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_Event_AgentManager_Suspend {
            get {
                return ResourceManager.GetString("IDS_Event_AgentManager_Suspend", resourceCulture);
            }
        }
        
        /// <summary>
        ///   AgentManagerがアンインストールされた時に発生するメッセージ。 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_Event_AgentManager_Uninstalled {
            get {
                return ResourceManager.GetString("IDS_Event_AgentManager_Uninstalled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ( )USBデバイス変更通知 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_Event_DeviceChangeNotifier_DeviceChange {
            get {
                return ResourceManager.GetString("IDS_Event_DeviceChangeNotifier_DeviceChange", resourceCulture);
            }
        }
        
        /// <summary>
        ///   電源サスペンド／復帰通知 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_Event_ResumeSuspend {
            get {
                return ResourceManager.GetString("IDS_Event_ResumeSuspend", resourceCulture);
            }
        }
        
        /// <summary>
        ///   PPP_Service Running に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_Event_ServiceStarted {
            get {
                return ResourceManager.GetString("IDS_Event_ServiceStarted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   PPP_Service Starting に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_Event_ServiceStarting {
            get {
                return ResourceManager.GetString("IDS_Event_ServiceStarting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   PPP_Service Stopped に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_Event_ServiceStopped {
            get {
                return ResourceManager.GetString("IDS_Event_ServiceStopped", resourceCulture);
            }
        }
        
        /// <summary>
        ///   PPP_Service Stopping に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_Event_ServiceStopping {
            get {
                return ResourceManager.GetString("IDS_Event_ServiceStopping", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Shutdowning に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_Event_Shutdowning {
            get {
                return ResourceManager.GetString("IDS_Event_Shutdowning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   シャットダウン通知 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_Event_Suspending {
            get {
                return ResourceManager.GetString("IDS_Event_Suspending", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Fill in the article here に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_Information_AccessCountOver {
            get {
                return ResourceManager.GetString("IDS_Information_AccessCountOver", resourceCulture);
            }
        }
        
        /// <summary>
        ///   サポートされていない製品が接続されました。 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_Warning_NotSupport_Product {
            get {
                return ResourceManager.GetString("IDS_Warning_NotSupport_Product", resourceCulture);
            }
        }
    }
}
