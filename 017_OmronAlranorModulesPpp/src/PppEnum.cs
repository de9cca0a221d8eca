using System.Threading;
using Omron.Alranor.Modules.Device;
using Omron.Alranor.Modules.ServiceFrameworks;

namespace Omron.Alranor.Modules.Ppp
{
    /// <summary>
    /// サービスのエラー値。
    /// </summary>
    public enum ServiceError : uint
    {
        /// <summary>
        /// サービスが見つかりません。
        /// </summary>
        ServiceNotFound = 0x00000001,
        /// <summary>
        /// サービスが実行されていません。
        /// </summary>
        ServiceNotRunning = 0x00000002,
        /// <summary>
        /// サービスが正しく動作していません。
        /// </summary>
        ServiceNotWorking = 0x00000003,
        /// <summary>
        /// サービスの実行に失敗しました。
        /// </summary>
        Service = 0x00000004,
        /// <summary>
        /// 設定ファイルが見つかりません。
        /// </summary>
        SettingFileNotFound = 0x00000101,
        /// <summary>
        /// 設定ファイルの形式が正しくありません。
        /// </summary>
        SettingFileFormat = 0x00000102,
            /// <summary>
        /// 要求された処理が実行できません。
        /// </summary>
        CommandCannotExecute = 0x00000201,
        /// <summary>
        /// WCFの作成に失敗しました。
        /// </summary>
        WcfOpen = 0x00000301,
        /// <summary>
        /// WCFのサービス開始に失敗しました。
        /// </summary>
        WcfService = 0x00000302,
        /// <summary>
        /// 購読サービスの作成に失敗しました。
        /// </summary>
        SubscriptionService = 0x00000303,
        /// <summary>
        /// デバイス通知スレッドの初期化に失敗しました。
        /// </summary>
        DeviceChangeNotifierInitialize = 0x00000401,
        /// <summary>
        /// デバイス通知スレッドの開始に失敗しました。
        /// </summary>
        DeviceChangeNotifierStart = 0x00000402,
        /// <summary>
        /// デバイス通知スレッドの停止に失敗しました。デバイス通知スレッドは停止しました。
        /// </summary>
        DeviceChangeNotifierStop = 0x00000403,
        /// <summary>
        /// デバイス通知スレッドは、すでに実行中です。
        /// </summary>
        DeviceChangeNotifierRunnig = 0x0000404,
        /// <summary>
        /// デバイス通知スレッドの初期化にタイムアウトが発生しましたが、RasManの起動は続行されます。
        /// </summary>
        DeviceChangeNotifierTimeout = 0x0000405,

        /// <summary>
        /// デバイス通知スレッドの起動にタイムアウトが発生したため、RasManの起動を中止しました。
        /// </summary>
        DeviceChangeNotifierRasCannotStarting = 0x0000406,

        /// <summary>
        /// エージェントライブラリーの読み込みに失敗しました。
        /// </summary>
        AgentLiblaryNotFound = 0x00000501,
        /// <summary>
        /// デバイス通知設定に失敗しました。
        /// </summary>
        AgentManagerResume = 0x00000502,
        /// <summary>
        /// デバイス通知解除に失敗しました。
        /// </summary>
        AgentManagerSuspend = 0x00000503,
        /// <summary>
        /// エージェントの生成に失敗しました。
        /// </summary>
        AgentManagerInstalled = 0x00000504,
        /// <summary>
        /// エージェントの再生成に失敗しました。
        /// </summary>
        AgentManagerReinstalled = 0x00000505,
        /// <summary>
        /// エージェントの破棄に失敗しました。
        /// </summary>
        AgentManagerUninstalled = 0x00000506,
        /// <summary>
        /// 接続に失敗しました。
        /// </summary>
        AgentManagerConnected = 0x00000507,
        /// <summary>
        /// 切断に失敗しました。
        /// </summary>
        AgentManagerDisconnected = 0x00000508,
        /// <summary>
        /// ArgumentNull。
        /// </summary>
        ArgumentNull = 0x00001001,
        /// <summary>
        /// Argument。
        /// </summary>
        Argument = 0x00001002,
    }

