/*
 * Runs a five-panel setup wizard (connection info, connection, download info, download,
 * completion) as a state machine over actionStatus. In it, each even value means a panel is
 * initialising or working, and the odd value after it means that panel is done and waiting for the
 * user. Back and Next move the current state arithmetically, and each panel view model reports its
 * finished state through its own static change event into PreDisplayActionControl.
 * DisplayActionControl runs input checks that can push the state back, looks up the visible panel,
 * step images, backdrops and buttons in tables, then raises the static event that starts the
 * matching panel. The tables built in SetConstData are indexed by enum value, so their order must
 * follow the enums.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using Power_Supply_Monitoring_Tool.Model;

namespace Power_Supply_Monitoring_Tool.ViewModel
{
    /// <summary>
    /// View model bound to the wizard window; it owns the current step in _actionstat_ and keeps
    /// the window reference used to close the wizard.
    /// </summary>
    class VM_ConnectMainWindow : ViewModelBase
    {
        /// <summary>
        /// Static events that the panel view models subscribe to; being static, they outlive any
        /// one wizard window, which is why Window_Closed sets them back to null. The bool arguments
        /// carry isIPSettingOnly to panels that behave differently in that mode.
        /// </summary>
        public delegate void ConnectInfoWinInitEventHandler(bool isIPOnly);
        public static event ConnectInfoWinInitEventHandler ConnectInfoWinInitEvent;
        public delegate void ConnectWinInitEventHandler();
        public static event ConnectWinInitEventHandler ConnectWinInitEvent;
        public delegate void DownloadInfoWinInitEventHandler(bool isIPOnly);
        public static event DownloadInfoWinInitEventHandler DownloadInfoWinInitEvent;
        public delegate void DownloadWinInitEventHandler();
        public static event DownloadWinInitEventHandler DownloadWinInitEvent;
        public delegate void CompleteWinInitEventHandler();
        public static event CompleteWinInitEventHandler CompleteWinInitEvent;
        public delegate void ExecuteConnectEventHandler();
        public static event ExecuteConnectEventHandler ExecuteConnectEvent;
        public delegate void ExecuteDownloadEventHandler(bool isIPOnly);
        public static event ExecuteDownloadEventHandler ExecuteDownloadEvent;
        /// <summary>
        /// Raised when the wizard ends; unlike the panel events it is not cleared in Window_Closed,
        /// so its subscribers stay attached across wizards.
        /// </summary>
        public delegate void ConnectMainEventHandler();
        public static event ConnectMainEventHandler ConnectMainCloseEvent;

        /// <summary>
        /// Steps in order; Next adds one and Back subtracts two, so each Initial/InitialEnd and
        /// action/End pair must stay adjacent. The numeric values also index _actionToDist_ and
        /// _cndispbutton_.
        /// </summary>
        public enum actionStatus
        {
            connectInfoInitial = 0,
            connectInfoInitialEnd,
            connectInitial,
            connectInitialEnd,
            connect,
            connectEnd,
            downloadInfoInitial,
            downloadInfoInitialEnd,
            downloadInitial,
            downloadInitialEnd,
            download,
            downloadEnd,
            completeInitial,
            completeInitialEnd
        };

        /// <summary>
        /// Panel identifiers; the numeric value indexes _cndispcontrol_, so the order must match
        /// its five rows.
        /// </summary>
        public enum dispWindow
        {
            ConnectInfo = 0,
            Connect,
            DownloadInfo,
            Download,
            Complete
        };

        /// <summary>
        /// Per-panel display row: one visibility for each of the five panels plus the image paths
        /// and backdrop brushes of the two step indicators.
        /// </summary>
        public class ConnectDispControlInfo
        {
            public Visibility connectInfoVisible;
            public Visibility connectVisible;
            public Visibility downloadInfoVisible;
            public Visibility downloadVisible;
            public Visibility completeVisible;
            public string png_num1;
            public string png_num2;
            public Brush panelBack1;
            public Brush panelBack2;
            public ConnectDispControlInfo(Visibility civ, Visibility cv, Visibility div, Visibility dv, Visibility comv,
                                            string n1, string n2, Brush pb1, Brush pb2)
            {
                connectInfoVisible = civ;
                connectVisible = cv;
                downloadInfoVisible = div;
                downloadVisible = dv;
                completeVisible = comv;
                png_num1 = n1;
                png_num2 = n2;
                panelBack1 = pb1;
                panelBack2 = pb2;
            }
        }

        /// <summary>
        /// Per-state button row: enabled flags for Back, Next and Exit and the caption shown on
        /// Next.
        /// </summary>
        public class ConnectDispButtonInfo
        {
            public Boolean backButtonEnable;
            public Boolean nextButtonEnable;
            public Boolean exitButtonEnable;
            public string nextButtonLabel;
            public ConnectDispButtonInfo(Boolean be, Boolean ne, Boolean ee, string nl)
            {
                backButtonEnable = be;
                nextButtonEnable = ne;
                exitButtonEnable = ee;
                nextButtonLabel = nl;
            }
        }

        public VM_ConnectMainWindow()
        {
            // App reports the mode when the wizard is shown; the flag is passed to panels in their
            // init events and decides at downloadEnd whether the completion panel appears or the
            // window closes.
            App.ConnectMainDispEvent += isIPOnly =>
            {
                isIPSettingOnly = isIPOnly;
            };

            // The commands receive the window as their parameter and cast it; each click stores it
            // in _win_ so later code can close the wizard.
            BackButtonExecute = CreateCommand((v) => { BackButtonClickEvent((Window)v); });
            NextButtonExecute = CreateCommand((v) => { NextButtonClickEvent((Window)v); });
            ExitButtonExecute = CreateCommand((v) => { ExitButtonClickEvent((Window)v); });

            // Every panel reports its new state here. This keeps _actionstat_ as the single state
            // that Back and Next step from. Window_Closed unsubscribes, so a closed wizard no
            // longer follows the panels of the next one.
            VM_ConnectInfoWindow.ConnectInfoWinChgStatEvent += PreDisplayActionControl;
            VM_ConnectSupplyWindow.ConnectWinChgStatEvent += PreDisplayActionControl;
            VM_DownloadInfoWindow.DownloadInfoWinChgStatEvent += PreDisplayActionControl;
            VM_DownloadSupplyWindow.DownloadWinChgStatEvent += PreDisplayActionControl;
            VM_SettingCompleteWindow.CompleteWinChgStatEvent += PreDisplayActionControl;

            // Start at the first step; nothing is displayed until Window_Loaded calls
            // DisplayActionControl.
            _actionstat_ = actionStatus.connectInfoInitial;

            SetConstData();
        }
        //ロードイベント
        public void Window_Loaded(object sender, RoutedEventArgs args)
        {
            // Displaying the initial state raises ConnectInfoWinInitEvent, which starts the
            // connection info panel.
            DisplayActionControl(_actionstat_);
        }
        //ウィンドウ表示設定
        private void WindowDisplaySetting(dispWindow mode)
        {
            // Copies one _cndispcontrol_ row into the bound properties; setters notify only on a
            // real change, so redisplaying the same panel leaves the view undisturbed.
            ConnectInfoVisible = _cndispcontrol_[(int)mode].connectInfoVisible;
            ConnectSupplyVisible = _cndispcontrol_[(int)mode].connectVisible;
            DownloadInfoVisible = _cndispcontrol_[(int)mode].downloadInfoVisible;
            DownloadSupplyVisible = _cndispcontrol_[(int)mode].downloadVisible;
            SettingCompleteVisible = _cndispcontrol_[(int)mode].completeVisible;
            PNG_Number1 = _cndispcontrol_[(int)mode].png_num1;
            PNG_Number2 = _cndispcontrol_[(int)mode].png_num2;
            PanelBack1 = _cndispcontrol_[(int)mode].panelBack1;
            PanelBack2 = _cndispcontrol_[(int)mode].panelBack2;
        }
        /// <summary>
        /// The bound properties here all follow one pattern: a private setter used only by this
        /// class, and PropertyChanged raised only when the value actually differs.
        /// </summary>
        public Visibility ConnectInfoVisible
        {
            get { return _connectInfoVisible_; }
            private set
            {
                if (_connectInfoVisible_ != value)
                {
                    _connectInfoVisible_ = value;
                    RaisePropertyChanged("ConnectInfoVisible");
                }
            }
        }
        public Visibility ConnectSupplyVisible
        {
            get { return _connectSupplyVisible_; }
            private set
            {
                if (_connectSupplyVisible_ != value)
                {
                    _connectSupplyVisible_ = value;
                    RaisePropertyChanged("ConnectSupplyVisible");
                }
            }
        }
        public Visibility DownloadInfoVisible
        {
            get { return _downloadInfoVisible_; }
            private set
            {
                if (_downloadInfoVisible_ != value)
                {
                    _downloadInfoVisible_ = value;
                    RaisePropertyChanged("DownloadInfoVisible");
                }
            }
        }
        public Visibility DownloadSupplyVisible
        {
            get { return _downloadSupplyVisible_; }
            private set
            {
                if (_downloadSupplyVisible_ != value)
                {
                    _downloadSupplyVisible_ = value;
                    RaisePropertyChanged("DownloadSupplyVisible");
                }
            }
        }
        public Visibility SettingCompleteVisible
        {
            get { return _settingCompleteVisible_; }
            private set
            {
                if (_settingCompleteVisible_ != value)
                {
                    _settingCompleteVisible_ = value;
                    RaisePropertyChanged("SettingCompleteVisible");
                }
            }
        }
        public string PNG_Number1
        {
            get { return _png_Number1_; }
            private set
            {
                if (_png_Number1_ != value)
                {
                    _png_Number1_ = value;
                    RaisePropertyChanged("PNG_Number1");
                }
            }
        }
        public string PNG_Number2
        {
            get { return _png_Number2_; }
            private set
            {
                if (_png_Number2_ != value)
                {
                    _png_Number2_ = value;
                    RaisePropertyChanged("PNG_Number2");
                }
            }
        }
        public Brush PanelBack1
        {
            get { return _panelBack1_; }
            private set
            {
                if (_panelBack1_ != value)
                {
                    _panelBack1_ = value;
                    RaisePropertyChanged("PanelBack1");
                }
            }
        }
        public Brush PanelBack2
        {
            get { return _panelBack2_; }
            private set
            {
                if (_panelBack2_ != value)
                {
                    _panelBack2_ = value;
                    RaisePropertyChanged("PanelBack2");
                }
            }
        }
        public bool BackButtonEnable
        {
            get { return _backButtonEnable_; }
            private set
            {
                if (_backButtonEnable_ != value)
                {
                    _backButtonEnable_ = value;
                    RaisePropertyChanged("BackButtonEnable");
                }
            }
        }
        public bool NextButtonEnable
        {
            get { return _nextButtonEnable_; }
            private set
            {
                if (_nextButtonEnable_ != value)
                {
                    _nextButtonEnable_ = value;
                    RaisePropertyChanged("NextButtonEnable");
                }
            }
        }
        public bool ExitButtonEnable
        {
            get { return _exitButtonEnable_; }
            private set
            {
                if (_exitButtonEnable_ != value)
                {
                    _exitButtonEnable_ = value;
                    RaisePropertyChanged("ExitButtonEnable");
                }
            }
        }
        public string NextButtonLabelContent
        {
            get { return _extButtonLabelContent_; }
            private set
            {
                if (_extButtonLabelContent_ != value)
                {
                    _extButtonLabelContent_ = value;
                    RaisePropertyChanged("NextButtonLabelContent");
                }
            }
        }
        /// <summary>
        /// Created in the constructor; the command parameter must be the wizard Window because the
        /// handlers cast it.
        /// </summary>
        public ICommand BackButtonExecute { get; private set; }
        public ICommand NextButtonExecute { get; private set; }
        public ICommand ExitButtonExecute { get; private set; }

        /// <summary>
        /// Handler for every panel's change event: the reported state replaces the current one, so
        /// each panel decides when its step finishes, and the display is refreshed at once.
        /// </summary>
        private void PreDisplayActionControl(actionStatus stat)
        {
            _actionstat_ = stat;
            DisplayActionControl(_actionstat_);
        }
        /// <summary>
        /// Applies a state in three phases: checks that may replace the state, table lookups for
        /// panel and buttons, then the event that starts the panel's work. The first phase writes
        /// both stat and _actionstat_, so the lookups and the event follow the corrected state.
        /// </summary>
        private void DisplayActionControl(actionStatus stat)
        {
            string ipstr;
            switch (stat)
            {
                // Entering the connect panel needs a valid typed address; an empty address skips
                // the check because the connect panel then connects automatically. On failure the
                // state returns to connectInfoInitialEnd, showing the info panel again with Next
                // enabled.
                case actionStatus.connectInitial:
                    ipstr = CommunicationService.W_ipAddress;
                    if (ipstr != "" && !ProjectDataService.CheckIPAddress(ipstr))
                    {
                        // MsgIpErr2 is a template whose @@@ placeholder receives the resource name
                        // of the failing field.
                        MessageBox.Show(Power_Supply_Monitoring_Tool.Properties.Resources.MsgIpErr2.Replace("@@@",
                                        Power_Supply_Monitoring_Tool.Properties.Resources.IPAddress),
                                        Power_Supply_Monitoring_Tool.Properties.Resources.Warning,
                                        MessageBoxButton.OK, MessageBoxImage.Warning);
                        _actionstat_ = actionStatus.connectInfoInitialEnd;
                        stat = actionStatus.connectInfoInitialEnd;
                    }
                    break;
                // A finished connection is not a resting state: it turns straight into
                // downloadInfoInitial, so the download info panel is initialised without another
                // click.
                case actionStatus.connectEnd:
                    _actionstat_ = actionStatus.downloadInfoInitial;
                    stat = actionStatus.downloadInfoInitial;
                    break;
                // Entering the download panel checks the address, then DoubleCheckIPAddress, then
                // subnet mask, then default gateway; each runs only while retry is false, so the
                // user sees at most one warning. Empty address, subnet and gateway values pass
                // their format checks.
                case actionStatus.downloadInitial:
                    bool retry = false;
                    ipstr = CommunicationService.W_ipAddress2;
                    if (ipstr != "" && !ProjectDataService.CheckIPAddress(ipstr))
                    {
                        MessageBox.Show(Power_Supply_Monitoring_Tool.Properties.Resources.MsgIpErr2.Replace("@@@",
                                        Power_Supply_Monitoring_Tool.Properties.Resources.IPAddress),
                                        Power_Supply_Monitoring_Tool.Properties.Resources.Warning,
                                        MessageBoxButton.OK, MessageBoxImage.Warning);
                        retry = true;
                    }
                    if (retry == false)
                    {
                        // Unlike the format checks this runs even when the address is empty, and
                        // it has its own message.
                        if (!ProjectDataService.DoubleCheckIPAddress(ipstr))
                        {
                            MessageBox.Show(Power_Supply_Monitoring_Tool.Properties.Resources.MsgIpErr3,
                                            Power_Supply_Monitoring_Tool.Properties.Resources.Warning,
                                            MessageBoxButton.OK, MessageBoxImage.Warning);
                            retry = true;
                        }
                    }
                    if (retry == false)
                    {
                        ipstr = CommunicationService.W_subnet;
                        if (ipstr != "" && !ProjectDataService.CheckSubnetmask(ipstr))
                        {
                            MessageBox.Show(Power_Supply_Monitoring_Tool.Properties.Resources.MsgIpErr2.Replace("@@@",
                                            Power_Supply_Monitoring_Tool.Properties.Resources.subnetMask),
                                            Power_Supply_Monitoring_Tool.Properties.Resources.Warning,
                                            MessageBoxButton.OK, MessageBoxImage.Warning);
                            retry = true;
                        }
                    }
                    if (retry == false)
                    {
                        ipstr = CommunicationService.W_defaultGW;
                        if (ipstr != "" && !ProjectDataService.CheckDefaultGateway(ipstr))
                        {
                            MessageBox.Show(Power_Supply_Monitoring_Tool.Properties.Resources.MsgIpErr2.Replace("@@@",
                                            Power_Supply_Monitoring_Tool.Properties.Resources.defaultGateway),
                                            Power_Supply_Monitoring_Tool.Properties.Resources.Warning,
                                            MessageBoxButton.OK, MessageBoxImage.Warning);
                            retry = true;
                        }
                    }
                    // Any failure returns to downloadInfoInitialEnd, redisplaying the download
                    // info panel with its buttons enabled so the values can be corrected.
                    if (retry == true)
                    {
                        _actionstat_ = actionStatus.downloadInfoInitialEnd;
                        stat = actionStatus.downloadInfoInitialEnd;
                    }
                    break;
                // In IP-only mode a finished download leads to the completion panel; otherwise the
                // state stays downloadEnd and the second switch closes the window.
                case actionStatus.downloadEnd:
                    if(isIPSettingOnly == true)
                    {
                        _actionstat_ = actionStatus.completeInitial;
                        stat = actionStatus.completeInitial;
                    }
                    break;
                default:
                    break;
            }
            // The panel follows _actionstat_ and the buttons follow stat; they agree here because
            // every branch above updates both. Example: connect (4) maps to dispWindow.Connect and
            // button row 4, which disables all three buttons while connecting.
            WindowDisplaySetting(_actionToDist_[(int)_actionstat_]);
            BackButtonEnable = _cndispbutton_[(int)stat].backButtonEnable;
            NextButtonEnable = _cndispbutton_[(int)stat].nextButtonEnable;
            ExitButtonEnable = _cndispbutton_[(int)stat].exitButtonEnable;
            NextButtonLabelContent = _cndispbutton_[(int)stat].nextButtonLabel;

            // Only Initial and action states raise a panel event, and downloadEnd closes the
            // wizard; the other End states just wait for Back, Next or Exit.
            switch (stat)
            {
                case actionStatus.connectInfoInitial:
                    ConnectInfoWinInitEvent(isIPSettingOnly);
                    break;
                case actionStatus.connectInitial:
                    ConnectWinInitEvent();
                    break;
                case actionStatus.downloadInfoInitial:
                    DownloadInfoWinInitEvent(isIPSettingOnly);
                    break;
                case actionStatus.downloadInitial:
                    DownloadWinInitEvent();
                    break;
                case actionStatus.completeInitial:
                    CompleteWinInitEvent();
                    break;
                case actionStatus.connect:
                    ExecuteConnectEvent();
                    break;
                case actionStatus.download:
                    ExecuteDownloadEvent(isIPSettingOnly);
                    break;
                case actionStatus.downloadEnd:
                    // _win_ holds the window stored by the Next click that started the download.
                    _win_.Close();
                    if (ConnectMainCloseEvent != null && !_closeNotified_)
                    {
                        ConnectMainCloseEvent();
                    }
                    break;
                default:
                    break;
            }
        }
        private void BackButtonClickEvent(Window win)
        {
            _win_ = win;

            // Back steps from one End state to the previous End state without re-initialising that
            // panel. Example: downloadInitialEnd (9) minus 2 gives downloadInfoInitialEnd (7).
            _actionstat_ -= 2;
            // connectEnd cannot be shown because DisplayActionControl turns it into
            // downloadInfoInitial, so Back skips past it. Example: downloadInfoInitialEnd (7)
            // minus 2 gives connectEnd (5), minus 2 more gives connectInitialEnd (3), the connect
            // panel ready to connect again.
            if (_actionstat_ == actionStatus.connectEnd)
            {
                _actionstat_ -= 2;
            }
            DisplayActionControl(_actionstat_);
        }
        private void NextButtonClickEvent(Window win)
        {
            _win_ = win;

            // Next from the last state wraps to connectInfoInitial so the wizard starts over; any
            // other state steps by one. Example: connectInitialEnd (3) becomes connect (4), which
            // raises ExecuteConnectEvent.
            if (_actionstat_ == actionStatus.completeInitialEnd)
            {
                _actionstat_ = actionStatus.connectInfoInitial;
            }
            else
            {
                _actionstat_++;
            }
            DisplayActionControl(_actionstat_);
        }
        private void ExitButtonClickEvent(Window win)
        {
            // Exit only closes the window it is given; no state change or panel event happens
            // here.
            _win_ = win;
            _win_.Close();
        }
        /// <summary>
        /// The static handlers are cleared so that closed panel view models are not invoked by the
        /// next wizard. ConnectMainCloseEvent is kept, and downloadEnd does not raise it again
        /// once it has been raised here.
        /// </summary>
        public void Window_Closed(object sender, System.EventArgs args)
        {
            ConnectInfoWinInitEvent = null;
            ConnectWinInitEvent = null;
            DownloadInfoWinInitEvent = null;
            DownloadWinInitEvent = null;
            CompleteWinInitEvent = null;
            ExecuteConnectEvent = null;
            ExecuteDownloadEvent = null;
            VM_ConnectInfoWindow.ConnectInfoWinChgStatEvent -= PreDisplayActionControl;
            VM_ConnectSupplyWindow.ConnectWinChgStatEvent -= PreDisplayActionControl;
            VM_DownloadInfoWindow.DownloadInfoWinChgStatEvent -= PreDisplayActionControl;
            VM_DownloadSupplyWindow.DownloadWinChgStatEvent -= PreDisplayActionControl;
            VM_SettingCompleteWindow.CompleteWinChgStatEvent -= PreDisplayActionControl;
            _closeNotified_ = true;
            if (ConnectMainCloseEvent != null)
            {
                ConnectMainCloseEvent();
            }
        }
        private void SetConstData()
        {
            // One entry per actionStatus value (14) in enum order, naming the panel shown in that
            // state: both connect info states show ConnectInfo, the four connect states show
            // Connect, and so on to the two completion states.
            _actionToDist_ = new List<dispWindow>()
            {
                dispWindow.ConnectInfo,
                dispWindow.ConnectInfo,
                dispWindow.Connect,
                dispWindow.Connect,
                dispWindow.Connect,
                dispWindow.Connect,
                dispWindow.DownloadInfo,
                dispWindow.DownloadInfo,
                dispWindow.Download,
                dispWindow.Download,
                dispWindow.Download,
                dispWindow.Download,
                dispWindow.Complete,
                dispWindow.Complete
            };
            // One row per dispWindow value (5). Each row makes exactly one panel visible; the
            // first two rows give the first step indicator the grey backdrop and the second a
            // transparent one, and the last three rows swap them.
            _cndispcontrol_ = new List<ConnectDispControlInfo>()
            {
                new ConnectDispControlInfo(Visibility.Visible,Visibility.Hidden,Visibility.Hidden,Visibility.Hidden,Visibility.Hidden,
                                            "../Image/表示_番号_1_.png", "../Image/表示_番号_2_OFF.png",
                                            new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 92, 92, 97)), new SolidColorBrush(Colors.Transparent)),
                new ConnectDispControlInfo(Visibility.Hidden,Visibility.Visible,Visibility.Hidden,Visibility.Hidden,Visibility.Hidden,
                                            "../Image/表示_番号_1_.png", "../Image/表示_番号_2_OFF.png",
                                            new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 92, 92, 97)), new SolidColorBrush(Colors.Transparent)),
                new ConnectDispControlInfo(Visibility.Hidden,Visibility.Hidden,Visibility.Visible,Visibility.Hidden,Visibility.Hidden,
                                            "../Image/表示_番号_1_OFF.png", "../Image/表示_番号_2_.png",
                                            new SolidColorBrush(Colors.Transparent), new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 92, 92, 97))),
                new ConnectDispControlInfo(Visibility.Hidden,Visibility.Hidden,Visibility.Hidden,Visibility.Visible,Visibility.Hidden,
                                            "../Image/表示_番号_1_OFF.png", "../Image/表示_番号_2_.png",
                                            new SolidColorBrush(Colors.Transparent), new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 92, 92, 97))),
                new ConnectDispControlInfo(Visibility.Hidden,Visibility.Hidden,Visibility.Hidden,Visibility.Hidden,Visibility.Visible,
                                            "../Image/表示_番号_1_OFF.png", "../Image/表示_番号_2_.png",
                                            new SolidColorBrush(Colors.Transparent), new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 92, 92, 97))),
            };
            // One row per actionStatus value (14), named by the trailing comments. Initial and
            // action states disable all buttons while a panel works and End states enable them,
            // except that connectInfoInitialEnd and completeInitialEnd keep Back disabled; from
            // 13, a step of two would land on downloadEnd (11).
            _cndispbutton_ = new List<ConnectDispButtonInfo>()
            {
                new ConnectDispButtonInfo(false, false, false, Power_Supply_Monitoring_Tool.Properties.Resources.Next),      //connectInfoInitial
                new ConnectDispButtonInfo(false, true, true, Power_Supply_Monitoring_Tool.Properties.Resources.Next),        //connectInfoInitialEnd
                new ConnectDispButtonInfo(false, false, false, Power_Supply_Monitoring_Tool.Properties.Resources.Connect),  //connectInitial
                new ConnectDispButtonInfo(true, true, true, Power_Supply_Monitoring_Tool.Properties.Resources.Connect),      //connectInitialEnd
                new ConnectDispButtonInfo(false, false, false, Power_Supply_Monitoring_Tool.Properties.Resources.Connect),  //connect
                new ConnectDispButtonInfo(true, true, true, Power_Supply_Monitoring_Tool.Properties.Resources.Connect),      //connectEnd
                new ConnectDispButtonInfo(false, false, false, Power_Supply_Monitoring_Tool.Properties.Resources.Next),      //downloadInfoInitial
                new ConnectDispButtonInfo(true, true, true, Power_Supply_Monitoring_Tool.Properties.Resources.Next),        //downloadInfoInitialEnd
                new ConnectDispButtonInfo(false, false, false, Power_Supply_Monitoring_Tool.Properties.Resources.Execute),  //downloadInitial
                new ConnectDispButtonInfo(true, true,true, Power_Supply_Monitoring_Tool.Properties.Resources.Execute),       //downloadInitialEnd
                new ConnectDispButtonInfo(false, false, false, Power_Supply_Monitoring_Tool.Properties.Resources.Execute),  //download
                new ConnectDispButtonInfo(true, true, true, Power_Supply_Monitoring_Tool.Properties.Resources.Execute),      //downloadEnd
                new ConnectDispButtonInfo(false, false, false, Power_Supply_Monitoring_Tool.Properties.Resources.Continue),  //completeInitial
                new ConnectDispButtonInfo(false, true, true, Power_Supply_Monitoring_Tool.Properties.Resources.Continue)     //completeInitialEnd
            };
        }

        /// <summary>
        /// Backing fields of the bound properties; these five are public, but writing them directly
        /// skips the change notification.
        /// </summary>
        public Visibility _connectInfoVisible_;
        public Visibility _connectSupplyVisible_;
        public Visibility _downloadInfoVisible_;
        public Visibility _downloadSupplyVisible_;
        public Visibility _settingCompleteVisible_;
        private string _png_Number1_;
        private string _png_Number2_;
        private Brush _panelBack1_;
        private Brush _panelBack2_;
        private bool _backButtonEnable_;
        private bool _nextButtonEnable_;
        private bool _exitButtonEnable_;
        private string _extButtonLabelContent_;
        /// <summary>
        /// Current wizard state; Back and Next do arithmetic on it, and the result indexes the
        /// tables, so it must stay within the actionStatus range.
        /// </summary>
        private actionStatus _actionstat_;
        private bool isIPSettingOnly = false;
        /// <summary>
        /// Window from the latest button click; null until the first click, and used to close the
        /// wizard at downloadEnd.
        /// </summary>
        private Window _win_;
        /// <summary>
        /// Becomes true in Window_Closed and is checked at downloadEnd before raising
        /// ConnectMainCloseEvent.
        /// </summary>
        private bool _closeNotified_ = false;

        private List<ConnectDispControlInfo> _cndispcontrol_;
        private List<ConnectDispButtonInfo> _cndispbutton_;
        private List<dispWindow> _actionToDist_;
    }
}
