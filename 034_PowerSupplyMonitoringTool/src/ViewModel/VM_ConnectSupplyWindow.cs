/*
 * Runs the connection step of the wizard: the main wizard view model's static events ask it to
 * initialise or to connect, and it answers with the next wizard state through its own static
 * ConnectWinChgStatEvent. Connect starts a BackgroundWorker whose DoWork connects automatically
 * when no address was entered, then reads device information, leaving a result code in isComError.
 * The completion handler turns that code into the panel's indicators and a warning message. It
 * then reports connectEnd on success, or connectInitialEnd so the user can retry.
 */
using System;
using System.Windows;
using System.ComponentModel;

namespace Power_Supply_Monitoring_Tool.ViewModel
{
    class VM_ConnectSupplyWindow : ViewModelBase
    {
        public delegate void ConnectWinChgStatEventHandler(VM_ConnectMainWindow.actionStatus action);
        public static event ConnectWinChgStatEventHandler ConnectWinChgStatEvent;

        /// <summary>
        /// Subscribes to static events of the main view model, which sets them to null when its
        /// window closes.
        /// </summary>
        public VM_ConnectSupplyWindow()
        {
            VM_ConnectMainWindow.ConnectWinInitEvent += () =>
            {
                Initialize();
            };
            VM_ConnectMainWindow.ExecuteConnectEvent += () =>
            {
                Connect();
            };
            // One worker serves every attempt; its handlers are attached once here.
            _bw_ = new BackgroundWorker();
            _bw_.DoWork += new DoWorkEventHandler(bw_DoWork);
            _bw_.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
        }

        public Boolean Bar_IsIndeterminate
        {
            get { return _bar_IsIndeterminate_; }
            set
            {
                if (_bar_IsIndeterminate_ != value)
                {
                    _bar_IsIndeterminate_ = value;
                    RaisePropertyChanged("Bar_IsIndeterminate");
                }
            }
        }
        public Visibility WarningPngVisible
        {
            get { return _warningPngVisible_; }
            set
            {
                if (_warningPngVisible_ != value)
                {
                    _warningPngVisible_ = value;
                    RaisePropertyChanged("WarningPngVisible");
                }
            }
        }
        public Visibility ComErrorLabelVisible
        {
            get { return _comErrorLabelVisible_; }
            set
            {
                if (_comErrorLabelVisible_ != value)
                {
                    _comErrorLabelVisible_ = value;
                    RaisePropertyChanged("ComErrorLabelVisible");
                }
            }
        }
        public Visibility ConnectingContentVisible
        {
            get { return _connectingContentVisible_; }
            set
            {
                if (_connectingContentVisible_ != value)
                {
                    _connectingContentVisible_ = value;
                    RaisePropertyChanged("ConnectingContentVisible");
                }
            }
        }
        public Visibility OneToOneTextBlockVisible
        {
            get { return _oneToOneTextBlockVisible_; }
            set
            {
                if (_oneToOneTextBlockVisible_ != value)
                {
                    _oneToOneTextBlockVisible_ = value;
                    RaisePropertyChanged("OneToOneTextBlockVisible");
                }
            }
        }
        private Boolean _bar_IsIndeterminate_;
        private Visibility _warningPngVisible_;
        private Visibility _comErrorLabelVisible_;
        private Visibility _connectingContentVisible_;
        private Visibility _oneToOneTextBlockVisible_;

        public void Initialize()
        {
            Bar_IsIndeterminate = false;
            WarningPngVisible = System.Windows.Visibility.Hidden;
            ComErrorLabelVisible = System.Windows.Visibility.Hidden;
            ConnectingContentVisible = System.Windows.Visibility.Hidden;
            // An empty address makes bw_DoWork connect automatically, so the panel shows the text
            // for that case.
            if (Model.CommunicationService.W_ipAddress == "")
            {
                OneToOneTextBlockVisible = System.Windows.Visibility.Visible;
            }
            else
            {
                OneToOneTextBlockVisible = System.Windows.Visibility.Hidden;
            }

            // Reporting connectInitialEnd makes the main view model enable Back, Next and Exit
            // with the Connect caption.
            ConnectWinChgStatEvent(VM_ConnectMainWindow.actionStatus.connectInitialEnd);
        }

        public void Connect()
        {
            // Reset before each run because DoWork only tests it; a leftover nonzero code would
            // skip GetDeviceInfo.
            isComError = 0;
            Bar_IsIndeterminate = true;
            WarningPngVisible = System.Windows.Visibility.Hidden;
            ComErrorLabelVisible = System.Windows.Visibility.Hidden;
            ConnectingContentVisible = Visibility.Visible;
            _bw_.RunWorkerAsync();
        }

        /// <summary>
        ///  BackgroundWorker及びイベントハンドラ
        /// </summary>

        BackgroundWorker _bw_;
        /// <summary>
        /// Result code: 0 success, 1 connection failure (automatic connection failed or DoWork
        /// threw), any other value as returned by GetDeviceInfo.
        /// </summary>
        private int isComError;

        void bw_DoWork(object sender, DoWorkEventArgs args)
        {
            if (Model.CommunicationService.W_ipAddress == "")
            {
                if (Model.CommunicationService.AutoConnection() == false)
                {
                    isComError = 1;
                }
            }
            if (isComError == 0)
            {
                // A nonzero result here leads to the version check message in
                // bw_RunWorkerCompleted.
                isComError = Model.CommunicationService.GetDeviceInfo();
            }
        }

        void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            if (_bw_.IsBusy == true)
            {
                _bw_.CancelAsync();
            }
            else
            {
                // An exception thrown in DoWork arrives as args.Error and is treated like a
                // connection failure.
                if (args.Error != null)
                {
                    isComError = 1;
                }
                if (isComError == 0)
                {
                    Bar_IsIndeterminate = false;
                    ConnectingContentVisible = System.Windows.Visibility.Hidden;
                    // The main view model turns connectEnd straight into downloadInfoInitial.
                    ConnectWinChgStatEvent(VM_ConnectMainWindow.actionStatus.connectEnd);
                }
                else
                {
                    Bar_IsIndeterminate = false;
                    WarningPngVisible = System.Windows.Visibility.Visible;
                    ComErrorLabelVisible = System.Windows.Visibility.Visible;
                    ConnectingContentVisible = System.Windows.Visibility.Hidden;
                    // Code 1 gets the connection failed message; any other nonzero code gets the
                    // version check message.
                    if(isComError == 1)
                    {
                        MessageBox.Show(Power_Supply_Monitoring_Tool.Properties.Resources.MsgConnectFailed,
                                        Power_Supply_Monitoring_Tool.Properties.Resources.Warning,
                                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    else
                    {
                        MessageBox.Show(Power_Supply_Monitoring_Tool.Properties.Resources.MsgVersionCheck,
                                        Power_Supply_Monitoring_Tool.Properties.Resources.Warning,
                                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    // Reporting connectInitialEnd re-enables the buttons, so Next starts a new
                    // attempt through Connect.
                    ConnectWinChgStatEvent(VM_ConnectMainWindow.actionStatus.connectInitialEnd);
                }
            }
        }
    }
}
