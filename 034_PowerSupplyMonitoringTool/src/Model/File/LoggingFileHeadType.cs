namespace Power_Supply_Monitoring_Tool.Model.File
{
    /// <summary>
    /// ログファイルヘッダー種別: the five header lists of the log file, in the order the
    /// caller fills them (group names, device names, model names, serial numbers, IP addresses).
    /// </summary>
    public enum LoggingFileHeadType
    {
        CommonHead,
        DeviceInfo,
        Error,
        Threshold1,
        Threshold2,
    }
}
