namespace Omron.Alranor.Modules.Ppp.Properties {
    
    
    /// <summary>
    ///   指定された型のローカライズされた文字列などを検索するための、厳密に型指定されたリソース クラス。
    /// </summary>
    // このクラスは StronglyTypedResourceBuilder というクラスによって自動生成されました
    // (このクラスは ResGen または Visual Studio のようなツールを使用して自動生成されました)。
    // メンバーを追加または削除するには、.ResX ファイルを編集して、/str オプションと共に
    // ResGen を実行し直すか、または VS プロジェクトをビルドし直してください。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   このクラスで使用されているキャッシュされた ResourceManager のインスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Omron.Alranor.Modules.Ppp.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   厳密に型指定されたこのリソース クラスを使用して、すべての資源検索に対する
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
        ///   {0} は見つかりません。 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_E_AgentLiblaryNotFound {
            get {
                return ResourceManager.GetString("IDS_E_AgentLiblaryNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   AgentManager は接続されています。 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_E_AgentManagerConnected {
            get {
                return ResourceManager.GetString("IDS_E_AgentManagerConnected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   AgentManager を切断しました に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_E_AgentManagerDisconnected {
            get {
                return ResourceManager.GetString("IDS_E_AgentManagerDisconnected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   target device {0}　installed. に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_E_AgentManagerInstalled {
            get {
                return ResourceManager.GetString("IDS_E_AgentManagerInstalled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   target device {1}に対して、アンインストールを検出しました。{2}にて、再インストールしました　。 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_E_AgentManagerReinstalled {
            get {
                return ResourceManager.GetString("IDS_E_AgentManagerReinstalled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   target device {0}のresumeが実行されました。 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_E_AgentManagerResume {
            get {
                return ResourceManager.GetString("IDS_E_AgentManagerResume", resourceCulture);
            }
        }
        
        /// <summary>
        ///   target device {0}のsuspendが実行されました。 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_E_AgentManagerSuspend {
            get {
                return ResourceManager.GetString("IDS_E_AgentManagerSuspend", resourceCulture);
            }
        }
        
        /// <summary>
        ///   target device {0}がアンインストールされました に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_E_AgentManagerUninstalled {
            get {
                return ResourceManager.GetString("IDS_E_AgentManagerUninstalled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   引数が間違っています。 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_E_Argument {
            get {
                return ResourceManager.GetString("IDS_E_Argument", resourceCulture);
            }
        }
        
        /// <summary>
        ///   引数が空です に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_E_ArgumentNull {
            get {
                return ResourceManager.GetString("IDS_E_ArgumentNull", resourceCulture);
            }
        }
        
        /// <summary>
        ///   すでにコマンドは実行されています。 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_E_CommandAlreadyExecuted {
            get {
                return ResourceManager.GetString("IDS_E_CommandAlreadyExecuted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   操作を実行できません  に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_E_CommandCannotExecute {
            get {
                return ResourceManager.GetString("IDS_E_CommandCannotExecute", resourceCulture);
            }
        }
        
        /// <summary>
        ///   対象デバイスにアクセスできません  に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_E_DeviceAccessError {
            get {
                return ResourceManager.GetString("IDS_E_DeviceAccessError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   DeviceChangeNotifierの初期化に失敗  に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_E_DeviceChangeNotifierInitialize {
            get {
                return ResourceManager.GetString("IDS_E_DeviceChangeNotifierInitialize", resourceCulture);
            }
        }
        
        /// <summary>
        ///   DeviceChangeNotifierが起動中です。に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_E_DeviceChangeNotifierRunning {
            get {
                return ResourceManager.GetString("IDS_E_DeviceChangeNotifierRunning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   DeviceChangeNotifierの起動に失敗  に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_E_DeviceChangeNotifierStart {
            get {
                return ResourceManager.GetString("IDS_E_DeviceChangeNotifierStart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   DeviceChangeNotifierの停止に失敗  に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_E_DeviceChangeNotifierStop {
            get {
                return ResourceManager.GetString("IDS_E_DeviceChangeNotifierStop", resourceCulture);
            }
        }
        
        /// <summary>
        ///   DeviceChangeNotifierが停止できずタイムアウトしました  に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_E_DeviceChangeNotifierTimeout {
            get {
                return ResourceManager.GetString("IDS_E_DeviceChangeNotifierTimeout", resourceCulture);
            }
        }
        
        /// <summary>
        ///   新しいルーティング情報の設定に失敗  に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_E_IPRoutingAddEntry {
            get {
                return ResourceManager.GetString("IDS_E_IPRoutingAddEntry", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ルーティング情報の削除に失敗  に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_E_IPRoutingDeleteEntry {
            get {
                return ResourceManager.GetString("IDS_E_IPRoutingDeleteEntry", resourceCulture);
            }
        }
        
        /// <summary>
        ///   NetworkBrowserの生成エラー  に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_E_NetworkBrowser {
            get {
                return ResourceManager.GetString("IDS_E_NetworkBrowser", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ゲート{0}のネットワーク情報の取得エラー  に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_E_NetworkBrowserGetNetwork {
            get {
                return ResourceManager.GetString("IDS_E_NetworkBrowserGetNetwork", resourceCulture);
            }
        }
        
        /// <summary>
        ///   サービスエラー  に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_E_Service {
            get {
                return ResourceManager.GetString("IDS_E_Service", resourceCulture);
            }
        }
        
        /// <summary>
        ///   {0} のサービスが見つかりません に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_E_ServiceNotFound {
            get {
                return ResourceManager.GetString("IDS_E_ServiceNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   サービスを起動していません  に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_E_ServiceNotRunning {
            get {
                return ResourceManager.GetString("IDS_E_ServiceNotRunning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   runningではないサービスです  に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_E_ServiceNotWorking {
            get {
                return ResourceManager.GetString("IDS_E_ServiceNotWorking", resourceCulture);
            }
        }
        
        /// <summary>
        ///   subscription serviceでエラーが発生 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_E_SubscriptionServiceError {
            get {
                return ResourceManager.GetString("IDS_E_SubscriptionServiceError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   コンフィグレーションファイルの読み込みに失敗  に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_E_SystemConfigurationCantRead {
            get {
                return ResourceManager.GetString("IDS_E_SystemConfigurationCantRead", resourceCulture);
            }
        }
        
        /// <summary>
        ///   システムコンフィグレーション {0}が見つかりません  に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_E_SystemConfigurationNotFound {
            get {
                return ResourceManager.GetString("IDS_E_SystemConfigurationNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   WCFサービスのオープンエラー  に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_E_WcfOpenError {
            get {
                return ResourceManager.GetString("IDS_E_WcfOpenError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   WCFエラー  に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_E_WcfServiceErrorr {
            get {
                return ResourceManager.GetString("IDS_E_WcfServiceErrorr", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ダイヤルアップ接続を確立しました に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_Event_Agent_ApiRasConnect {
            get {
                return ResourceManager.GetString("IDS_Event_Agent_ApiRasConnect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ダイヤルアップ接続を解除しました に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_Event_Agent_ApiRasDisconnect {
            get {
                return ResourceManager.GetString("IDS_Event_Agent_ApiRasDisconnect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   {0}の接続が切断されました に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_Event_Agent_DeviceDisconnected {
            get {
                return ResourceManager.GetString("IDS_Event_Agent_DeviceDisconnected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ダイヤルアップ接続が確立しました に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_Event_Agent_RasConnected {
            get {
                return ResourceManager.GetString("IDS_Event_Agent_RasConnected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ダイヤルアップ接続の受信が承認されました に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_Event_Agent_RasConnectionAccepted {
            get {
                return ResourceManager.GetString("IDS_Event_Agent_RasConnectionAccepted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ダイヤルアップ接続の受信が拒否されました に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_Event_Agent_RasConnectionRejected {
            get {
                return ResourceManager.GetString("IDS_Event_Agent_RasConnectionRejected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ダイヤルアップ接続が切断されました に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_Event_Agent_RasDisconnected {
            get {
                return ResourceManager.GetString("IDS_Event_Agent_RasDisconnected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   原因不明でダイヤルアップ接続に失敗しました に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_Event_Agent_RasFailed_Unknown {
            get {
                return ResourceManager.GetString("IDS_Event_Agent_RasFailed_Unknown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「{0}」のアンインストールを検出しました に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_Event_Agent_Uninstalled {
            get {
                return ResourceManager.GetString("IDS_Event_Agent_Uninstalled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   AgentManagerのWCFサービスに接続しました に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_Event_AgentManager_Connected {
            get {
                return ResourceManager.GetString("IDS_Event_AgentManager_Connected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   AgentManagerのWCFサービスから切断しました に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_Event_AgentManager_Disconnected {
            get {
                return ResourceManager.GetString("IDS_Event_AgentManager_Disconnected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   インストールを検出しました に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_Event_AgentManager_Installed {
            get {
                return ResourceManager.GetString("IDS_Event_AgentManager_Installed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   未対応のPCに接続されました。想定したPCのID:{0} の接続を検出し、が接続されたID:{1}に再インストールしました に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_Event_AgentManager_Reinstalled {
            get {
                return ResourceManager.GetString("IDS_Event_AgentManager_Reinstalled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   対象デバイスの復帰を検出しました に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_Event_AgentManager_Resume {
            get {
                return ResourceManager.GetString("IDS_Event_AgentManager_Resume", resourceCulture);
            }
        }
        
        /// <summary>
        ///   対象デバイスのサスペンドを検出しました に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_Event_AgentManager_Suspend {
            get {
                return ResourceManager.GetString("IDS_Event_AgentManager_Suspend", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「{0}」のアンインストールを検出しました に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_Event_AgentManager_Uninstalled {
            get {
                return ResourceManager.GetString("IDS_Event_AgentManager_Uninstalled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   DeviceChangeNotifier（ウィンドウメッセージ受信監視）が起動しました に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_Event_DeviceChangeNotifier_DeviceChange {
            get {
                return ResourceManager.GetString("IDS_Event_DeviceChangeNotifier_DeviceChange", resourceCulture);
            }
        }
        
        /// <summary>
        ///   タイムアウトが発生したため終了 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_ShutdownEvent {
            get {
                return ResourceManager.GetString("IDS_ShutdownEvent", resourceCulture);
            }
        }
    }
}
