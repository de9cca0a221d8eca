namespace Omron.Alranor.Modules.SystemLibrary.Properties {

    /// <summary>
    ///  文字列型リソース等を検索するための、型指定されたリソース クラスです。
    /// </summary>
    /// <remarks>
    /// このクラスは StronglyTypedResourceBuilder クラスと、
    /// ResGen または Visual Studio のようなツールを使用して自動生成されました。
    /// メンバを追加または削除するには、.ResX ファイルを編集して、/str オプションと共に
    /// ResGen を実行し直すか、または VS プロジェクトをビルドし直します。
    /// </remarks>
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
        ///  このクラスが使用するキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Omron.Alranor.Modules.SystemLibrary.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///  厳密に型指定されたこのリソース クラスを使用して、現在のスレッドの CurrentUICulture プロパティをすべてのリソース検索に対してオーバーライドします。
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
        ///  Discovery に失敗しました  に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string ErrDiscovery {
            get {
                return ResourceManager.GetString("ErrDiscovery", resourceCulture);
            }
        }
        
        /// <summary>
        ///  ネットワークがありません。に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string ErrNoNetworks {
            get {
                return ResourceManager.GetString("ErrNoNetworks", resourceCulture);
            }
        }
        
        /// <summary>
        ///  不正なクエリ引数({0}={1})  に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string ErrQueryArgument {
            get {
                return ResourceManager.GetString("ErrQueryArgument", resourceCulture);
            }
        }
        
        /// <summary>
        ///  The CPU unit is not connected ({0}) に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string ErrorNotConnected {
            get {
                return ResourceManager.GetString("ErrorNotConnected", resourceCulture);
            }
        }
    }
}
