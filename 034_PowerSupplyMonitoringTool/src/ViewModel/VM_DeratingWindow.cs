/*
 * Drives the derating view. It mirrors five measured values, each on a normal or alarm background,
 * along with device and network details. It lists the selectable input voltages, and it either
 * places a circle image on a temperature-versus-load graph or shows a status message instead. The
 * constructor subscribes to VM_DetailMainWindow's static DeratingWindowEnvent, and each broadcast
 * stores the display ratio before routing to initialisation, resize, measurement refresh or
 * derating refresh. UpdateGraphView must have sized the graph for the current ratio before
 * SetResult positions the circle, and DeratingInfoUpdate stores the state that ViewSizeChanged and
 * SetResultMessage read later.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using Power_Supply_Monitoring_Tool.Model;

namespace Power_Supply_Monitoring_Tool.ViewModel
{
    /// <summary>
    /// class VM_DeratingWindow
    /// </summary>
    class VM_DeratingWindow : ViewModelBase
    {
        //グラフの最大値
        const double xAxis = 330.0;
        const int xAxisCount = 11;
        /// <summary>
        /// Unscaled width of one horizontal grid block. UpdateGraphView multiplies it by
        /// displayRatio for GraphXBlockSize, WidthMargin and the outline, but adds it unscaled to
        /// GraphHeight in XParamMargin.
        /// </summary>
        const double xMargin = 30.0;
        /// <summary>
        /// Unscaled graph height; at a ratio of 1.5 GraphHeight becomes 450.
        /// </summary>
        const double yAxis = 300.0;
        const int yAxisCount = 12;
        /// <summary>
        /// Unscaled height of one vertical grid block, scaled by displayRatio for GraphYBlockSize,
        /// HeightMargin and the ImagePoints outline.
        /// </summary>
        const double yMargin = 25.0;
        /// <summary>
        /// Scale factor for all graph geometry. It is overwritten by each event broadcast before
        /// the handler dispatches, so every layout method uses the ratio of the latest event.
        /// </summary>
        double displayRatio = 1.0;

        /// <summary>
        /// Background image for a measured value without error; MeasurementInfoUpdate picks this or
        /// pWarnPath from the value's isError flag.
        /// </summary>
        const string pNormalPath = "../Image/表示_運用_値表示_.png";

        const string pWarnPath = "../Image/表示_運用_値表示_アラーム.png";

        /// <summary>
        /// Holds the output voltage text exactly as received from ProjectDataService, with no
        /// parsing; the next four values follow the same pattern.
        /// </summary>
        private string _outputVoltage;
        public string OutputVoltage
        {
            get { return _outputVoltage; }
            set
            {
                if (_outputVoltage != value)
                {
                    _outputVoltage = value;
                    base.RaisePropertyChanged("OutputVoltage");
                }
            }
        }

        private string _outputCurrent;
        public string OutputCurrent
        {
            get { return _outputCurrent; }
            set
            {
                if (_outputCurrent != value)
                {
                    _outputCurrent = value;
                    base.RaisePropertyChanged("OutputCurrent");
                }
            }
        }

        private string _peakHoldCurrent;
        public string PeakHoldCurrent
        {
            get { return _peakHoldCurrent; }
            set
            {
                if (_peakHoldCurrent != value)
                {
                    _peakHoldCurrent = value;
                    base.RaisePropertyChanged("PeakHoldCurrent");
                }
            }
        }

        private string _integrationOperationTime;
        public string IntegrationOperationTime
        {
            get { return _integrationOperationTime; }
            set
            {
                if (_integrationOperationTime != value)
                {
                    _integrationOperationTime = value;
                    base.RaisePropertyChanged("IntegrationOperationTime");
                }
            }
        }

        private string _remainingLifeTime;
        public string RemainingLifeTime
        {
            get { return _remainingLifeTime; }
            set
            {
                if (_remainingLifeTime != value)
                {
                    _remainingLifeTime = value;
                    base.RaisePropertyChanged("RemainingLifeTime");
                }
            }
        }

        /// <summary>
        /// Device and network strings start empty rather than null and are overwritten together in
        /// MeasurementInfoUpdate.
        /// </summary>
        private string _deviceType = "";
        public string DeviceType
        {
            get { return _deviceType; }
            set
            {
                if (_deviceType != value)
                {
                    _deviceType = value;
                    base.RaisePropertyChanged("DeviceType");
                }
            }
        }

        private string _serialNum = "";
        public string SerialNum
        {
            get { return _serialNum; }
            set
            {
                if (_serialNum != value)
                {
                    _serialNum = value;
                    base.RaisePropertyChanged("SerialNum");
                }
            }
        }

        private string _macAddress = "";
        public string MacAddress
        {
            get { return _macAddress; }
            set
            {
                if(_macAddress != value)
                {
                    _macAddress = value;
                    base.RaisePropertyChanged("MacAddress");
                }
            }
        }

        private string _ipAddress = "";
        public string IpAddress
        {
            get { return _ipAddress; }
            set
            {
                if (_ipAddress != value)
                {
                    _ipAddress = value;
                    base.RaisePropertyChanged("IpAddress");
                }
            }
        }

        private string _subnetMask = "";
        public string SubnetMask
        {
            get { return _subnetMask; }
            set
            {
                if (_subnetMask != value)
                {
                    _subnetMask = value;
                    base.RaisePropertyChanged("SubnetMask");
                }
            }
        }

        private string _defaultGateway = "";
        public string DefaultGateway
        {
            get { return _defaultGateway; }
            set
            {
                if (_defaultGateway != value)
                {
                    _defaultGateway = value;
                    base.RaisePropertyChanged("DefaultGateway");
                }
            }
        }

        /// <summary>
        /// All five background paths start at the normal image, so no alarm shows before the first
        /// measurement refresh.
        /// </summary>
        private string _voltageBack = pNormalPath;
        public string VoltageBack
        {
            get { return _voltageBack; }
            set
            {
                if (_voltageBack != value)
                {
                    _voltageBack = value;
                    base.RaisePropertyChanged("VoltageBack");
                }
            }
        }

        private string _currentBack = pNormalPath;
        public string CurrentBack
        {
            get { return _currentBack; }
            set
            {
                if (_currentBack != value)
                {
                    _currentBack = value;
                    base.RaisePropertyChanged("CurrentBack");
                }
            }
        }

        private string _peakHoldCurrentBack = pNormalPath;
        public string PeakHoldCurrentBack
        {
            get { return _peakHoldCurrentBack; }
            set
            {
                if (_peakHoldCurrentBack != value)
                {
                    _peakHoldCurrentBack = value;
                    base.RaisePropertyChanged("PeakHoldCurrentBack");
                }
            }
        }

        private string _integrationOperationTimeBack = pNormalPath;
        public string IntegrationOperationTimeBack
        {
            get { return _integrationOperationTimeBack; }
            set
            {
                if (_integrationOperationTimeBack != value)
                {
                    _integrationOperationTimeBack = value;
                    base.RaisePropertyChanged("IntegrationOperationTimeBack");
                }
            }
        }

        private string _remainingLifeTimeBack = pNormalPath;
        public string RemainingLifeTimeBack
        {
            get { return _remainingLifeTimeBack; }
            set
            {
                if (_remainingLifeTimeBack != value)
                {
                    _remainingLifeTimeBack = value;
                    base.RaisePropertyChanged("RemainingLifeTimeBack");
                }
            }
        }
        
        /// <summary>
        /// Starts at the unscaled 330 and stays there until UpdateGraphView applies displayRatio;
        /// SetResult uses it to turn temperature into a horizontal offset.
        /// </summary>
        private double _graphWidth = xAxis;
        public double GraphWidth
        {
            get
            {
                return _graphWidth;
            }
            set
            {
                if (_graphWidth != value)
                {
                    _graphWidth = value;
                    base.RaisePropertyChanged("GraphWidth");
                }
            }
        }

        /// <summary>
        /// Starts at the unscaled 300; SetResult uses it to turn load factor into a vertical offset
        /// measured from the top.
        /// </summary>
        private double _graphHeight = yAxis;
        public double GraphHeight
        {
            get
            {
                return _graphHeight;
            }
            set
            {
                if (_graphHeight != value)
                {
                    _graphHeight = value;
                    base.RaisePropertyChanged("GraphHeight");
                }
            }
        }

        /// <summary>
        /// Width of the area holding the horizontal axis labels: 360 at ratio 1, which is 30 wider
        /// than the graph.
        /// </summary>
        private double _graphXParamWidth;
        public double GraphXParamWidth
        {
            get
            {
                return _graphXParamWidth;
            }
            set
            {
                if (_graphXParamWidth != value)
                {
                    _graphXParamWidth = value;
                    base.RaisePropertyChanged("GraphXParamWidth");
                }
            }
        }

        /// <summary>
        /// Height of the area holding the vertical axis labels: 325 at ratio 1, which is 25 taller
        /// than the graph.
        /// </summary>
        private double _graphYParamHeight;
        public double GraphYParamHeight
        {
            get
            {
                return _graphYParamHeight;
            }
            set
            {
                if (_graphYParamHeight != value)
                {
                    _graphYParamHeight = value;
                    base.RaisePropertyChanged("GraphYParamHeight");
                }
            }
        }

        /// <summary>
        /// The grid block sizes are set only by UpdateGraphView and are zero before its first call.
        /// </summary>
        private double _graphXBlockSize;
        public double GraphXBlockSize
        {
            get
            {
                return _graphXBlockSize;
            }
            set
            {
                if (_graphXBlockSize != value)
                {
                    _graphXBlockSize = value;
                    base.RaisePropertyChanged("GraphXBlockSize");
                }
            }
        }

        private double _graphYBlockSize;
        public double GraphYBlockSize
        {
            get
            {
                return _graphYBlockSize;
            }
            set
            {
                if (_graphYBlockSize != value)
                {
                    _graphYBlockSize = value;
                    base.RaisePropertyChanged("GraphYBlockSize");
                }
            }
        }

        /// <summary>
        /// Left offset one unit short of a scaled grid block, 29 at ratio 1.
        /// </summary>
        private Thickness _widthMargin;
        public Thickness WidthMargin
        {
            get
            {
                return _widthMargin;
            }
            set
            {
                if (_widthMargin != value)
                {
                    _widthMargin = value;
                    base.RaisePropertyChanged("WidthMargin");
                }
            }
        }

        /// <summary>
        /// Top offset one unit short of a scaled grid block, 24 at ratio 1.
        /// </summary>
        private Thickness _heightMargin;
        public Thickness HeightMargin
        {
            get
            {
                return _heightMargin;
            }
            set
            {
                if (_heightMargin != value)
                {
                    _heightMargin = value;
                    base.RaisePropertyChanged("HeightMargin");
                }
            }
        }

        /// <summary>
        /// The four label margins place axis labels relative to the scaled graph size; their fixed
        /// parts (10, 30, 50, 60, 90) are not scaled.
        /// </summary>
        private Thickness _xParamMargin;
        public Thickness XParamMargin
        {
            get
            {
                return _xParamMargin;
            }
            set
            {
                if (_xParamMargin != value)
                {
                    _xParamMargin = value;
                    base.RaisePropertyChanged("XParamMargin");
                }
            }
        }

        private Thickness _yParamMargin;
        public Thickness YParamMargin
        {
            get
            {
                return _yParamMargin;
            }
            set
            {
                if (_yParamMargin != value)
                {
                    _yParamMargin = value;
                    base.RaisePropertyChanged("YParamMargin");
                }
            }
        }

        private Thickness _xParamNameMargin;
        public Thickness XParamNameMargin
        {
            get
            {
                return _xParamNameMargin;
            }
            set
            {
                if (_xParamNameMargin != value)
                {
                    _xParamNameMargin = value;
                    base.RaisePropertyChanged("XParamNameMargin");
                }
            }
        }

        private Thickness _yParamNameMargin;
        public Thickness YParamNameMargin
        {
            get
            {
                return _yParamNameMargin;
            }
            set
            {
                if (_yParamNameMargin != value)
                {
                    _yParamNameMargin = value;
                    base.RaisePropertyChanged("YParamNameMargin");
                }
            }
        }
        /// <summary>
        /// Outline polygon rebuilt by UpdateGraphView. Each rebuild assigns a new collection, so
        /// the reference check in the setter raises a change every time.
        /// </summary>
        private PointCollection _imagePoints;
        public PointCollection ImagePoints
        {
            get
            {
                return _imagePoints;
            }
            set
            {
                if (this._imagePoints != value)
                {
                    this._imagePoints = value;
                    base.RaisePropertyChanged("ImagePoints");
                }
            }
        }

        /// <summary>
        /// Starts at the small-circle image. Unlike the other setters, this one raises
        /// PropertyChanged on every assignment, even when the path is unchanged.
        /// </summary>
        private string _deratingImage = "../Image/表示_ディレーティング_円1-10.png";
        public string DeratingImage 
        { 
            get { return _deratingImage; }
            set
            {
                _deratingImage = value;
                base.RaisePropertyChanged("DeratingImage");
            }
        }
         
        /// <summary>
        /// SetResult sets ImageHeight and ImageWidth to a square size; both stay zero until the
        /// first SetResult.
        /// </summary>
        private double _imageHeight;
        public double ImageHeight
        {
            get
            {
                return _imageHeight;
            }
            set
            {
                if (_imageHeight != value)
                {
                    _imageHeight = value;
                    base.RaisePropertyChanged("ImageHeight");
                }
            }
        }

        private double _imageWidth;
        public double ImageWidth
        {
            get
            {
                return _imageWidth;
            }
            set
            {
                if (_imageWidth != value)
                {
                    _imageWidth = value;
                    base.RaisePropertyChanged("ImageWidth");
                }
            }
        }

        /// <summary>
        /// Top-left offset that centres the circle on the computed graph point; left or top becomes
        /// negative when the point lies within half a circle of an edge.
        /// </summary>
        private Thickness _imageMargin;
        public Thickness ImageMargin
        {
            get
            {
                return _imageMargin;
            }
            set
            {
                if (_imageMargin != value)
                {
                    _imageMargin = value;
                    base.RaisePropertyChanged("ImageMargin");
                }
            }
        }

        /// <summary>
        /// Visibility's default value is Visible, so the circle and the message both start visible
        /// until DeratingInfoUpdate chooses one; the cover and both icons start hidden.
        /// </summary>
        private Visibility _visibleResultCircle;
        public Visibility VisibleResultCircle
        {
            get
            {
                return _visibleResultCircle;
            }
            set
            {
                if(_visibleResultCircle != value)
                {
                    _visibleResultCircle = value;
                    base.RaisePropertyChanged("VisibleResultCircle");
                }
            }
        }

        private Visibility _visibleCover = Visibility.Hidden;
        public Visibility VisibleCover
        {
            get
            {
                return _visibleCover;
            }
            set
            {
                if (_visibleCover != value)
                {
                    _visibleCover = value;
                    base.RaisePropertyChanged("VisibleCover");
                }
            }
        }

        private Visibility _visibleResultMessage;
        public Visibility VisibleResultMessage
        {
            get
            {
                return _visibleResultMessage;
            }
            set
            {
                if(_visibleResultMessage != value)
                {
                    _visibleResultMessage = value;
                    base.RaisePropertyChanged("VisibleResultMessage");
                }
            }
        }

        private Visibility _visibleWarnIcon = Visibility.Hidden;
        public Visibility VisibleWarnIcon
        {
            get
            {
                return _visibleWarnIcon;
            }
            set
            {
                if(_visibleWarnIcon != value)
                {
                    _visibleWarnIcon = value;
                    base.RaisePropertyChanged("VisibleWarnIcon");
                }
            }
        }

        private Visibility _visibleStayIcon = Visibility.Hidden;
        public Visibility VisibleStayIcon
        {
            get
            {
                return _visibleStayIcon;
            }
            set
            {
                if(_visibleStayIcon != value)
                {
                    _visibleStayIcon = value;
                    base.RaisePropertyChanged("VisibleStayIcon");
                }
            }
        }

        /// <summary>
        /// Text of the status message. It is cleared in the NoDevice case but left as it is when
        /// the graph is shown, since the message element is hidden then.
        /// </summary>
        private string _resultMessageContent = "";
        public string ResultMessageContent
        {
            get
            {
                return _resultMessageContent;
            }
            set
            {
                if(_resultMessageContent != value)
                {
                    _resultMessageContent = value;
                    base.RaisePropertyChanged("ResultMessageContent");
                }
            }
        }

        /// <summary>
        /// Guide box text, refreshed at the end of every DeratingInfoUpdate whatever the state.
        /// </summary>
        private string _deratingStateMessage = "";
        public string DeratingStateMessage
        {
            get { return _deratingStateMessage; }
            set
            {
                if(_deratingStateMessage != value)
                {
                    _deratingStateMessage = value;
                    base.RaisePropertyChanged("DeratingStateMessage");
                }
            }
        }

        /// <summary>
        /// Drop-down entry whose ID is its position in the list built by InitDeratingWindow,
        /// matching the index stored through SelectedItem.
        /// </summary>
        public class InputVoltageItem : ViewModelBase
        {
            private int _id;
            public int ID
            {
                get { return _id; }
                set
                {
                    if (_id != value)
                    {
                        _id = value;
                        base.RaisePropertyChanged("ID");
                    }
                }
            }

            private string _voltage;
            public string Voltage
            {
                get { return _voltage; }
                set
                {
                    if (_voltage != value)
                    {
                        _voltage = value;
                        base.RaisePropertyChanged("Voltage");
                    }
                }
            }
        }

        private ObservableCollection<InputVoltageItem> _inputVoltageList;
        public ObservableCollection<InputVoltageItem> InputVoltageList
        {
            get { return _inputVoltageList; }
            set
            {
                if(_inputVoltageList != value)
                {
                    _inputVoltageList = value;
                    base.RaisePropertyChanged("InputVoltageList");
                }
            }
        }

        /// <summary>
        /// Replaced in InitDeratingWindow; its item array fills InputVoltageList and its
        /// selectedIndex seeds SelectedItem.
        /// </summary>
        private DropDownListInformation inputVoltageInfo = new DropDownListInformation();

        private int _selectedItem;
        public int SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                if (_selectedItem != value) 
                {
                    _selectedItem = value;
                    base.RaisePropertyChanged("SelectedItem");
                    // Negative values, such as -1 for no selection, are stored and raised but not
                    // forwarded to ProjectDataService.
                    if (value >= 0)
                    {
                        ProjectDataService.SetVoltageListIndex(value);
                    }
                }
                // Runs even when the index is unchanged, so assigning the same value still
                // refreshes the derating display.
                DeratingInfoUpdate();
            }
        }

        /// <summary>
        /// Latest snapshot from ProjectDataService; MeasurementInfoUpdate reads entries 0 through
        /// 4, so the snapshot needs at least five.
        /// </summary>
        private DetailDisplayInformation detailInfo = new DetailDisplayInformation();
        /// <summary>
        /// Circle data from the last IndicateGraph refresh; ViewSizeChanged reuses it to reposition
        /// the circle without fetching again.
        /// </summary>
        private DeratingInformation deratingData = new DeratingInformation();

        /// <summary>
        /// State from the last DeratingInfoUpdate. It starts at IndicateGraph, so a resize before
        /// any refresh positions the circle from the default deratingData.
        /// </summary>
        private DeratingState deratingState = DeratingState.IndicateGraph;

        /// <summary>
        /// Each instance adds its own handler to the static event, so every constructed instance
        /// receives every broadcast, and the static event keeps each one reachable.
        /// </summary>
        public VM_DeratingWindow()
        {
            VM_DetailMainWindow.DeratingWindowEnvent += new VM_DetailMainWindow.DeratingWindowDisplayEnventHandler(
                (double ratio, WindowUpdateType type) =>
                {
                    // Stored before dispatch so that InitDeratingWindow, ViewSizeChanged and the
                    // update methods all lay out with the new ratio.
                    displayRatio = ratio;
                    switch (type) 
                    {
                        case WindowUpdateType.InitEvent:
                            InitDeratingWindow();
                            break;
                        case WindowUpdateType.DisplaySizeChangedEvent:
                            ViewSizeChanged();
                            break;
                        case WindowUpdateType.LoggingEvent:
                            MeasurementInfoUpdate();
                            break;
                        case WindowUpdateType.DeratingEvent:
                            DeratingInfoUpdate();
                            break;
                    }
                }
            );
        }

        /// <summary>
        /// Order matters. UpdateGraphView recomputes the graph size for the current displayRatio
        /// before setting SelectedItem calls DeratingInfoUpdate, which can call SetResult.
        /// </summary>
        public void InitDeratingWindow()
        {
            MeasurementInfoUpdate();

            inputVoltageInfo = ProjectDataService.GetVoltageList();
            InputVoltageList = new ObservableCollection<InputVoltageItem>();
            // An empty item array gives an empty list, and SelectedItem still receives
            // selectedIndex.
            for (int index = 0; index < inputVoltageInfo.item.Length; index++)
            {
                InputVoltageItem item = new InputVoltageItem()
                {
                    ID = index,
                    Voltage = inputVoltageInfo.item[index]
                };
                InputVoltageList.Add(item);
            }
            UpdateGraphView();

            // Assigning SelectedItem triggers DeratingInfoUpdate even if the index equals the
            // current one.
            SelectedItem = inputVoltageInfo.selectedIndex;
        }

        public void WindowsFormsHost_Loaded(object sender, RoutedEventArgs e)
        {
            // Expects the sender to be a WindowsFormsHost whose Child is a PictureBox; any other
            // type throws InvalidCastException.
            System.Windows.Forms.PictureBox pictureBox = (System.Windows.Forms.PictureBox)((System.Windows.Forms.Integration.WindowsFormsHost)sender).Child;
            string imagePath = App.getInstallPath();
            // Loads the animated wait icon from the Image folder under the install path;
            // Image.FromFile throws FileNotFoundException if the file is absent.
            imagePath = System.IO.Path.Combine(imagePath, "Image\\Icon_Wait.gif");
            pictureBox.Image = System.Drawing.Image.FromFile(@imagePath);
        }

        public void MeasurementInfoUpdate()
        {
            // Each of the five entries supplies a value string and an isError flag, and the flag
            // selects the alarm or normal background for the same field.
            detailInfo = ProjectDataService.GetDetailDisplayValiable();
            OutputVoltage = detailInfo.valiable[0].value;
            if(detailInfo.valiable[0].isError)
            {
                VoltageBack = pWarnPath;
            }
            else
            {
                VoltageBack = pNormalPath;
            }
            OutputCurrent = detailInfo.valiable[1].value;
            if(detailInfo.valiable[1].isError)
            {
                CurrentBack = pWarnPath;
            }
            else
            {
                CurrentBack = pNormalPath;
            }
            PeakHoldCurrent = detailInfo.valiable[2].value;
            if(detailInfo.valiable[2].isError)
            {
                PeakHoldCurrentBack = pWarnPath;
            }
            else
            {
                PeakHoldCurrentBack = pNormalPath;
            }
            IntegrationOperationTime = detailInfo.valiable[3].value;
            if(detailInfo.valiable[3].isError)
            {
                IntegrationOperationTimeBack = pWarnPath;
            }
            else
            {
                IntegrationOperationTimeBack = pNormalPath;
            }
            RemainingLifeTime = detailInfo.valiable[4].value;
            if(detailInfo.valiable[4].isError)
            {
                RemainingLifeTimeBack = pWarnPath;
            }
            else
            {
                RemainingLifeTimeBack = pNormalPath;
            }
            // Device identity and network settings are copied as received, with no check.
            DeviceType = detailInfo.productsName;
            SerialNum = detailInfo.serialNumber;
            MacAddress = detailInfo.macAddress;
            IpAddress = detailInfo.ipAddress;
            SubnetMask = detailInfo.subnetmask;
            DefaultGateway = detailInfo.defaultGateway;
        }

        public void DeratingInfoUpdate()
        {
            string deratingMessage = "";
            // The state decides which branch runs and is kept in deratingState for later resize
            // and message calls.
            deratingState = GraphicService.GetStateDeratingGraph();

            if (deratingState == DeratingState.IndicateGraph)
            {
                // Data is fetched only in this branch, so in other states deratingData keeps the
                // last graph values.
                deratingData = GraphicService.GetDeratingData();

                VisibleResultCircle = Visibility.Visible;
                VisibleResultMessage = Visibility.Hidden;

                VisibleStayIcon = Visibility.Hidden;
                VisibleWarnIcon = Visibility.Hidden;
                VisibleCover = Visibility.Hidden;

                // SetResult relies on the current GraphWidth and GraphHeight, so UpdateGraphView
                // must already have run for this ratio.
                SetResult();
            }
            else if (deratingState == DeratingState.NoDevice)
            {
                // With no device, the circle, message, icons and cover are all hidden and the
                // message text is cleared.
                VisibleResultCircle = Visibility.Hidden;
                VisibleResultMessage = Visibility.Hidden;

                VisibleStayIcon = Visibility.Hidden;
                VisibleWarnIcon = Visibility.Hidden;
                VisibleCover = Visibility.Hidden;

                ResultMessageContent = "";
            }
            else
            {
                // Any other state shows a message in place of the circle; SetResultMessage decides
                // the icons and cover.
                deratingMessage = GraphicService.GetMessageForDeratingGraph();

                VisibleResultCircle = Visibility.Hidden;
                VisibleResultMessage = Visibility.Visible;

                SetResultMessage(deratingMessage);
            }

            DeratingStateMessage = GraphicService.GetMessageForDerationgGuidBox();
        }

        public void ViewSizeChanged()
        {
            // Recomputes sizes for the new displayRatio; the circle is repositioned only while the
            // graph is being shown, using the stored deratingData.
            UpdateGraphView();
            if (deratingState == DeratingState.IndicateGraph)
            {
                SetResult();
            }
        }

        public void UpdateGraphView()
        {
            // At ratio 1 the graph is 330 by 300. At 1.5 it is 495 by 450, with label areas of 540
            // by 487.5 and blocks of 45 by 37.5.
            GraphWidth = xAxis * displayRatio;
            GraphHeight = yAxis * displayRatio;
            GraphXParamWidth = 360.0 * displayRatio;
            GraphYParamHeight = 325.0 * displayRatio;

            GraphXBlockSize = xMargin * displayRatio;
            GraphYBlockSize = yMargin * displayRatio;

            // Label margins add fixed offsets to the scaled graph size: at ratio 1 the x labels
            // sit 330 down and the y labels are pushed 380 from the right.
            XParamMargin = new Thickness(10.0, GraphHeight + xMargin, 0.0, 0.0);
            YParamMargin = new Thickness(0.0, 0.0, GraphWidth + 50.0, 0.0);
            XParamNameMargin = new Thickness(0.0, GraphHeight + 60.0, 0.0, 0.0);
            YParamNameMargin = new Thickness(0.0, 0.0, GraphWidth + 90.0, 0.0);

            WidthMargin = new Thickness(xMargin * displayRatio - 1.0, 0.0, 0.0, 0.0);
            HeightMargin = new Thickness(0.0, yMargin * displayRatio - 1.0, 0.0, 0.0);

            // Seven-point outline; at ratio 1 the points are (0,0), (0,50), (195,50), (270,100),
            // (270,300), (330,300) and (330,0).
            ImagePoints = new PointCollection(
                new Point[] {
                    new Point(0.0, 0.0),
                    new Point(0.0, yMargin * displayRatio * 2.0),
                    new Point(xMargin * displayRatio * 6.5, yMargin * displayRatio * 2.0),
                    new Point(GraphWidth - xMargin * displayRatio * 2, yMargin * displayRatio * 4.0),
                    new Point(GraphWidth - xMargin * displayRatio * 2, GraphHeight),
                    new Point(GraphWidth, GraphHeight),
                    new Point(GraphWidth, 0.0) }
                );
        }

        /// <summary>
        /// Chooses the small or large circle image, sizes it as a square and centres it on the
        /// point given by temperature and load factor, both used as fractions of the graph axes.
        /// </summary>
        public void SetResult()
        {
            double left = 0.0;
            double top = 0.0;
            double middleX = 0.0;
            double middleY = 0.0;
            double sub = 0;

            if (deratingData.state == CircleState.SmallCircle)
            {
                DeratingImage = "../Image/表示_ディレーティング_円1-10.png";

                ImageWidth = 60.0 * displayRatio;
                ImageHeight = 50.0 * displayRatio;
                // Squares the image: the width loses half the difference and the height gains it,
                // so 60 by 50 at ratio 1 becomes 55 by 55, and the large case gives 110 by 110.
                sub = ImageWidth - ImageHeight;

                ImageWidth = 60.0 * displayRatio - sub / 2;
                ImageHeight = 50.0 * displayRatio + sub / 2;
            }
            else
            {
                DeratingImage = "../Image/表示_ディレーティング_円1-20.png";

                ImageWidth = 120.0 * displayRatio;
                ImageHeight = 100.0 * displayRatio;
                sub = ImageWidth - ImageHeight;

                ImageWidth = 120.0 * displayRatio - sub / 2;
                ImageHeight = 100.0 * displayRatio + sub / 2; 
            }

            middleX = ImageWidth / 2;
            middleY = ImageHeight / 2;

            // Example at ratio 1 with the small circle: temperature 0.5 and load factor 0.8 give
            // left 0.5*330-27.5 = 137.5 and top 0.2*300-27.5 = 32.5. A load factor of 1 puts the
            // centre on the top edge.
            left = deratingData.temperature * GraphWidth - middleX;
            top = (1.0 - deratingData.loadFactor) * GraphHeight - middleY;

            ImageMargin = new Thickness(left, top, 0.0, 0.0);
        }

        /// <summary>
        /// The text is set for every state, but the icons and cover only for DontShowGraph_Wait and
        /// DontShowGraph_Warning; any other state keeps the previous icon and cover visibility.
        /// </summary>
        public void SetResultMessage(string _message)
        {
            // Waiting shows the wait icon over the cover; a warning shows the warning icon without
            // the cover.
            if(deratingState == DeratingState.DontShowGraph_Wait)
            {
                VisibleStayIcon = Visibility.Visible;
                VisibleWarnIcon = Visibility.Hidden;
                VisibleCover = Visibility.Visible;
            }
            else if(deratingState == DeratingState.DontShowGraph_Warning)
            {
                VisibleStayIcon = Visibility.Hidden;
                VisibleWarnIcon = Visibility.Visible;
                VisibleCover = Visibility.Hidden;
            }
            ResultMessageContent = _message;
        }
    }
}