    /// <summary>
    /// 
    /// </summary>
    public enum AgentError : uint
    {
        /// <summary>
        /// エージェントが処理実行中です。
        /// </summary>
        CommandExecuting = 0x00000001,
        /// <summary>
        /// インターネットエージェントの設定に失敗しました。
        /// </summary>
        InternetSetting = 0x00000101,
        /// <summary>
        /// インターネットの接続に失敗しました。
        /// </summary>
        RasConnect = 0x000003FF,
        /// <summary>
        /// インターネットの切断に失敗しました。
        /// </summary>
        RasDisconnect = 0x000003FE,
        /// <summary>
        /// 状態の移行に失敗しました。
        /// </summary>
        MoveNextState = 0x00000401,
        /// <summary>
        /// ネットワーク設定のブラウザーの初期化に失敗しました。
        /// </summary>
        NetworkBrowser = 0x00000501,
        /// <summary>
        /// ネットワーク設定のブラウザーの取得に失敗しました。
        /// </summary>
        NetworkBrowserGetNextwork = 0x00000502,
        /// <summary>
        /// ネットワーク設定のエントリーの追加に失敗しました。
        /// </summary>
        IPRoutingAddEntry = 0x00000503,
        /// <summary>
        /// ネットワーク設定のエントリーの削除に失敗しました。
        /// </summary>
        IPRoutingDeleteEntry = 0x00000504,

    }

    /// <summary>
    /// 指定したサービスでエラーが発生したことを示します。
    /// </summary>
    public enum SubCode : uint
    {
        /// <summary>
        /// エージェントでエラーが発生しました。
        /// </summary>
        Agent = 0x00000000,
        /// <summary>
        /// サービスレイヤーでエラーが発生しました。
        /// </summary>
        Service = 0x00000001,
        /// <summary>
        /// ドライバレイヤーでエラーが発生しました。
        /// </summary>
        Driver = 0x00000002,
        /// <summary>
        /// デバイスでエラーが発生しました。
        /// </summary>
        Device = 0x00000003,
    }

    /// <summary>
    /// 接続プロセスの状態を表します。
    /// </summary>
    public enum RasConnectionStatus
    {
        /// <summary>
        /// 切断状態です。
        /// </summary>
        Disconnected,
        /// <summary>
        /// 接続中です。
        /// </summary>
        Connecting,
        /// <summary>
        /// 接続完了しました。
        /// </summary>
        Connected,
        /// <summary>
        /// 切断中です。
        /// </summary>
        Disconnecting,

        // The dial worker's states (018 RasConnection.Status).
        Unknown,
        WaitingAccept,
        NegotiateAccept,
        Accepted,
    }



    /// <summary>エージェントが返す状態です。</summary>
    public enum PppAgentStatus
    {
        /// <summary>PPP切断(状態不明)</summary>
        UnKnown = 0,
        /// <summary>アンインストール</summary>
        /// <remarks>DISCONNECTED状態と似ていますが、次の状態には遷移しません。</remarks>
        Uninstalled = 1,
        /// <summary>DISCONNECTED</summary>
        /// <remarks>デバイスが接続されていない状態です。</remarks>
        Disconnected = 2,
        /// <summary>接続拒否状態です。</summary>
        /// <remarks>Loop制御(AlwayConnectオプション)を拒否した状態のエージェントは
        /// デバイスを抜き差しするか、EVENT_OMRON_UC_RASDAIL_START(0x1028) を
        /// 受信したときにLISTENING状態へ遷移を行います。</remarks>
        Rejected = 4,

        /// <summary>ダイアルストリング作成</summary>
        /// <remarks>ダイアルストリングを作成する状態です。</remarks>
        Idle = 128,
        /// <summary>接続試行状態です。</summary>
        /// <remarks>物理的なコネクションを通し、相手と接続プロトコルの折衝を行います。
        /// プロトコル折衝中は物理的な接続を切断してはなりません。制御は該当する
        /// プロトコルのネゴシエーションの状態別に異なり、ユーザーの切断処理や
        /// Listening状態時のEvent発生時の強制シャットダウンは行えません。
        /// 最大60秒確立完了を待ち続けます。</remarks>
        Negotiate = 16,
        /// <summary>通信可能状態です。</summary>
        /// <remarks>他のプロトコルの折衝が終了し、紐付いたIPアドレスでの通信が可能な状態となります。</remarks>
        Connected = 32,
        /// <summary>切断試行状態です。</summary>
        Disconnecting = 64,

        // Names the WCF host (Connecting), the USB agent (RasLinkDown) and the SystemLibrary's USB
        // network (the rest) use for these states.
        Connecting = Negotiate,
        RasLinkDown = Negotiate,
        Activating = Negotiate,
        Active = Connected,
        Deactivating = Disconnecting,
        AddressAvail = Idle,
        AddingIPAddress = 256,
        RemovingIPAddress = 512
    }

