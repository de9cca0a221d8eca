using System.Windows;
using System.Windows.Input;
using Power_Supply_Monitoring_Tool.Model;
using Power_Supply_Monitoring_Tool.Properties;

namespace Power_Supply_Monitoring_Tool.ViewModel
{
    /// <summary>
    /// EditModeWindowのViewModelクラス
    /// </summary>
    class VM_EditModeWindow : ViewModelBase
    {
#region --- Constant  ---
        /// <summary>
        /// 各入力テキストの名前に含まれる識別文字列
        /// </summary>
        private const string cstrVoltage        = "outVoltage";
        /// <summary>
        /// These identifiers are matched as case-sensitive substrings of a TextBox's Name in
        /// InputText_LostKeyboardFocus, tested in the order voltage, current, maxCurrent,
        /// replacement, operating, and the first match decides the input kind. A name such as
        /// "maxCurrent2" does not contain "outCurrent", so it reaches the maxCurrent test; a name
        /// that carried two identifiers would take the earlier one.
        /// </summary>
        private const string cstrCurrent        = "outCurrent";
        private const string cstrmaxCurrent     = "maxCurrent";
        private const string cstrReplacement    = "replacement";
        private const string cstrOperating      = "operating";
#endregion
#region --- Variable ---
        /// <summary>
        /// ユーザ操作種別
        /// </summary>
        public EditMode EditWindowMode = EditMode.New;
        /// <summary>
        /// 通信設定を行った電源ユニットのインデックス
        /// </summary>
        private int gIndex;
#region --- Property ---
        /// <summary>
        /// 入力種別
        /// </summary>
        public enum InputType
        {
            /// <summary>
            /// The numeric values 0 to 4 are cast to int and passed to
            /// ProjectDataService.CheckInputThreshold, and they equal the positions in
            /// ThresholdInformation.threshold that SupplySettingRefresh copies into the Voltage,
            /// Current, MaxCurrent, Replace and OpeTime properties, so reordering these members
            /// would pair an input with the wrong threshold.
            /// </summary>
            voltage         = 0,
            current,
            maxCurrent,
            replacement,
            operating,
        }
        /// <summary>
        /// ユーザ操作種別
        /// </summary>
        public enum EditMode
        {
            New,
            Edit,
        }
        #endregion
        /// <summary>
        /// Visibility
        /// </summary>
        private System.Windows.Visibility _isSupplyVisible1;
        /// <summary>
        /// Visibility's default value is Visible, so until the first refresh every unit panel and
        /// both guide messages are shown; SupplyVisibleSetting and SupplySettingRefresh then set
        /// each of them explicitly.
        /// </summary>
        private System.Windows.Visibility _isSupplyVisible2;
        private System.Windows.Visibility _isSupplyVisible3;
        private System.Windows.Visibility _isSupplyVisible4;
        private System.Windows.Visibility _isSupplyVisible5;
        private System.Windows.Visibility _isSupplyVisible6;
        private System.Windows.Visibility _isConnectMsgVisible;
        private System.Windows.Visibility _isInputMsgVisible;
        /// <summary>
        /// Commandクラスインスタンス
        /// </summary>
        private ICommand ConnectCommand1;
        /// <summary>
        /// Cache fields for ConnectDispCommand1 to 6; each stays null until its property is first
        /// read.
        /// </summary>
        private ICommand ConnectCommand2;
        private ICommand ConnectCommand3;
        private ICommand ConnectCommand4;
        private ICommand ConnectCommand5;
        private ICommand ConnectCommand6;
        /// <summary>
        /// Delegateの宣言及び定義
        /// </summary>
        public delegate void IpSettingEventHandler(int btnIndex);
        /// <summary>
        /// Event定義
        /// </summary>
        public static event IpSettingEventHandler IpSettingEvent;

        /// <summary>
        /// 装置表示
        /// </summary>
        public string supplyName1
        {
            // The identity properties (name, type, serial, IP) raise PropertyChanged only when the
            // new string differs, so a refresh that reloads identical data sends no notification
            // for them.
            get { return _supplyName1; }
            set
            {
                if (_supplyName1 != value)
                {
                    _supplyName1 = value;
                    RaisePropertyChanged("supplyName1");
                }
            }
        }
        public string supplyType1
        {
            get { return _supplyType1; }
            set
            {
                if (_supplyType1 != value)
                {
                    _supplyType1 = value;
                    RaisePropertyChanged("supplyType1");
                }
            }
        }
        public string supplySerial1
        {
            get { return _supplySerial1; }
            set
            {
                if (_supplySerial1 != value)
                {
                    _supplySerial1 = value;
                    RaisePropertyChanged("supplySerial1");
                }
            }
        }
        public string supplyIp1
        {
            get { return _supplyIp1; }
            set
            {
                if (_supplyIp1 != value)
                {
                    _supplyIp1 = value;
                    RaisePropertyChanged("supplyIp1");
                }
            }
        }
        public string supplyVoltage1
        {
            get { return _supplyVoltage1; }
            set
            {
                // Unlike the identity properties, the five threshold setters have no equality
                // check and raise PropertyChanged on every assignment, so each refresh or accepted
                // edit tells bound controls to re-read the value even when the string is
                // unchanged.
                _supplyVoltage1 = value;
                RaisePropertyChanged("supplyVoltage1");
            }
        }
        public string supplyCurrent1
        {
            get { return _supplyCurrent1; }
            set
            {
                _supplyCurrent1 = value;
                RaisePropertyChanged("supplyCurrent1");
            }
        }
        public string supplyMaxCurrent1
        {
            get { return _supplyMaxCurrent1; }
            set
            {
                _supplyMaxCurrent1 = value;
                RaisePropertyChanged("supplyMaxCurrent1");
            }
        }
        public string supplyReplace1
        {
            get { return _supplyReplace1; }
            set
            {
                _supplyReplace1 = value;
                RaisePropertyChanged("supplyReplace1");
            }
        }
        public string supplyOpeTime1
        {
            get { return _supplyOpeTime1; }
            set
            {
                _supplyOpeTime1 = value;
                RaisePropertyChanged("supplyOpeTime1");
            }
        }

