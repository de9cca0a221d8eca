namespace Omron.Alranor.Modules.AutoIP.Properties {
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
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   このクラスで使用されているキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Omron.Alranor.Modules.AutoIP.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   このリソース型を使用して、すべての Resource Lookup に対する現在のスレッドの CurrentUICulture プロパティをオーバーライドします。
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
        ///   Item not found in the Auto IP Agent ID table. への参照のようにカルチャ固有の文字列を検索します。
        /// </summary>
        internal static string ErrorNotFound {
            get {
                return ResourceManager.GetString("ErrorNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   CX-One Auto IP service is not installed. Please check your system configuration. への参照のようにカルチャ固有の文字列を検索します。
        /// </summary>
        internal static string ErrorNotInstalled {
            get {
                return ResourceManager.GetString("ErrorNotInstalled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Workaround function for Auto IP is activated since the parent inactive logic doesn&apos;t work in safe mode. への参照のようにカルチャ固有の文字列を検索します。
        /// </summary>
        internal static string ErrorSafeMode {
            get {
                return ResourceManager.GetString("ErrorSafeMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   CX-One Auto IP service is not running(status:{0}). Please restart the service. への参照のようにカルチャ固有の文字列を検索します。
        /// </summary>
        internal static string ErrorServiceNotRunning {
            get {
                return ResourceManager.GetString("ErrorServiceNotRunning", resourceCulture);
            }
        }
    }
}
