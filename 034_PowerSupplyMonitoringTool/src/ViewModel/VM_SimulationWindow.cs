/*
 * Receives updates through VM_DetailMainWindow.SimulationWindowEnvent, which supplies the display
 * ratio and an update type. On the init type it reloads the product list and selected index from
 * GraphicService, then re-announces the chart size and runs Update. Update asks GraphicService for
 * the derating state and shows the circles, the wait icon or the warning icon to match. When the
 * chart is shown, it places two circles: one for the current data and one for the simulation data.
 * Picking another product passes the index to GraphicService and runs Update again.
 */
using System.Windows;
using Power_Supply_Monitoring_Tool.Model;

namespace Power_Supply_Monitoring_Tool.ViewModel
{
    /// <summary>
    /// SimulationWindowのViewModel: the operating point of the selected unit on its derating
    /// chart, and the same current on another model (picked in the combo box) beside it.
    /// </summary>
    class VM_SimulationWindow : ViewModelBase
    {
        // Chart size at display ratio 1 (as on the derating page).
        private const double xAxis = 330.0;
        private const double yAxis = 300.0;
        /// <summary>
        /// Circle size at ratio 1; Place scales it and subtracts half of it so the circle is
        /// centred on the point.
        /// </summary>
        private const double circle = 55.0;

        /// <summary>
        /// Set by the event before Update runs, so GraphWidth, GraphHeight and Place always use the
        /// ratio just received.
        /// </summary>
        private double displayRatio = 1.0;
        private string[] _productNameList_ = new string[0];
        private int _selectedIndex_;
        private string _currentValue_ = "";
        private string _simulateValue_ = "";
        private Thickness _nowMargin_;
        private Thickness _simMargin_;
        /// <summary>
        /// All three start hidden until the first Update picks which one to show.
        /// </summary>
        private Visibility _circleVisible_ = Visibility.Hidden;
        private Visibility _stayVisible_ = Visibility.Hidden;
        private Visibility _warnVisible_ = Visibility.Hidden;
        private string _message_ = "";

        public VM_SimulationWindow()
        {
            VM_DetailMainWindow.SimulationWindowEnvent += (ratio, type) =>
            {
                displayRatio = ratio;
                if (type == WindowUpdateType.InitEvent)
                {
                    DropDownListInformation list = GraphicService.GetProductNameList();
                    ProductNameList = list.item;
                    _selectedIndex_ = list.selectedIndex;
                    RaisePropertyChanged("SelectedIndex");
                }
                // GraphWidth and GraphHeight are computed from displayRatio, so they need an
                // explicit notice whenever the ratio changes.
                RaisePropertyChanged("GraphWidth");
                RaisePropertyChanged("GraphHeight");
                Update();
            };
        }

        public string[] ProductNameList { get { return _productNameList_; } private set { _productNameList_ = value; RaisePropertyChanged("ProductNameList"); } }
        public int SelectedIndex
        {
            get { return _selectedIndex_; }
            set
            {
                _selectedIndex_ = value;
                RaisePropertyChanged("SelectedIndex");
                // A negative index is stored and announced but never sent to GraphicService.
                if (value >= 0)
                {
                    GraphicService.SetProductNameListIndex(value);
                    Update();
                }
            }
        }
        /// <summary>
        /// At ratio 1.5 the chart is 330 × 1.5 = 495 wide and 300 × 1.5 = 450 high.
        /// </summary>
        public double GraphWidth { get { return xAxis * displayRatio; } }
        public double GraphHeight { get { return yAxis * displayRatio; } }
        public string CurrentValue { get { return _currentValue_; } private set { _currentValue_ = value; RaisePropertyChanged("CurrentValue"); } }
        public string SimulateValue { get { return _simulateValue_; } private set { _simulateValue_ = value; RaisePropertyChanged("SimulateValue"); } }
        public Thickness NowCircleMargin { get { return _nowMargin_; } private set { _nowMargin_ = value; RaisePropertyChanged("NowCircleMargin"); } }
        public Thickness SimCircleMargin { get { return _simMargin_; } private set { _simMargin_ = value; RaisePropertyChanged("SimCircleMargin"); } }
        public Visibility CircleVisible { get { return _circleVisible_; } private set { _circleVisible_ = value; RaisePropertyChanged("CircleVisible"); } }
        public Visibility StayIconVisible { get { return _stayVisible_; } private set { _stayVisible_ = value; RaisePropertyChanged("StayIconVisible"); } }
        public Visibility WarnIconVisible { get { return _warnVisible_; } private set { _warnVisible_ = value; RaisePropertyChanged("WarnIconVisible"); } }
        public string ResultMessage { get { return _message_; } private set { _message_ = value; RaisePropertyChanged("ResultMessage"); } }

        /// <summary>
        /// Loads the wait animation into the hosted PictureBox, as the derating page does.
        /// </summary>
        public void WindowsFormsHost_Loaded(object sender, RoutedEventArgs e)
        {
            // The sender must be a WindowsFormsHost whose Child is a PictureBox, or the casts
            // throw.
            System.Windows.Forms.PictureBox pictureBox = (System.Windows.Forms.PictureBox)((System.Windows.Forms.Integration.WindowsFormsHost)sender).Child;
            pictureBox.Image = System.Drawing.Image.FromFile(System.IO.Path.Combine(App.getInstallPath(), "Image", "Icon_Wait.gif"));
        }

        private void Update()
        {
            DeratingState state = GraphicService.GetStateDeratingGraph();
            // At most one of the three visuals is visible; any other state hides all three.
            CircleVisible = state == DeratingState.IndicateGraph ? Visibility.Visible : Visibility.Hidden;
            StayIconVisible = state == DeratingState.DontShowGraph_Wait ? Visibility.Visible : Visibility.Hidden;
            WarnIconVisible = state == DeratingState.DontShowGraph_Warning ? Visibility.Visible : Visibility.Hidden;
            ResultMessage = GraphicService.GetMessageForDeratingGraph();
            // Outside IndicateGraph the texts are cleared, but the circle margins keep their last
            // values.
            if (state != DeratingState.IndicateGraph)
            {
                CurrentValue = "";
                SimulateValue = "";
                return;
            }
            DeratingInformation now = GraphicService.GetDeratingData();
            DeratingInformation sim = GraphicService.GetSimulationData();
            // For example, a loadFactor of 0.5 gives 0.5 × 120 = 60, shown as "60.0 %".
            CurrentValue = (now.loadFactor * 120).ToString("F1") + " %";
            SimulateValue = (sim.loadFactor * 120).ToString("F1") + " %";
            NowCircleMargin = Place(now);
            SimCircleMargin = Place(sim);
        }

        /// <summary>
        /// Centres the circle on the point: temperature along x, load factor up the y axis.
        /// </summary>
        private Thickness Place(DeratingInformation point)
        {
            double size = circle * displayRatio;
            // Both values are scaled by the chart size, and y is flipped so that loadFactor 1 sits
            // at the top. Example at ratio 1, temperature 0.5 and loadFactor 0.75: the circle is
            // 55, so left = 165 − 27.5 = 137.5 and top = 75 − 27.5 = 47.5.
            return new Thickness(point.temperature * GraphWidth - size / 2, (1.0 - point.loadFactor) * GraphHeight - size / 2, 0.0, 0.0);
        }
    }
}