        /// <summary>
        /// 装置表示
        /// </summary>
        public string supplyName2
        {
            // Slot 2 mirrors slot 1: it is filled from list position 1 in SupplySettingRefresh and
            // written by thresholdSet for supplyIndex 1.
            get { return _supplyName2; }
            set
            {
                if (_supplyName2 != value)
                {
                    _supplyName2 = value;
                    RaisePropertyChanged("supplyName2");
                }
            }
        }
        public string supplyType2
        {
            get { return _supplyType2; }
            set
            {
                if (_supplyType2 != value)
                {
                    _supplyType2 = value;
                    RaisePropertyChanged("supplyType2");
                }
            }
        }
        public string supplySerial2
        {
            get { return _supplySerial2; }
            set
            {
                if (_supplySerial2 != value)
                {
                    _supplySerial2 = value;
                    RaisePropertyChanged("supplySerial2");
                }
            }
        }
        public string supplyIp2
        {
            get { return _supplyIp2; }
            set
            {
                if (_supplyIp2 != value)
                {
                    _supplyIp2 = value;
                    RaisePropertyChanged("supplyIp2");
                }
            }
        }
        public string supplyVoltage2
        {
            get { return _supplyVoltage2; }
            set
            {
                _supplyVoltage2 = value;
                RaisePropertyChanged("supplyVoltage2");
            }
        }
        public string supplyCurrent2
        {
            get { return _supplyCurrent2; }
            set
            {
                _supplyCurrent2 = value;
                RaisePropertyChanged("supplyCurrent2");
            }
        }
        public string supplyMaxCurrent2
        {
            get { return _supplyMaxCurrent2; }
            set
            {
                _supplyMaxCurrent2 = value;
                RaisePropertyChanged("supplyMaxCurrent2");
            }
        }
        public string supplyReplace2
        {
            get { return _supplyReplace2; }
            set
            {
                _supplyReplace2 = value;
                RaisePropertyChanged("supplyReplace2");
            }
        }
        public string supplyOpeTime2
        {
            get { return _supplyOpeTime2; }
            set
            {
                _supplyOpeTime2 = value;
                RaisePropertyChanged("supplyOpeTime2");
            }
        }

        /// <summary>
        /// 装置表示
        /// </summary>
        public string supplyName3
        {
            // Slot 3 takes list position 2 and supplyIndex 2.
            get { return _supplyName3; }
            set
            {
                if (_supplyName3 != value)
                {
                    _supplyName3 = value;
                    RaisePropertyChanged("supplyName3");
                }
            }
        }
        public string supplyType3
        {
            get { return _supplyType3; }
            set
            {
                if (_supplyType3 != value)
                {
                    _supplyType3 = value;
                    RaisePropertyChanged("supplyType3");
                }
            }
        }
        public string supplySerial3
        {
            get { return _supplySerial3; }
            set
            {
                if (_supplySerial3 != value)
                {
                    _supplySerial3 = value;
                    RaisePropertyChanged("supplySerial3");
                }
            }
        }
        public string supplyIp3
        {
            get { return _supplyIp3; }
            set
            {
                if (_supplyIp3 != value)
                {
                    _supplyIp3 = value;
                    RaisePropertyChanged("supplyIp3");
                }
            }
        }
        public string supplyVoltage3
        {
            get { return _supplyVoltage3; }
            set
            {
                _supplyVoltage3 = value;
                RaisePropertyChanged("supplyVoltage3");
            }
        }
        public string supplyCurrent3
        {
            get { return _supplyCurrent3; }
            set
            {
                _supplyCurrent3 = value;
                RaisePropertyChanged("supplyCurrent3");
            }
        }
        public string supplyMaxCurrent3
        {
            get { return _supplyMaxCurrent3; }
            set
            {
                _supplyMaxCurrent3 = value;
                RaisePropertyChanged("supplyMaxCurrent3");
            }
        }
        public string supplyReplace3
        {
            get { return _supplyReplace3; }
            set
            {
                _supplyReplace3 = value;
                RaisePropertyChanged("supplyReplace3");
            }
        }
        public string supplyOpeTime3
        {
            get { return _supplyOpeTime3; }
            set
            {
                _supplyOpeTime3 = value;
                RaisePropertyChanged("supplyOpeTime3");
            }
        }

