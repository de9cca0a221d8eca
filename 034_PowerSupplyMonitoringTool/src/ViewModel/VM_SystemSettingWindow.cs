/*
 * Backs the system settings dialog. InitSystemSettingView, shaped as a routed event handler, loads
 * the read-cycle list, the save-cycle list and the password from ProjectDataService into bindable
 * properties. The OK command checks the password and then the read cycle, stores the save-cycle
 * index and closes the window; either failed check shows an error and keeps the window open.
 * Cancel closes without passing anything to ProjectDataService. Both commands expect the Window
 * itself as their parameter.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Interactivity;
using Power_Supply_Monitoring_Tool.Model;

namespace Power_Supply_Monitoring_Tool.ViewModel
{
    class VM_SystemSettingWindow : ViewModelBase
    {
        //----------------------------------------------------
        //ログ読取り周期
        //----------------------------------------------------
        private ObservableCollection<ComboBoxItem> _loggingCycleList;
        /// <summary>
        /// Replaced as a whole in InitSystemSettingView; assigning a new collection raises the
        /// change, so the combo box rebinds.
        /// </summary>
        public ObservableCollection<ComboBoxItem> LoggingCycleList
        {
            get { return _loggingCycleList; }
            set
            {
                if (_loggingCycleList != value)
                {
                    _loggingCycleList = value;
                    this.RaisePropertyChanged("LoggingCycleList");
                }
            }
        }
        private int _loggingCycleSelect;
        /// <summary>
        /// Position in LoggingCycleList, equal to the item's ID; passed to CheckInputLoggingCycle
        /// on OK.
        /// </summary>
        public int LoggingCycleSelect
        {
            get { return _loggingCycleSelect; }
            set
            {
                if (_loggingCycleSelect != value)
                {
                    _loggingCycleSelect = value;
                    this.RaisePropertyChanged("LoggingCycleSelect");
                }
            }
        }
        private DropDownListInformation loggingCycleInfo = new DropDownListInformation();


        //----------------------------------------------------
        //ログ保存周期
        //----------------------------------------------------
        private ObservableCollection<ComboBoxItem> _logginSaveCycleList;
        public ObservableCollection<ComboBoxItem> LogginSaveCycleList
        {
            get { return _logginSaveCycleList; }
            set
            {
                if (_logginSaveCycleList != value)
                {
                    _logginSaveCycleList = value;
                    this.RaisePropertyChanged("LogginSaveCycleList");
                }
            }
        }
        private int _loggingSaveCycleSelect;
        /// <summary>
        /// Passed to SetLoggingSaveCycleListIndex only after both checks on OK succeed.
        /// </summary>
        public int LoggingSaveCycleSelect
        {
            get { return _loggingSaveCycleSelect; }
            set
            {
                if (_loggingSaveCycleSelect != value)
                {
                    _loggingSaveCycleSelect = value;
                    this.RaisePropertyChanged("LoggingSaveCycleSelect");
                }
            }
        }
        private DropDownListInformation loggingSaveCycleInfo = new DropDownListInformation();


        //----------------------------------------------------
        //パスワード
        //----------------------------------------------------
        private string _setPassword = "";
        public string SetPassword
        {
            get { return _setPassword; }
            set
            {
                if (_setPassword != value)
                {
                    _setPassword = value;
                    this.RaisePropertyChanged("SetPassword");
                }
            }
        }


        //----------------------------------------------------
        //OKボタン
        //----------------------------------------------------
        public ICommand OKButtonExecute { get; private set; }


        //----------------------------------------------------
        //キャンセルボタン
        //----------------------------------------------------
        public ICommand CancelButtonExecute { get; private set; }


        public VM_SystemSettingWindow()
        {
            // The command parameter is cast to Window, so the binding must pass the dialog itself;
            // any non-Window parameter throws InvalidCastException.
            this.OKButtonExecute = CreateCommand((v) => OKButtonClickEvent((Window)v), null);
            this.CancelButtonExecute = CreateCommand((v) => CancelButtonClickEvent((Window)v), null);
        }

        public void InitSystemSettingView(object sender, RoutedEventArgs e)
        {
            //----------------------------
            //ログ読取り周期コンボボックス
            //----------------------------
            //情報取得
            loggingCycleInfo = ProjectDataService.GetLoggingCycleList();
            //コンボボックス情報取得
            this.LoggingCycleList = new ObservableCollection<ComboBoxItem>();
            // IDs are list positions, so an item's ID equals its selection index; each list is
            // filled before its selected index is set, so the index refers to an existing item.
            for (int i = 0; i < loggingCycleInfo.item.Length; i++)
            {
                ComboBoxItem item = new ComboBoxItem { ID = i, ItemName = loggingCycleInfo.item[i] };
                this.LoggingCycleList.Add(item);
            }
            //コンボボックスの選択状態になるように設定
            this.LoggingCycleSelect = loggingCycleInfo.selectedIndex;


            //---------------------------
            //ログ保存周期コンボボックス
            //---------------------------
            //情報取得
            loggingSaveCycleInfo = ProjectDataService.GetLoggingFileSaveCycleList();
            //コンボボックス情報取得
            this.LogginSaveCycleList = new ObservableCollection<ComboBoxItem>();
            for (int i = 0; i < loggingSaveCycleInfo.item.Length; i++)
            {
                ComboBoxItem item = new ComboBoxItem { ID = i, ItemName = loggingSaveCycleInfo.item[i] };
                this.LogginSaveCycleList.Add(item);
            }
            //コンボボックスの選択状態になるように設定
            this.LoggingSaveCycleSelect = loggingSaveCycleInfo.selectedIndex;


            //-------------------------
            //パスワード
            //-------------------------
            this.SetPassword = ProjectDataService.Pasword;
        }

        private void OKButtonClickEvent(Window _window)
        {
            // Looked up by name in the logical tree; when no element has that name, box is null
            // and the focus step is skipped.
            TextBox box = (TextBox)LogicalTreeHelper.FindLogicalNode(_window, "passwordBox");

            //入力パスワードチェック
            if (!ProjectDataService.CheckInputPassword(this.SetPassword))
            {
                MessageBox.Show(Properties.Resources.MsgSysSettingError, Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                if (box != null)
                {
                    box.Focus();
                }
                return;
            }


            //ログ読取り周期入力チェック
            if (!ProjectDataService.CheckInputLoggingCycle(this.LoggingCycleSelect))
            {
                // On a rejected read cycle the save-cycle index is not stored and the window stays
                // open.
                MessageBox.Show(Properties.Resources.LoggingSetError, Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            else
            {
                ProjectDataService.SetLoggingSaveCycleListIndex(this.LoggingSaveCycleSelect);
            }

            _window.Close();
        }

        private void CancelButtonClickEvent(Window _window)
        {
            _window.Close();
        }


        /// <summary>
        /// Inside this view model the name ComboBoxItem means this nested class, not the WPF
        /// control from System.Windows.Controls, so the collections hold plain ID/name pairs.
        /// </summary>
        public class ComboBoxItem : ViewModelBase
        {
            private int _id;
            private string _itemName;

            public int ID
            {
                get { return _id; }
                set
                {
                    // The setters raise PropertyChanged only when the value actually changes.
                    if (_id != value)
                    {
                        _id = value;
                        this.RaisePropertyChanged("ID");
                    }
                }
            }

            public string ItemName
            {
                get { return _itemName; }
                set
                {
                    if (_itemName != value)
                    {
                        _itemName = value;
                        this.RaisePropertyChanged("ItemName");
                    }
                }
            }
        }
    }
}
