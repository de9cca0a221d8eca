using static Omron.Alranor.Modules.Ppp.RasAPI;

using Omron.Alranor.Modules.Ppp.Properties;

namespace Omron.Alranor.Modules.Ppp
{
    /// <summary>
    /// 指定したエントリーの接続状態を表します。
    /// </summary>
    public interface IRasConnection
    {
        /// <summary>
        /// 接続情報を取得します。
        /// </summary>
        RASDIALPARAMS RasDialParams { get; }

        /// <summary>
        /// 接続先のIPを取得します。
        /// </summary>
        RasAPI.RASPPPIP RasPppIP { get; }

        /// <summary>
        /// 接続状態を取得します。
        /// </summary>
        RasConnectionStatus Status { get; }

        /// <summary>
        /// 
        /// </summary>
        string Speed { get; set; }

        /// <summary>
        /// 
        /// </summary>
        object Receiver { set; }

        /// <summary>
        /// ユーザー名/パスワードを要求したときに呼び出されるコールバックを取得します。
        /// </summary>
        RasCallbackEevent RasNegotiateCallback { set; }

        /// <summary>
        /// リモートネットワークへの接続が確定したときに呼び出されるコールバックを取得します。
        /// </summary>
        RasCallbackEevent RasConnectedCallback { set; }

        /// <summary>
        /// リモートネットワークの接続が切断されたときに呼び出されるコールバックを取得します。
        /// </summary>
        RasCallbackEevent RasDisconnectedCallback { set; }

        /// <summary>
        /// リモートネットワークの接続が切断されたときに呼び出されるコールバックを取得します。
        /// また、接続に失敗したときに呼び出されます。
        /// </summary>
        RasCallbackEevent RasFailedCallback { set; }

        /// <summary>
        /// リモートネットワークの接続を開始します。
        /// </summary>
        void Connect();

        /// <summary>
        /// リモートネットワークの接続を切断します。
        /// </summary>
        void Disconnect();

        /// <summary>
        /// 
        /// </summary>
        void Dispose();
    }

    /// <summary>
    /// コールバックデリゲート
    /// </summary>
    /// <param name="args"></param>
    public delegate void RasCallbackDelegate(RasCallbackArgs args);

    /// <summary>
    /// イベント委譲
    /// </summary>
    public delegate void RasCallbackEevent(RasCallbackArgs args);
}
