namespace SystemLibMonitor.Properties {
    using System;
    
    
    /// <summary>
    ///  指定された文字列、ローカライズされた文字列などを検索するための、厳密に型指定されたリソース クラスです。
    /// </summary>
    // このクラスは StronglyTypedResourceBuilder クラスが ResGen
    // または Visual Studio のようなツールを使用して自動生成されました。
    // メンバを追加または削除するには、.ResX ファイルを編集して、/str オプションを指定して ResGen を
    // 実行し直すか、または VS プロジェクトをビルド二し直します。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///  このクラスで使用されている、キャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SystemLibMonitor.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///  厳密に型指定されたこのリソース クラスを使用して、すべての検索リソースの
        ///  現在のスレッドの CurrentUICulture プロパティをオーバーライドします。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///  {0} (アクティブ) のようにローカライズされた文字列を検索します。
        /// </summary>
        internal static string ActiveNetworkName {
            get {
                return ResourceManager.GetString("ActiveNetworkName", resourceCulture);
            }
        }
        
        /// <summary>
        ///  System.Drawing.Bitmap 型のローカライズされたリソースを検索します。
        /// </summary>
        internal static System.Drawing.Bitmap Ethenet_Connect {
            get {
                object obj = ResourceManager.GetObject("Ethenet_Connect", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///  System.Drawing.Bitmap 型のローカライズされたリソースを検索します。
        /// </summary>
        internal static System.Drawing.Bitmap Ethenet_HUB_Connect {
            get {
                object obj = ResourceManager.GetObject("Ethenet_HUB_Connect", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///  接続アダプタ 名: のようにローカライズされた文字列を検索します。
        /// </summary>
        internal static string ItemAdapterName {
            get {
                return ResourceManager.GetString("ItemAdapterName", resourceCulture);
            }
        }
        
        /// <summary>
        ///  COM ポート名: のようにローカライズされた文字列を検索します。
        /// </summary>
        internal static string ItemCOMPort {
            get {
                return ResourceManager.GetString("ItemCOMPort", resourceCulture);
            }
        }
        
        /// <summary>
        ///  装置名: のようにローカライズされた文字列を検索します。
        /// </summary>
        internal static string ItemDeviceName {
            get {
                return ResourceManager.GetString("ItemDeviceName", resourceCulture);
            }
        }
        
        /// <summary>
        ///  真のエラーコード:  のようにローカライズされた文字列を検索します。
        /// </summary>
        internal static string ItemError {
            get {
                return ResourceManager.GetString("ItemError", resourceCulture);
            }
        }
        
        /// <summary>
        ///  IPアドレス: のようにローカライズされた文字列を検索します。
        /// </summary>
        internal static string ItemIPAddress {
            get {
                return ResourceManager.GetString("ItemIPAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///  MACアドレス: のようにローカライズされた文字列を検索します。
        /// </summary>
        internal static string ItemMac {
            get {
                return ResourceManager.GetString("ItemMac", resourceCulture);
            }
        }
        
        /// <summary>
        ///  型式: のようにローカライズされた文字列を検索します。
        /// </summary>
        internal static string ItemModel {
            get {
                return ResourceManager.GetString("ItemModel", resourceCulture);
            }
        }
        
        /// <summary>
        ///  PLC名: のようにローカライズされた文字列を検索します。
        /// </summary>
        internal static string ItemPlcName {
            get {
                return ResourceManager.GetString("ItemPlcName", resourceCulture);
            }
        }
        
        /// <summary>
        ///  ポート名: のようにローカライズされた文字列を検索します。
        /// </summary>
        internal static string ItemPortName {
            get {
                return ResourceManager.GetString("ItemPortName", resourceCulture);
            }
        }
        
        /// <summary>
        ///  シリアルナンバー: のようにローカライズされた文字列を検索します。
        /// </summary>
        internal static string ItemSerialNumber {
            get {
                return ResourceManager.GetString("ItemSerialNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///  speed: のようにローカライズされた文字列を検索します。
        /// </summary>
        internal static string ItemSpeed {
            get {
                return ResourceManager.GetString("ItemSpeed", resourceCulture);
            }
        }
        
        /// <summary>
        ///  状態: のようにローカライズされた文字列を検索します。
        /// </summary>
        internal static string ItemStatus {
            get {
                return ResourceManager.GetString("ItemStatus", resourceCulture);
            }
        }
        
        /// <summary>
        ///  サブネットマスク: のようにローカライズされた文字列を検索します。
        /// </summary>
        internal static string ItemSubnet {
            get {
                return ResourceManager.GetString("ItemSubnet", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Version: のようにローカライズされた文字列を検索します。
        /// </summary>
        internal static string ItemVersion {
            get {
                return ResourceManager.GetString("ItemVersion", resourceCulture);
            }
        }
        
        /// <summary>
        ///  この値は見つかりません。 のようにローカライズされた文字列を検索します。
        /// </summary>
        internal static string NotFound {
            get {
                return ResourceManager.GetString("NotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///  サポートしていない型です のようにローカライズされた文字列を検索します。
        /// </summary>
        internal static string NotSupported {
            get {
                return ResourceManager.GetString("NotSupported", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Connected のようにローカライズされた文字列を検索します。
        /// </summary>
        internal static string StatusAutoipConnected {
            get {
                return ResourceManager.GetString("StatusAutoipConnected", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Connecting のようにローカライズされた文字列を検索します。
        /// </summary>
        internal static string StatusAutoipConnecting {
            get {
                return ResourceManager.GetString("StatusAutoipConnecting", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Suspend のようにローカライズされた文字列を検索します。
        /// </summary>
        internal static string StatusAutoipSuspend {
            get {
                return ResourceManager.GetString("StatusAutoipSuspend", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Unknown のようにローカライズされた文字列を検索します。
        /// </summary>
        internal static string StatusAutoipUnknown {
            get {
                return ResourceManager.GetString("StatusAutoipUnknown", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Connected のようにローカライズされた文字列を検索します。
        /// </summary>
        internal static string StatusConnected {
            get {
                return ResourceManager.GetString("StatusConnected", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Connecting のようにローカライズされた文字列を検索します。
        /// </summary>
        internal static string StatusConnecting {
            get {
                return ResourceManager.GetString("StatusConnecting", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Disabled のようにローカライズされた文字列を検索します。
        /// </summary>
        internal static string StatusDisabled {
            get {
                return ResourceManager.GetString("StatusDisabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Suspend のようにローカライズされた文字列を検索します。
        /// </summary>
        internal static string StatusSuspend {
            get {
                return ResourceManager.GetString("StatusSuspend", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Unknown のようにローカライズされた文字列を検索します。
        /// </summary>
        internal static string StatusUnknown {
            get {
                return ResourceManager.GetString("StatusUnknown", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Unplugged のようにローカライズされた文字列を検索します。
        /// </summary>
        internal static string StatusUnplugged {
            get {
                return ResourceManager.GetString("StatusUnplugged", resourceCulture);
            }
        }
        
        /// <summary>
        ///  System.Drawing.Bitmap 型のローカライズされたリソースを検索します。
        /// </summary>
        internal static System.Drawing.Bitmap USB_Connect {
            get {
                object obj = ResourceManager.GetObject("USB_Connect", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///  System.Drawing.Bitmap 型のローカライズされたリソースを検索します。
        /// </summary>
        internal static System.Drawing.Bitmap USB_Remote_Connect {
            get {
                object obj = ResourceManager.GetObject("USB_Remote_Connect", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