        /// <summary>
        /// 装置表示
        /// </summary>
        public string supplyName4
        {
            // Slot 4 takes list position 3 and supplyIndex 3.
            get { return _supplyName4; }
            set
            {
                if (_supplyName4 != value)
                {
                    _supplyName4 = value;
                    RaisePropertyChanged("supplyName4");
                }
            }
        }
        public string supplyType4
        {
            get { return _supplyType4; }
            set
            {
                if (_supplyType4 != value)
                {
                    _supplyType4 = value;
                    RaisePropertyChanged("supplyType4");
                }
            }
        }
        public string supplySerial4
        {
            get { return _supplySerial4; }
            set
            {
                if (_supplySerial4 != value)
                {
                    _supplySerial4 = value;
                    RaisePropertyChanged("supplySerial4");
                }
            }
        }
        public string supplyIp4
        {
            get { return _supplyIp4; }
            set
            {
                if (_supplyIp4 != value)
                {
                    _supplyIp4 = value;
                    RaisePropertyChanged("supplyIp4");
                }
            }
        }
        public string supplyVoltage4
        {
            get { return _supplyVoltage4; }
            set
            {
                _supplyVoltage4 = value;
                RaisePropertyChanged("supplyVoltage4");
            }
        }
        public string supplyCurrent4
        {
            get { return _supplyCurrent4; }
            set
            {
                _supplyCurrent4 = value;
                RaisePropertyChanged("supplyCurrent4");
            }
        }
        public string supplyMaxCurrent4
        {
            get { return _supplyMaxCurrent4; }
            set
            {
                _supplyMaxCurrent4 = value;
                RaisePropertyChanged("supplyMaxCurrent4");
            }
        }
        public string supplyReplace4
        {
            get { return _supplyReplace4; }
            set
            {
                _supplyReplace4 = value;
                RaisePropertyChanged("supplyReplace4");
            }
        }
        public string supplyOpeTime4
        {
            get { return _supplyOpeTime4; }
            set
            {
                _supplyOpeTime4 = value;
                RaisePropertyChanged("supplyOpeTime4");
            }
        }

        /// <summary>
        /// 装置表示
        /// </summary>
        public string supplyName5
        {
            // Slot 5 takes list position 4 and supplyIndex 4.
            get { return _supplyName5; }
            set
            {
                if (_supplyName5 != value)
                {
                    _supplyName5 = value;
                    RaisePropertyChanged("supplyName5");
                }
            }
        }
        public string supplyType5
        {
            get { return _supplyType5; }
            set
            {
                if (_supplyType5 != value)
                {
                    _supplyType5 = value;
                    RaisePropertyChanged("supplyType5");
                }
            }
        }
        public string supplySerial5
        {
            get { return _supplySerial5; }
            set
            {
                if (_supplySerial5 != value)
                {
                    _supplySerial5 = value;
                    RaisePropertyChanged("supplySerial5");
                }
            }
        }
        public string supplyIp5
        {
            get { return _supplyIp5; }
            set
            {
                if (_supplyIp5 != value)
                {
                    _supplyIp5 = value;
                    RaisePropertyChanged("supplyIp5");
                }
            }
        }
        public string supplyVoltage5
        {
            get { return _supplyVoltage5; }
            set
            {
                _supplyVoltage5 = value;
                RaisePropertyChanged("supplyVoltage5");
            }
        }
        public string supplyCurrent5
        {
            get { return _supplyCurrent5; }
            set
            {
                _supplyCurrent5 = value;
                RaisePropertyChanged("supplyCurrent5");
            }
        }
        public string supplyMaxCurrent5
        {
            get { return _supplyMaxCurrent5; }
            set
            {
                _supplyMaxCurrent5 = value;
                RaisePropertyChanged("supplyMaxCurrent5");
            }
        }
        public string supplyReplace5
        {
            get { return _supplyReplace5; }
            set
            {
                _supplyReplace5 = value;
                RaisePropertyChanged("supplyReplace5");
            }
        }
        public string supplyOpeTime5
        {
            get { return _supplyOpeTime5; }
            set
            {
                _supplyOpeTime5 = value;
                RaisePropertyChanged("supplyOpeTime5");
            }
        }

        /// <summary>
        /// 装置表示
        /// </summary>
        public string supplyName6
        {
            // Slot 6 is the last slot; it takes list position 5 and supplyIndex 5, and no property
            // exists for a seventh unit.
            get { return _supplyName6; }
            set
            {
                if (_supplyName6 != value)
                {
                    _supplyName6 = value;
                    RaisePropertyChanged("supplyName6");
                }
            }
        }
        public string supplyType6
        {
            get { return _supplyType6; }
            set
            {
                if (_supplyType6 != value)
                {
                    _supplyType6 = value;
                    RaisePropertyChanged("supplyType6");
                }
            }
        }
        public string supplySerial6
        {
            get { return _supplySerial6; }
            set
            {
                if (_supplySerial6 != value)
                {
                    _supplySerial6 = value;
                    RaisePropertyChanged("supplySerial6");
                }
            }
        }
        public string supplyIp6
        {
            get { return _supplyIp6; }
            set
            {
                if (_supplyIp6 != value)
                {
                    _supplyIp6 = value;
                    RaisePropertyChanged("supplyIp6");
                }
            }
        }
        public string supplyVoltage6
        {
            get { return _supplyVoltage6; }
            set
            {
                _supplyVoltage6 = value;
                RaisePropertyChanged("supplyVoltage6");
            }
        }
        public string supplyCurrent6
        {
            get { return _supplyCurrent6; }
            set
            {
                _supplyCurrent6 = value;
                RaisePropertyChanged("supplyCurrent6");
            }
        }
        public string supplyMaxCurrent6
        {
            get { return _supplyMaxCurrent6; }
            set
            {
                _supplyMaxCurrent6 = value;
                RaisePropertyChanged("supplyMaxCurrent6");
            }
        }
        public string supplyReplace6
        {
            get { return _supplyReplace6; }
            set
            {
                _supplyReplace6 = value;
                RaisePropertyChanged("supplyReplace6");
            }
        }
        public string supplyOpeTime6
        {
            get { return _supplyOpeTime6; }
            set
            {
                _supplyOpeTime6 = value;
                RaisePropertyChanged("supplyOpeTime6");
            }
        }

