/*
 * Keeps the whole saved project as one shared object: three groups, eighteen devices, system
 * settings, the flat list of tree entries shown in the view, and the current selection. The tree
 * holds each group's parent entry followed by its registered devices in slot order. Tree
 * positions, group slots and device IDs are converted by walking the tree or the slot arrays, so
 * every add or delete must update both to keep them in step. The treeIndex setter turns a tree
 * position into _selectedGroupID_ and _selectedDeviceID_, which most other methods read as their
 * target, and the status methods copy device flags onto tree entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;

using System.Windows.Controls;
using System.Windows.Interactivity;

namespace Power_Supply_Monitoring_Tool.Model.ProjectData
{
    /// <summary>
    /// プロジェクトの保存情報を一元管理するクラス
    /// </summary>
    [Serializable]
    class Project
    {
        /// <summary>
        /// 保存システム設定情報
        /// </summary>
        public SystemSetting _systemsetting_;

        /// <summary>
        /// Backing field of Instance, created on first read.
        /// </summary>
        [NonSerialized]
        private static Project _instance_;


        /// <summary>
        /// グループデータ
        /// </summary>
        public Group[] _group_ = new Group[3];

        /// <summary>
        /// 機器データ
        /// </summary>
        public Device[] _device_ = new Device[18];

        /// <summary>
        /// ツリーデータ
        /// </summary>
        public List<TreeInformation> _tree_;

        /// <summary>
        /// [VER.2.5.0]EGM_Add画面の機種選択コンボボックスの表示・非表示の状態
        /// </summary>
        public bool _isEGM_AddButton_;

        /// <summary>
        /// [VER.2.5.0]EGM_Threshold画面の機種選択コンボボックスの表示・非表示の状態
        /// </summary>
        public bool _isEGM_Threshold_;

        /// <summary>
        /// [VER.2.5.0]EGM画面の通信指示ボタンの表示・非表示の状態
        /// </summary>
        public bool _isEGM_CommuButton_;

        /// <summary>
        /// [VER.2.5.0]EGM画面のモード変更コンボボックスの表示・非表示の状態
        /// </summary>
        public bool _isEGM_ModeButton_;

        /// <summary>
        /// [VER.2.5.0]入力電圧選択時インデックス
        /// </summary>
        public int _inputVoltageIndex_;

        /// <summary>
        /// Private so that Instance is the only way to get a project; all groups and devices are
        /// built before InitializeProjectData, which reads their default names.
        /// </summary>
        private Project()
        {
            _group_ = new Group[3];
            for(int i = 0; i < 3; i++)
            {
                _group_[i] = new Group();
            }
            _device_ = new Device[18];
            for (int i = 0; i < 18; i++)
            {
                _device_[i] = new Device();
            }


            InitializeProjectData();
        }

        /// <summary>
        /// プロジェクト初期化処理
        /// 「未登録」選択画面で呼び出される
        /// </summary>
        public void Initialize()
        {
            // Resets the existing group and device objects in place, then applies the same
            // starting layout as a new project.
            for (int i = 0; i < 3; i++)
            {
                _group_[i].InitializeGroupData();
            }
            for (int i = 0; i < 18; i++)
            {
                _device_[i].InitializeDeviceData();
            }

            InitializeProjectData();
        }

        /// <summary>
        /// 初期値を入力する
        /// </summary>
        public void InitializeProjectData()
        {
            TreeInformation Info;
            for(int i = 0; i < 3; i++)
            {
                // Appends 1 to 3 to the name just reset by Group's constructor or
                // InitializeGroupData; running this again without that reset would append a second
                // number.
                _group_[i].name = _group_[i].name + (i + 1).ToString();
            }

            // The starting layout puts device 0 in group 0's first slot and marks it used, so a
            // fresh project shows one device under the first group.
            _group_[0].registeredDevice[0] = 0;

            for (int i = 0; i < 18; i++)
            {
                _device_[i].data.name = _device_[i].data.name + (i + 1).ToString();
            }

            _device_[0].used = true;

            // A new SystemSetting is created here, so Initialize also returns the system settings
            // to their defaults.
            _systemsetting_ = new SystemSetting();
            // Three parent entries are added, then device 0's entry is inserted at index 1, giving
            // group 1, device 1, group 2, group 3.
            _tree_ = new List<TreeInformation>();
            for (int i = 0; i < 3; i++)
            {
                TreeInformation tmpInfo = new TreeInformation();
                tmpInfo.name = _group_[i].name;
                tmpInfo.isParent = true;
                _tree_.Add(tmpInfo);
            }

            Info = new TreeInformation();
            Info.isParent = false;
            Info.name = _device_[0].data.name;
            _tree_.Insert(1, Info);

            _isEGM_AddButton_ = true;
            _isEGM_Threshold_ = true;
            _isEGM_CommuButton_ = true;
            _isEGM_ModeButton_ = true;
            _inputVoltageIndex_ = 0;

            // Selection starts at tree index 0, the first group, with no device selected (-1);
            // fields marked NonSerialized come back as 0 after deserialization, so
            // _selectedDeviceID_ is then 0 until set.
            _isModify_ = false;
            _treeIndex_ = 0;
            _selectedGroupID_ = 0;
            _selectedDeviceID_ = -1;
        }

        /// <summary>
        /// プロジェクトデータ（シングルトン）の参照
        /// </summary>
        public static Project Instance
        {
            // Creates the project on first read; the setter replaces the shared object for all
            // later reads, and setting null makes the next read create a new one.
            get { return _instance_ ?? (_instance_ = new Project()); }
            set { _instance_ = value; }
        }

        /// <summary>
        /// 登録内容の重複チェック
        /// </summary>
        /// <returns></returns>
        public string DoubleCheckGropuDeviceName(string newName)
        {
            string returnedName = newName;

            // With no device selected the name is compared with the other groups, otherwise with
            // the other devices, used or not; the selected entry itself is skipped so keeping its
            // own name is no clash.
            if(_selectedDeviceID_ == -1)
            {

                foreach (var item in _group_.Select((v, i) => new { Index = i, Value = v }))
                {
                    if (_selectedGroupID_ != item.Index && item.Value.name == newName)
                    {
                        // On the first clash _A is appended once and the search stops: PS becomes
                        // PS_A.
                        returnedName = newName + "_A";
                        break;
                    }
                }
            }
            else
            {
                foreach (var item in _device_.Select((v, i) => new { Index = i, Value = v }))
                {
                    if (_selectedDeviceID_ != item.Index && item.Value.data.name == newName)
                    {
                        returnedName = newName + "_A";
                        break;
                    }
                }
            }

            return returnedName;
        }

        /// <summary>
        /// グループに属する登録機器の情報を探索し、機器IDのリストを取得する
        /// </summary>
        /// <param name="groupID">グループID</param>
        /// <returns>グループに属する登録機器のIDリスト</returns>
        public int[] GetRegisteredDeviceList(int groupID)
        {
            // Returns the group's own array, not a copy, so writes through the result change the
            // group.
            return _group_[groupID].registeredDevice;
        }

        /// <summary>
        /// 閾値の更新
        /// </summary>
        /// <param name="number">入力項目番号</param>
        /// <param name="index">監視項目</param>
        /// <param name="value">閾値文字列</param>
        public void SetThresholdParameter(int number, int index, string value)
        {
            // number is a slot in the selected group and index a monitored item 0 to 4; the slot
            // must hold a device ID, since -1 is out of range for _device_.
            int deviceID = _group_[_selectedGroupID_].registeredDevice[number];
            _device_[deviceID].data.threshold[index] = value;
        }
        
        /// <summary>
        /// 未使用機器を検索する
        /// </summary>
        /// <returns>機器ID（負の値の場合は未発見）</returns>
        public int FindNotUseDevice()
        {
            int returnedValue;
            returnedValue = -1;

            // Returns the lowest device ID whose used flag is false, or -1 when all 18 are used.
            foreach (var item in _device_.Select((v, i) => new { Index = i, Value = v }))
            {
                if (!item.Value.used)
                {
                    returnedValue = item.Index;
                    break;
                }
            }

            return returnedValue;
        }

        /// <summary>
        /// グループに機器を登録する
        /// </summary>
        /// <param name="index"></param>
        public void AddDeviceAtGroup(int index)
        {
            // Fills the first empty slot, keeping IDs packed at the front; this must run before
            // AddDeviceAtTree, which counts filled slots to find where to insert.
            for (int i = 0; i < 6; i++)
            {
                if(_group_[_selectedGroupID_].registeredDevice[i] == -1)
                {
                    _group_[_selectedGroupID_].registeredDevice[i] = index;
                    break;
                }
            }
            _device_[index].used = true;
        }

        /// <summary>
        /// ツリーに表示する情報の更新（追加）
        /// </summary>
        public void AddDeviceAtTree(int index)
        {
            TreeInformation Info = new TreeInformation();
            Info.isParent = false;
            // _selectedDeviceID_ is switched to the new device only for the name check, so it is
            // compared with the other devices and not with itself, then restored.
            int prevDeviceID = _selectedDeviceID_;
            _selectedDeviceID_ = index;
            Info.name = DoubleCheckGropuDeviceName(_device_[index].data.name);
            _selectedDeviceID_ = prevDeviceID;
            // The possibly suffixed name is written back so tree entry and device keep the same
            // name.
            _device_[index].data.name = Info.name;
            Info.isError = false;

            Info.state = CommunicationState.Normal;

            // Group 2's entries are last in the tree, so its devices are appended.
            if (_selectedGroupID_ == 2)
            {
                _tree_.Add(Info);
            }
            else
            {
                // Otherwise the position is counted from filled slots, which already include the
                // new device: group 0 now holding 2 gives 2, just before group 2's entry; for
                // group 1 with group 0 at 2 and group 1 at 1 it is 2 + 1 + 1 = 4, right after
                // group 1's entry at 3.
                int insertID = 0;
                foreach(int dev in _group_[0].registeredDevice)
                {
                    if (dev == -1) break;
                    insertID++;
                }
                if(_selectedGroupID_ == 1)
                {
                    insertID++;
                    foreach (int dev in _group_[1].registeredDevice)
                    {
                        if (dev == -1) break;
                        insertID++;
                    }
                }
                _tree_.Insert(insertID, Info);
            }
        }

        /// <summary>
        /// グループから機器を削除する
        /// </summary>
        public void DeleteDeviceAtGroup()
        {
            // Empties the selected device's slot and marks it unused, then shifts every later slot
            // one place left and sets the last to -1: [4,7,9,-1,-1,-1] without 7 becomes
            // [4,9,-1,-1,-1,-1].
            bool selectedMode = false;

            for (int i = 0; i < 6; i++)
            {
                if (_group_[_selectedGroupID_].registeredDevice[i] == _selectedDeviceID_)
                {
                    _group_[_selectedGroupID_].registeredDevice[i] = -1;
                    _device_[_selectedDeviceID_].used = false;

                    selectedMode = true;
                }

                if (selectedMode)
                {
                    if(i == 5)
                    {
                        _group_[_selectedGroupID_].registeredDevice[i] = -1;
                    }
                    else
                    {
                        _group_[_selectedGroupID_].registeredDevice[i] = _group_[_selectedGroupID_].registeredDevice[i + 1];
                    }
                }
            }
        }

        /// <summary>
        /// ツリーから機器情報を削除する
        /// </summary>
        public void DeleteDeviceAtTree()
        {
            // Counts from 1, the first device under group 0; each device passed adds one and
            // leaving a group adds one for the next parent, so group 0 [0,3] and group 1 [5] with
            // device 5 give 4. The device must still be in its slot, so this runs before
            // DeleteDeviceAtGroup; if not found, RemoveAt gets an index past the end and throws.
            bool gap = false;
            int Diff = 1;

            for (int i = 0; i < 3; i++)
            {
                for(int j = 0; j < 6; j++)
                {
                    if (_group_[i].registeredDevice[j] == -1) break;

                    if (_group_[i].registeredDevice[j] == _selectedDeviceID_)
                    {
                        gap = true;
                        break;
                    }

                    Diff++;
                }

                if(gap == true)
                {
                    break;
                }

                Diff++;
            }

            _tree_.RemoveAt(Diff);
        }

        /// <summary>
        /// ツリー状態の保管
        /// </summary>
        [NonSerialized]
        public bool _isModify_;
        
        /// <summary>
        /// ツリーのインデックス情報
        /// </summary>
        [NonSerialized]
        public int _treeIndex_;

        /// <summary>
        /// ツリーに対応するプロジェクトのグループID参照管理プロパティ
        /// </summary>
        [NonSerialized]
        public int _selectedGroupID_;

        /// <summary>
        /// ツリーに対応するプロジェクトの機器ID参照管理プロパティ
        /// </summary>
        [NonSerialized]
        public int _selectedDeviceID_;


        /// <summary>
        /// ツリーに表示したインデックス情報をプロジェクトの参照IDに変換する
        /// </summary>
        public int treeIndex
        {
            get
            {
                return _treeIndex_;
            }
            set
            {
                // Setting the current value again does nothing, so the selection is not
                // recomputed.
                if(_treeIndex_ != value)
                {
                    _treeIndex_ = value;

                    int numOfGroup = -1;
                    int numOfDevice = -1;
                    // Parents count as group IDs and children as slot positions under the last
                    // parent: for group, device, group, device, device, index 4 gives group 1 and
                    // slot 1, then mapped to an ID through registeredDevice; a parent leaves the
                    // device at -1, and an index past the end leaves the selection as it was.
                    foreach (var item in _tree_.Select((v, i) => new { Index = i, Value = v }))
                    {
                        // 親の ID を探索する（０スタート）
                        if (item.Value.isParent)
                        {
                            numOfGroup++;
                            numOfDevice = -1;
                        }
                        // 子の ID を探索する（０スタート）
                        else
                        {
                            numOfDevice++;
                        }

                        if(item.Index == _treeIndex_)
                        {
                            // 親を選択している場合はグループ情報を返す
                            _selectedGroupID_ = numOfGroup;
                            _selectedDeviceID_ = numOfDevice;
                            if(numOfDevice == -1) break;

                            // 子を選択している場合は機器情報を探索して返す
                            _selectedDeviceID_ = _group_[_selectedGroupID_].registeredDevice[numOfDevice];
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// ログ対象規格の取得
        /// </summary>
        /// <returns></returns>
        public int GetLogTargetIndex()
        {
            // Returns the selected device's zero-based position among all devices that have an
            // address, counted through groups 0 to 2 in slot order, or -1 when no device is
            // selected or it has no address.
            int logTarget = -1;

            /// 既に機器が選択されていない場合は処理終了
            if (_selectedDeviceID_ == -1) return logTarget;

            /// 機器未登録状態でログの取得を実施しない
            if (_device_[_selectedDeviceID_].data.ipAddress == "" ||
               _device_[_selectedDeviceID_].data.ipAddress == Properties.Resources.DefaultDispIp) return logTarget;

            bool countStop = false;

            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 6; j++)
                {
                    int deviceID = _group_[i].registeredDevice[j];

                    // 未登録機器の場合は探索を中断する
                    if (deviceID == -1) break;

                    // Devices without an address are passed over but still checked for the stop:
                    // group 0 holding a (address), b (none), c (address, selected) goes -1, 0
                    // after a, still 0 after b, 1 at c.
                    if (_device_[deviceID].data.ipAddress != "" &&
                        _device_[deviceID].data.ipAddress != Properties.Resources.DefaultDispIp)
                    {
                        logTarget++;
                    }
                    if (deviceID == _selectedDeviceID_)
                    {
                        countStop = true;
                        break;
                    }
                }

                if (countStop)
                {
                    break;
                }
            }

            return logTarget;
        }

        /// <summary>
        /// [追加機能]機器状態をツリー登録のデータに反映する
        /// </summary>
        public void SetTreeDeviceStatus()
        {
            // numOfDevice is the 1-based count of children since the last parent, so numOfDevice -
            // 1 is the slot; the tree must begin with a parent entry and match the slot arrays
            // entry for entry.
            int numOfGroup = -1;
            int numOfDevice = 0;
            foreach (var item in _tree_.Select((v, i) => new { Index = i, Value = v }))
            {
                // 親の ID を探索する（０スタート）
                if (item.Value.isParent)
                {
                    numOfGroup++;
                    numOfDevice = 0;
                }
                // 子の ID を探索する（０スタート）
                else
                {
                    CommunicationState tmpState = CommunicationState.Normal;

                    numOfDevice++;

                    _tree_[item.Index].isError = false;

                    int deviceID = _group_[numOfGroup].registeredDevice[numOfDevice - 1];

                    // No address gives NoDevice with isError false; otherwise isError is set if
                    // any item is flagged, and the communication error is checked last so it wins
                    // over a serial number error.
                    if (_device_[deviceID].data.ipAddress == "" ||
                        _device_[deviceID].data.ipAddress == Properties.Resources.DefaultDispIp)
                    {
                        tmpState = CommunicationState.NoDevice;
                    }
                    else
                    {
                        for(int i = 0; i < 5; i++)
                        {
                            if (_device_[deviceID].data.isError[i])
                            {
                                _tree_[item.Index].isError = true;
                                break;
                            }
                        }

                        /// 機番エラーが検出された
                        if (_device_[deviceID].data.isSerialNumberError)
                        {
                            tmpState = CommunicationState.SerialNumber_Error;
                        }

                        /// 通信エラーが検出された
                        if (_device_[deviceID].data.isCommunicationError)
                        {
                            tmpState = CommunicationState.Communication_Error;
                        }
                    }

                    _tree_[item.Index].state = tmpState;
                }
            }
        }

        /// <summary>
        /// [追加機能]グループ状態をツリー登録のデータに反映する
        /// </summary>
        public void SetTreeGroupStatus()
        {
            // Records the tree index of each parent entry, in group order, so groups can be
            // written back by position.
            int[] GroupIndex_onTree = new int[3];
            int tmpIndex = 0;
            foreach (var item in _tree_.Select((v, i) => new { Index = i, Value = v }))
            {
                if (item.Value.isParent)
                {
                    GroupIndex_onTree[tmpIndex] = item.Index;
                    tmpIndex++;
                }
            }

            for (int i = 0; i < 3; i++)
            {
                CommunicationState tmpState = CommunicationState.Normal;

                // Only devices with an address are counted, and any flagged item of any of them
                // sets isError.
                bool isError = false;
                int numOfDevice = 0;
                for (int j = 0; j < 6; j++)
                {

                    int deviceID = _group_[i].registeredDevice[j];
                    if (deviceID == -1) break;

                    if (_device_[deviceID].data.ipAddress != "" &&
                        _device_[deviceID].data.ipAddress != Properties.Resources.DefaultDispIp)
                    {
                        numOfDevice++;
                        for (int k = 0; k < 5; k++)
                        {
                            if (_device_[deviceID].data.isError[k])
                            {
                                isError = true;
                            }
                        }

                        /// 機番エラーが検出された
                        if (_device_[deviceID].data.isSerialNumberError &&
                            tmpState != CommunicationState.Communication_Error)
                        {
                            // Applied only while no earlier device had a communication error, so
                            // Communication_Error wins over SerialNumber_Error whatever the device
                            // order.
                            tmpState = CommunicationState.SerialNumber_Error;
                        }

                        /// 通信エラーが検出された
                        if (_device_[deviceID].data.isCommunicationError)
                        {
                            tmpState = CommunicationState.Communication_Error;
                        }
                    }
                }

                // A group with no addressed device is shown as NoDevice, and its isError then
                // stays false.
                if (numOfDevice == 0)
                {
                    tmpState = CommunicationState.NoDevice;
                }

                _tree_[GroupIndex_onTree[i]].isError = isError;
                _tree_[GroupIndex_onTree[i]].state = tmpState;
            }
        }
    }
    
}
