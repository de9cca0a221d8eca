/*
 * Sits between the screens and the shared project data, exposing everything through static
 * members. It reads and edits groups, devices, thresholds, names, passwords and system settings,
 * checks text typed into the threshold, password and address boxes, and drives periodic logging.
 * One instance must be constructed before the static members are used, because the constructor
 * stores the project singleton and the culture string and builds the lookup tables that most
 * methods index into. Logging runs as LoggingStart, then LoggingStart2, then repeated
 * SetLoggingData ticks, then LoggingStop. The first two walk the groups in the same order, so the
 * target ID, type and address lists line up by position with the per-device result lists passed in
 * later. Most editing methods set the project's modified flag so callers can tell that unsaved
 * changes exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Power_Supply_Monitoring_Tool.Model.ProjectData;
using Power_Supply_Monitoring_Tool.Model.Graphic;
using Power_Supply_Monitoring_Tool.Properties;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace Power_Supply_Monitoring_Tool.Model
{
    /// <summary>
    /// All state here is static, so every instance and every static call share one project
    /// reference and one set of tables; constructing another instance rebuilds the tables and
    /// replaces the culture string and project reference.
    /// </summary>
    class ProjectDataService
    {
        /* プロジェクトデータ */
        private static Project _prj_;

        /* 定周期ログ用変数 */
        private static List<LoggingTargetInformation> _logTarget_;      //ログ対象デバイス
        /// <summary>
        /// Device type of each logging target, filled by LoggingStart2 in the same group-and-slot
        /// order as the ID list and handed to the graph service when logging starts.
        /// </summary>
        private static List<DeviceType> _logTargetType_;                //ログ対象機器の機器
        /// <summary>
        /// Device-array indexes of the logging targets, built by LoggingStart; position i here
        /// matches position i of the target address list and of the per-device lists later passed
        /// to SetDeviceInfo and SetLoggingData.
        /// </summary>
        private static List<int> _logTargetID_;                         //ログ対象デバイスのデバイスID

        /* ログデータ書き込みカウント用 */
        private static int _loggingActualTime_;
        /// <summary>
        /// Number of ticks between processed log rows: the configured cycle in seconds divided by
        /// the capped tick period from GetLoggingCycle, e.g. a 60 s cycle over a 10 s tick gives 6.
        /// </summary>
        private static int _logDataSetCountDef_;
        /// <summary>
        /// Ticks between current samples for the shorter graph series: 10 divided by the tick
        /// period, so 10 at a 1 s tick and 1 at a 10 s tick.
        /// </summary>
        private static int _logCurrSetCountDef_;
        /// <summary>
        /// Ticks between temperature samples: 60 divided by the tick period, so 60 at a 1 s tick
        /// and 6 at a 10 s tick.
        /// </summary>
        private static int _logTempSetCountDef_;
        /// <summary>
        /// Tick counter advanced by SetLoggingData. LoggingStart sets it to -1 so the first tick
        /// sees 0, which is a multiple of every interval and so fires all three branches at once.
        /// </summary>
        private static int _loggingCounter_;

        /* 型式リスト */
        private static List<string> _productNameList_;

        /* 型式と型式名リスト */
        private static Dictionary<int, PNameAndTypeTable> _pNameAndType_;

        /* 電流、瞬時値閾値の制限値リスト */
        private static List<double>[] _thresholdRange_;

        /* 電流閾値のデフォルト値 */
        private static List<double> _currentThresholdDefault_;

        /* ログ保存周期List */
        private static Dictionary<int, LoggingCycleData> _system_LoggingCycleList_;
        /// <summary>
        /// Labels for the log file save cycle dropdown, read by position against the stored save
        /// cycle index.
        /// </summary>
        private static List<string> _system_LogSaveCycleList_;
        /// <summary>
        /// Labels for the input voltage dropdown; the selected index travels with each temperature
        /// sample sent to the graph service.
        /// </summary>
        private static List<string> _inputVoltageList_;

        /* コントロール切替用カルチャー情報 */
        private static string _strCalture_;

        /* プロパティ通知用デリゲート */
        public delegate void PropertyChangeNotification();
        /// <summary>
        /// Raised after a log row has been processed and the tree statuses refreshed, so a screen
        /// can reread the device values.
        /// </summary>
        public static event PropertyChangeNotification PropertyChangeLogging;
        /// <summary>
        /// Raised after each temperature sample set has been handed to the graph service.
        /// </summary>
        public static event PropertyChangeNotification PropertyChangeDerating;


        /*******************************************
         * コンストラクタ
         * *****************************************/
        public ProjectDataService(string strci)
        {
            /* プロジェクトデータ取得 */
            _prj_ = Project.Instance;

            /* グラフィックサービス初期化 */
            GraphicService graphicService = new GraphicService();

            /* コントロール切替時カルチャー */
            _strCalture_ = strci;

            /* ファイルコントロールサービス初期化 */
            FileControlService fileControlService = new FileControlService(_strCalture_);

            /* 機器通信サービス初期化 */
            CommunicationService communicationService = new CommunicationService();

            /* コンスト定数 */
            SetConstData();
        }

        /*******************************************
         * プロジェクトデータ初期化
         * *****************************************/
        public static void Initialize()
        {
            /* プロジェクトデータ初期化 */
            _prj_.Initialize();

            /* グラフィックサービス初期化 */
            GraphicService graphicService = new GraphicService();

            /* ファイルコントロールサービス初期化 */
            FileControlService fileControlService = new FileControlService(_strCalture_);

            /* 機器通信サービス初期化 */
            CommunicationService communicationService = new CommunicationService();
        }

        /*******************************************
         * プロジェクトデータインスタンス
         * *****************************************/
        public static Power_Supply_Monitoring_Tool.Model.ProjectData.Project projectInstance
        {
            get
            {
                return _prj_;
            }
            // Replacing the reference redirects every static member of this class to the new
            // project object; the lookup tables built by the constructor stay as they are.
            set
            {
                _prj_ = value;
            }
        }

        /*******************************************
         * プロジェクトバリアブルクリア
         * *****************************************/
        public static void ProjectValiableClear()
        {
            // Resets the view state: clears the modified flag, moves the tree selection to its
            // first entry, selects group 0 and, through -1, no device. The value -1 is used
            // throughout as "no device selected".
            _prj_._isModify_ = false;
            _prj_._treeIndex_ = 0;
            _prj_._selectedGroupID_ = 0;
            _prj_._selectedDeviceID_ = -1;
        }

        /*******************************************
         * ツリー
         * *****************************************/
        public static List<TreeInformation> Tree
        {
            get
            {
                // Returns the project's own list rather than a copy, so changes a caller makes to
                // it change the tree the project holds.
                return _prj_._tree_;
            }
        }

        /*******************************************
         * 表示デバイスツリーインデックス取得/設定
         * *****************************************/
        public static int GroupDeviceTreeIndex
        {
            get
            {
                return _prj_.treeIndex;
            }
            set
            {
                _prj_.treeIndex = value;
            }
        }

        /*******************************************
         * 通信デバイスツリーインデックス取得
         * *****************************************/
        public static int LogDeviceTreeIndex
        {
            get
            {
                return _prj_.GetLogTargetIndex();
            }
        }

        /*******************************************
         * 機器バリアブル設定
         * *****************************************/
        public static List<VariableInformation> GetDeviceValiable()
        {
            List<VariableInformation> dataList = new List<VariableInformation>();
            int[] deviceIndex = new int[6];

            // GetRegisteredDeviceList returns the group's slots as device indexes, with -1 marking
            // an empty slot; the array allocated just above is simply replaced by the returned
            // one.
            deviceIndex = _prj_.GetRegisteredDeviceList(_prj_._selectedGroupID_);
            // A group has at most six slots; the loop stops at the first -1, so any slot after an
            // empty one is never read.
            for (int i = 0; i < 6; i++)
            {
                if (deviceIndex[i] == -1)
                {
                    break;
                }

                /* 閾値計算データの取得 */
                double thresholdValiable = _currentThresholdDefault_[(int)_prj_._device_[deviceIndex[i]].data.type];
                // CompareThresholdData receives that default and returns display strings for the
                // five monitored values; those strings, the error flags and the five stored
                // thresholds are copied into the result below.
                List<string> ret = _prj_._device_[deviceIndex[i]].CompareThresholdData(thresholdValiable);

                /* デバイス情報取得 */
                VariableInformation vari = new VariableInformation();
                vari.name = _prj_._device_[deviceIndex[i]].data.name;
                for (int j = 0; j < 5; j++)
                {
                    vari.valiable[j].value = ret[j];
                    vari.valiable[j].isError = _prj_._device_[deviceIndex[i]].data.isError[j];
                    vari.threshold[j] = _prj_._device_[deviceIndex[i]].data.threshold[j];
                }
                dataList.Add(vari);
            }
            return dataList;
        }

        /*******************************************
         * デバイス閾値パラメータ取得
         * *****************************************/
        public static List<ThresholdInformation> GetDeviceThresholdParameter()
        {
            List<ThresholdInformation> dataList = new List<ThresholdInformation>();
            int[] deviceIndex = new int[6];

            deviceIndex = _prj_.GetRegisteredDeviceList(_prj_._selectedGroupID_);
            // Same slot walk as GetDeviceValiable, stopping at the first empty slot, but it copies
            // identity, address and the five thresholds without any threshold comparison.
            for (int i = 0; i < 6; i++)
            {
                if (deviceIndex[i] == -1)
                {
                    break;
                }

                /* デバイス閾値取得 */
                ThresholdInformation thres = new ThresholdInformation();
                thres.name = _prj_._device_[deviceIndex[i]].data.name;
                thres.productsName = _prj_._device_[deviceIndex[i]].data.productsName;
                thres.serialNumber = _prj_._device_[deviceIndex[i]].data.serialNumber;
                thres.ipAddress = _prj_._device_[deviceIndex[i]].data.ipAddress;
                for (int j = 0; j < 5; j++)
                {
                    thres.threshold[j] = _prj_._device_[deviceIndex[i]].data.threshold[j];
                }
                dataList.Add(thres);
            }
            return dataList;
        }

        /*******************************************
         * 入力閾値チェック
         * *****************************************/
        public static bool CheckInputThreshold(int number, int index, string indata, out string outdata)
        {
            // Empty input is accepted: outdata stays empty and the empty string is stored, which
            // clears that threshold.
            outdata = "";
            int serial;

            // The threshold guide message flag is cleared on every call, whether or not the input
            // is later accepted.
            _prj_._isEGM_Threshold_ = false;
            if (indata != "")
            {
                /* 数値文字列以外ならfalse */
                if (Regex.IsMatch(indata, "[^0-9.]"))
                {
                    return false;
                }

                /* '.'が複数なら入力不可 */
                if (indata.Length - indata.Replace(".", "").Length >= 2)
                {
                    return false;
                }

                /* '.'だけなら入力不可 */
                if (indata == ".")
                {
                    return false;
                }
                // By here the text holds only digits and at most one dot and is not a lone dot, so
                // forms such as "5." or ".5" still reach the conversion.
                double num = Convert.ToDouble(indata);

                /* min・max制限 */
                double min = _thresholdRange_[index][(int)ThresholdRange.THRESHOLD_RANGE_MIN];
                double max = _thresholdRange_[index][(int)ThresholdRange.THRESHOLD_RANGE_MAX];
                // Each threshold kind has its own inclusive min and max from SetConstData; 100 for
                // a kind limited to 99.9 is rejected, while an accepted value is rounded to one
                // decimal, e.g. "12.34" becomes "12.3" and "5" becomes "5.0".
                if (num < min || max < num)
                {
                    return false;
                }

                /* 小数点第一位 */
                outdata = num.ToString("F1");
            }
            // number is a slot within the selected group; the slot yields the device index whose
            // threshold entry at position index is overwritten.
            serial = _prj_._group_[_prj_._selectedGroupID_].registeredDevice[number];
            _prj_._device_[serial].data.threshold[index] = outdata;
            _prj_._isModify_ = true;

            return true;

        }

        /*******************************************
         * デバイス追加
         * *****************************************/
        public static void AddDevice()
        {
            // Adding a device dismisses all four guide messages. Callers are expected to allow
            // this only while IsEnableDeviceAddButton is true, which ensures both a free device
            // and a free slot in the selected group.
            _prj_._isEGM_AddButton_ = false;
            _prj_._isEGM_Threshold_ = false;
            _prj_._isEGM_CommuButton_ = false;
            _prj_._isEGM_ModeButton_ = false;

            /* 未使用デバイスを探す */
            int device = _prj_.FindNotUseDevice();

            /* グループ設定 */
            _prj_.AddDeviceAtGroup(device);

            /* ツリー追加 */
            _prj_.AddDeviceAtTree(device);

            /* 設定 */
            _prj_._selectedDeviceID_ = device;

            /* デバイス名重複確認 */
            string deviceName = _prj_._device_[device].data.name;
            // The new device is the selection while its name goes through
            // DoubleCheckGropuDeviceName, which may return a different name; the selection is then
            // cleared, so no device is selected after the add.
            string checkName = _prj_.DoubleCheckGropuDeviceName(deviceName);
            _prj_._device_[device].data.name = checkName;
            _prj_._selectedDeviceID_ = -1;

            _prj_._isModify_ = true;
        }

        /*******************************************
         * デバイス数の取得
         * *****************************************/
        public static int GetDeviceCount()
        {
            int count = 0;

            // Counts used devices in the whole project, not only those of the selected group.
            foreach (Device d in _prj_._device_)
            {
                if (d.used)
                {
                    count++;
                }
            }
            return count;
        }

        /*******************************************
         * デバイス追加ボタンの活性化
         * *****************************************/
        public static bool IsEnableDeviceAddButton
        {
            // Adding is allowed only when a group rather than a device is selected, some device in
            // the project is still unused, and the selected group has at least one -1 slot among
            // its six.
            get
            {
                /* デバイス選択中の場合はfalse */
                if (_prj_._selectedDeviceID_ != -1)
                {
                    return false;
                }

                /* まだ使用してないデバイスがなければfalse */
                if (_prj_.FindNotUseDevice() == -1)
                {
                    return false;
                }

                /* 登録されているデバイスが最大数に達していればfalse */
                int[] deviceList = new int[6];
                deviceList = _prj_.GetRegisteredDeviceList(_prj_._selectedGroupID_);
                for (int i = 0; i < 6; i++)
                {
                    if (deviceList[i] == -1)
                    {
                        /* 追加可能 */
                        return true;
                    }
                }
                return false;
            }
        }

        /*******************************************
         * デバイス実行ボタンの活性化
         * *****************************************/
        public static bool IsEnableRunningButton
        {
            get
            {
                // True as soon as one used device has a product name that is neither empty nor the
                // placeholder default from the resources; with no such device it is false.
                foreach (Device d in _prj_._device_)
                {
                    if (d.used && d.data.productsName != "" && d.data.productsName != Resources.DefaultType)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /*******************************************
         * デバイス削除
         * *****************************************/
        public static void DeleteDevice()
        {
            /* ツリー削除 */
            _prj_.DeleteDeviceAtTree();

            /* グループから削除 */
            _prj_.DeleteDeviceAtGroup();

            /* デバイス削除 */
            int device = _prj_._selectedDeviceID_;

            /* データ初期化 */
            _prj_._device_[device].InitializeDeviceData();
            // After reinitialising, the device index plus one is appended to the name the reset
            // data holds, e.g. device index 2 gets "3" appended.
            _prj_._device_[device].data.name = _prj_._device_[device].data.name + (_prj_._selectedDeviceID_ + 1).ToString();
            // The tree and group removals above take no arguments and run while the device is
            // still selected; the selection is cleared only now.
            _prj_._selectedDeviceID_ = -1;

            /* プロジェクトデータ変更あり */
            _prj_._isModify_ = true;
        }

        /*******************************************
         * デバイス名称の変更
         * *****************************************/
        public static bool RenameGroupDevice(string newName)
        {
            /* 入力した名称をチェック */
            if (_prj_.DoubleCheckGropuDeviceName(newName) == newName)
            {
                // The name is accepted only when DoubleCheckGropuDeviceName returns it unchanged.
                // A selection of -1 means the group itself is selected, so the group is renamed
                // instead of a device.
                if (_prj_._selectedDeviceID_ == -1)
                {
                    /* グループ名称変更 */
                    _prj_._group_[_prj_._selectedGroupID_].name = newName;
                }
                else
                {
                    /* デバイス名称変更 */
                    _prj_._device_[_prj_._selectedDeviceID_].data.name = newName;
                }
                // The tree entry at the current tree index gets the same name, so the tree shows
                // it without being rebuilt.
                _prj_._tree_[_prj_.treeIndex].name = newName;

                _prj_._isModify_ = true;
                return true;
            }
            return false;
        }

        /*******************************************
         * グループ・デバイス名称チェック
         * *****************************************/
        public static bool CheckGroupDeviceName(string newName)
        {
            /* 文字長が0のとき */
            if (newName == "")
            {
                return false;
            }

            /* 文字長が20を超えるとき */
            if (newName.Length > 20)
            {
                return false;
            }

            /* 文字列が半角空白のみのとき */
            if (newName.Replace(" ", "") == "")
            {
                return false;
            }

            /* 文字列が全角空白のみのとき */
            if (newName.Replace("　", "") == "")
            {
                return false;
            }
            // Accepts 1 to 20 characters that are not made only of half-width spaces or only of
            // full-width spaces. Nothing is stored here; RenameGroupDevice does the storing.
            return true;
        }

        /*******************************************
         * デバイス詳細表示バリアブル
         * *****************************************/
        public static DetailDisplayInformation GetDetailDisplayValiable()
        {
            DetailDisplayInformation info = new DetailDisplayInformation();
            // Reads the currently selected device, so a device must be selected, not -1, before
            // this is called.
            int device = _prj_._selectedDeviceID_;

            /* 閾値計算データの取得 */
            double thresholdValiable = _currentThresholdDefault_[(int)_prj_._device_[device].data.type];
            // Same per-type default and threshold comparison as GetDeviceValiable, but for one
            // device and together with its address details.
            List<string> ret = _prj_._device_[device].CompareThresholdData(thresholdValiable);

            /* デバイス情報取得 */
            info.productsName = _prj_._device_[device].data.productsName;
            info.serialNumber = _prj_._device_[device].data.serialNumber;
            info.macAddress = _prj_._device_[device].data.macAddress;
            info.ipAddress = _prj_._device_[device].data.ipAddress;
            info.subnetmask = _prj_._device_[device].data.subnetmask;
            info.defaultGateway = _prj_._device_[device].data.defaultGateway;
            for (int i = 0; i < 5; i++)
            {
                info.valiable[i].value = ret[i];
                info.valiable[i].isError = _prj_._device_[device].data.isError[i];
            }
            return info;
        }

        /*******************************************
         * パスワードの使用/未使用
         * *****************************************/
        public static bool IsEnablePasword
        {
            get
            {
                // An empty stored password means protection is off; CheckInputPassword may store
                // an empty string and so turn it off.
                if (_prj_._systemsetting_.system_Password == "")
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        /*******************************************
         * パスワード取得
         * *****************************************/
        public static string Pasword
        {
            get
            {
                return _prj_._systemsetting_.system_Password;
            }
        }

        /*******************************************
         * パスワードチェック
         * *****************************************/
        public static bool CheckPasswword(string passwd)
        {
            // Compares against workPassword, which callers set, rather than against the stored
            // project password, and keeps the outcome in isPasswdOK for later reads.
            isPasswdOK = false;
            if (workPassword == passwd)
            {
                isPasswdOK = true;
            }
            return isPasswdOK;
        }

        public static bool isPasswdOK
        {
            get;
            set;
        }

        public static string workPassword
        {
            get;
            set;
        }

        /*******************************************
         * パスワード入力チェック
         * *****************************************/
        public static bool CheckInputPassword(string passwd)
        {
            /* 英数字以外が入力されたらfalse */
            if (Regex.IsMatch(passwd, "[^a-zA-Z0-9]"))
            {
                return false;
            }

            /* 8文字を超えたらfalse */
            if (passwd.Length > 8)
            {
                return false;
            }

            // Only ASCII letters and digits, up to 8 characters, reach this point; the empty
            // string passes both checks and is stored as well.
            _prj_._systemsetting_.system_Password = passwd;
            _prj_._isModify_ = true;
            return true;
        }

        /*******************************************
         * ロギングサイクル入力チェック
         * *****************************************/
        public static bool CheckInputLoggingCycle(int index)
        {
            /* 1秒の場合は最大7台すべてが対象に成る。7台以上だと通信エラーが発生するので6台以下だと変更可能	*/
            if (index == 0 && GetDeviceCount() > 6)
            {
                // Index 0 is the 1-second cycle; it is refused while more than six devices are in
                // use anywhere in the project.
                return false;
            }
            // On success the index and its seconds are stored through SetLoggingCycleListIndex;
            // this path does not set the modified flag.
            SetLoggingCycleListIndex(index);
            return true;
        }

        /*******************************************
         * 通信設定ボタンクリック
         * *****************************************/
        public static void CommunicationSettingButtonClick()
        {
            // Only dismisses the communication-setting guide message; nothing else changes.
            _prj_._isEGM_CommuButton_ = false;
        }

        /*******************************************
         * 実行モードボタンクリック
         * *****************************************/
        public static void RunningModeButtonClick()
        {
            // Only dismisses the running-mode guide message; nothing else changes.
            _prj_._isEGM_ModeButton_ = false;
        }

        public static void SelectedDeviceInGroup(int index)
        {
            /* グループ内のデバイス位置からツリーインデックスを算出する */
            int offset = index;
            int loopCount = 0;
            // Counts tree entries until it reaches the parent entry of the selected group, so
            // offset ends on the index-th device below it. With tree [group 0, device, device,
            // group 1, device], group 1 and index 0, the loop stops on the fourth entry with
            // offset 4, the device under group 1. This relies on a group's devices directly
            // following its parent entry.
            foreach (var t in _prj_._tree_)
            {
                offset++;
                if (t.isParent)
                {
                    if (loopCount == _prj_._selectedGroupID_)
                    {
                        break;
                    }
                    loopCount++;
                }
            }
            _prj_.treeIndex = offset;
        }

        /*******************************************
         * デバイス追加ボタンガイドメッセージ状態取得
         * *****************************************/
        public static bool IsEnableGuideForAddDeviceButton
        {
            // These four getters expose guide-message flags that AddDevice, CheckInputThreshold
            // and the two button-click methods clear.
            get
            {
                return _prj_._isEGM_AddButton_;
            }
        }

        /*******************************************
         * デバイス閾値TEXTBOXガイドメッセージ状態取得
         * *****************************************/
        public static bool IsEnableGuideForThresholdTextBox
        {
            get
            {
                return _prj_._isEGM_Threshold_;
            }
        }

        /*******************************************
         * 通信設定ボタンガイドメッセージ状態取得
         * *****************************************/
        public static bool IsEnableGuideForCommunicationSettingButton
        {
            get
            {
                return _prj_._isEGM_CommuButton_;
            }
        }

        /*******************************************
         * 実行モードボタンガイドメッセージ状態取得
         * *****************************************/
        public static bool IsEnableGuideForRunningModeButton
        {
            get
            {
                return _prj_._isEGM_ModeButton_;
            }
        }

        /*******************************************
         * プロジェクトデータ保存フラグ
         * *****************************************/
        public static bool IsProjectDataModify
        {
            get
            {
                // Set by most editing methods and by every SetLoggingData call; cleared by
                // ProjectValiableClear.
                return _prj_._isModify_;
            }
        }

        /*******************************************
         * IPアドレス重複チェック
         * *****************************************/
        public static bool DoubleCheckIPAddress(string ipAddress)
        {
            // Pairs each device with its array index so the selected device can be skipped; an
            // address is allowed to equal the selected device's own stored value.
            var deviceIndex = _prj_._device_.Select((t, i) => new { Index = i, Value = t });
            foreach (var e in deviceIndex)
            {
                if (e.Value.used && (e.Index != _prj_._selectedDeviceID_))
                {
                    string setIP = e.Value.data.ipAddress.Replace("_", "");
                    string tryIP = ipAddress.Replace("_", "");
                    if (setIP == tryIP)
                    {
                        /* 重複できない */
                        return false;
                    }
                }
            }
            return true;
        }

        /*******************************************
         * デバイス基本設定データ設定
         * *****************************************/
        public static void SetDeviceBasicSettingData(BasicSettingInformation info)
        {
            // Writes to the selected device. The device code must be a key of the code table, or
            // the dictionary lookup throws KeyNotFoundException.
            int device = _prj_._selectedDeviceID_;

            /* 基本設定データをコピー */
            _prj_._device_[device].data.productsName = GetProductsNameFromCode(info.deviceCode);
            _prj_._device_[device].data.type = _pNameAndType_[info.deviceCode].type;
            _prj_._device_[device].data.serialNumber = info.serialNumber;
            _prj_._device_[device].data.macAddress = info.macAddress;
            _prj_._device_[device].data.connectType = info.connectType;
            // Address, mask and gateway are replaced only for a fixed-address connection; for any
            // other connect type the previously stored values stay.
            if (info.connectType == ConnectType.FixedIPAddress)
            {
                _prj_._device_[device].data.ipAddress = info.ipAddress;
                _prj_._device_[device].data.subnetmask = info.subnetmask;
                _prj_._device_[device].data.defaultGateway = info.defaultGateway;
            }

            _prj_._isModify_ = true;
        }

        /*******************************************
         * デバイスコードから型式文字列を返す
         * *****************************************/
        public static string GetProductsNameFromCode(int Code)
        {
            // Looks the code up in the table built by SetConstData; an unknown code throws
            // KeyNotFoundException.
            return _pNameAndType_[Code].productsName;
        }

        /*******************************************
         * 選択しているデバイスのIPAddressを返す
         * *****************************************/
        public static string GetDeviceIPAddress()
        {
            string ip = _prj_._device_[_prj_._selectedDeviceID_].data.ipAddress;
            // An unset address, either empty or the display placeholder from the resources, comes
            // back as an empty string.
            if (ip != "" && ip != Resources.DefaultDispIp)
            {
                return _prj_._device_[_prj_._selectedDeviceID_].data.ipAddress;
            }
            return "";
        }

        /*******************************************
         * 選択しているデバイスのAddress情報を返す
         * *****************************************/
        public static string[] GetAddress()
        {
            // Returns address, subnet mask and default gateway of the selected device, in that
            // order.
            return new string[] { 
                _prj_._device_[_prj_._selectedDeviceID_].data.ipAddress, 
                _prj_._device_[_prj_._selectedDeviceID_].data.subnetmask, 
                _prj_._device_[_prj_._selectedDeviceID_].data.defaultGateway 
            };
        }

        public static bool CheckVersion(int major, int minor)
        {
            // Accepts only major version 1 with a minor version from 1 to 99 inclusive; for
            // example 1.0 and 2.5 are both rejected.
            if (major != 1)
            {
                return false;
            }
            if (minor < 1 || minor > 99)
            {
                return false;
            }
            return true;
        }

        /*******************************************
         * ロギング開始
         * *****************************************/
        public static void LoggingStart()
        {
            // Both target lists are rebuilt on every start, so targets from an earlier run are
            // dropped.
            _logTargetID_ = new List<int>();
            _logTarget_ = new List<LoggingTargetInformation>();

            // Groups are visited in list order and each group's slots in order, stopping at the
            // first -1; LoggingStart2 repeats exactly this walk so that its lists line up with
            // these.
            foreach (ProjectData.Group g in _prj_._group_)
            {
                foreach (int d in g.registeredDevice)
                {
                    if (d == -1)
                    {
                        break;
                    }
                    // Only devices whose address is neither empty nor the display placeholder
                    // become targets; devices without one are skipped but still have their logged
                    // values cleared below.
                    if (_prj_._device_[d].data.ipAddress != "" && _prj_._device_[d].data.ipAddress != Resources.DefaultDispIp)
                    {
                        /* ログ対象デバイス追加 */
                        _logTargetID_.Add(d);

                        /* IPアドレスと製造No.を返却用変数に設定 */
                        var logTarget = new LoggingTargetInformation();
                        logTarget.ipAddress = _prj_._device_[d].data.ipAddress;
                        // The stored serial number text must parse as a long here; long.Parse
                        // throws on anything else.
                        logTarget.serialNumber = long.Parse(_prj_._device_[d].data.serialNumber);
                        _logTarget_.Add(logTarget);
                    }

                    /* ログ対象機器のログデータをクリア */
                    _prj_._device_[d].ValiableClear();
                }
            }

            /* ログデータ書き込みカウント */
            var loggingCycle = GetLoggingCycle();
            // Counts are in ticks of the capped period. A 60 s cycle gives a 10 s tick, so rows
            // every 6 ticks, currents every tick and temperatures every 6 ticks; a 1 s cycle gives
            // 1, 10 and 60.
            _logDataSetCountDef_ = _prj_._systemsetting_.system_LoggingCycleTime / loggingCycle;
            _logCurrSetCountDef_ = 10 / loggingCycle;
            _logTempSetCountDef_ = 60 / loggingCycle;
            // Set to -1 because SetLoggingData increments before testing, so its first call works
            // on tick 0.
            _loggingCounter_ = -1;
        }

        /*******************************************
         * ロギング開始2
         * *****************************************/
        public static void LoggingStart2()
        {
            // Must follow LoggingStart's walk exactly: the type list and the five start-data
            // columns are index-aligned with the target IDs.
            _logTargetType_ = new List<DeviceType>();

            // Five parallel columns with one entry per target: group name, device name, product
            // name, serial number and address.
            List<string>[] startData = new List<string>[5];
            for (int i = 0; i < 5; i++)
            {
                startData[i] = new List<string>();
            }

            foreach (ProjectData.Group g in _prj_._group_)
            {
                foreach (int d in g.registeredDevice)
                {
                    if (d == -1)
                    {
                        break;
                    }
                    if (_prj_._device_[d].data.ipAddress != "" && _prj_._device_[d].data.ipAddress != Resources.DefaultDispIp)
                    {
                        // Product name, type and serial number are read at this point, so values
                        // SetDeviceInfo wrote before this call are the ones recorded and graphed.
                        _logTargetType_.Add(_prj_._device_[d].data.type);

                        startData[0].Add(g.name);
                        startData[1].Add(_prj_._device_[d].data.name);
                        startData[2].Add(_prj_._device_[d].data.productsName);
                        startData[3].Add(_prj_._device_[d].data.serialNumber);
                        startData[4].Add(_prj_._device_[d].data.ipAddress);
                    }

                    /* ログ対象機器のログデータをクリア */
                    _prj_._device_[d].ValiableClear();
                }
            }

            /* データ保存開始 */
            FileControlService.LoggingStart(startData, _prj_._systemsetting_.system_LogFileSaveCycleIndex);

            /* グラフ表示開始 */
            GraphicService.LoggingStart(_logTargetType_);
        }

        /*******************************************
         * 機器情報をセット
         * *****************************************/
        public static void SetDeviceInfo(List<DeviceInfo> info)
        {
            // info is positional: entry i belongs to the target at position i of the ID list, so
            // it needs at least as many entries as there are targets.
            var r = _logTargetID_.Select((v, i) => new { Index = i, Value = v });
            foreach (var e in r)
            {
                // A power code of 0 leaves that device's stored identity untouched; any other code
                // must exist in the code table, or the lookup throws.
                if (info[e.Index].powerCode != 0)
                {
                    _prj_._device_[e.Value].data.productsName = GetProductsNameFromCode(info[e.Index].powerCode);
                    _prj_._device_[e.Value].data.type = _pNameAndType_[info[e.Index].powerCode].type;
                    _prj_._device_[e.Value].data.serialNumber = info[e.Index].serialNo.ToString();
                    _prj_._device_[e.Value].data.macAddress = info[e.Index].macAddress;
                }
            }

            // The modified flag is set even when every entry was skipped.
            _prj_._isModify_ = true;
        }

        /*******************************************
         * ロギング停止
         * *****************************************/
        public static void LoggingStop()
        {
            // Only the file side is stopped here; the graph service is not called and the tick
            // counter keeps its value.
            FileControlService.LoggingStop();
        }

        /*******************************************
         * ロギングサイクルリスト取得
         * *****************************************/
        public static DropDownListInformation GetLoggingCycleList()
        {
            DropDownListInformation info = new DropDownListInformation();
            // The array length comes from the enum's end marker, so the cycle table must hold a
            // key for every value below it.
            info.item = new string[(int)SYSTEM_LOGGING_CYCLE.LOGGING_CYCLE_SELECT_END];
            for (int i = 0; i < (int)SYSTEM_LOGGING_CYCLE.LOGGING_CYCLE_SELECT_END; i++)
            {
                info.item[i] = _system_LoggingCycleList_[i].strTime;
            }
            info.selectedIndex = _prj_._systemsetting_.system_LoggingCycleListIndex;

            return info;
        }

        /*******************************************
         * ロギングサイクルリスト設定
         * *****************************************/
        public static void SetLoggingCycleListIndex(int index)
        {
            _prj_._systemsetting_.system_LoggingCycleListIndex = index;
            // Keeps the stored seconds in step with the index, e.g. the one-minute entry stores
            // 60; the index must be a key of the cycle table.
            _prj_._systemsetting_.system_LoggingCycleTime = _system_LoggingCycleList_[index].sec;
        }

        /*******************************************
         * ロギングサイクル取得（グラフ用）
         * 実際のログデータ取得周期は最大10秒
         * *****************************************/
        public static int GetLoggingCycle()
        {
            _loggingActualTime_ = _prj_._systemsetting_.system_LoggingCycleTime;
            // The tick period is the configured cycle capped at 10 s: 1 s stays 1, while 60 s and
            // 3600 s both become 10. The result is also kept in _loggingActualTime_.
            if (_loggingActualTime_ > 10)
            {
                _loggingActualTime_ = 10;
            }
            return _loggingActualTime_;
        }

        /*******************************************
         * グラフ表示周期の取得
         * *****************************************/
        public static int GraphLoggingCycleTime
        {
            get
            {
                // Unlike GetLoggingCycle this returns the configured cycle uncapped, e.g. 3600 for
                // the hourly setting.
                return _prj_._systemsetting_.system_LoggingCycleTime;
            }
        }

        /*******************************************
         * ファイル保存周期リスト取得
         * *****************************************/
        public static DropDownListInformation GetLoggingFileSaveCycleList()
        {
            DropDownListInformation info = new DropDownListInformation();
            // Same shape as the logging cycle list, filled from the 24 save cycle labels and the
            // stored save index.
            info.item = new string[(int)SYSTEM_LOGGING_FILE_SAVE_CYCLE.SYSTEM_LOGGING_FILE_SAVE_CYCLE_END];
            for (int i = 0; i < (int)SYSTEM_LOGGING_FILE_SAVE_CYCLE.SYSTEM_LOGGING_FILE_SAVE_CYCLE_END; i++)
            {
                info.item[i] = _system_LogSaveCycleList_[i];
            }
            info.selectedIndex = _prj_._systemsetting_.system_LogFileSaveCycleIndex;

            return info;
        }

        /*******************************************
         * ロギングファイル保存周期リスト設定
         * *****************************************/
        public static void SetLoggingSaveCycleListIndex(int index)
        {
            // Stores only the index; the modified flag is not set.
            _prj_._systemsetting_.system_LogFileSaveCycleIndex = index;
        }

        /*******************************************
         * IPアドレスと製造No.を返却
         * *****************************************/
        public static List<LoggingTargetInformation> GetIPAddressList()
        {
            // Returns the live list built by LoggingStart, in target order, or null if logging has
            // never been started.
            return _logTarget_;
        }

        /*******************************************
         * ロギングデータ設定
         * *****************************************/
        public static void SetLoggingData(List<CommunicationInfo> logData)
        {
            // One call is one tick. The counter wraps to 0 at 3600, a multiple of every interval
            // LoggingStart can produce (1, 6, 10, 60 and 360), so the modulo schedules carry on
            // across the wrap without a jump.
            _loggingCounter_++;
            if (_loggingCounter_ == 3600)
            {
                _loggingCounter_ = 0;
            }
            // Log rows, device updates and the graph refresh happen on ticks that are multiples of
            // the row interval, e.g. every 6th tick for a 60 s cycle.
            if (_loggingCounter_ % _logDataSetCountDef_ == 0)
            {
                /* 現在時間取得 */
                DateTime time = new DateTime();
                // All rows of this tick share one timestamp for the file and for the graph.
                time = DateTime.Now;

                /* ログ項目書き込み */
                FileControlService.LoggingCycleExecute(time, logData);

                /* プロジェクトデータ更新 */
                var r = _logTargetID_.Select((v, i) => new { Index = i, Value = v });
                // logData is positional and aligned with the target ID list, so logData[i] updates
                // the device at _logTargetID_[i].
                foreach (var e in r)
                {
                    _prj_._device_[e.Value].data.isSerialNumberError = logData[e.Index].isSerialNoMatch;
                    _prj_._device_[e.Value].data.isCommunicationError = logData[e.Index].isComError;
                    _prj_._device_[e.Value].data.powerStatus = logData[e.Index].powerStatus;
                    _prj_._device_[e.Value].data.isCurrentMeasurementError = logData[e.Index].isCurrentMeasurementError;
                    _prj_._device_[e.Value].data.isVoltageMeasurementError = logData[e.Index].isVoltageMeasurementError;
                    _prj_._device_[e.Value].data.isOverHeatingError = logData[e.Index].isOverHeatingError;
                    _prj_._device_[e.Value].data.isCalcRemainingLifeDisable = logData[e.Index].isCalcRemainingLifeDisable;

                    List<long> newLog = new List<long>();
                    // Voltage and both currents are divided by 10 before going into the device's
                    // log; remaining life and operating time are stored as they arrive.
                    newLog.Add(logData[e.Index].voltage / 10);
                    newLog.Add(logData[e.Index].current / 10);
                    newLog.Add(logData[e.Index].peakholdCurrent / 10);
                    newLog.Add(logData[e.Index].remainingLifeTime);
                    newLog.Add(logData[e.Index].integrationOperationTime);
                    _prj_._device_[e.Value].SetLoggingData(newLog);

                    /* プロジェクトデータ内の閾値計算実施 */
                    double thresholdValiable = _currentThresholdDefault_[(int)_prj_._device_[e.Value].data.type];
                    _prj_._device_[e.Value].CompareThresholdData(thresholdValiable);
                }

                /* グラフにデータ設定 */
                List<LogDataForGraph> log2 = new List<LogDataForGraph>();
                // Every entry of logData is sent to the graph, one point per target in target
                // order.
                foreach (var e in logData)
                {
                    LogDataForGraph l = new LogDataForGraph();
                    l._time_ = time;
                    // For the graph the raw values are divided by 100 and shown with one decimal,
                    // e.g. 2412 becomes "24.1".
                    l._voltage_ = (e.voltage / 100d).ToString("F1");
                    l._current_ = (e.current / 100d).ToString("F1");
                    l._peakCurrent_ = (e.peakholdCurrent / 100d).ToString("F1");
                    log2.Add(l);
                }
                GraphicService.LoggingCycleExecute(log2);

                /* 画面への通知用 */
                _prj_.SetTreeGroupStatus();
                // Tree statuses are refreshed before the event is raised, so handlers read the
                // current status.
                _prj_.SetTreeDeviceStatus();
                if (PropertyChangeLogging != null)
                {
                    PropertyChangeLogging();
                }
            }

            // Current samples for the shorter series; a target with a communication error
            // contributes an empty string, so positions stay aligned with the targets.
            if (_loggingCounter_ % _logCurrSetCountDef_ == 0)
            {
                List<string> log10Sec = new List<string>();
                foreach (var e in logData)
                {
                    string cur;
                    if (!e.isComError)
                    {
                        cur = (e.current / 100d).ToString("F1");
                    }
                    else
                    {
                        cur = "";
                    }
                    log10Sec.Add(cur);
                }
                GraphicService.TenSecondCycleExecute(log10Sec);
            }

            if (_loggingCounter_ % _logTempSetCountDef_ == 0)
            {
                List<string> log60Sec = new List<string>();
                foreach (var e in logData)
                {
                    string temp;
                    if (!e.isComError)
                    {
                        // Internal temperature is divided by 10 and shown with one decimal, e.g.
                        // 453 becomes "45.3".
                        temp = (e.internalTemperature / 10d).ToString("F1");
                    }
                    else
                    {
                        temp = "";
                    }
                    log60Sec.Add(temp);
                }
                GraphicService.OneMinuteCycleExecute(_prj_._systemsetting_.system_InputVoltageListIndex, log60Sec);

                /* 画面への通知用 */
                if (PropertyChangeDerating != null)
                {
                    PropertyChangeDerating();
                }
            }
            // Every tick marks the project as modified, including ticks on which no branch fired.
            _prj_._isModify_ = true;
        }

        /*******************************************
         * 入力電圧リスト取得
         * *****************************************/
        public static DropDownListInformation GetVoltageList()
        {
            DropDownListInformation info = new DropDownListInformation();
            // Length comes from the enum end marker; the label list built in SetConstData has four
            // entries, so the marker must not exceed four.
            info.item = new string[(int)SYSTEM_INPUT_VOLTAGE.SELECT_END];
            for (int i = 0; i < (int)SYSTEM_INPUT_VOLTAGE.SELECT_END; i++)
            {
                info.item[i] = _inputVoltageList_[i];
            }
            info.selectedIndex = _prj_._systemsetting_.system_InputVoltageListIndex;

            return info;
        }

        /*******************************************
         * 入力電圧リスト設定
         * *****************************************/
        public static void SetVoltageListIndex(int index)
        {
            // Unlike the logging cycle setters, this also sets the modified flag.
            _prj_._systemsetting_.system_InputVoltageListIndex = index;
            _prj_._isModify_ = true;
        }

        /*******************************************
         * 型式リスト
         * *****************************************/
        public static List<string> productNameList
        {
            get
            {
                // Returns the shared list itself; the code table reads its names from it by device
                // type.
                return _productNameList_;
            }
        }

        /*******************************************
         * 共通定数設定
         * *****************************************/
        private void SetConstData()
        {
            /* 型式リスト作成 */
            _productNameList_ = new List<String>();
            // Order matters: the code table and the eleven per-type current defaults below are
            // indexed by the DeviceType enum value, so position i here must hold the name for type
            // i.
            _productNameList_.Add("S8VK-X09024A-EIP");
            _productNameList_.Add("S8VK-X12024A-EIP");
            _productNameList_.Add("S8VK-X24024A-EIP");
            _productNameList_.Add("S8VK-X48024A-EIP");
            _productNameList_.Add("S8VK-X03005-EIP");
            _productNameList_.Add("S8VK-X06012-EIP");
            _productNameList_.Add("S8VK-X06024-EIP");
            _productNameList_.Add("S8VK-X09024-EIP");
            _productNameList_.Add("S8VK-X12024-EIP");
            _productNameList_.Add("S8VK-X24024-EIP");
            _productNameList_.Add("S8VK-X48024-EIP");

            /* 型式と型式名称のテーブル作成 */
            _pNameAndType_ = new Dictionary<int, PNameAndTypeTable>()
            {
                /* S8VK-X09024A-EIP */
                {(int)DeviceCode.CODE_S8VK_X72A_EIP,    new PNameAndTypeTable(DeviceType.X01_09024A, _productNameList_[(int)DeviceType.X01_09024A])},
                /* S8VK-X12024A-EIP */
                {(int)DeviceCode.CODE_S8VK_X124A_EIP,   new PNameAndTypeTable(DeviceType.X02_12024A, _productNameList_[(int)DeviceType.X02_12024A])},
                /* S8VK-X24024A-EIP */
                {(int)DeviceCode.CODE_S8VK_X244A_EIP,   new PNameAndTypeTable(DeviceType.X03_24024A, _productNameList_[(int)DeviceType.X03_24024A])},
                /* S8VK-X48024A-EIP */
                {(int)DeviceCode.CODE_S8VK_X484A_EIP,   new PNameAndTypeTable(DeviceType.X04_48024A, _productNameList_[(int)DeviceType.X04_48024A])},
                /* S8VK-X03005-EIP */
                {(int)DeviceCode.CODE_S8VK_X035_EIP,    new PNameAndTypeTable(DeviceType.X05_03005, _productNameList_[(int)DeviceType.X05_03005])},
                /* S8VK-X06012-EIP */
                {(int)DeviceCode.CODE_S8VK_X0612_EIP,   new PNameAndTypeTable(DeviceType.X06_06012, _productNameList_[(int)DeviceType.X06_06012])},
                /* S8VK-X06024-EIP */
                {(int)DeviceCode.CODE_S8VK_X0624_EIP,   new PNameAndTypeTable(DeviceType.X07_06024, _productNameList_[(int)DeviceType.X07_06024])},
                /* S8VK-X09024-EIP */
                {(int)DeviceCode.CODE_S8VK_X092_EIP,    new PNameAndTypeTable(DeviceType.X08_09024, _productNameList_[(int)DeviceType.X08_09024])},
                /* S8VK-X12024-EIP */
                {(int)DeviceCode.CODE_S8VK_X122_EIP,    new PNameAndTypeTable(DeviceType.X09_12024, _productNameList_[(int)DeviceType.X09_12024])},
                /* S8VK-X24024-EIP */
                {(int)DeviceCode.CODE_S8VK_X242_EIP,    new PNameAndTypeTable(DeviceType.X10_24024, _productNameList_[(int)DeviceType.X10_24024])},
                /* S8VK-X48024-EIP */
                {(int)DeviceCode.CODE_S8VK_X482_EIP,    new PNameAndTypeTable(DeviceType.X11_48024, _productNameList_[(int)DeviceType.X11_48024])}
            };

            /* 入力値制限Min,Max */
            _thresholdRange_ = new List<double>[5];
            // Five threshold kinds, each an inclusive pair read by CheckInputThreshold through the
            // ThresholdRange enum positions: first the minimum, then the maximum.
            _thresholdRange_[(int)ThresholdType.THRESHOLD_CURRENT_AT_MAX_DEATING_TEMPERATURE] = new List<double>() { 0.0, 99.9 };
            _thresholdRange_[(int)ThresholdType.THRESHOLD_CURRENT_AT_DEATING_OUTPUT_START_TEMPERATURE] = new List<double>() { 0.0, 99.9 };
            _thresholdRange_[(int)ThresholdType.THRESHOLD_CURRENT_FOR_ALARMMODE] = new List<double>() { 0.0, 99.9 };
            _thresholdRange_[(int)ThresholdType.THRESHOLD_CURRENT_INPULSE] = new List<double>() { 0.0, 30.0 };
            _thresholdRange_[(int)ThresholdType.THRESHOLD_REMAINING_LIFE_TIME] = new List<double>() { 0.0, 262.8 };

            /* 閾値電流正常範囲上限設定 */
            _currentThresholdDefault_ = new List<double>() { 
                3.75, 
                5.0, 
                10.0, 
                20.0,
                5.0, 
                4.5, 
                2.5, 
                3.75, 
                5.0, 
                10.0, 
                20.0 
            };

            /* ロギングサイクルリスト */
            _system_LoggingCycleList_ = new Dictionary<int, LoggingCycleData>
            {
                {(int)SYSTEM_LOGGING_CYCLE.LOGGING_CYCLE_SELECT_1SEC,   new LoggingCycleData(1, Resources.time1sec)},
                {(int)SYSTEM_LOGGING_CYCLE.LOGGING_CYCLE_SELECT_10SEC,  new LoggingCycleData(10, Resources.time10sec)},
                {(int)SYSTEM_LOGGING_CYCLE.LOGGING_CYCLE_SELECT_1MIN,   new LoggingCycleData(60, Resources.time1min)},
                {(int)SYSTEM_LOGGING_CYCLE.LOGGING_CYCLE_SELECT_1HOUR,  new LoggingCycleData(3600, Resources.time1hour)}
            };

            /* ログ保存周期リスト */
            _system_LogSaveCycleList_ = new List<string>
            {
                " 1h", " 2h", " 3h", " 4h", " 5h", " 6h", " 7h", " 8h", " 9h", "10h", "11h", "12h", "13h", "14h", "15h", "16h", "17h", "18h", "19h", "20h", "21h", "22h", "23h", "24h"
            };

            /* 入力電圧リスト */
            _inputVoltageList_ = new List<string>
            {
                Resources.inputAC100V, Resources.inputAC115V, Resources.inputAC200V, Resources.inputAC230V
            };
        }

        #region IPアドレス入力チェック
        /*******************************************
         * IPアドレス入力文字列チェック
         * *****************************************/
        public static string CheckInputAddressData(string oldstr, TextChange txChange, string newstr)
        {
            // Works on a fixed 15-character mask of four 3-character octets with dots at positions
            // 3, 7 and 11 and "_" as the empty digit, e.g. "192.168.__0._10". newstr is the text
            // after the edit and txChange describes it; the result is the repaired text or, on
            // rejection, oldstr unchanged.
            string outdata = oldstr;
            string text = newstr;

            // Each stage below runs only while isCheckOK is still true; once one stage rejects,
            // the remaining stages are skipped.
            bool isCheckOK = true;
            /* 入力位置 */
            int input_position = txChange.Offset;
            /* 入力文字数 */
            int input_num = txChange.AddedLength;
            /* 削除文字数 */
            int del_num = txChange.RemovedLength;

            /* 複数文字入力 */
            if (input_num > 1)
            {
                // Pasting or typing more than one character at once is rejected outright.
                isCheckOK = false;
            }

            /* 一番最後に入力 */
            if (isCheckOK && input_position == 15)
            {
                // Position 15 lies past the last digit, so nothing may be typed there.
                isCheckOK = false;
            }

            /* １文字削除した場合 */
            if (isCheckOK && input_num == 0 && del_num == 1)
            {
                /* 最後の文字を消しても文字数が変わらない */
                if (text.Length == 15)
                {
                    // A one-character removal normally leaves 14 characters; text still at 15 is
                    // rejected.
                    isCheckOK = false;
                }
                else
                {
                    switch (input_position)
                    {
                        /* 区切り文字 */
                        case 3:
                        case 7:
                        case 11:
                            // Deleting a separator dot is refused.
                            isCheckOK = false;
                            break;
                    }
                    if (isCheckOK)
                    {
                        // The deleted digit is replaced by "_" so the mask keeps 15 characters,
                        // e.g. deleting the "9" of "192." gives "1_2.".
                        text = text.Insert(input_position, "_");
                    }
                }
            }

            /* 複数文字を削除した場合(ドラッグ削除実施) */
            if (isCheckOK && input_num == 0 && del_num != 1)
            {
                // For a drag delete, each removed position is refilled in order, with "." at
                // separator positions and "_" elsewhere, restoring the 15-character layout.
                for (int i = input_position; i < input_position + del_num; i++)
                {
                    switch (i)
                    {
                        /* 区切り位置に . を配置 */
                        case 3:
                        case 7:
                        case 11:
                            text = text.Insert(i, ".");
                            break;
                        default:
                            text = text.Insert(i, "_");
                            break;
                    }
                }
            }

            /* 変更前後に数値と_と.以外が存在している場合 */
            if (isCheckOK && Regex.IsMatch(text, "[^0-9_.]"))
            {
                // After refilling, any character other than a digit, "_" or "." rejects the edit.
                isCheckOK = false;
            }

            /* １文字入力した */
            if (isCheckOK && input_num == 1 && del_num == 0)
            {
                /* 入力後の文字数が15文字 */
                if (text.Length == 15)
                {
                    // One typed character normally makes the text one longer than the mask.
                    // Exactly 15 here means the text before the edit was one short, so octets
                    // holding only two characters are padded with "_" at their third position
                    // before the typed character overwrites its place.
                    string after = text.Substring(input_position, 1);
                    text = text.Remove(input_position, 1);

                    /* 入力した文字が . だったら入力取消 */
                    if (after == ".")
                    {
                        // A typed "." is never accepted, since the dots are fixed.
                        isCheckOK = false;
                    }
                    else
                    {
                        /* 2桁のオクテットは _ を補充 */
                        string[] splitdata = text.Replace(".", ",").Split(',');
                        if(splitdata[0].Length == 2)
                        {
                            text = text.Insert(2, "_");
                        }
                        if (splitdata[1].Length == 2)
                        {
                            text = text.Insert(6, "_");
                        }
                        if (splitdata[2].Length == 2)
                        {
                            text = text.Insert(10, "_");
                        }
                        if (splitdata[3].Length == 2)
                        {
                            text = text.Insert(14, "_");
                        }

                        /* 間の 入力 */
                        switch (input_position)
                        {
                            case 3:
                            case 7:
                            case 11:
                                /* . 後ろに入力しようとしても却下 */
                                isCheckOK = false;
                                break;
                            default:
                                /* 入力位置の文字を置き換え */
                                text = text.Remove(input_position, 1);
                                text = text.Insert(input_position, after);
                                break;
                        }
                    }
                }
                else
                {
                    // Normal overtype case: the typed character is taken out and then written over
                    // the mask character at its position, keeping 15 characters. Typing "1" at
                    // position 0 of "___.___.___.___" gives "1__.___.___.___".
                    string after = text.Substring(input_position, 1);
                    text = text.Remove(input_position, 1);

                    /* 入力した文字が . だったら入力取消 */
                    if (after == ".")
                    {
                        isCheckOK = false;
                    }
                    else
                    {
                        switch (input_position)
                        {
                            /* . の位置なら次の文字を置き換え */
                            case 3:
                            case 7:
                            case 11:
                                // Typing just before a dot writes into the first character of the
                                // next octet instead, e.g. "1" at position 3 turns "___.___" into
                                // "___.1__".
                                text = text.Remove(input_position + 1, 1);
                                text = text.Insert(input_position + 1, after);
                                break;
                            default:
                                /* 入力位置の文字を置き換え */
                                text = text.Remove(input_position, 1);
                                text = text.Insert(input_position, after);
                                break;
                        }
                    }
                }
            }

            /* 文字を部分選択して書き換え */
            if (isCheckOK && input_num == 1 && del_num != 0)
            {
                // Typing over a selection: the typed character is read from where it landed.
                string after = text.Substring(input_position, 1);
                text = text.Remove(input_position, 1);
                text = text.Insert(input_position, after);

                // A typed "." or a character typed at a separator position rejects the
                // replacement.
                if (after != ".")
                {
                    switch (input_position)
                    {
                        case 3:
                        case 7:
                        case 11:
                            /* . 後ろに入力しようとしても却下 */
                            isCheckOK = false;
                            break;
                    }
                }
                else
                {
                    /* 入力した文字が . だったら却下 */
                    isCheckOK = false;
                }

                if (isCheckOK)
                {
                    /* 入力されて長さが15文字以上なら15文字まで */
                    if (text.Length > 15)
                    {
                        text = text.Substring(0, 15);
                    }
                    /* 入力して置き換わりで空いた文字列を"_"で補充 */
                    int endposition = input_position + input_num + (del_num - input_num);
                    if (endposition > 15)
                    {
                        endposition = 15;
                    }
                    for (int i = input_position + input_num; i < endposition; i++)
                    {
                        text = text.Insert(i, "_");
                    }

                    /* 入力部分より後ろの区切り位置に "." を設定 */
                    for (int i = input_position + input_num; i < 15; i++)
                    {
                        // Every separator position after the typed character is forced back to
                        // ".", repairing a selection that spanned a dot.
                        switch (i)
                        {
                            case 3:
                            case 7:
                            case 11:
                                text = text.Remove(i, 1);
                                text = text.Insert(i, ".");
                                break;
                            default:
                                break;
                        }
                    }
                }
            }

            if (isCheckOK)
            {
                // Spaces of either width become "_" before the repaired text is returned.
                text = text.Replace(" ", "_");
                text = text.Replace("　", "_");
                outdata = text;
            }
            return outdata;
        }

        public static string CheckInputAddressData(string str)
        {
            /* 表示用文字生成 */
            string[] splitdata = str.Replace(".", ",").Split(',');

            for (int i = 0; i < 4; i++)
            {
                splitdata[i] = "___" + splitdata[i];
                splitdata[i] = splitdata[i].Substring(splitdata[i].Length - 3, 3);
            }
            return splitdata[0] + "." + splitdata[1] + "." + splitdata[2] + "." + splitdata[3];
        }

        public static bool CheckIPAddress(string ipAddress)
        {
            /* IPアドレスとして使用不可能なものをチェック */
            string[] splitdata = ipAddress.Replace(".", ",").Split(',');

            /* 4つに分類出来なかった場合 */
            if (splitdata.Length != 4)
            {
                return false;
            }

            // A part of "___" means that octet was left empty, which is rejected.
            foreach (string str in splitdata)
            {
                /* すべて_の場合 */
                if (str.Equals("___"))
                {
                    return false;
                }
            }

            /* 再生成 */
            string checkstr = "";
            int num = 0;
            foreach (string str in splitdata)
            {
                // Underscores are removed before parsing, so "_10" parses as 10. The values are
                // rejoined without padding, so "127.__0.__0.__1" is recognised as the loopback
                // address.
                if (int.TryParse(str.Replace("_", ""), out num))
                {
                    checkstr += num.ToString() + ".";
                }
                else
                {
                    /* 1-3桁以外があったらエラー */
                    return false;
                }
            }
            checkstr = checkstr.Remove(checkstr.Length - 1);
            if (checkstr.Equals("127.0.0.1"))
            {
                /* ループバック … システム上で動作しているサーバーから自分自身へ接続 */
                return false;
            }

            /* 第1オクテット値が224以上の場合 ... ネットワーク予約 */
            if (int.Parse(splitdata[0].Replace("_", "")) >= 224)
            {
                // The first octet must be below 224, which also rules out values above 255.
                return false;
            }

            /* 第2オクテット値が256以上 … 認められない文字が含まれている */
            if (int.Parse(splitdata[1].Replace("_", "")) > 255)
            {
                return false;
            }

            /* 第3オクテット値が256以上 … 認められない文字が含まれている */
            if (int.Parse(splitdata[2].Replace("_", "")) > 255)
            {
                return false;
            }

            /* 第4オクテット値が0または255以上 … 使用不能 */
            int lastoctet = int.Parse(splitdata[3].Replace("_", ""));
            // The last octet must lie in 1 to 254.
            if (lastoctet == 0 || lastoctet >= 255)
            {
                return false;
            }

            return true;
        }

        public static bool CheckSubnetmask(string subnet)
        {
            /* IPアドレスとして使用不可能なものをチェック */
            string[] splitdata = subnet.Replace(".", ",").Split(',');
            int subnetOnCount = 0;
            bool isfirstData = true;

            /* 4つに分類出来なかった場合 */
            if (splitdata.Length != 4)
            {
                return false;
            }

            /* すべて_の場合 */
            foreach (string str in splitdata)
            {
                if (str.Equals("___"))
                {
                    return false;
                }
            }

            /* 4番目のオクテットの下位2ビットは常に0 */
            int i = 0;
            int j = 0;

            // ORing with 252 (binary 11111100) leaves 252 only when the last octet has its two low
            // bits clear: 0, 248 and 252 pass, while 254 and 255 fail.
            i = int.Parse(splitdata[3].Replace("_", ""));
            j = i | 252;
            if (j != 252)
            {
                /* それ以外はありえない */
                return false;
            }

            /* 上位ビットから1が連続し、0の後に1が現れない値 */
            for (int octetnum = 0; octetnum < splitdata.Length; octetnum++)
            {
                // The contiguity check reads bits from the most significant down, eight per octet
                // and six for the last, whose two low bits were checked above. isfirstData carries
                // across octets.
                string data = splitdata[octetnum].Replace("_", "");
                subnetOnCount = 8;
                if (octetnum == splitdata.Length - 1)
                {
                    subnetOnCount = 6;
                }
                if (int.TryParse(data, out i))
                {
                    for (int count = 0; count < subnetOnCount; count++)
                    {
                        j = i << count & 128;
                        if ((j != 128) && isfirstData)
                        {
                            /* 0を見つけたら以降はすべて0 */
                            isfirstData = false;
                        }
                        else if (j != 0 && !isfirstData)
                        {
                            /* 0の後に1があれば返却 */
                            return false;
                        }
                    }
                }
                else
                {
                    /* 0-9以外があったらアウト。*/
                    return false;
                }
            }

            return true;
        }

        public static bool CheckDefaultGateway(string gateway)
        {
            /* IPアドレスとして使用不可能なものをチェック */
            string[] splitdata = gateway.Replace(".", ",").Split(',');

            /* 4つに分類出来なかった場合 */
            if (splitdata.Length != 4)
            {
                return false;
            }

            foreach (string str in splitdata)
            {
                /* すべて_の場合 */
                if (str.Equals("___"))
                {
                    return false;
                }
            }

            /* 再生成 */
            string checkstr = "";
            int num = 0;
            foreach (string str in splitdata)
            {
                if (int.TryParse(str.Replace("_", ""), out num))
                {
                    checkstr += num.ToString() + ".";
                }
                else
                {
                    return false;
                }
            }
            checkstr = checkstr.Remove(checkstr.Length - 1);
            if (checkstr.Equals("127.0.0.1"))
            {
                /* ループバック … システム上で動作しているサーバーから自分自身へ接続 */
                return false;
            }

            /* 第1オクテット値が224以上の場合 ... ネットワーク予約 */
            if (int.Parse(splitdata[0].Replace("_", "")) >= 224)
            {
                return false;
            }

            /* 第2オクテット値が256以上 … 認められない文字が含まれている */
            if (int.Parse(splitdata[1].Replace("_", "")) > 255)
            {
                return false;
            }

            /* 第3オクテット値が256以上 … 認められない文字が含まれている */
            if (int.Parse(splitdata[2].Replace("_", "")) > 255)
            {
                return false;
            }

            /* 第4オクテット値が256以上 … 認められない文字が含まれている */
            if (int.Parse(splitdata[3].Replace("_", "")) > 255)
            {
                // Same checks as CheckIPAddress except for the last octet, which here only has to
                // be at most 255, so 0 and 255 are both accepted.
                return false;
            }

            return true;
        }
        #endregion

        private enum LogDataType : int
        {
            MeasurementData = 0,
            CurrentData,
            TemperatureData
        }
        /// <summary>
        /// Pairs a logging cycle's length in seconds with its display label;
        /// SetLoggingCycleListIndex copies the seconds into the settings and GetLoggingCycleList
        /// shows the label.
        /// </summary>
        private class LoggingCycleData
        {
            public int sec { get; set; }
            public string strTime { get; set; }
            public LoggingCycleData(int s, string t)
            {
                sec = s;
                strTime = t;
            }
        }

        /// <summary>
        /// Pairs a device type with its product name; the code table maps each device code to one
        /// of these pairs.
        /// </summary>
        private class PNameAndTypeTable
        {
            public DeviceType type { get; set; }
            public string productsName { get; set; }
            public PNameAndTypeTable(DeviceType ty, string name)
            {
                type = ty;
                productsName = name;
            }
        }
    }
}