        /// <summary>
        /// 表示非表示設定プロパティ
        /// </summary>
        public System.Windows.Visibility isSupplyVisible1
        {
            get { return _isSupplyVisible1; }
            set
            {
                // Panel visibility setters notify only on a real change; they are always assigned
                // as a group by SupplyVisibleSetting through SupplyVisibility.
                if (_isSupplyVisible1 != value)
                {
                    _isSupplyVisible1 = value;
                    RaisePropertyChanged("isSupplyVisible1");
                }
            }
        }
        public System.Windows.Visibility isSupplyVisible2
        {
            get { return _isSupplyVisible2; }
            set
            {
                if (_isSupplyVisible2 != value)
                {
                    _isSupplyVisible2 = value;
                    RaisePropertyChanged("isSupplyVisible2");
                }
            }
        }
        public System.Windows.Visibility isSupplyVisible3
        {
            get { return _isSupplyVisible3; }
            set
            {
                if (_isSupplyVisible3 != value)
                {
                    _isSupplyVisible3 = value;
                    RaisePropertyChanged("isSupplyVisible3");
                }
            }
        }
        public System.Windows.Visibility isSupplyVisible4
        {
            get { return _isSupplyVisible4; }
            set
            {
                if (_isSupplyVisible4 != value)
                {
                    _isSupplyVisible4 = value;
                    RaisePropertyChanged("isSupplyVisible4");
                }
            }
        }
        public System.Windows.Visibility isSupplyVisible5
        {
            get { return _isSupplyVisible5; }
            set
            {
                if (_isSupplyVisible5 != value)
                {
                    _isSupplyVisible5 = value;
                    RaisePropertyChanged("isSupplyVisible5");
                }
            }
        }
        public System.Windows.Visibility isSupplyVisible6
        {
            get { return _isSupplyVisible6; }
            set
            {
                if (_isSupplyVisible6 != value)
                {
                    _isSupplyVisible6 = value;
                    RaisePropertyChanged("isSupplyVisible6");
                }
            }
        }
        /// <summary>
        /// 案内メッセージ表示非表示設定プロパティ
        /// </summary>
        public System.Windows.Visibility isConnectMsgVisible
        {
            get { return _isConnectMsgVisible; }
            set
            {
                // isConnectMsgVisible is written only by SupplySettingRefresh, while
                // isInputMsgVisible is also rewritten by thresholdSet after every accepted
                // threshold value.
                if (_isConnectMsgVisible != value)
                {
                    _isConnectMsgVisible = value;
                    RaisePropertyChanged("isConnectMsgVisible");
                }
            }
        }
        public System.Windows.Visibility isInputMsgVisible
        {
            get { return _isInputMsgVisible; }
            set
            {
                if (_isInputMsgVisible != value)
                {
                    _isInputMsgVisible = value;
                    RaisePropertyChanged("isInputMsgVisible");
                }
            }
        }
        /// <summary>
        /// 入力値フォーカスアウト
        /// </summary>
        public ICommand lostFocusCommand_vol1
        {
            get;
            private set;
        }
        /// <summary>
        /// 通信設定ボタン
        /// </summary>
        public ICommand ConnectDispCommand1
        {
            get
            {
                // The command is built on first read and cached, so every later read returns the
                // same instance; its lambda ignores the command parameter and passes a fixed
                // zero-based slot (0 here, up to 5 for ConnectDispCommand6) to
                // ConnectSettingButton_Click. That method selects the device in
                // ProjectDataService, asks the model to start communication settings, stores the
                // slot in gIndex and only then shows the connect window, so the close handler sees
                // this slot even if the close event fires before ShowConnectMainWindow returns.
                if (ConnectCommand1 == null)
                {
                    ConnectCommand1 = new _DelegateCommand(param => ConnectSettingButton_Click(0), null);
                }
                return ConnectCommand1;
            }
        }
        public ICommand ConnectDispCommand2
        {
            get
            {
                if (ConnectCommand2 == null)
                {
                    ConnectCommand2 = new _DelegateCommand(param => ConnectSettingButton_Click(1), null);
                }
                return ConnectCommand2;
            }
        }
        public ICommand ConnectDispCommand3
        {
            get
            {
                if (ConnectCommand3 == null)
                {
                    ConnectCommand3 = new _DelegateCommand(param => ConnectSettingButton_Click(2), null);
                }
                return ConnectCommand3;
            }
        }
        public ICommand ConnectDispCommand4
        {
            get
            {
                if (ConnectCommand4 == null)
                {
                    ConnectCommand4 = new _DelegateCommand(param => ConnectSettingButton_Click(3), null);
                }
                return ConnectCommand4;
            }
        }
        public ICommand ConnectDispCommand5
        {
            get
            {
                if (ConnectCommand5 == null)
                {
                    ConnectCommand5 = new _DelegateCommand(param => ConnectSettingButton_Click(4), null);
                }
                return ConnectCommand5;
            }
        }
        public ICommand ConnectDispCommand6
        {
            get
            {
                if (ConnectCommand6 == null)
                {
                    // The sixth command passes slot 5, the highest index SupplyVisibility and
                    // thresholdSet handle.
                    ConnectCommand6 = new _DelegateCommand(param => ConnectSettingButton_Click(5), null);
                }
                return ConnectCommand6;
            }
        }
        #endregion

