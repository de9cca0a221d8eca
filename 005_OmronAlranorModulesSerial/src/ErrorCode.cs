namespace Omron.Alranor.Modules.Serial
{
    /// <summary>
    /// エージェントエラーコード
    /// </summary>
    public enum AgentError : uint
    {
        /// <summary>既にポートが開いている</summary>
        AlreadyPortOpened = 513,
        /// <summary>ほかのプロトコルで使用中</summary>
        UsedOtherProtocol = 514,
        /// <summary>プロパティが無効</summary>
        InvalidProperty = 515,
        /// <summary>ポートオープンに失敗</summary>
        PortOpeningError = 516,
        /// <summary>ポートが閉じている</summary>
        PortClosed = 517,
        /// <summary>ポートクローズに失敗</summary>
        PortClosingError = 518,
        /// <summary>ポートが開いていない</summary>
        PortNotOpened = 519,
        /// <summary>リクエストに失敗</summary>
        RequestingError = 520,
        /// <summary>タイムアウト</summary>
        Timeout = 521,
        /// <summary>書き込みに失敗</summary>
        WritingError = 522,
        /// <summary>読み取りに失敗</summary>
        ReadingError = 523,
        /// <summary>リクエストに失敗したためポートを閉じている</summary>
        RequestingPortClosedError = 524,
        /// <summary>次の状態へ遷移</summary>
        MoveNextState = 1025,

        // Names the agent and connection code (022) uses for the same errors.
        FailedRequest = RequestingError,
        FailedWriting = WritingError,
        FailedReading = ReadingError,
        FailedStateTransition = MoveNextState,
    }

    /// <summary>
    /// サブシステムエラーコード
    /// </summary>
    public enum SubCode: uint
    {
        /// <summary>サービス</summary>
        Service = 0,
        /// <summary>エージェント</summary>
        Agent = 1,
        /// <summary>デバイスドライバ</summary>
        Driver = 2,
        /// <summary>デバイス</summary>
        Device = 3,
    }

    /// <summary>
    /// サービスエラーコード
    /// </summary>
    public enum ServiceError : uint
    {
        /// <summary>サービスがインストールされていない</summary>
        ServiceNotFound = 1,
        /// <summary>サービスが起動していない</summary>
        ServiceNotRunning = 2,
        /// <summary>サービスが正常にできない</summary>
        ServiceNotWorking = 3,
        /// <summary>サービスエラー</summary>
        Service = 4,
        /// <summary>カタログファイルの読込失敗</summary>
        SettingFileNotFound = 0x101,
        /// <summary>カタログファイルのフォーマットエラー</summary>
        SettingFileFormat = 0x102,
        /// <summary>WCFオープンエラー</summary>
        WcfOpen = 0x301,
        /// <summary>WCFエラー</summary>
        WcfService = 0x302,
        /// <summary>WCFコールバックシステムエラー</summary>
        SubscriptionService = 0x303,
        /// <summary> 初期化エラー</summary>
        DeviceChangeNotifierInitialize = 0x401,
        /// <summary> 起動エラー</summary>
        DeviceChangeNotifierStart = 0x402,
        /// <summary> 停止エラー</summary>
        DeviceChangeNotifierStop = 0x403,
        /// <summary> 二重起動</summary>
        DeviceChangeNotifierRunnig = 0x404,
        /// <summary> 初期化待ちタイムアウト</summary>
        DeviceChangeNotifierTimeout = 0x405,
        /// <summary> リモートアクセスサービス起動エラー</summary>
        DeviceChangeNotifierRasCannotStarting = 0x406,
        /// <summary>エージェントライブラリがない</summary>
        AgentLiblaryNotFound = 0x501,
        /// <summary>The name the agent code (022) uses for a missing plug-in library.</summary>
        NotFound = AgentLiblaryNotFound,
        /// <summary>エージェント復帰</summary>
        AgentManagerResume = 0x502,
        /// <summary>エージェント復帰失敗</summary>
        AgentManagerSuspend = 0x503,
        /// <summary>エージェントインストール</summary>
        AgentManagerInstalled = 0x504,
        /// <summary>エージェント再インストール</summary>
        AgentManagerReinstalled = 0x505,
        /// <summary>エージェントアンインストール</summary>
        AgentManagerUninstalled = 0x506,
        /// <summary>エージェント接続</summary>
        AgentManagerConnected = 0x507,
        /// <summary>エージェント切断</summary>
        AgentManagerDisconnected = 0x508,
        /// <summary>引数エラー（必須）</summary>
        ArgumentNull = 0x1001,
        /// <summary>引数エラー</summary>
        Argument = 0x1002,
    }

    /// <summary>
    /// フォーマットエラーコード
    /// </summary>
    public enum FormatError
    {
        /// <summary>ヘッダコードが不正</summary>
        InvalidHeaderCode = 1,
        /// <summary>レングスが範囲外</summary>
        OutOfRangeLength = 2,
        /// <summary>チェックサムが一致しない</summary>
        UnmatchedCheckSum = 3,

        // Names the Toolbus code (024) uses for the same errors.
        Logical = InvalidHeaderCode,
        Length = OutOfRangeLength,
        CheckSum = UnmatchedCheckSum,
    }

    /// <summary>
    /// シリアル通信コンポーネント用のステータスコード
    /// </summary>
    public enum StatusCode
    {
        /// <summary>既にポートが開いている</summary>
        AlreadyPortOpened = 513,
        /// <summary>ほかのプロトコルで使用中</summary>
        UsedOtherProtocol = 514,
        /// <summary>プロパティが無効</summary>
        InvalidProperty = 515,
        /// <summary>ポートオープンに失敗</summary>
        PortOpeningError = 516,
        /// <summary>ポートが閉じている</summary>
        PortClosed = 517,
        /// <summary>ポートクローズに失敗</summary>
        PortClosingError = 518,
        /// <summary>ポートが開いていない</summary>
        PortNotOpened = 519,
        /// <summary>リクエストに失敗</summary>
        RequestingError = 520,
        /// <summary>タイムアウト</summary>
        Timeout = 521,
        /// <summary>書き込みに失敗</summary>
        WritingError = 522,
        /// <summary>読み取りに失敗</summary>
        ReadingError = 523,
        /// <summary>リクエストに失敗したためポートを閉じている</summary>
        RequestingPortClosedError = 524,

        /// <summary>使用可能なデバイスがない</summary>
        NoneConnectableDevice = 0x2001,

        /// <summary>不明なエラー</summary>
        Unknown = 0xFFFF,
    }
}
