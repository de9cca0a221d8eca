/*
 * Runs the download dialog: it shows progress, then sends the chosen settings to the device on a
 * background thread. The main window raises two static events. DownloadWinInitEvent resets the
 * display through Initialize. ExecuteDownloadEvent starts Download, which marks the window busy,
 * commits the edited address and starts the BackgroundWorker. bw_DoWork calls
 * CommunicationService.Download, then Reset, then waits for the device to reconnect, and records
 * any failure in isComError. bw_RunWorkerCompleted reads that flag, updates the progress and
 * warning visuals, and reports the outcome back through DownloadWinChgStatEvent.
 */
using System.ComponentModel;
using System.Windows;
using Power_Supply_Monitoring_Tool.Model;

namespace Power_Supply_Monitoring_Tool.ViewModel
{
    class VM_DownloadSupplyWindow : ViewModelBase
    {
        public delegate void DownloadWinChgStatEventHandler(VM_ConnectMainWindow.actionStatus action);
        public static event DownloadWinChgStatEventHandler DownloadWinChgStatEvent;
        /// <summary>
        /// A single worker is reused for every download. Its handlers are attached once, in the
        /// constructor.
        /// </summary>
        BackgroundWorker _bw_;

        //ConnectWait Loop max count(x2sec = 30sec)
        int ConnectWaitMax = 15;
        /// <summary>
        /// This flag is written on the worker thread and read in the completion handler. Download
        /// resets it before each run.
        /// </summary>
        bool isComError;
        /// <summary>
        /// DoWork is started without an argument, so the IP-only choice is passed to it through
        /// this field.
        /// </summary>
        bool isIPSettingOnly;

        //=====================================================================

        //Properties
        private bool _bar_IsIndeterminate_;
        public bool Bar_IsIndeterminate
        {
            get { return _bar_IsIndeterminate_; }
            set
            {
                if(_bar_IsIndeterminate_ !=  value)
                {
                    _bar_IsIndeterminate_ = value;
                    RaisePropertyChanged("Bar_IsIndeterminate");
                }
            }
        }
        private string _productName_;
        public string ProductName
        {
            get { return _productName_; }
            set
            {
                if(_productName_ != value)
                {
                    _productName_ = value;
                    RaisePropertyChanged("ProductName");
                }
            }
        }
        private Visibility _warningPngVisible_;
        public Visibility WarningPngVisible
        {
            get { return _warningPngVisible_; }
            set
            {
                if(_warningPngVisible_ != value)
                {
                    _warningPngVisible_ = value;
                    RaisePropertyChanged("WarningPngVisible");
                }
            }
        }
        private Visibility _comErrorLabelVisible_;
        public Visibility ComErrorLabelVisible
        {
            get { return _comErrorLabelVisible_; }
            set
            {
                if(_comErrorLabelVisible_ != value)
                {
                    _comErrorLabelVisible_ = value;
                    RaisePropertyChanged("ComErrorLabelVisible");
                }
            }
        }
        private Visibility _downloadingContentVisible_;
        public Visibility DownloadingContentVisible
        {
            get { return _downloadingContentVisible_; }
            set
            {
                if(_downloadingContentVisible_ != value)
                {
                    _downloadingContentVisible_ = value;
                    RaisePropertyChanged("DownloadingContentVisible");
                }
            }
        }

        #region Constructor
        public VM_DownloadSupplyWindow()
        {
            // Both handlers subscribe to static events of VM_ConnectMainWindow, so the main window
            // drives this view model directly.
            VM_ConnectMainWindow.DownloadWinInitEvent += () =>
            {
                Initialize();
            };
            
            VM_ConnectMainWindow.ExecuteDownloadEvent += (isIPOnly) =>
            {
                Download(isIPOnly);
            };

            _bw_ = new BackgroundWorker();
            _bw_.DoWork += bw_DoWork;
            _bw_.RunWorkerCompleted += bw_RunWorkerCompleted;
        }
        #endregion

