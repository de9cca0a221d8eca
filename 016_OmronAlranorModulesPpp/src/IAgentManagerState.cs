namespace Omron.Alranor.Modules.Ppp
{
    using Omron.Alranor.Modules.ServiceFrameworks;

    /// <summary>
    /// エージェント管理状態インターフェース
    /// </summary>
    public interface IAgentManagerState : IAgentState
    {
        /// <summary>
        /// Resumeイベント
        /// </summary>
        void OnResume();

        /// <summary>
        /// Suspendイベント
        /// </summary>
        void OnSuspend();

        /// <summary>
        /// Usbデバイスのインストールイベント
        /// </summary>
        /// <param name="hardwareKey">デバイスのハードウェアキー</param>
        void OnInstalled(string hardwareKey);

        /// <summary>
        /// UsbデバイスのReinstallイベント
        /// </summary>
        /// <param name="hardwareKey">デバイスのハードウェアキー</param>
        void OnReinstalled(string hardwareKey);

        /// <summary>
        /// Usbデバイスのアンインストールイベント
        /// </summary>
        /// <param name="hardwareKey">デバイスのハードウェアキー</param>
        void OnUninstalled(string hardwareKey);

        /// <summary>
        /// Usbデバイスの接続完了セットアップイベント
        /// </summary>
        /// <param name="hardwareKey">デバイスのハードウェアキー</param>
        void OnConnected(string hardwareKey);

        /// <summary>
        /// Usbデバイス切断イベント
        /// </summary>
        /// <param name="hardwareKey">デバイスのハードウェアキー</param>
        void OnDisconnected(string hardwareKey);
    }
}