    /// <summary>
    /// 
    /// </summary>
    public interface IPppAgent
    {
        /// <summary>
        /// <see cref="Omron.Alranor.Modules.Ppp.IPppAgent"/> のエージェント名を取得します。
        /// </summary>
        /// <remarks>エージェント名は、システム中でユニークです。</remarks>
        string AgentName { get; }

        /// <summary>
        /// <see cref="Omron.Alranor.Modules.Ppp.IPppAgent"/> 実装クラスに割り当てられた<see cref="Omron.Alranor.Modules.Device.IUsbDevice"/> を取得します。
        /// </summary>
        IUsbDevice TargetDevice { get; }

        /// <summary>
        /// グループを取得します。
        /// </summary>
        string Group { get; }

        /// <summary>
        /// <see cref="Omron.Alranor.Modules.Ppp.IPppAgent"/> で管理される<see cref="Omron.Alranor.Modules.Ppp.IRasConnection"/> を取得します。
        /// </summary>  
        IRasConnection RasConn { get; }

        /// <summary>
        /// エージェント内のエラーを通知を取得します。
        /// </summary>
        PppException Error { get; }

        /// <summary>
        /// <see cref="Omron.Alranor.Modules.Ppp.IPppAgent"/> の状態を取得します。
        /// </summary>
        PppAgentStatus Status { get; }

        /// <summary>
        /// 
        /// </summary>
        MessageAsyncResult ConnectAsyncResult { get; set; }

        /// <summary>
        /// 
        /// </summary>
        ManualResetEvent TerminateEvent { get; }

        /// <summary>
        /// エージェントスレッドのスレッド状態を取得します。
        /// </summary>
        ThreadState ThreadState { get; }

        /// <summary>
        /// <see cref="Omron.Alranor.Modules.Ppp.IPppAgent"/> のスレッドを開始します。
        /// </summary>
        void Start();

        /// <summary>
        /// <see cref="Omron.Alranor.Modules.Ppp.IPppAgent"/> にメッセージを送信します。
        /// </summary>
        void PostMessage(IMessage message);

        /// <summary>
        /// <see cref="Omron.Alranor.Modules.Ppp.IPppAgent"/> スレッドにスレッド終了を通知します。
        /// </summary>
        void Stop();

        /// <summary>
        /// 
        /// </summary>
        void Abort();

        /// <summary>
        /// 
        /// </summary>
        /// <param name="disposing"></param>
        void Dispose(bool disposing);

        /// <summary>
        /// 
        /// </summary>
        void Dispose();
    }

    /// <summary>
    /// 
    /// </summary>
    public interface IPppAgentState : IAgentState
    {

        /// <summary>
        /// 
        /// </summary>
        PppAgentStatus State { get; }

        /// <summary>
        /// 
        /// </summary>
        void OnUninstalled();

        /// <summary>
        /// 
        /// </summary>
        void OnDeviceDisconnected();

        /// <summary>
        /// 
        /// </summary>
        void OnRasConnectionAccepted();

        /// <summary>
        /// 
        /// </summary>
        void OnRasConnectionRejected();

        /// <summary>
        /// 
        /// </summary>
        void OnApiRasConnect();

        /// <summary>
        /// 
        /// </summary>
        void OnApiRasDisconnect();

        /// <summary>
        /// 
        /// </summary>
        void OnRasConnected();

        /// <summary>
        /// 
        /// </summary>
        void OnRasDisconnected();

        /// <summary>
        /// 
        /// </summary>
        /// <param name="args"></param>
        void OnRasFailed(object args);

    }

    /// <summary>
    /// 
    /// </summary>
    public enum AgentEventType
    {
        /// <summary>
        /// 
        /// </summary>
        DeviceUninstalled = 0x00000001,
        /// <summary>
        /// 
        /// </summary>
        DeviceDisconnected = 0x00000002,
        /// <summary>
        /// 
        /// </summary>
        RasConnectionAccepted = 0x00000003,
        /// <summary>
        /// 
        /// </summary>
        RasConnectionRejected = 0x00000004,
        /// <summary>
        /// 
        /// </summary>
        ApiRasConnect = 0x00000005,
        /// <summary>
        /// 
        /// </summary>
        ApiRasDisconnect = 0x00000006,
        /// <summary>
        /// 
        /// </summary>
        RasConnected = 0x00000007,
        /// <summary>
        /// 
        /// </summary>
        RasDisconnected = 0x00000008,
        /// <summary>
        /// 
        /// </summary>
        RasFailed = 0x00000009,
    }
}
