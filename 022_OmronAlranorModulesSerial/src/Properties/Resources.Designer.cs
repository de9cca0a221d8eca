namespace Omron.Alranor.Modules.Serial.Properties {
    /// <summary>
    ///   ローカライズされた文字列などを検索するための、厳密に型指定されたリソース クラスです。
    /// </summary>
    // このクラスは StronglyTypedResourceBuilder クラスが ResGen
    // または Visual Studio のようなツールを使用して自動生成されました。
    // メンバーを追加または削除するには、.ResX ファイルを編集して、/str オプションと共に
    // ResGen を実行し直すか、または VS プロジェクトをビルドし直します。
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
        ///   このクラスで使用されているキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Omron.Alranor.Modules.Serial.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   すべてのリソース検索では、現在のスレッドの CurrentUICulture
        ///   プロパティをオーバーライドします。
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
        ///   ({0}) のような型のローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_E_AgentLiblaryNotFound {
            get {
                return ResourceManager.GetString("IDS_E_AgentLiblaryNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Connected に似たローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_E_AgentManagerConnected {
            get {
                return ResourceManager.GetString("IDS_E_AgentManagerConnected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Disconnected に似たローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_E_AgentManagerDisconnected {
            get {
                return ResourceManager.GetString("IDS_E_AgentManagerDisconnected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Installed に似たローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_E_AgentManagerInstalled {
            get {
                return ResourceManager.GetString("IDS_E_AgentManagerInstalled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Reinstalled に似たローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_E_AgentManagerReinstalled {
            get {
                return ResourceManager.GetString("IDS_E_AgentManagerReinstalled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Resume に似たローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_E_AgentManagerResume {
            get {
                return ResourceManager.GetString("IDS_E_AgentManagerResume", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Suspend に似たローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_E_AgentManagerSuspend {
            get {
                return ResourceManager.GetString("IDS_E_AgentManagerSuspend", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Uninstalled に似たローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_E_AgentManagerUninstalled {
            get {
                return ResourceManager.GetString("IDS_E_AgentManagerUninstalled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   マイ デバイスへのアクセスに失敗しました。 に似たローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_E_DeviceAccessError {
            get {
                return ResourceManager.GetString("IDS_E_DeviceAccessError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Windows メッセージ処理の初期化に失敗しました。 に似たローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_E_DeviceChangeNotifierInitialize {
            get {
                return ResourceManager.GetString("IDS_E_DeviceChangeNotifierInitialize", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Windows メッセージ処理は既に実行中です。 に似たローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_E_DeviceChangeNotifierRunning {
            get {
                return ResourceManager.GetString("IDS_E_DeviceChangeNotifierRunning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Windows メッセージ処理の開始に失敗しました。 に似たローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_E_DeviceChangeNotifierStart {
            get {
                return ResourceManager.GetString("IDS_E_DeviceChangeNotifierStart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Windows メッセージ処理の終了に失敗しました。 に似たローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_E_DeviceChangeNotifierStop {
            get {
                return ResourceManager.GetString("IDS_E_DeviceChangeNotifierStop", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Windows メッセージ処理の初期化待ち時間がタイムアウトしました。 に似たローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_E_DeviceChangeNotifierTimeout {
            get {
                return ResourceManager.GetString("IDS_E_DeviceChangeNotifierTimeout", resourceCulture);
            }
        }
        
        /// <summary>
        ///   設定変更が要求されましたが、すでにオープンしているので、設定できません に似たローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_E_Serial_InvalidProperty {
            get {
                return ResourceManager.GetString("IDS_E_Serial_InvalidProperty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   サービスがエラーを返しました。 に似たローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_E_Service {
            get {
                return ResourceManager.GetString("IDS_E_Service", resourceCulture);
            }
        }
        
        /// <summary>
        ///   サービスが見つかりませんでした。 に似たローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_E_ServiceNotFound {
            get {
                return ResourceManager.GetString("IDS_E_ServiceNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   サービスの実行に失敗しました。 に似たローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_E_ServiceNotRunning {
            get {
                return ResourceManager.GetString("IDS_E_ServiceNotRunning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   サービスの接続に失敗しました。 に似たローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_E_ServiceNotWorking {
            get {
                return ResourceManager.GetString("IDS_E_ServiceNotWorking", resourceCulture);
            }
        }
        
        /// <summary>
        ///   サブスクリプション サービスエラーです。 に似たローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_E_SubscriptionServiceError {
            get {
                return ResourceManager.GetString("IDS_E_SubscriptionServiceError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   XML ファイルの読み込みに失敗しました。 に似たローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_E_SystemConfigurationCantRead {
            get {
                return ResourceManager.GetString("IDS_E_SystemConfigurationCantRead", resourceCulture);
            }
        }
        
        /// <summary>
        ///   XML ファイルが見つかりません。 に似たローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_E_SystemConfigurationNotFound {
            get {
                return ResourceManager.GetString("IDS_E_SystemConfigurationNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   (0) は正しくありません に似たローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_E_WcfHost_Argument {
            get {
                return ResourceManager.GetString("IDS_E_WcfHost_Argument", resourceCulture);
            }
        }
        
        /// <summary>
        ///  引数が null です に似たローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_E_WcfHost_ArgumentNull {
            get {
                return ResourceManager.GetString("IDS_E_WcfHost_ArgumentNull", resourceCulture);
            }
        }
        
        /// <summary>
        ///   サービスホストのオープンに失敗しました。 に似たローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_E_WcfOpenError {
            get {
                return ResourceManager.GetString("IDS_E_WcfOpenError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   WCFサービスエラーです。 に似たローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_E_WcfServiceErrorr {
            get {
                return ResourceManager.GetString("IDS_E_WcfServiceErrorr", resourceCulture);
            }
        }
        
        /// <summary>
        ///   {0} が接続しました に似たローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_Event_AgentManager_Connected {
            get {
                return ResourceManager.GetString("IDS_Event_AgentManager_Connected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   {0} の接続が切れました に似たローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_Event_AgentManager_Disconnected {
            get {
                return ResourceManager.GetString("IDS_Event_AgentManager_Disconnected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   エージェント {0} のインストールに成功しました に似たローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_Event_AgentManager_Installed {
            get {
                return ResourceManager.GetString("IDS_Event_AgentManager_Installed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   エージェント {0} の再インストールに成功しました に似たローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_Event_AgentManager_Reinstalled {
            get {
                return ResourceManager.GetString("IDS_Event_AgentManager_Reinstalled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   エージェント {0} を回復しました に似たローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_Event_AgentManager_Resume {
            get {
                return ResourceManager.GetString("IDS_Event_AgentManager_Resume", resourceCulture);
            }
        }
        
        /// <summary>
        ///   エージェント {0} を停止しました に似たローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_Event_AgentManager_Suspend {
            get {
                return ResourceManager.GetString("IDS_Event_AgentManager_Suspend", resourceCulture);
            }
        }
        
        /// <summary>
        ///   エージェント {0} のアンインストールに成功しました に似たローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_Event_AgentManager_Uninstalled {
            get {
                return ResourceManager.GetString("IDS_Event_AgentManager_Uninstalled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   情報:マイ デバイスが認識されました に似たローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_Event_DeviceChangeNotifier_DeviceChange {
            get {
                return ResourceManager.GetString("IDS_Event_DeviceChangeNotifier_DeviceChange", resourceCulture);
            }
        }
        
        /// <summary>
        ///   サービスがシャットダウンされました に似たローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_ShutdownEvent {
            get {
                return ResourceManager.GetString("IDS_ShutdownEvent", resourceCulture);
            }
        }
    }
}
