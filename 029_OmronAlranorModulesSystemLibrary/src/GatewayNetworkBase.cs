using System;
using System.Xml;
using System.Net;
using System.Threading;
using Omron.Alranor.Modules.SystemLibrary.SysLibCommon.Properties;

namespace Omron.Alranor.Modules.SystemLibrary
{
    /// <summary>
    ///     GatewayNetworkのサブクラスの基底クラス
    ///     
    ///     @private
    /// </summary>     
    public abstract class GatewayNetworkBase 
    {
        #region 変数

        /// <summary> Body/Networkタグへのリンク</summary>
        protected string mHref;

        /// <summary>Body/Networkタグへのパス</summary>
        protected string mXpath;

        /// <summary> IPアドレス</summary>
        protected IPAddress mIPAddress;

        /// <summary> ポート番号</summary>
        protected ushort mPort;

        /// <summary> ネットマスク</summary>
        protected string mSubnetMask;

        /// <summary>　ネットワークアドレス</summary>
        protected string mInterfaceAddress;

        /// <summary>　ネットワーク名</summary>
        protected string mName;

        /// <summary>　ディスクリプション</summary>
        protected string mDescription;

        /// <summary>　ノードトップのリンク</summary>
        protected string mNodesHref;

        /// <summary>　ネットワークの XML 要素</summary>
        protected XmlNode mNetworkXmlNode;

        /// <summary> 使用/未使用</summary>
        protected bool mIsUsed = true;

        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="ipaddress">コントローラのIPアドレス </param>
        /// <param name="port">コントローラのポート</param>
        /// <param name="href">Body/Networkタグへのリンク </param>
        /// <param name="xPath">Body/Networkタグへのパス </param>
        /// <exception cref="ArgumentNullException">ipaddress がnullの場合</exception>
        /// <exception cref="ArgumentNullException">href がnullの場合</exception>
        /// <exception cref="ArgumentNullException">xPath がnullの場合</exception>
        public GatewayNetworkBase(IPAddress ipaddress, ushort port, string href, string xPath)
        {
            // Null arguments are rejected before any field is set, so Refresh never runs against a
            // half-built object.
            if (ipaddress == null) { throw new ArgumentNullException("ipaddress"); }
            if (href == null) { throw new ArgumentNullException("href"); }
            if (xPath == null) { throw new ArgumentNullException("xPath"); }

            this.mPort = port;
            this.mIPAddress = ipaddress;
            this.mHref = href;
            this.mXpath = xPath;
            
            // Refresh is virtual and called from this constructor, so a subclass override runs
            // before the subclass constructor body. It may only rely on the four fields assigned
            // above. The base version throws, so every concrete subclass must override it or
            // construction fails.
            this.Refresh();
        }

        /// <summary>
        ///     ネットワークの情報を最新に更新する
        /// </summary>
        /// <exception cref="NotSupportedException">本メソッドはサポートしていません</exception> 
        /// <remarks>
        ///     継承クラスでオーバーライドして下さい。
        /// </remarks>
        /// <exception cref="NotSupportedException">継承クラスでオーバーライドしてください</exception>
        /// <seealso cref="INetwork.Refresh"/>
        public virtual void Refresh()
        {
            // The base class has no way to read a network; subclasses fill mName,
            // mInterfaceAddress, mSubnetMask and the other fields here.
            throw new NotSupportedException();
        }

        #region INetworkの実装

        /// <summary>
        ///     ネットワーク名を取得する
        /// </summary>
        /// <value>ネットワーク名を取得する</value>
        /// <seealso cref="INetwork.Name"/>
        public string Name
        {
            get {
                return this.mName;
            }
        }

        /// <summary>
        ///     ネットワークの説明を取得する
        /// </summary>
        /// <value>ネットワークの説明を取得する</value>
        /// <seealso cref="INetwork.Description"/>
        public string Description
        {
            get {
                return this.mDescription;
            }
        }

        /// <summary>
        ///     ネットワークアドレスを取得する
        /// </summary>
        /// <value>ネットワークアドレスを取得する</value>
        /// <seealso cref="INetwork.InterfaceAddress"/>
        public string InterfaceAddress
        {
            get
            {
                return this.mInterfaceAddress;
            }
        }


        /// <summary>
        ///     ネットワークのサブネットマスクを取得する
        /// </summary>
        /// <value>ネットワークのサブネットマスク</value>
        /// <seealso cref="INetwork.InterfaceSubnet"/> 
        public string InterfaceSubnet
        {
            get
            {
                return this.mSubnetMask;
            }
        }

        /// <summary> 
        ///     ネットワークアドレスを整数として取得する
        /// </summary>
        /// <value>ネットワークアドレスを整数として取得する</value>
        /// <seealso cref="INetwork.InterfaceAddressInt32"/>
        public virtual int InterfaceAddressInt32
        {
            get
            {
                IPAddress ipaddress;
                if (this.mInterfaceAddress == null) { return 0; }
                if (!IPAddress.TryParse(this.mInterfaceAddress, out ipaddress)) { return 0; }

                return (Int32)ipaddress.Address;
            }
        }

