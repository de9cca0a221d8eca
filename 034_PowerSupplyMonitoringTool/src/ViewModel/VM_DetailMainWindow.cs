/*
 * Keeps track of which detail view is active and of the display scale, and relays update requests
 * to that view through three static events. Events from VM_MainWindow (window selection, tree
 * selection, logging and derating changes) become calls to SendNotificationInfo with the current
 * DisplayInfo. SendNotificationInfo picks the event for that view and filters the update types it
 * takes. DisplaySizeChanged derives displayRatio from the window size and broadcasts a size change
 * when the ratio moves. The static events are shared by every instance, so every subscribed view
 * model receives each broadcast.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace Power_Supply_Monitoring_Tool.ViewModel
{
    /// <summary>
    /// class VM_DetailMainWindow
    /// </summary>
    class VM_DetailMainWindow : ViewModelBase
    {
        /// <summary>
        /// The values match the integers held in DisplayInfo; any other number matches no case and
        /// sends nothing.
        /// </summary>
        private enum DisplayName
        {
            DeratingWindow = 0,
            SimulationWindow = 1,
            GraphWindow = 2
        }

        /// <summary>
        /// Base window size at which displayRatio is 1.0. The ratio is recomputed unless the size
        /// equals this on both axes and the ratio is already 1.0.
        /// </summary>
        const double oriWidth = 822.0;
        const double oriHeight = 612.0;
        const double oriRatio = 1.0;
        /// <summary>
        /// Current scale, passed with every broadcast; DisplaySizeChanged keeps it at 1.0 or above.
        /// </summary>
        double displayRatio = 1.0;

        private int _displayInfo;
        public int DisplayInfo
        {
            get { return _displayInfo; }
            set
            {
                if (_displayInfo != value)
                {
                    _displayInfo = value;
                    base.RaisePropertyChanged("DisplayInfo");
                }
                // Sends InitEvent on every assignment, even when the value is unchanged, so
                // reselecting the same view reinitialises it.
                SendNotificationInfo(_displayInfo, WindowUpdateType.InitEvent);
            }
        }
        private int DeviceInfo { get; set; }

        
        public delegate void DeratingWindowDisplayEnventHandler(double displayRatio, WindowUpdateType type);
        public static event DeratingWindowDisplayEnventHandler DeratingWindowEnvent;

        public delegate void GraphWindowDisplayEnventHandler(double displayRatio, WindowUpdateType type);
        public static event GraphWindowDisplayEnventHandler GraphWindowEnvent;

        public delegate void SimulationWindowDisplayEnventHandler(double displayRatio, WindowUpdateType type);
        public static event SimulationWindowDisplayEnventHandler SimulationWindowEnvent;
        
        public VM_DetailMainWindow()
        {
            VM_MainWindow.DetailMainWindowDispEvent += new VM_MainWindow.DetailWindowDispEventHandler(
                (int windowType) =>
                {
                    InitDetailDisplay(windowType);
                }
            );

            VM_MainWindow.TreeSelectDetailDispEvent += new VM_MainWindow.TreeSelectDetailEventHandler(
                () =>
                {
                    // Tree selection reinitialises the view already shown by reassigning
                    // DisplayInfo.
                    InitDetailDisplay(DisplayInfo);
                }
            );

            VM_MainWindow.PropertyChangeLoggingEvent_Detail += new VM_MainWindow.LoggingEventHandler(
                () =>
                {
                    SendNotificationInfo(DisplayInfo, WindowUpdateType.LoggingEvent);
                }
            );

            VM_MainWindow.PropertyChangeDeratingEvent += new VM_MainWindow.DeratingEventHandler(
                () =>
                {
                    SendNotificationInfo(DisplayInfo, WindowUpdateType.DeratingEvent);
                }
            );
        }

        /// <summary>
        /// 画面の初期表示
        /// </summary>
        public void InitDetailDisplay(int viewInfo)
        {
            DisplayInfo = viewInfo;
        }

        /// <summary>
        /// The derating view receives every update type, the simulation view every type except
        /// LoggingEvent, and the graph view every type except DeratingEvent.
        /// </summary>
        private void SendNotificationInfo(int displayInfo, WindowUpdateType type)
        {
            switch (displayInfo)
            {
                case (int)DisplayName.DeratingWindow:
                    DeratingWindowEnvent(displayRatio, type);
                    break;

                case (int)DisplayName.SimulationWindow:
                    if (type != WindowUpdateType.LoggingEvent)
                    {
                        SimulationWindowEnvent(displayRatio, type);
                    }
                    break;

                case (int)DisplayName.GraphWindow:
                    if (type != WindowUpdateType.DeratingEvent)
                    {
                        GraphWindowEnvent(displayRatio, type);
                    }
                    break;
            }
        }

        /// <summary>
        /// Raises InitEvent directly, bypassing DisplayInfo and the type filters.
        /// </summary>
        public void DisplayDeratingWindow()
        {
            DeratingWindowEnvent(displayRatio, WindowUpdateType.InitEvent);
        }

        public void DisplayGraphWindow()
        {
            GraphWindowEnvent(displayRatio, WindowUpdateType.InitEvent);
        }

        public void DisplaySimulationWindow()
        {
            SimulationWindowEnvent(displayRatio, WindowUpdateType.InitEvent);
        }


        /// <summary>
        /// Each update type is forwarded unchanged for the current DisplayInfo.
        /// </summary>
        public void WindowUpdate(WindowUpdateType updateType)
        {
            switch (updateType)
            {
                case WindowUpdateType.InitEvent:
                    SendNotificationInfo(DisplayInfo, WindowUpdateType.InitEvent);
                    break;

                case WindowUpdateType.DisplaySizeChangedEvent:
                    SendNotificationInfo(DisplayInfo, WindowUpdateType.DisplaySizeChangedEvent);
                    break;

                case WindowUpdateType.LoggingEvent:
                    SendNotificationInfo(DisplayInfo, WindowUpdateType.LoggingEvent);
                    break;

                case WindowUpdateType.DeratingEvent:
                    SendNotificationInfo(DisplayInfo, WindowUpdateType.DeratingEvent);
                    break;
            }
        }

        /// <summary>
        /// 画面サイズ変更時にサイズ比率を変更する
        /// </summary>
        public void DisplaySizeChanged(object sender, SizeChangedEventArgs e)
        {
            double newHeight = 0.0;

            var tempRatio = displayRatio;
            double width = 1.0;
            double height = 1.0;
            // Each axis ratio is rounded to one decimal and floored at 1.0, and the smaller one
            // wins. For example, 1233 by 918 gives 1.5 and 1.5, so 1.5; 1644 by 612 gives 2.0 and
            // 1.0, so 1.0; any window smaller than 822 by 612 gives 1.0.
            if (e.WidthChanged || e.HeightChanged)
            {
                // Skipped only when the size equals the base size and the ratio is already 1.0.
                if (oriWidth != e.NewSize.Width || oriHeight != e.NewSize.Height || displayRatio != oriRatio)
                {
                    var newWidth = e.NewSize.Width;
                    newHeight = e.NewSize.Height;

                    var widthRatio = Math.Round((newWidth / oriWidth),1);
                    var heightRatio = Math.Round((newHeight / oriHeight), 1);
                    
                    if(widthRatio <= oriRatio)
                    {
                        width = oriRatio;
                    }
                    else
                    {
                        width = widthRatio;
                    }

                    if(heightRatio <= oriRatio)
                    {
                        height = oriRatio;
                    }
                    else
                    {
                        height = heightRatio;
                    }
                    
                    if(width >= height)
                    {
                        displayRatio = height;
                    }
                    else
                    {
                        displayRatio = width;
                    }
                        
                    // Views are notified only when the ratio changed and
                    // ProjectDataService.LogDeviceTreeIndex is not -1. Otherwise displayRatio
                    // changes silently and reaches the views with the next broadcast.
                    if(tempRatio != displayRatio
                       && Model.ProjectDataService.LogDeviceTreeIndex != -1)
                    {
                        WindowUpdate(WindowUpdateType.DisplaySizeChangedEvent);
                    }
                }
            }
        }
    }
}
