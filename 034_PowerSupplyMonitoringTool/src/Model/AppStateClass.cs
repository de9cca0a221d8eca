using System.Runtime.CompilerServices;

namespace Power_Supply_Monitoring_Tool.Model
{
    /// <summary>
    /// デバイスタイプ
    /// </summary>
    public enum DeviceType
    {
        X01_09024A,
        X02_12024A,
        X03_24024A,
        X04_48024A,
        X05_03005,
        X06_06012,
        X07_06024,
        X08_09024,
        X09_12024,
        X10_24024,
        X11_48024,
        /// <summary>
        /// Count of types, not a device; keep it last.
        /// </summary>
        Type_Max,
    }

    /// <summary>
    /// デバイスの通信状態
    /// </summary>
    public enum CommunicationState
    {
        Normal,     //正常
        Communication_Error,    //通信失敗
        SerialNumber_Error,     //シリアル番号誤り
        /// <summary>
        /// Per-unit state shown in the UI; SerialNumber_Error separates a wrong unit from no reply.
        /// </summary>
        NoDevice,   //デバイスなし
    }

    /// <summary>
    /// デバイスの接続タイプ
    /// </summary>
    public enum ConnectType
    {
        FixedIPAddress,     //固定IP
        Bootp,              //BOOTP
        BootpAndFixed,      //BOOTP+固定IP
    }

    /// <summary>
    /// Derating状態
    /// </summary>
    public enum DeratingState
    {
        DontShowGraph_Wait,
        DontShowGraph_Warning,
        IndicateGraph,
        /// <summary>
        /// Graph display states for derating.
        /// </summary>
        NoDevice,
    }

    /// <summary>
    /// グラフの表示状態
    /// </summary>
    public enum CircleState
    {
        LargeCircle,
        SmallCircle,
    }

}