        /// <summary> 
        ///     ネットワークのサブネットを整数として取得する
        /// </summary>
        /// <remarks>
        ///     サブネットを整数で取得する事は，能動的に行われないと思われます。そのため拡張ブラウザのための機能と理解してください。
        /// </remarks>
        /// <value>ネットワークのサブネットを整数として取得する</value>
        /// <seealso cref="INetwork.InterfaceSubnetInt32"/>
        public virtual int InterfaceSubnetInt32
        {
            get
            {
                IPAddress subnet;
                if (this.mSubnetMask == null) { return 0; }
                // As with the address, null or unparsable text gives 0 rather than an exception.
                if (!IPAddress.TryParse(this.mSubnetMask, out subnet)) { return 0; }

                return (Int32)subnet.Address;
            }
        }

        /// <summary>
        /// 使用/未使用
        /// </summary>
        /// <value>
        ///     true:使用中
        ///     false:未使用
        /// </value>
        /// <seealso cref="INetwork.Active"/>
        public bool Active
        {
            get
            {
                return this.mIsUsed;
            }
        }


        /// <summary> 
        ///     ネットワークを有効にする
        /// </summary>
        /// <exception cref="NotSupportedException">本メソッドはサポートしていません</exception>
        /// <seealso cref="INetwork.Activate"/> 
        public void Activate()
        {
            throw new NotSupportedException();
        }

        /// <summary> 
        ///     ネットワークを無効にする
        /// </summary>
        /// <exception cref="NotSupportedException">本メソッドはサポートしていません</exception>
        /// <seealso cref="INetwork.Inactivate"/>         
        public void Inactivate()
        {
            throw new NotSupportedException();
        }


        /// <summary>
        ///     配下のノードの検索を開始する
        /// </summary>
        /// <param name="state">非同期オペレーションを識別するオブジェクト</param>
        /// <param name="timeout">検索を打ち切る(ミリ秒）</param>
        /// <returns>非同期の結果</returns>
        /// <exception cref="ArgumentOutOfRangeException">timeout が0以下</exception>
        /// <seealso cref="INetwork.StartDiscovery"/>
        public IDiscoveryAsyncResult StartDiscovery(object state, long timeout)
        {
            // Zero or negative timeouts are refused here, on the caller's thread, before any
            // thread is created.
            if (timeout <= 0) { throw new ArgumentOutOfRangeException("timeout"); }

            SysLibTrace.Trace(String.Format("GatewayNetworkBase.StartDiscovery({0},{1})", state, timeout));
            // The result object is returned at once and is shared with the worker thread, which
            // completes it.
            DiscoveryAsyncResult async = new DiscoveryAsyncResult(null, state);
            object[] param = new object[] { timeout, async };

            // 非同期実行スレッド
            Thread t = new Thread(new ParameterizedThreadStart(this.DoWork));
            // A new foreground thread is started for each call, with no pooling, so each discovery
            // holds its own thread until AsyncDiscoverNodes returns.
            t.Start(param);

            // The caller gets the result before discovery has done any work.
            return async; 
        }

        /// <summary>
        ///      StartDiscovery()から非同期呼び出しされるメソッド
        /// </summary>
        /// <remarks>
        ///     非同期に呼ばれる内部メソッドを追加した理由
        ///     Thread#start()の引数にメソッドと引数を渡すから、引数を渡せない。
        ///     そのため本メソッドを作成して引数をセットしたオブジェクトを渡している。
        /// 
        /// @private
        /// </remarks>
        /// <param name="obj">オブジェクト[0]にはタイムアウト値、[1]は非同期オプジェクトを格納</param>
        private void DoWork(object obj)
        {
            // The layout must match the array built in StartDiscovery: [0] is the long timeout and
            // [1] is the DiscoveryAsyncResult. A change in either place breaks these casts.
            object[] param = (object[])obj;
            this.AsyncDiscoverNodes((long)param[0], (DiscoveryAsyncResult)param[1]);
        }

        /// <summary>
        ///     配下のノードの検索を行う（非同期）
        ///     
        ///     @private
        /// </summary>
        /// <param name="timeout">検索を打ち切る(ミリ秒）</param>
        /// <param name="async">非同期コールバックを参照するオブジェクト</param>
        protected virtual void AsyncDiscoverNodes(long timeout, DiscoveryAsyncResult async)
        { 
            // nop
        }

        /// <summary>
        ///     ネットワークの状態を取得する
        /// </summary>
        /// <value>ネットワークの状態を取得する</value> 
        /// <seealso cref="INetwork.Status"/>
        public NetworkStatus Status
        {
            get
            {
                // Being unused takes precedence, so an unused network reports Inactive whatever
                // its address.
                if(!this.mIsUsed){
                    return NetworkStatus.Inactive;
                }
                else if(this.InterfaceAddress.Equals("0.0.0.0")){
                    return NetworkStatus.Invalid;
                }
                
                return NetworkStatus.Active;
            }
        }

        /// <summary>
        /// アプリケーションで利用するID
        /// </summary>
        /// <value>アプリケーションで利用する一意のID</value>
        /// <seealso cref="INetwork.Id"/>
        public string Id
        {
            get
            {
                // The XPath of the Network element is the identifier, so two networks are distinct
                // only if their paths differ.
                return mXpath;
            }
        }

        #endregion 
    }
}
