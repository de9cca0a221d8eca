using System.Collections.ObjectModel;
using Power_Supply_Monitoring_Tool.Model;

namespace Power_Supply_Monitoring_Tool.ViewModel
{
    /// <summary>
    /// OperateWindowのViewModel: the units of the selected group with their latest values, each
    /// on the alarm background when it breaks its threshold.
    /// </summary>
    class VM_OperateWindow : ViewModelBase
    {
        private const string pNormalPath = "../Image/表示_運用_値表示_.png";
        private const string pWarnPath = "../Image/表示_運用_値表示_アラーム.png";

        /// <summary>
        /// One unit: name, the 5 values (voltage, current, peak current, replacement, operating
        /// time), their thresholds and backgrounds.
        /// </summary>
        public class UnitItem
        {
            public string Name { get; set; }
            public string[] Values { get; set; }
            public string[] Thresholds { get; set; }
            public string[] Backs { get; set; }
        }

        private ObservableCollection<UnitItem> _units_ = new ObservableCollection<UnitItem>();

        public VM_OperateWindow()
        {
            ProjectDataService.PropertyChangeLogging += Update;
            VM_MainWindow.TreeSelectOperateDispEvent += Update;
        }

        public ObservableCollection<UnitItem> Units { get { return _units_; } private set { _units_ = value; RaisePropertyChanged("Units"); } }

        public void Update()
        {
            var units = new ObservableCollection<UnitItem>();
            foreach (VariableInformation info in ProjectDataService.GetDeviceValiable())
            {
                var item = new UnitItem { Name = info.name, Values = new string[5], Thresholds = info.threshold.ToArray(), Backs = new string[5] };
                for (int i = 0; i < 5; i++)
                {
                    item.Values[i] = info.valiable[i].value;
                    item.Backs[i] = info.valiable[i].isError ? pWarnPath : pNormalPath;
                }
                units.Add(item);
            }
            Units = units;
        }
    }
}
