/*
 * Backs a graph window that shows the latest power-supply readings, device identity, and voltage
 * and current trend plots. The constructor hooks a static window event. Each event stores the
 * display ratio, then either refetches data (init and logging) or only re-lays out the graph (size
 * change). A refetch copies five readings with their error flags and the device and network
 * strings into bound properties, and caches the graph data in localGraphInfo. It then rebuilds
 * axis labels, scaled sizes and margins, and finally turns the samples into line segments in three
 * observable collections, always in that order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Data;
using Power_Supply_Monitoring_Tool.Model;

namespace Power_Supply_Monitoring_Tool.ViewModel
{
    /// <summary>
    /// VM_GraphWindow
    /// </summary>
    class VM_GraphWindow:ViewModelBase
    {

        #region  Binding Parameter

        #region information display
        /// <summary>
        /// Backing fields for the text values shown in the window; each public property below
        /// raises PropertyChanged only when the new string differs, so repeated updates with the
        /// same text cause no rebinding.
        /// </summary>
        private string _outputVoltage;
        private string _outputCurrent;
        private string _peakHoldCurrent;
        private string _integrationOperationTime;
        private string _remainingLifeTime;
        private string _voltage1;
        private string _voltage2;
        private string _voltage3;
        private string _current1;
        private string _current2;
        private string _current3;
        private string _current4;
        private string _current5;
        private string _current6;
        private string _current7;
        private string _timeInfo1;
        private string _timeInfo2;
        private string _timeInfo3;
        private string _timeInfo4;
        private string _timeInfo5;
        private string _timeInfo6;
        private string _timeInfo7;

        /// <summary>
        /// Setter pattern shared by every bound property in this class: assign and notify only on
        /// change, using the property name as the notification string, so renaming a property also
        /// means changing that string.
        /// </summary>
        public string OutputVoltage { get { return _outputVoltage; } set { if (_outputVoltage != value) { _outputVoltage = value; RaisePropertyChanged("OutputVoltage"); } } }
        public string OutputCurrent { get { return _outputCurrent; } set { if (_outputCurrent != value) { _outputCurrent = value; RaisePropertyChanged("OutputCurrent"); } } }
        public string PeakHoldCurrent { get { return _peakHoldCurrent; } set { if (_peakHoldCurrent != value) { _peakHoldCurrent = value; RaisePropertyChanged("PeakHoldCurrent"); } } }
        public string IntegrationOperationTime { get { return _integrationOperationTime; } set { if (_integrationOperationTime != value) { _integrationOperationTime = value; RaisePropertyChanged("IntegrationOperationTime"); } } }
        public string RemainingLifeTime { get { return _remainingLifeTime; } set { if (_remainingLifeTime != value) { _remainingLifeTime = value; RaisePropertyChanged("RemainingLifeTime"); } } }
        /// <summary>
        /// DeviceType through DefaultGateway use backing fields declared further down in the Back
        /// color region.
        /// </summary>
        public string DeviceType { get { return _deviceType; } set { if (_deviceType != value) { _deviceType = value; RaisePropertyChanged("DeviceType"); } } }
        public string SerialNum { get { return _serialNum; } set { if (_serialNum != value) { _serialNum = value; RaisePropertyChanged("SerialNum"); } } }
        public string MacAddress { get { return _macAddress; } set { if (_macAddress != value) { _macAddress = value; RaisePropertyChanged("MacAddress"); } } }
        public string IpAddress { get { return _ipAddress; } set { if (_ipAddress != value) { _ipAddress = value; RaisePropertyChanged("IpAddress"); } } }
        public string SubnetMask { get { return _subnetMask; } set { if (_subnetMask != value) { _subnetMask = value; RaisePropertyChanged("SubnetMask"); } } }
        public string DefaultGateway { get { return _defaultGateway; } set { if (_defaultGateway != value) { _defaultGateway = value; RaisePropertyChanged("DefaultGateway"); } } }
        /// <summary>
        /// Voltage1 to Voltage3 hold the voltage axis labels and Current1 to Current7 the current
        /// axis labels, filled in reverse order from the service scale lists.
        /// </summary>
        public string Voltage1 { get { return _voltage1; } set { if (_voltage1 != value) { _voltage1 = value; RaisePropertyChanged("Voltage1"); } } }
        public string Voltage2 { get { return _voltage2; } set { if (_voltage2 != value) { _voltage2 = value; RaisePropertyChanged("Voltage2"); } } }
        public string Voltage3 { get { return _voltage3; } set { if (_voltage3 != value) { _voltage3 = value; RaisePropertyChanged("Voltage3"); } } }
        public string Current1 { get { return _current1; } set { if (_current1 != value) { _current1 = value; RaisePropertyChanged("Current1"); } } }
        public string Current2 { get { return _current2; } set { if (_current2 != value) { _current2 = value; RaisePropertyChanged("Current2"); } } }
        public string Current3 { get { return _current3; } set { if (_current3 != value) { _current3 = value; RaisePropertyChanged("Current3"); } } }
        public string Current4 { get { return _current4; } set { if (_current4 != value) { _current4 = value; RaisePropertyChanged("Current4"); } } }
        public string Current5 { get { return _current5; } set { if (_current5 != value) { _current5 = value; RaisePropertyChanged("Current5"); } } }
        public string Current6 { get { return _current6; } set { if (_current6 != value) { _current6 = value; RaisePropertyChanged("Current6"); } } }
        public string Current7 { get { return _current7; } set { if (_current7 != value) { _current7 = value; RaisePropertyChanged("Current7"); } } }
        /// <summary>
        /// TimeInfo1 to TimeInfo7 hold the seven x-axis time labels, oldest in TimeInfo1 and
        /// localGraphInfo.latestTime in TimeInfo7.
        /// </summary>
        public string TimeInfo1 { get { return _timeInfo1; } set { if (_timeInfo1 != value) { _timeInfo1 = value; RaisePropertyChanged("TimeInfo1"); } } }
        public string TimeInfo2 { get { return _timeInfo2; } set { if (_timeInfo2 != value) { _timeInfo2 = value; RaisePropertyChanged("TimeInfo2"); } } }
        public string TimeInfo3 { get { return _timeInfo3; } set { if (_timeInfo3 != value) { _timeInfo3 = value; RaisePropertyChanged("TimeInfo3"); } } }
        public string TimeInfo4 { get { return _timeInfo4; } set { if (_timeInfo4 != value) { _timeInfo4 = value; RaisePropertyChanged("TimeInfo4"); } } }
        public string TimeInfo5 { get { return _timeInfo5; } set { if (_timeInfo5 != value) { _timeInfo5 = value; RaisePropertyChanged("TimeInfo5"); } } }
        public string TimeInfo6 { get { return _timeInfo6; } set { if (_timeInfo6 != value) { _timeInfo6 = value; RaisePropertyChanged("TimeInfo6"); } } }
        public string TimeInfo7 { get { return _timeInfo7; } set { if (_timeInfo7 != value) { _timeInfo7 = value; RaisePropertyChanged("TimeInfo7"); } } }
        #endregion

        #region Graph display
        /// <summary>
        /// One plotted segment in window units: start and end points already multiplied by
        /// displayRatio, plus the tooltip text of the sample at From.
        /// </summary>
        public class MyLine
        {
            public Point From { get; set; }
            public Point To { get; set; }
            public string ToolTip { get; set; }
        }
        /// <summary>
        /// Layout values recomputed on every layout pass from the size constants times
        /// displayRatio.
        /// </summary>
        private double _graphWidth;
        private double _graphHeight;
        private Thickness _widthMargin;
        private Thickness _voltageHeightMargin;
        private Thickness _currentHeightMargin;
        private double _graphXParamWidth;
        private double _graphYVoltageParamHeight;
        private double _graphYCurrentParamHeight;
        private double _graphXBlockSize;
        private double _graphYVoltageBlockSize;
        private double _graphYCurrentBlockSize;
        private Thickness _xParamMargin;
        private Thickness _yVoltageParamMargin;
        private Thickness _yCurrentParamMargin;
        private Thickness _yVoltageParamNameMargin;
        private Thickness _yCurrentParamNameMargin;
        public double GraphWidth { get { return _graphWidth; } set { if (_graphWidth != value) { _graphWidth = value; RaisePropertyChanged("GraphWidth"); } } }
        public double GraphHeight { get { return _graphHeight; } set { if (_graphHeight != value) { _graphHeight = value; RaisePropertyChanged("GraphHeight"); } } }
        public Thickness WidthMargin { get { return _widthMargin; } set { if (_widthMargin != value) { _widthMargin = value; RaisePropertyChanged("WidthMargin"); } } }
        public Thickness VoltageHeightMargin { get { return _voltageHeightMargin; } set { if (_voltageHeightMargin != value) { _voltageHeightMargin = value; RaisePropertyChanged("VoltageHeightMargin"); } } }
        public Thickness CurrentHeightMargin { get { return _currentHeightMargin; } set { if (_currentHeightMargin != value) { _currentHeightMargin = value; RaisePropertyChanged("CurrentHeightMargin"); } } }
        public double GraphXParamWidth { get { return _graphXParamWidth; } set { if (_graphXParamWidth != value) { _graphXParamWidth = value; RaisePropertyChanged("GraphXParamWidth"); } } }
        public double GraphYVoltageParamHeight { get { return _graphYVoltageParamHeight; } set { if (_graphYVoltageParamHeight != value) { _graphYVoltageParamHeight = value; RaisePropertyChanged("GraphYVoltageParamHeight"); } } }
        public double GraphYCurrentParamHeight { get { return _graphYCurrentParamHeight; } set { if (_graphYCurrentParamHeight != value) { _graphYCurrentParamHeight = value; RaisePropertyChanged("GraphYCurrentParamHeight"); } } }
        public double GraphXBlockSize { get { return _graphXBlockSize; } set { if (_graphXBlockSize != value) { _graphXBlockSize = value; RaisePropertyChanged("GraphXBlockSize"); } } }
        public double GraphYVoltageBlockSize { get { return _graphYVoltageBlockSize; } set { if (_graphYVoltageBlockSize != value) { _graphYVoltageBlockSize = value; RaisePropertyChanged("GraphYVoltageBlockSize"); } } }
        public double GraphYCurrentBlockSize { get { return _graphYCurrentBlockSize; } set { if (_graphYCurrentBlockSize != value) { _graphYCurrentBlockSize = value; RaisePropertyChanged("GraphYCurrentBlockSize"); } } }
        public Thickness XParamMargin { get { return _xParamMargin; } set { if (_xParamMargin != value) { _xParamMargin = value; RaisePropertyChanged("XParamMargin"); } } }
        public Thickness YVoltageParamMargin { get { return _yVoltageParamMargin; } set { if (_yVoltageParamMargin != value) { _yVoltageParamMargin = value; RaisePropertyChanged("YVoltageParamMargin"); } } }
        public Thickness YCurrentParamMargin { get { return _yCurrentParamMargin; } set { if (_yCurrentParamMargin != value) { _yCurrentParamMargin = value; RaisePropertyChanged("YCurrentParamMargin"); } } }
        public Thickness YVoltageParamNameMargin { get { return _yVoltageParamNameMargin; } set { if (_yVoltageParamNameMargin != value) { _yVoltageParamNameMargin = value; RaisePropertyChanged("YVoltageParamNameMargin"); } } }
        public Thickness YCurrentParamNameMargin { get { return _yCurrentParamNameMargin; } set { if (_yCurrentParamNameMargin != value) { _yCurrentParamNameMargin = value; RaisePropertyChanged("YCurrentParamNameMargin"); } } }
        /// <summary>
        /// Segment collections the view renders; the Draw methods clear and refill them in place
        /// rather than replacing them, so drawing never goes through these property setters.
        /// </summary>
        ObservableCollection<MyLine> _voltageLineList = new ObservableCollection<MyLine>();
        ObservableCollection<MyLine> _currentLineList = new ObservableCollection<MyLine>();
        public ObservableCollection<MyLine> _peakHoldCurrentLineList = new ObservableCollection<MyLine>();
        public ObservableCollection<MyLine> VoltageLineList { get { return _voltageLineList; } set { if (_voltageLineList != value) { _voltageLineList = value; RaisePropertyChanged("VoltageLineList"); } } }
        public ObservableCollection<MyLine> CurrentLineList { get { return _currentLineList; } set { if (_currentLineList != value) { _currentLineList = value; RaisePropertyChanged("CurrentLineList"); } } }
        public ObservableCollection<MyLine> PeakHoldCurrentLineList { get { return _peakHoldCurrentLineList; } set { if (_peakHoldCurrentLineList != value) { _peakHoldCurrentLineList = value; RaisePropertyChanged("PeakHoldCurrentLineList"); } } }
        #endregion

        #region Graph size
        /// <summary>
        /// Plot area is 360 by 180 units at ratio 1; the x axis splits into 6 blocks of 60, the
        /// voltage y axis into 2 blocks of 90 and the current y axis into 6 blocks of 30, each
        /// count times its block size giving the full axis length.
        /// </summary>
        private const double xAxis = 360;
        private const int xAxisCount = 6;
        private const double xMargin = 60;
        private const double yAxis = 180;
        private const int yVoltageAxisCount = 2;
        private const double yVoltageMargin = 90;
        private const int yCurrentAxisCount = 6;
        private const double yCurrentMargin = 30;
        /// <summary>
        /// x coordinate of the newest sample; each older sample moves one unit left, so one 60-unit
        /// x block spans 60 samples.
        /// </summary>
        private const int dataMax = 360;

        /// <summary>
        /// Scale factor taken from the window event; stays 1 until the first event arrives.
        /// </summary>
        double displayRatio = 1;
        #endregion

        #region Back color
        /// <summary>
        /// Background image paths for the reading boxes; the second is selected when a reading's
        /// isError flag is set.
        /// </summary>
        private const string pNormalPath = "../Image/表示_運用_値表示_.png";
        private const string pWarnPath = "../Image/表示_運用_値表示_アラーム.png";
        private string _deviceType = "";
        private string _serialNum = "";
        private string _macAddress = "";
        private string _ipAddress = "";
        private string _subnetMask = "";
        private string _defaultGateway = "";
        /// <summary>
        /// Every reading starts with the normal background.
        /// </summary>
        private string _voltageBack = pNormalPath;
        private string _currentBack = pNormalPath;
        private string _peakHoldCurrentBack = pNormalPath;
        private string _integrationOperationTimeBack = pNormalPath;
        private string _remainingLifeTimeBack = pNormalPath;

        public string VoltageBack { get { return _voltageBack; } set { if (_voltageBack != value) { _voltageBack = value; RaisePropertyChanged("VoltageBack"); } } }
        public string CurrentBack { get { return _currentBack; } set { if (_currentBack != value) { _currentBack = value; RaisePropertyChanged("CurrentBack"); } } }
        public string PeakHoldCurrentBack { get { return _peakHoldCurrentBack; } set { if (_peakHoldCurrentBack != value) { _peakHoldCurrentBack = value; RaisePropertyChanged("PeakHoldCurrentBack"); } } }
        public string IntegrationOperationTimeBack { get { return _integrationOperationTimeBack; } set { if (_integrationOperationTimeBack != value) { _integrationOperationTimeBack = value; RaisePropertyChanged("IntegrationOperationTimeBack"); } } }
        public string RemainingLifeTimeBack { get { return _remainingLifeTimeBack; } set { if (_remainingLifeTimeBack != value) { _remainingLifeTimeBack = value; RaisePropertyChanged("RemainingLifeTimeBack"); } } }

        #endregion

        #endregion

        /// <summary>
        /// Latest snapshot of readings and device identity from ProjectDataService, replaced on
        /// each measurement update.
        /// </summary>
        DetailDisplayInformation detailInfo = new DetailDisplayInformation();

        /// <summary>
        /// Cached graph samples; size changes redraw from this copy without asking GraphicService
        /// again.
        /// </summary>
        GraphDataInformation localGraphInfo = new GraphDataInformation();

        /// <summary>
        /// Hooks a static event so the detail main window drives this view model; the ratio is
        /// stored before the switch so every handler lays out with the new scale.
        /// </summary>
        public VM_GraphWindow()
        {
            VM_DetailMainWindow.GraphWindowEnvent += delegate(double ratio, WindowUpdateType type)
            {
                displayRatio = ratio;
                switch (type)
                {
                    case WindowUpdateType.InitEvent:
                        InitGraphView();
                        break;
                    case WindowUpdateType.DisplaySizeChangedEvent:
                        ViewSizeChanged();
                        break;
                    case WindowUpdateType.LoggingEvent:
                        MeasurementInfoUpdate();
                        break;
                    // Derating events only update displayRatio; nothing is redrawn until the next
                    // init, resize or logging event.
                    case WindowUpdateType.DeratingEvent:
                        break;
                    default:
                        break;
                }
            };
        }

        /// <summary>
        /// The initial display is the same full refresh as a logging event.
        /// </summary>
        public void InitGraphView()
        {
            MeasurementInfoUpdate();
        }

        /// <summary>
        /// Full refresh: readings, device info, fresh graph data, then layout and drawing.
        /// </summary>
        public void MeasurementInfoUpdate()
        {
            // Entries 0 to 4 of valiable are read by fixed index as voltage, current, peak hold
            // current, integrated operation time and remaining life time, so the list needs at
            // least five entries.
            detailInfo = ProjectDataService.GetDetailDisplayValiable();

            //Measured value display
            OutputVoltage = detailInfo.valiable[0].value;
            // Each reading's background follows its isError flag and returns to normal once the
            // flag clears.
            if (detailInfo.valiable[0].isError) VoltageBack = pWarnPath;
            else VoltageBack = pNormalPath;
            OutputCurrent = detailInfo.valiable[1].value;
            if (detailInfo.valiable[1].isError) CurrentBack = pWarnPath;
            else CurrentBack = pNormalPath;
            PeakHoldCurrent = detailInfo.valiable[2].value;
            if (detailInfo.valiable[2].isError) PeakHoldCurrentBack = pWarnPath;
            else PeakHoldCurrentBack = pNormalPath;
            IntegrationOperationTime = detailInfo.valiable[3].value;
            if (detailInfo.valiable[3].isError) IntegrationOperationTimeBack = pWarnPath;
            else IntegrationOperationTimeBack = pNormalPath;
            RemainingLifeTime = detailInfo.valiable[4].value;
            if (detailInfo.valiable[4].isError) RemainingLifeTimeBack = pWarnPath;
            else RemainingLifeTimeBack = pNormalPath;
            // Identity and network strings are copied as they come.
            DeviceType = detailInfo.productsName;
            SerialNum = detailInfo.serialNumber;
            MacAddress = detailInfo.macAddress;
            IpAddress = detailInfo.ipAddress;
            SubnetMask = detailInfo.subnetmask;
            DefaultGateway = detailInfo.defaultGateway;

            //Graph info display
            localGraphInfo = GraphicService.GetGraphData();
            // Layout runs before drawing; the line points depend on displayRatio and on
            // localGraphInfo, which was just refreshed.
            UpdateVoltageGraphView();
            UpdateCurrentGraphView();
            DrawVoltageLine();
            DrawCurrentLine();
        }

        /// <summary>
        /// Resize path: reuses the cached localGraphInfo and recomputes layout and segments with
        /// the new ratio; axis labels are re-read from the services and the cached latestTime.
        /// </summary>
        public void ViewSizeChanged()
        {
            UpdateVoltageGraphView();
            UpdateCurrentGraphView();
            DrawVoltageLine();
            DrawCurrentLine();
        }

        /// <summary>
        /// Fills the voltage axis labels, the seven x-axis time labels and the sizes and margins of
        /// the voltage plot.
        /// </summary>
        public void UpdateVoltageGraphView()
        {
            // The scale list needs at least three entries; Voltage1 takes the last one and
            // Voltage3 the first.
            List<string> voltageScale = GraphicService.GetYAxisScaleListForVoltageGraph();
            Voltage1 = voltageScale[2];
            Voltage2 = voltageScale[1];
            Voltage3 = voltageScale[0];

            List<string> timeInfo = new List<string>();
            DateTime now = localGraphInfo.latestTime;
            // Logging cycle in seconds; a 3600-second cycle switches the labels to month/day
            // because the plotted span then covers days.
            int interval = ProjectDataService.GraphLoggingCycleTime;
            if (interval == 60 * 60)
            {
                // j runs from 6 down to 0, giving seven labels oldest first; each step goes back
                // 60 samples of interval seconds. Example: interval 3600 and j = 6 go back 6 * 60
                // * 3600 = 1,296,000 s, which is 15 days.
                for (int j = xAxisCount; j >= 0; --j)
                {
                    timeInfo.Add((now.AddSeconds(-j * 60 * interval).ToString("M/d")));
                }
            }
            else
            {
                for (int j = xAxisCount; j >= 0; --j)
                {
                    // Example: interval 10 and j = 6 go back 3600 s, so the first label is one
                    // hour before latestTime.
                    timeInfo.Add((now.AddSeconds(-j * 60 * interval).ToString("HH:mm:ss")));
                }
            }
            // Both branches add exactly seven entries, one per TimeInfo property.
            TimeInfo1 = timeInfo[0];
            TimeInfo2 = timeInfo[1];
            TimeInfo3 = timeInfo[2];
            TimeInfo4 = timeInfo[3];
            TimeInfo5 = timeInfo[4];
            TimeInfo6 = timeInfo[5];
            TimeInfo7 = timeInfo[6];

            /////////////////////////////////////////////////Grapg Display////////////////////////////////////
            GraphWidth = xAxis * displayRatio;
            // At ratio 1.5 the plot is 540 by 270.
            GraphHeight = yAxis * displayRatio;
            // At ratio 1 the left margin is 59 and the voltage top margin 89, one unit less than a
            // block.
            WidthMargin = new Thickness(xMargin * displayRatio - 1, 0, 0, 0);
            VoltageHeightMargin = new Thickness(0, yVoltageMargin * displayRatio - 1, 0, 0);
            // 420 and 210 are the axis lengths plus one block (360 + 60, 180 + 30), scaled by the
            // ratio.
            GraphXParamWidth = 420 * displayRatio;
            GraphYVoltageParamHeight = 210 * displayRatio;
            GraphXBlockSize = xMargin * displayRatio;
            GraphYVoltageBlockSize = yVoltageMargin * displayRatio;
            // The x-label offset adds an unscaled 30 (yCurrentMargin) to the scaled height, giving
            // 210 at ratio 1 and 300 at ratio 1.5.
            XParamMargin = new Thickness(0, GraphHeight + yCurrentMargin, 0, 0);
            // Y labels sit left of the plot through a right margin of the plot width plus 50; the
            // name margin also starts 50 units further left.
            YVoltageParamMargin = new Thickness(0, 0, GraphWidth + 50, 0);
            YVoltageParamNameMargin = new Thickness(-50, 0, GraphWidth + xMargin, 0);
        }

        /// <summary>
        /// Current counterpart of the voltage layout; it writes the same shared width, height and
        /// x-axis values, which raise no notifications the second time because the setters skip
        /// equal values.
        /// </summary>
        public void UpdateCurrentGraphView()
        {
            // The current scale list needs at least seven entries; Current1 takes index 6 and
            // Current7 index 0.
            List<string> currentScale = GraphicService.GetYAxisScaleListForCurrentGraph();
            Current1 = currentScale[6];
            Current2 = currentScale[5];
            Current3 = currentScale[4];
            Current4 = currentScale[3];
            Current5 = currentScale[2];
            Current6 = currentScale[1];
            Current7 = currentScale[0];

            GraphWidth = xAxis * displayRatio;
            GraphHeight = yAxis * displayRatio;
            WidthMargin = new Thickness(xMargin * displayRatio - 1, 0, 0, 0);
            // At ratio 1 the current grid block is 30 tall with a top margin of 29.
            CurrentHeightMargin = new Thickness(0, yCurrentMargin * displayRatio - 1, 0, 0);
            GraphXParamWidth = 420 * displayRatio;
            GraphYCurrentParamHeight = 210 * displayRatio;
            GraphXBlockSize = xMargin * displayRatio;
            GraphYCurrentBlockSize = yCurrentMargin * displayRatio;
            XParamMargin = new Thickness(0, GraphHeight + yCurrentMargin, 0, 0);
            YCurrentParamMargin = new Thickness(0, 0, GraphWidth + 50, 0);
            YCurrentParamNameMargin = new Thickness(-50, 0, GraphWidth + xMargin, 0);
        }

        /// <summary>
        /// Rebuilds the voltage trace from cached samples, newest at the right edge; null data
        /// leaves the list empty.
        /// </summary>
        public void DrawVoltageLine()
        {
            VoltageLineList.Clear();
            if (localGraphInfo.data == null) return;
            // An empty sample list also leaves the collection empty.
            if (localGraphInfo.data.Count > 0)
            {
                // A single sample becomes a zero-length segment at the right edge so its point and
                // tooltip still show.
                if (localGraphInfo.data.Count == 1)
                {
                    MyLine line = new MyLine();
                    // A value of 1 maps to the top edge and 0 to the bottom because screen y grows
                    // downward. Example: voltage 0.25 at ratio 1 gives y = 0.75 * 180 = 135.
                    line.From = new Point(xAxis * displayRatio, (1 - localGraphInfo.data[0].voltage) * yAxis * displayRatio);
                    line.To = new Point(xAxis * displayRatio, (1 - localGraphInfo.data[0].voltage) * yAxis * displayRatio);
                    line.ToolTip = localGraphInfo.data[0].voltToolTip;
                    VoltageLineList.Add(line);
                }
                else
                {
                    // N samples give N - 1 segments joining sample j to j + 1; sample j sits at x
                    // = (360 - j) * ratio, so data[0] is at the right edge. Example: at ratio 1
                    // the segment for j = 2 runs from x 358 to 357.
                    for (int j = 0; j < localGraphInfo.data.Count - 1; ++j)
                    {
                        MyLine line = new MyLine();
                        line.From = new Point((dataMax - j) * displayRatio, (1 - localGraphInfo.data[j].voltage) * yAxis * displayRatio);
                        line.To = new Point((dataMax - (j + 1)) * displayRatio, (1 - localGraphInfo.data[j + 1].voltage) * yAxis * displayRatio);
                        // Each segment carries the tooltip of its right-hand, newer end.
                        line.ToolTip = localGraphInfo.data[j].voltToolTip;
                        VoltageLineList.Add(line);
                    }
                }
            }
        }

        /// <summary>
        /// Same scheme as DrawVoltageLine applied twice, to current and to peak hold current; both
        /// lists are cleared first so they always reflect the same sample set.
        /// </summary>
        public void DrawCurrentLine()
        {
            CurrentLineList.Clear();
            PeakHoldCurrentLineList.Clear();
            if (localGraphInfo.data == null) return;
            if (localGraphInfo.data.Count > 0)
            {
                if (localGraphInfo.data.Count == 1)
                {
                    MyLine line = new MyLine();
                    line.From = new Point(xAxis * displayRatio, (1 - localGraphInfo.data[0].current) * yAxis * displayRatio);
                    line.To = new Point(xAxis * displayRatio, (1 - localGraphInfo.data[0].current) * yAxis * displayRatio);
                    line.ToolTip = localGraphInfo.data[0].currToolTip;
                    CurrentLineList.Add(line);

                    // Peak hold gets its own zero-length segment in its own collection.
                    MyLine line1 = new MyLine();
                    line1.From = new Point(xAxis * displayRatio, (1 - localGraphInfo.data[0].peakcurrent) * yAxis * displayRatio);
                    line1.To = new Point(xAxis * displayRatio, (1 - localGraphInfo.data[0].peakcurrent) * yAxis * displayRatio);
                    line1.ToolTip = localGraphInfo.data[0].peakToolTip;
                    PeakHoldCurrentLineList.Add(line1);
                }
                else
                {
                    for (int j = 0; j < localGraphInfo.data.Count - 1; ++j)
                    {
                        MyLine line = new MyLine();
                        line.From = new Point((dataMax - j) * displayRatio, (1 - localGraphInfo.data[j].current) * yAxis * displayRatio);
                        line.To = new Point((dataMax - (j + 1)) * displayRatio, (1 - localGraphInfo.data[j + 1].current) * yAxis * displayRatio);
                        line.ToolTip = localGraphInfo.data[j].currToolTip;
                        CurrentLineList.Add(line);
                    }

                    // Second pass over the same samples for the peak hold trace, so both lists end
                    // with N - 1 segments.
                    for (int j = 0; j < localGraphInfo.data.Count - 1; ++j)
                    {
                        MyLine line1 = new MyLine();
                        line1.From = new Point((dataMax - j) * displayRatio, (1 - localGraphInfo.data[j].peakcurrent) * yAxis * displayRatio);
                        line1.To = new Point((dataMax - (j + 1)) * displayRatio, (1 - localGraphInfo.data[j + 1].peakcurrent) * yAxis * displayRatio);
                        line1.ToolTip = localGraphInfo.data[j].peakToolTip;
                        PeakHoldCurrentLineList.Add(line1);
                    }
                }
            }
        }
    }
}
