using System;

namespace Power_Supply_Monitoring_Tool.Model.Graphic
{
    /// <summary>
    /// 時刻付き測定値を格納するクラス
    /// </summary>
    public class LogDataForGraph
    {
        /// <summary>
        /// 時刻
        /// </summary>
        public DateTime _time_;
        /// <summary>
        /// 電圧値
        /// </summary>
        public string _voltage_;
        /// <summary>
        /// 電流値
        /// </summary>
        public string _current_;
        /// <summary>
        /// 過渡ピーク電流
        /// </summary>
        public string _peakCurrent_;
    }
}