        //=====================================================================

        #region Method
        /// <summary>
        /// Initialize
        /// </summary>
        public void Initialize()
        {
            Bar_IsIndeterminate = false;
            WarningPngVisible = System.Windows.Visibility.Hidden;
            ComErrorLabelVisible = System.Windows.Visibility.Hidden;
            DownloadingContentVisible = System.Windows.Visibility.Hidden;
            ProductName = CommunicationService.W_productName;

            // Reports downloadInitialEnd, the same status a failed download reports, so the main
            // window can treat both as "ready to start".
            DownloadWinChgStatEvent(VM_ConnectMainWindow.actionStatus.downloadInitialEnd);
        }

        /// <summary>
        /// Download data 
        /// </summary>
        public void Download(bool isIPOnly)
        {
            isComError = false;
            isIPSettingOnly = isIPOnly;
            Bar_IsIndeterminate = true;
            WarningPngVisible = System.Windows.Visibility.Hidden;
            ComErrorLabelVisible = System.Windows.Visibility.Hidden;
            DownloadingContentVisible = System.Windows.Visibility.Visible;
            // Commits the address edited in the info window as the active one before the worker
            // uses it.
            CommunicationService.W_ipAddress = CommunicationService.W_ipAddress2;

            //Thread process
            _bw_.RunWorkerAsync();
        }


        #region BackgroundWorker
        /// <summary>
        /// DoWork()
        /// </summary>
        private void bw_DoWork(object sender, DoWorkEventArgs args)
        {
            //Download
            if (!CommunicationService.Download(isIPSettingOnly))
            {
                // Clearing W_ipAddress makes the info window's next Initialize show the default
                // address. The flag also makes the worker skip Reset and the reconnect wait.
                isComError = true;
                CommunicationService.W_ipAddress = "";
            }

            //Reset
            if (!isComError && !CommunicationService.Reset())
            {
                // Reset is attempted only after a successful download.
                isComError = true;
            }

            //Check connection , if it's connected then finish waiting
            if (!isComError)
            {
                // Calls WaitConnection up to ConnectWaitMax times and stops at the first true. The
                // result of the wait is not stored in isComError, so only a failed Download or
                // Reset counts as an error.
                for (int counter = 0; counter < ConnectWaitMax; counter++)
                {
                    if (CommunicationService.WaitConnection())
                    {
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// RunWorkerCompleted()
        /// </summary>
        private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            if (_bw_.IsBusy)
            {
                //Background task is aborted
                _bw_.CancelAsync();
                return;
            }
            else
            {
                // An exception thrown inside bw_DoWork arrives here as args.Error and is treated
                // as a communication failure.
                if (args.Error != null)
                {
                    isComError = true;
                }
                if (!isComError)    //Success
                {
                    Bar_IsIndeterminate = false;
                    DownloadingContentVisible = Visibility.Hidden;
                    // Only a successful run reports downloadEnd.
                    DownloadWinChgStatEvent(VM_ConnectMainWindow.actionStatus.downloadEnd);
                }
                else    //Failed
                {
                    Bar_IsIndeterminate = false;
                    WarningPngVisible = System.Windows.Visibility.Visible;
                    ComErrorLabelVisible = System.Windows.Visibility.Visible;
                    DownloadingContentVisible = Visibility.Hidden;
                    // MessageBox.Show blocks until the user closes it, so the status on the next
                    // line is reported only after the warning has been acknowledged.
                    MessageBox.Show(Power_Supply_Monitoring_Tool.Properties.Resources.MsgDownloadFailed,
                                    Power_Supply_Monitoring_Tool.Properties.Resources.Warning,
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Warning);
                    DownloadWinChgStatEvent(VM_ConnectMainWindow.actionStatus.downloadInitialEnd);
                }
            }
        }
        #endregion

        #endregion
    }
}
