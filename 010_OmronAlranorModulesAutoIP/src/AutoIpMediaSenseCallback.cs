/*
 * Defines the event codes used to route messages to state handlers, together with the media-sense
 * state interface.
 */
#region Using Directives


#endregion

namespace Omron.Alranor.Modules.AutoIP
{
    /// <summary>
    /// The members take default values 0 to 7. These integers are the keys used by AddEventHandler
    /// and returned by each message's EventType, so reordering them would remap events to the wrong
    /// handlers.
    /// </summary>
    public enum AutoIpEventType
    {
        LinkUp,     //リンク Up
        LinkDown,   //リンク Down（メディアの切り離し防止リンク Down）
        AdapterDisabled,    // NIC Disable
        AutoIPSuccess, //絶対: AutoIP アドレス取得完了
        AutoIPFailed,    //絶対: AutoIP アドレス取得失敗
        Suspend,    //サスペンド
        Resume,     //リジューム
        AddressChange,    //IPアドレス変更
    }

    public interface IMediaSenseState
    {
        void OnLinkDown();
        void OnLinkUp();
        void OnDisabled();
        void Initialize();
    }
}
