namespace Omron.Alranor.Modules.Ppp
{
    //-------------------------------------------------------------------------
    /// <summary> Usbイベント種別 </summary>
    //-------------------------------------------------------------------------
    public enum UsbEventType
    {
        /// <summary> Usbデバイスアンインストールイベント </summary>
        DeviceUninstalled = 0x00000100,
        
        /// <summary> Usbデバイスインストールイベント </summary>
        DeviceInstalled = 0x00000101,

        /// <summary> Usbデバイス再インストールイベント </summary>
        DeviceReinstalled = 0x00000102,

        /// <summary> Usbデバイス切断イベント </summary>
        DeviceDisconnected = 0x00000103,

        /// <summary> Usbデバイス接続イベント </summary>
        DeviceConnected = 0x00000104,

        /// <summary> Suspendイベント </summary>
        SuspendPowerEvent = 0x00000105,

        /// <summary> Resumeイベント </summary>
        ResumePowerEvent = 0x00000106,
    }
}
