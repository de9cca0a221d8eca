/*
 * Keeps a controller IP address and port and passes each new value on to every sub-browser held in
 * mBrowsers. The constructor fills mBrowsers through GetBrowsers with the remote\Gateway key.
 * After that, setting IPAddress or Port points all of those sub-browsers at the same controller,
 * and the getters return the last value set here.
 */
using Omron.Alranor.Modules.SystemLibrary.SysLibCommon.Properties;
using System.Net;

namespace Omron.Alranor.Modules.SystemLibrary
{
    /// <summary>
    ///     Gatewayネットワークブラウズクラス
    ///     
    ///     構成ツール以外で使用してください
    /// </summary>
    public class GatewayNetworkBrowser : NetworkBrowserBase, INetworkBrowser, IGatewayNetworkBrowser
    {
        /// <summary>IPアドレス</summary>
        private IPAddress mIPAdderss;

        /// <summary>ポート番号</summary>
        private ushort mPort;

        /// <summary>
        ///     コンストラクタ
        /// </summary>
        public GatewayNetworkBrowser()
        {
            this.mBrowsers = this.GetBrowsers(@"remote\Gateway");
        }

        #region IGatewayNetworkBrowserの実装

        /// <summary>
        ///     コントローラのIPアドレスを設定・取得する
        /// </summary>
        /// <value> 
        ///     コントローラのIPアドレス設定・取得する
        /// </value>
        /// <seealso cref="IGatewayNetworkBrowser.IPAddress"/>
        public IPAddress IPAddress
        {
            get
            {
                return this.mIPAdderss;
            }
            set
            {
                this.mIPAdderss = value;
                // The foreach casts each value to IGatewayNetworkBrowser, so any entry that does
                // not implement it throws InvalidCastException partway through the loop.
                foreach (IGatewayNetworkBrowser browser in this.mBrowsers.Values)
                {
                    browser.IPAddress = this.mIPAdderss;
                }
            }
        }

        /// <summary>
        ///     コントローラのポート番号を設定・取得する
        /// </summary>
        /// <value> 
        ///     コントローラのポート番号
        /// </value>
        /// <seealso cref="IGatewayNetworkBrowser.Port"/>
        public ushort Port
        {
            get
            {
                return this.mPort;
            }
            set
            {
                this.mPort = value;
                // Entries are updated in collection order, and the local field is already set
                // before the first one.
                foreach (IGatewayNetworkBrowser browser in this.mBrowsers.Values)
                {
                    browser.Port = this.mPort;
                }
            }
        }
        #endregion
    }
}