        // 閾値設定
        private System.Collections.Generic.List<ThresholdInformation> ThreshInfo = new System.Collections.Generic.List<ThresholdInformation>();

        // 表示用変数
        private string _supplyName1 = "";
        /// <summary>
        /// All backing strings start as empty strings, so every getter returns a non-null value
        /// before the first refresh.
        /// </summary>
        private string _supplyType1 = "";
        private string _supplySerial1 = "";
        private string _supplyIp1 = "";
        private string _supplyVoltage1 = "";
        private string _supplyCurrent1 = "";
        private string _supplyMaxCurrent1 = "";
        private string _supplyReplace1 = "";
        private string _supplyOpeTime1 = "";

        private string _supplyName2 = "";
        private string _supplyType2 = "";
        private string _supplySerial2 = "";
        private string _supplyIp2 = "";
        private string _supplyVoltage2 = "";
        private string _supplyCurrent2 = "";
        private string _supplyMaxCurrent2 = "";
        private string _supplyReplace2 = "";
        private string _supplyOpeTime2 = "";

        private string _supplyName3 = "";
        private string _supplyType3 = "";
        private string _supplySerial3 = "";
        private string _supplyIp3 = "";
        private string _supplyVoltage3 = "";
        private string _supplyCurrent3 = "";
        private string _supplyMaxCurrent3 = "";
        private string _supplyReplace3 = "";
        private string _supplyOpeTime3 = "";

        private string _supplyName4 = "";
        private string _supplyType4 = "";
        private string _supplySerial4 = "";
        private string _supplyIp4 = "";
        private string _supplyVoltage4 = "";
        private string _supplyCurrent4 = "";
        private string _supplyMaxCurrent4 = "";
        private string _supplyReplace4 = "";
        private string _supplyOpeTime4 = "";

        private string _supplyName5 = "";
        private string _supplyType5 = "";
        private string _supplySerial5 = "";
        private string _supplyIp5 = "";
        private string _supplyVoltage5 = "";
        private string _supplyCurrent5 = "";
        private string _supplyMaxCurrent5 = "";
        private string _supplyReplace5 = "";
        private string _supplyOpeTime5 = "";

        /// <summary>
        /// Slot values are never cleared: SupplySettingRefresh writes only the slots that have a
        /// list entry, so when the list shrinks, a dropped unit's old strings stay here while its
        /// panel is hidden.
        /// </summary>
        private string _supplyName6 = "";
        private string _supplyType6 = "";
        private string _supplySerial6 = "";
        private string _supplyIp6 = "";
        private string _supplyVoltage6 = "";
        private string _supplyCurrent6 = "";
        private string _supplyMaxCurrent6 = "";
        private string _supplyReplace6 = "";
        private string _supplyOpeTime6 = "";

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public VM_EditModeWindow()
        {
            // イベント呼出
            VM_MainWindow.EditWindowDispEvent += new VM_MainWindow.EditWindowDispEventHandler(
                (editState state) =>
                {
                    // Every request kind leads to the same SupplySettingRefresh, so the view is
                    // rebuilt from ProjectDataService each time instead of being adjusted per
                    // request; an editState value not listed here is ignored. Because the event is
                    // static, this handler runs for each constructed instance.
                    switch (state)
                    {
                        // 初期化要求
                        case editState.Init:
                            EditModeWindowInit();
                            break;

                        // 追加要求
                        case editState.Add:
                            SupplyAdd();
                            break;

                        // 削除要求
                        case editState.Del:
                            SupplyDelete();
                            break;

                        // リネーム要求
                        case editState.Rename:
                            SupplyRename();
                            break;

                        // グループ切換要求
                        case editState.Select:
                            SelectGroupChange();
                            break;
                    }
                });

            // 接続画面の終了通知
            VM_ConnectMainWindow.ConnectMainCloseEvent += new VM_ConnectMainWindow.ConnectMainEventHandler(
                () =>
                {
                    // connectMainEnd first refreshes all slots from ProjectDataService so the view
                    // reflects the state after the connect window, then raises the static
                    // IpSettingEvent with gIndex, the zero-based slot of this instance's last
                    // communication button press, or 0 if none was pressed.
                    connectMainEnd();
                });
        }

        /// <summary>
        /// 編集Windowの初期化
        /// </summary>
        private void EditModeWindowInit()
        {
            // Initialization has no logic of its own; it is the same refresh used for every other
            // request.
            SupplySettingRefresh();
        }

        /// <summary>
        /// 追加要求
        /// </summary>
        private void SupplyAdd()
        {
            // 同期
            SupplySettingRefresh();
        }

