namespace Power_Supply_Monitoring_Tool.Model.Communication
{
    /// <summary>
    /// 読み出しコマンド種別
    /// </summary>
    public enum ReadLoggingCommandType
    {
        /// <summary>
        /// Values select which read command CreateCommand builds.
        /// </summary>
        AutoIPSetting,          //自動IP設定
        ProductCode,            //機器情報
        LoggingInfo,            //稼働情報
        InternalTemperature,    //内蔵温度
    }

    /// <summary>
    /// 制御コマンド種別
    /// </summary>
    public enum WriteActOrderCommandType
    {
        SwitchAutoIP,       //自IPアドレス受信指示
        CheckModeChange,    //運転モード変更チェック
        SoftReset,          //ソフトリセット
    }
}
