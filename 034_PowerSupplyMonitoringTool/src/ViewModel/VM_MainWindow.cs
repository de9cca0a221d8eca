namespace Power_Supply_Monitoring_Tool.ViewModel
{
    class VM_MainWindow : ViewModelBase
    {
        public delegate void DetailWindowDispEventHandler(int windowType);
        public static event DetailWindowDispEventHandler DetailMainWindowDispEvent;
        public delegate void TreeSelectDetailEventHandler();
        public static event TreeSelectDetailEventHandler TreeSelectDetailDispEvent;
        public delegate void LoggingEventHandler();
        public static event LoggingEventHandler PropertyChangeLoggingEvent_Detail;
        public delegate void DeratingEventHandler();
        public static event DeratingEventHandler PropertyChangeDeratingEvent;
        public delegate void EditWindowDispEventHandler(editState state);
        public static event EditWindowDispEventHandler EditWindowDispEvent;
    }
}