        /// <summary>
        /// 削除要求
        /// </summary>
        private void SupplyDelete()
        {
            // 同期
            SupplySettingRefresh();
        }

        /// <summary>
        /// リネーム要求
        /// </summary>
        private void SupplyRename()
        {
            // Rename only needs the refresh, which rewrites supplyName1 to 6 from the reloaded
            // list.
            SupplySettingRefresh();
        }

        /// <summary>
        /// グループ切換要求
        /// </summary>
        private void SelectGroupChange()
        {
            // After a group switch the refresh maps whatever list ProjectDataService now returns
            // onto slots 1 to 6, starting again at position 0.
            SupplySettingRefresh();
        }

        #region --- Event function ---
        /// <summary>
        /// 閾値設定更新
        /// </summary>
        private void SupplySettingRefresh()
        {
            // 閾値設定の取得
            ThreshInfo = ProjectDataService.GetDeviceThresholdParameter();

            // 各デバイスごとの表示
            int i = 0;
            // ThreshInfo has just been replaced with the list from GetDeviceThresholdParameter. i
            // counts entries so that list position picks the slot: position 0 fills the properties
            // ending in 1, position 5 those ending in 6. Entries after position 5 match no case
            // and are skipped, but i still counts them.
            foreach (ThresholdInformation info in ThreshInfo)
            {
                switch (i)
                {
                    case 0:
                        supplyName1 = info.name;
                        supplyType1 = info.productsName;
                        supplySerial1 = info.serialNumber;
                        supplyIp1 = info.ipAddress;
                        // The threshold array is read as 0 voltage, 1 current, 2 max current, 3
                        // replacement, 4 operating time, the same order as InputType; each entry's
                        // array must hold at least five elements for these reads to succeed.
                        supplyVoltage1 = info.threshold[0];
                        supplyCurrent1 = info.threshold[1];
                        supplyMaxCurrent1 = info.threshold[2];
                        supplyReplace1 = info.threshold[3];
                        supplyOpeTime1 = info.threshold[4];
                        break;

                    // Position 1 fills slot 2, with the same field mapping as position 0.
                    case 1:
                        supplyName2 = info.name;
                        supplyType2 = info.productsName;
                        supplySerial2 = info.serialNumber;
                        supplyIp2 = info.ipAddress;
                        supplyVoltage2 = info.threshold[0];
                        supplyCurrent2 = info.threshold[1];
                        supplyMaxCurrent2 = info.threshold[2];
                        supplyReplace2 = info.threshold[3];
                        supplyOpeTime2 = info.threshold[4];
                        break;

                    case 2:
                        supplyName3 = info.name;
                        supplyType3 = info.productsName;
                        supplySerial3 = info.serialNumber;
                        supplyIp3 = info.ipAddress;
                        supplyVoltage3 = info.threshold[0];
                        supplyCurrent3 = info.threshold[1];
                        supplyMaxCurrent3 = info.threshold[2];
                        supplyReplace3 = info.threshold[3];
                        supplyOpeTime3 = info.threshold[4];
                        break;

                    case 3:
                        supplyName4 = info.name;
                        supplyType4 = info.productsName;
                        supplySerial4 = info.serialNumber;
                        supplyIp4 = info.ipAddress;
                        supplyVoltage4 = info.threshold[0];
                        supplyCurrent4 = info.threshold[1];
                        supplyMaxCurrent4 = info.threshold[2];
                        supplyReplace4 = info.threshold[3];
                        supplyOpeTime4 = info.threshold[4];
                        break;

                    case 4:
                        supplyName5 = info.name;
                        supplyType5 = info.productsName;
                        supplySerial5 = info.serialNumber;
                        supplyIp5 = info.ipAddress;
                        supplyVoltage5 = info.threshold[0];
                        supplyCurrent5 = info.threshold[1];
                        supplyMaxCurrent5 = info.threshold[2];
                        supplyReplace5 = info.threshold[3];
                        supplyOpeTime5 = info.threshold[4];
                        break;

                    // Position 5 fills slot 6, the last slot that has properties.
                    case 5:
                        supplyName6 = info.name;
                        supplyType6 = info.productsName;
                        supplySerial6 = info.serialNumber;
                        supplyIp6 = info.ipAddress;
                        supplyVoltage6 = info.threshold[0];
                        supplyCurrent6 = info.threshold[1];
                        supplyMaxCurrent6 = info.threshold[2];
                        supplyReplace6 = info.threshold[3];
                        supplyOpeTime6 = info.threshold[4];
                        break;
                }
                // After the loop i equals ThreshInfo.Count, which the guide-message check below
                // uses to detect an empty list.
                i++;
            }

            // 電源ユニット表示の更新
            SupplyVisibleSetting();

            // 案内メッセージの制御
            if (0 == i)
            {
                // 無条件に非表示
                isConnectMsgVisible = System.Windows.Visibility.Hidden;
                // With no units, both guide messages are hidden whatever the ProjectDataService
                // flags say, matching the six panels SupplyVisibleSetting has just hidden.
                isInputMsgVisible = System.Windows.Visibility.Hidden;
            }
            else
            {
                // 接続設定
                if (ProjectDataService.IsEnableGuideForCommunicationSettingButton)
                {
                    // With at least one unit, each guide message follows its own
                    // ProjectDataService flag; the flags are read on every refresh, so a changed
                    // flag takes effect at the next request.
                    isConnectMsgVisible = System.Windows.Visibility.Visible;
                }
                else
                {
                    isConnectMsgVisible = System.Windows.Visibility.Hidden;
                }
                // 閾値設定
                if (ProjectDataService.IsEnableGuideForThresholdTextBox)
                {
                    // The threshold guide uses the same flag that thresholdSet reads after each
                    // accepted value.
                    isInputMsgVisible = System.Windows.Visibility.Visible;
                }
                else
                {
                    isInputMsgVisible = System.Windows.Visibility.Hidden;
                }
            }
        }
        /// <summary>
        /// 電源ユニット表示
        /// </summary>
        private void SupplyVisibleSetting()
        {
            // Panels for positions 0 to Count-1 are shown and Count to 5 hidden; with 4 units,
            // slots 1 to 4 become Visible and slots 5 and 6 Hidden.
            System.Windows.Visibility visibility = System.Windows.Visibility.Visible;

            // 有効対象表示
            for (int i = 0; i < ThreshInfo.Count; i++)
            {
                // For a list longer than six, indices 6 and up reach SupplyVisibility's default
                // case and change nothing.
                SupplyVisibility(i, visibility);
            }

            // 無効対象非表示
            visibility = System.Windows.Visibility.Hidden;
            // When Count is 6 or more this loop does not run, so no panel is hidden.
            for (int i = ThreshInfo.Count; i < 6; i++)
            {
                SupplyVisibility(i, visibility);
            }
        }
        /// <summary>
        /// 電源ユニット表示設定
        /// </summary>
        private void SupplyVisibility(int supIndex, System.Windows.Visibility supVisibility)
        {
            // supIndex is zero-based: 0 sets isSupplyVisible1 and 5 sets isSupplyVisible6.
            switch (supIndex)
            {
                case 0:
                    isSupplyVisible1 = supVisibility;
                    break;
                case 1:
                    isSupplyVisible2 = supVisibility;
                    break;
                case 2:
                    isSupplyVisible3 = supVisibility;
                    break;
                case 3:
                    isSupplyVisible4 = supVisibility;
                    break;
                case 4:
                    isSupplyVisible5 = supVisibility;
                    break;
                case 5:
                    isSupplyVisible6 = supVisibility;
                    break;
                // Indices outside 0 to 5 change no panel.
                default:
                    break;
            }
        }
        /// <summary>
        /// 通信設定ボタンイベント
        /// </summary>
        public void ConnectSettingButton_Click(int supplyIndex)
        {
            // 選択グループ、デバイスの変更
            ProjectDataService.SelectedDeviceInGroup(supplyIndex);
            // モデル層へ処理要求
            ProjectDataService.CommunicationSettingButtonClick();
            // 選択インデックスの保持
            gIndex = supplyIndex;
            // 接続画面表示
            App.ShowConnectMainWindow(false);
        }
        /// <summary>
        /// 接続画面終了
        /// </summary>
        private void connectMainEnd()
        {
            // 画面の再描画
            SupplySettingRefresh();
            // Event呼出
            IpSettingEvent(gIndex);
        }
        /// <summary>
        /// 入力エリアLostFocusイベント
        /// </summary>
        public void InputText_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // sender is cast with as and its Text and Name are read at once, so this handler is
            // written for TextBox senders only.
            System.Windows.Controls.TextBox tb = sender as System.Windows.Controls.TextBox;
            // Slot 0 and voltage are the defaults used when the control name yields no digit or no
            // identifier.
            int supplyIndex = 0;
            InputType setType = InputType.voltage;
            // inpueStr keeps the text as typed; strValue later receives the display text returned
            // by the check.
            string inpueStr = tb.Text;
            string strValue = "";

