/*
 * Builds the list of networks under one controller by following three linked XML files fetched
 * through UtifDocument.GetFile. /Systems.xml gives the link to /Body/Networks, that file gives the
 * link of the Network whose abbrevName equals NetworkName, and that file's /Body/Network elements
 * each become an INetwork through CreateGatewayNetwork. Subclasses must override NetworkName and
 * CreateGatewayNetwork, because the base versions throw NotSupportedException. IPAddress and Port
 * should be set before GetNetworks, since each call reads them.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Xml;
using Omron.Alranor.Modules.SystemLibrary.SysLibCommon.Properties;

namespace Omron.Alranor.Modules.SystemLibrary
{
    /// <summary>
    ///     GatewayNetworkBrowserのサブクラスの基底クラス
    ///     
    ///     @private
    /// </summary>
    public abstract class GatewayNetworkBrowserBase
    {
        #region フィールド

        /// <summary>IPアドレス</summary>
        private IPAddress mIPAdderss;

        /// <summary>ポート番号</summary>
        private ushort mPort;

        #endregion

        #region プロパティ

        /// <summary>
        ///     コントローラのIPアドレスを設定・取得する
        /// </summary>
        /// <value> 
        ///     コントローラのIPアドレス
        /// </value>
        public virtual IPAddress IPAddress
        {
            get {
                return this.mIPAdderss;
            }
            set
            {
                // Stored as given, with no null check; a null address only fails later, when
                // GetNetworks builds its UtifDocument.
                this.mIPAdderss = value;
            }
        }

        /// <summary>
        ///     コントローラのポート番号を設定・取得する
        /// </summary>
        /// <value> 
        ///     コントローラのポート番号
        /// </value>
        public virtual ushort Port
        {
            get
            {
                return this.mPort;
            }
            set
            {
                this.mPort = value;
            }
        }

        /// <summary>
        ///     ネットワーク名（サブクラスでオーバーライドしてください）
        /// </summary>
        /// <exception cref="NotSupportedException">継承クラスでオーバーライドしてください</exception>
        public virtual string NetworkName { get { throw new NotSupportedException(); } }

        #endregion

        #region メソッド

        /// <summary>
        ///     Bodyタグ配下のコレクションを取得する
        ///     （networkType はPCI,VME,LMNのいずれかしか定義されていないので，ネットワーク名で代替する）
        /// </summary>
        /// <param name="networkType">ネットワークタイプ</param>
        /// <exception cref="ArgumentNullException">networkType がnullの場合</exception>
        /// <exception cref="ArgumentException">networkType が空文字以外の場合</exception>
        /// <returns>取得したネットワークのコレクション</returns>
        /// <seealso cref="INetworkBrowser.GetNetworks(string)"/>
        public virtual NetworkCollection GetNetworks(string networkType)
        {
            // Passing false means only networks whose Active is true are returned.
            return this.GetNetworks(networkType, false);
        }

        /// <summary>
        ///     Bodyタグ配下のコレクションを取得する
        ///     （networkType はPCI,VME,LMNのいずれかしか定義されていないので，ネットワーク名で代替する）
        /// </summary>
        /// <param name="networkType">ネットワークタイプ</param>
        /// <param name="all">すべて[未使用])</param>
        /// <exception cref="ArgumentNullException">networkType がnullの場合</exception>
        /// <exception cref="ArgumentException">networkType が空文字以外の場合</exception>
        /// <returns>取得したネットワークのコレクション</returns>
        /// <seealso cref="INetworkBrowser.GetNetworks(string)"/>
        public virtual NetworkCollection GetNetworks(string networkType, bool all)
        {
            if (networkType == null) { throw new ArgumentNullException("networkType"); }
            // Only the empty string is accepted, because the network is chosen by NetworkName
            // rather than by networkType.
            if (networkType != String.Empty) { throw new ArgumentException(); } 

            List<INetwork> list = new List<INetwork>();

            // A new UtifDocument is made on each call from the current fields, so address or port
            // changes take effect on the next call.
            UtifDocument doc = new UtifDocument(this.mIPAdderss, this.mPort);

            //
            // ルートから /Body/Networksのリンクを取得する
            //

            // /Systems.xmlのファイル取得
            string href = "/Systems.xml";
            // One XmlDocument is reused for all three files; each LoadXml replaces the previous
            // content.
            XmlDocument xmlDoc = new XmlDocument();
            string str = doc.GetFile("/Systems.xml");

            // /Body/Networksのブラウズ
            try
            {
                xmlDoc.LoadXml(str);
                XmlNodeList nodeList = xmlDoc.SelectNodes("/Body/Networks");
                // Only the first match is used. A missing node or attribute throws here and is
                // wrapped with href still equal to "/Systems.xml".
                href = nodeList[0].Attributes["href"].Value;
            }
            catch(Exception e)
            {
                throw new SysLibUtifException(href, e);
            }

            // Networksタグのファイル取得 
            str = doc.GetFile(href); 

            //
            // /Networks/ネットワークタイプのリンクを取得する
            //
            try
            {
                xmlDoc.LoadXml(str);
                // NetworkName is inserted directly into the XPath; for example, NetworkName "ABC"
                // selects /Body/Networks/Network[@abbrevName='ABC'].
                XmlNodeList nodeList = xmlDoc.SelectNodes("/Body/Networks/Network[@abbrevName='" + this.NetworkName + "']");
                // No match yields null instead of throwing, so that case ends in the Router-coded
                // error below rather than the wrapped one.
                href = nodeList.Count == 0 ? null : nodeList[0].Attributes["href"].Value;
            }
            catch (Exception e)
            {
                throw new SysLibUtifException(href, e);
            }

            if (href == null) {
                // The message is Resources.ErrNotSupport followed by the network name in
                // parentheses.
                throw new SysLibUtifException(UtifErrorCode.Router, String.Format("{0}({1})", Resources.ErrNotSupport, this.NetworkName), null);
            }

            // ネットワークのファイル取得
            str = doc.GetFile(href);

            //
            // /Bodyタグからネットワークの情報を取得する
            //
            try
            {
                xmlDoc.LoadXml(str);

                string name;
                // /Networks/ネットワークタイプのリンク
                foreach (XmlNode nd in xmlDoc.SelectNodes("/Body/Network"))
                {
                    // A Network element without addrevName throws, and the whole call fails,
                    // wrapped with the network file's href.
                    name = nd.Attributes["addrevName"].Value;

                    // Each network gets the network file's href plus an XPath that selects its own
                    // element in that file by name.
                    INetwork n = this.CreateGatewayNetwork(this.mIPAdderss, this.mPort, href, "/Body/Network[@addrevName='" + name + "']");

                    // すべて[未使用]
                    if (all || n.Active)
                    {
                        // When all is false, networks whose Active is false after construction are
                        // skipped.
                        list.Add(n);
                    }
                }
            }
            catch (Exception e)
            {
                throw new SysLibUtifException(href, e);
            }

            // The collection is empty if no element matched or none passed the Active check.
            return new NetworkCollection(list);
        }

        /// <summary>
        ///     サブクラスで実装してください
        /// </summary>
        /// <param name="address">ネットマークのIPアドレス</param>
        /// <param name="port">コントローラのポート</param>
        /// <param name="href">Body/Networkタグへのリンク</param>
        /// <param name="path">Body/Networkタグへのパス</param>
        /// <returns>サブクラス参照</returns>
        protected virtual INetwork CreateGatewayNetwork(IPAddress address, ushort port, string href, string path)
        {
            // Every subclass must override this, since GetNetworks calls it for each network
            // element.
            throw new NotSupportedException();
        }

        #endregion
    }
}
