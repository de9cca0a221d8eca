namespace Power_Supply_Monitoring_Tool.ViewModel
{
    /// <summary>
    /// The wizard's last panel (IP-setting-only mode): shown when the wizard starts it, then
    /// ready, so Next ("Continue") starts the wizard over.
    /// </summary>
    class VM_SettingCompleteWindow : ViewModelBase
    {
        public delegate void CompleteWinChgStatEventHandler(VM_ConnectMainWindow.actionStatus action);
        public static event CompleteWinChgStatEventHandler CompleteWinChgStatEvent;

        public VM_SettingCompleteWindow()
        {
            VM_ConnectMainWindow.CompleteWinInitEvent += () =>
            {
                if (CompleteWinChgStatEvent != null)
                {
                    CompleteWinChgStatEvent(VM_ConnectMainWindow.actionStatus.completeInitialEnd);
                }
            };
        }
    }
}