            // フォーカス先がない場合
            if (e.NewFocus == null)
            {
                // When focus moves to no element (NewFocus null), the input is neither validated
                // nor stored, and Handled stays false so the event continues routing.
                e.Handled = false;
                return;
            }

            // 機器番号の抽出(コントロール名)
            int.TryParse(tb.Name.Substring(tb.Name.Length - 1, 1), out supplyIndex);
            // 入力種別の種別
            if (tb.Name.Contains(cstrVoltage))
            {
                // The slot comes from the name's last character only: for "outVoltage2", TryParse
                // of "2" gives supplyIndex 2, which thresholdSet maps to supplyVoltage3. A
                // non-digit last character leaves 0, and a two-digit suffix cannot be expressed.
                // That name contains "outVoltage", so setType is voltage.
                setType = InputType.voltage;
            }
            else if (tb.Name.Contains(cstrCurrent))
            {
                setType = InputType.current;
            }
            else if (tb.Name.Contains(cstrmaxCurrent))
            {
                setType = InputType.maxCurrent;
            }
            else if (tb.Name.Contains(cstrReplacement))
            {
                setType = InputType.replacement;
            }
            else if (tb.Name.Contains(cstrOperating))
            {
                // A name with none of the five identifiers keeps the voltage default.
                setType = InputType.operating;
            }

