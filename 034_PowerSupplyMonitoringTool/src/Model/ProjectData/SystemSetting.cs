/*
 * Holds the system-wide settings saved with the project: log file save cycle, log password,
 * logging cycle selection and time, and input voltage selection, each a private field behind a
 * property that stores the value as given.
 */
using System;

namespace Power_Supply_Monitoring_Tool.Model.ProjectData
{
    /// <summary>
    /// システムプロジェクトデータ
    /// </summary>
    [Serializable]
    class SystemSetting
    {
        /// <summary>
        /// ログファイル保存周期インデックス
        /// </summary>
        /// <remarks>
        /// 変数と画面におけるリストのインデックスは下記の値に対応する
        /// 　０：なしモード
        /// 　１：２４時間
        /// 　２：　３日
        /// 　３：　７日
        /// 　４：　１月
        /// 　５：　１年
        /// </remarks>
        private int _system_LogFileSaveCycleIndex_;

        /// <summary>
        /// ログパスワード
        /// </summary>
        private string _system_Password_;

        /// <summary>
        /// ログ取得周期インデックス
        /// </summary>
        /// <remarks>
        /// 変数と画面におけるリストのインデックスは下記の値に対応する
        /// 　０：なしモード
        /// 　１：　１分
        /// 　２：　５分
        /// 　３：　１０分
        /// 　４：　３０分
        /// 　５：　１時間
        /// </remarks>
        private int _system_LoggingCycleIndex_;

        /// <summary>
        /// [VER.2.5.0]入力電圧
        /// </summary>
        /// <remarks>
        /// 変数と画面におけるリストのインデックスは下記の値に対応する
        /// 　０：240V - 264V
        /// 　１：200V - 240V
        /// 　２：～128V (Standard)
        /// </remarks>
        private int _inputVoltageIndex_;

        /// <summary>
        /// [VER.2.5.0]ログ取得周期(1-3600s)
        /// </summary>
        private int _system_LoggingCycleTime_;

        /// <summary>
        /// 初期値を入力する部分
        /// </summary>
        public SystemSetting()
        {
            // Both cycle lists start at index 0, which the remarks list as the none mode, with an
            // empty password.
            _system_LogFileSaveCycleIndex_ = 0;
            _system_Password_ = "";
            _system_LoggingCycleIndex_ = 0;

            // Input voltage starts at index 2, and the cycle time at 1, the low end of the 1 to
            // 3600 range noted above.
            _inputVoltageIndex_ = 2;
            _system_LoggingCycleTime_ = 1;
    }

        /// <summary>
        /// ログファイル保存周期インデックスの管理プロパティ
        /// </summary>
        public int system_LogFileSaveCycleIndex
        {
            get
            {
                return _system_LogFileSaveCycleIndex_;
            }
            set
            {
                // Stored as given; values outside the 0 to 5 list are not rejected here.
                _system_LogFileSaveCycleIndex_ = value;
            }
        }

        /// <summary>
        /// ログパスワードの管理プロパティ
        /// </summary>
        public string system_Password
        {
            get
            {
                return _system_Password_;
            }
            set
            {
                _system_Password_ = value;
            }
        }

        /// <summary>
        /// Index into the logging cycle list, kept in _system_LoggingCycleIndex_; its 0 to 5
        /// meanings are in that field's remarks.
        /// </summary>
        public int system_LoggingCycleListIndex
        {
            get
            {
                return _system_LoggingCycleIndex_;
            }
            set
            {
                _system_LoggingCycleIndex_ = value;
            }
        }

        /// <summary>
        /// Logging cycle time, kept apart from the list index; the setter does not enforce the 1 to
        /// 3600 range.
        /// </summary>
        public int system_LoggingCycleTime
        {
            get
            {
                return _system_LoggingCycleTime_;
            }
            set
            {
                _system_LoggingCycleTime_ = value;
            }
        }

        /// <summary>
        /// [VER.2.5.0]入力電圧ドロップダウンリストの管理プロパティ
        /// </summary>
        public int system_InputVoltageListIndex
        {
            // Index 0 to 2 per the field remarks; Project has its own _inputVoltageIndex_, which
            // InitializeProjectData sets to 0 and which is separate from this value.
            get
            {
                return _inputVoltageIndex_;
            }
            set
            {
                _inputVoltageIndex_ = value;
            }
        }
    }
}
