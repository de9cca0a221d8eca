/*
 * Kinds of screen-refresh event; members are numbered from zero in the order listed.
 */
using System.Windows.Interactivity;

namespace Power_Supply_Monitoring_Tool.ViewModel
{
    /// <summary>
    /// 画面更新イベントの種別
    /// </summary>
    public enum WindowUpdateType
    {
        InitEvent,
        DisplaySizeChangedEvent,
        LoggingEvent,
        DeratingEvent,
    }
}