            //入力値のチェック
            if (ProjectDataService.CheckInputThreshold(
                supplyIndex,
                (int)setType,
                inpueStr,
                out strValue))
            {
                // 表示後の値を専用変数にセットする
                thresholdSet(supplyIndex, setType, strValue);
            }
            else
            {
                // CheckInputThreshold gets the slot, the InputType value as int and the raw text;
                // on success its out value is stored through thresholdSet. On failure nothing is
                // stored and this error box is shown instead.
                System.Windows.MessageBox.Show(
                    Resources.MsgThresholdErr,
                    Resources.Error,
                    MessageBoxButton.OK, MessageBoxImage.Hand);
                // Focus is put back on the rejected TextBox within its focus scope, so the user
                // stays on the field that failed the check.
                FocusManager.SetFocusedElement(FocusManager.GetFocusScope(tb), tb);
            }
        }
        /// <summary>
        /// スレッショルド更新(表示用変数にセットする)
        /// </summary>
        private void thresholdSet(int supplyIndex, InputType setType, string strValue)
        {
            // 案内メッセージの制御
            if (ProjectDataService.IsEnableGuideForThresholdTextBox)
            {
                // Runs only after CheckInputThreshold has accepted a value; the input guide is
                // re-read from IsEnableGuideForThresholdTextBox each time, so it reflects the flag
                // as it stands after validation.
                isInputMsgVisible = System.Windows.Visibility.Visible;
            }
            else
            {
                isInputMsgVisible = System.Windows.Visibility.Hidden;
            }
            // スレッショルドの更新
            switch (supplyIndex)
            {
                // The outer switch picks the slot (supplyIndex 0 writes properties ending in 1, up
                // to 5 for those ending in 6), and the inner switch picks the field. Each write
                // goes through a setter that always raises PropertyChanged, so bindings re-read
                // the checked strValue.
                case 0:
                    // For example, supplyIndex 0 with InputType.maxCurrent writes
                    // supplyMaxCurrent1.
                    switch (setType)
                    {
                        case InputType.voltage:
                            supplyVoltage1 = strValue;
                            break;

                        case InputType.current:
                            supplyCurrent1 = strValue;
                            break;

                        case InputType.maxCurrent:
                            supplyMaxCurrent1 = strValue;
                            break;

                        case InputType.replacement:
                            supplyReplace1 = strValue;
                            break;

                        case InputType.operating:
                            supplyOpeTime1 = strValue;
                            break;
                        
                        // Reached only by an InputType value outside the five defined members,
                        // which leaves every property unchanged.
                        default:
                            break;
                    }
                    break;

                // supplyIndex 1 writes slot 2 with the same field mapping as slot 1.
                case 1:
                    switch (setType)
                    {
                        case InputType.voltage:
                            supplyVoltage2 = strValue;
                            break;

                        case InputType.current:
                            supplyCurrent2 = strValue;
                            break;

                        case InputType.maxCurrent:
                            supplyMaxCurrent2 = strValue;
                            break;

                        case InputType.replacement:
                            supplyReplace2 = strValue;
                            break;

                        case InputType.operating:
                            supplyOpeTime2 = strValue;
                            break;

                        default:
                            break;
                    }
                    break;

                // supplyIndex 2 writes slot 3.
                case 2:
                    switch (setType)
                    {
                        case InputType.voltage:
                            supplyVoltage3 = strValue;
                            break;

                        case InputType.current:
                            supplyCurrent3 = strValue;
                            break;

                        case InputType.maxCurrent:
                            supplyMaxCurrent3 = strValue;
                            break;

                        case InputType.replacement:
                            supplyReplace3 = strValue;
                            break;

                        case InputType.operating:
                            supplyOpeTime3 = strValue;
                            break;
                        default:
                            break;
                    }
                    break;

                // supplyIndex 3 writes slot 4.
                case 3:
                    switch (setType)
                    {
                        case InputType.voltage:
                            supplyVoltage4 = strValue;
                            break;

                        case InputType.current:
                            supplyCurrent4 = strValue;
                            break;

                        case InputType.maxCurrent:
                            supplyMaxCurrent4 = strValue;
                            break;

                        case InputType.replacement:
                            supplyReplace4 = strValue;
                            break;

                        case InputType.operating:
                            supplyOpeTime4 = strValue;
                            break;
                        default:
                            break;
                    }
                    break;

                // supplyIndex 4 writes slot 5.
                case 4:
                    switch (setType)
                    {
                        case InputType.voltage:
                            supplyVoltage5 = strValue;
                            break;

                        case InputType.current:
                            supplyCurrent5 = strValue;
                            break;

                        case InputType.maxCurrent:
                            supplyMaxCurrent5 = strValue;
                            break;

                        case InputType.replacement:
                            supplyReplace5 = strValue;
                            break;

                        case InputType.operating:
                            supplyOpeTime5 = strValue;
                            break;
                        default:
                            break;
                    }
                    break;

                // supplyIndex 5 writes slot 6; any other index matches no case, so only the guide
                // message set above changes.
                case 5:
                    switch (setType)
                    {
                        case InputType.voltage:
                            supplyVoltage6 = strValue;
                            break;

                        case InputType.current:
                            supplyCurrent6 = strValue;
                            break;

                        case InputType.maxCurrent:
                            supplyMaxCurrent6 = strValue;
                            break;

                        case InputType.replacement:
                            supplyReplace6 = strValue;
                            break;

                        case InputType.operating:
                            supplyOpeTime6 = strValue;
                            break;
                        default:
                            break;
                    }
                    break;
            }
        }
        #endregion
    }
}
