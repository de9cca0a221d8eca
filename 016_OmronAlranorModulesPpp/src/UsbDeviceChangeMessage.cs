/*
 * Wraps a USB device change as a dispatchable message that holds the event type and the hardware
 * key of the device.
 */
using System;
using Omron.Alranor.Modules.Device;
using Omron.Alranor.Modules.ServiceFrameworks;

namespace Omron.Alranor.Modules.Ppp
{
    /// <summary>
    /// USBデバイス変更通知の実装をするクラス
    /// </summary>
    public class UsbDeviceChangeMessage : MessageBase, IMessage
    {
        /// <summary>
        /// イベントのタイプを定義します。
        /// </summary>
        private UsbEventType mEventType;

        /// <summary>
        /// デバイスのプロパティを定義します。
        /// </summary>
        private String mHardwareKey;

        /// <summary>
        /// イベントタイプを返します。
        /// </summary>
        public int EventType
        {
            // The USB event type is passed on as its integer value, so its numbering must agree
            // with the event codes the receiving context registers handlers for.
            get { return (int)mEventType; }
        }

        /// <summary>
        /// プロパティを返します。
        /// </summary>
        public object[] Args
        {
            get 
            {
                // A new one-element array holding only the hardware key is built on every read,
                // matching the agent manager handlers that take a single string parameter.
                object[] args =new object[1];
                args[0] = mHardwareKey;
                return args; 
            }
        }

        /// <summary>
        /// UsbDeviceChangeMessageを新規に作成します。
        /// </summary>
        /// <param name="type">
        /// USBデバイス変更通知のイベントタイプ</param>
        /// <param name="hardwareKey">
        /// USBデバイスのプロパティ</param>
        public UsbDeviceChangeMessage(UsbEventType type, String hardwareKey)
            : base()
        {
            mEventType = type;
            mHardwareKey = hardwareKey;
        }
    }
}
