/*
 * Appends logging data to a working log file, copies it to the project file path on a period of
 * hours, and loads and saves project and password files. All file objects and header state are
 * static but built in the constructor, so it must be constructed before any static call.
 * LoggingStart stores the CSV header groups and the copy period. LoggingCycleExecute appends each
 * sample and, once the deadline passes, copies the log out and writes the header again;
 * LoggingStop makes a final copy. Loading a project replaces ProjectDataService.projectInstance.
 */
using System;
using System.Collections.Generic;
using Power_Supply_Monitoring_Tool.Model.File;
using Power_Supply_Monitoring_Tool.Model.ProjectData;

namespace Power_Supply_Monitoring_Tool.Model
{
    class FileControlService
    {
        //ファイルクラス宣言
        private static ProjectFile _pjFile_;
        private static LoggingFile _lgFile_;
        private static PasswordFile _psFile_;

        /// <summary>
        /// Five header groups indexed by LoggingFileHeadType, kept so each copy cycle can write the
        /// same header again.
        /// </summary>
        private static List<string>[] _csvHeaderStr_;
        /// <summary>
        /// Copy period in hours, one more than the chosen list index.
        /// </summary>
        private static int _logSaveCycleHour_;
        /// <summary>
        /// Time after which LoggingCycleExecute copies the log. The constructor's default DateTime
        /// lies in the past, so if the header write in LoggingStart fails, the first cycle copies
        /// at once.
        /// </summary>
        private static DateTime _logSaveTime_;
        private static string _dblogFileName_;

        public FileControlService(string strci)
        {
            _csvHeaderStr_ = new List<string>[5];
            for (int i = 0; i < 5; i++)
            {
                _csvHeaderStr_[i] = new List<string>();
            }
            _logSaveTime_ = new DateTime();

            _pjFile_ = new ProjectFile();
            _lgFile_ = new LoggingFile(strci);
            _psFile_ = new PasswordFile();
        }

        /// <summary>
        /// ロギング開始処理
        /// </summary>
        /// <returns>正常終了:true</returns>
        public static bool LoggingStart(List<string>[] headData, int index)
        {
            bool ret = false;

            // Index 0 gives a 1 hour period and index 2 gives 3 hours.
            _logSaveCycleHour_ = index + 1;

            //ヘッダー情報更新
            _csvHeaderStr_ = new List<string>[5];
            for (int i = 0; i < 5; i++)
            {
                _csvHeaderStr_[i] = new List<string>();
            }
            // headData must hold a list at each LoggingFileHeadType index used here; the entries
            // go into new lists, so the caller's lists are not kept.
            _csvHeaderStr_[(int)LoggingFileHeadType.CommonHead].AddRange(headData[(int)LoggingFileHeadType.CommonHead]);
            _csvHeaderStr_[(int)LoggingFileHeadType.DeviceInfo].AddRange(headData[(int)LoggingFileHeadType.DeviceInfo]);
            _csvHeaderStr_[(int)LoggingFileHeadType.Error].AddRange(headData[(int)LoggingFileHeadType.Error]);
            _csvHeaderStr_[(int)LoggingFileHeadType.Threshold1].AddRange(headData[(int)LoggingFileHeadType.Threshold1]);
            _csvHeaderStr_[(int)LoggingFileHeadType.Threshold2].AddRange(headData[(int)LoggingFileHeadType.Threshold2]);

            //ヘッダー書込み
            if (_lgFile_.SaveFileHeader(_pjFile_.projectName, _csvHeaderStr_))
            {
                //成功時、ファイル保存周期を更新
                _logSaveTime_ = DateTime.Now;
                _logSaveTime_ = _logSaveTime_.AddHours(_logSaveCycleHour_);
                ret = true;
            }

            //デバッグ用ログファイル名
            _dblogFileName_ = "DebugLog" + DateTime.Now.ToString("yyyyMMddHHmm") + ".csv";
            return ret;
        }

        /// <summary>
        /// ロギング終了処理
        /// </summary>
        /// <returns>正常終了:true</returns>
        public static bool LoggingStop()
        {
            // Copies the working log to the project file path one last time; no header is written
            // and the deadline is left unchanged.
            return _lgFile_.CopyFile(_pjFile_.projectFilePath);
        }

        /// <summary>
        /// ロギング実行処理
        /// </summary>
        /// <returns>正常終了:true</returns>
        public static bool LoggingCycleExecute(DateTime time, List<CommunicationInfo> logData)
        {
            // Returns false when the sample cannot be saved, or when copying or header writing
            // fails; the deadline then stays behind, so the next cycle tries the copy again.
            // Because of &&, the header is not rewritten when the copy fails.
            bool ret = false;

            //ロギング情報の書込み
            if (_lgFile_.SaveFileData(time, logData))
            {
                //ファイル保存（コピー）周期確認
                if (DateTime.Now > _logSaveTime_)
                {
                    //ファイルへ保存
                    if (_lgFile_.CopyFile(_pjFile_.projectFilePath) && _lgFile_.SaveFileHeader(_pjFile_.projectName, _csvHeaderStr_))
                    {
                        //ファイル保存周期を更新
                        _logSaveTime_ = _logSaveTime_.AddHours(_logSaveCycleHour_);
                        // A deadline still behind (header failed at start, or a long pause) restarts from now.
                        if (_logSaveTime_ <= DateTime.Now)
                        {
                            // Example: deadline 10:00, period 1 h, now 13:30; adding one period
                            // gives 11:00, which is still behind, so the deadline becomes 14:30.
                            _logSaveTime_ = DateTime.Now.AddHours(_logSaveCycleHour_);
                        }
                        ret = true;
                    }
                }
                else
                {
                    ret = true;
                }
            }
            return ret;
        }


        /// <summary>
        /// パスワードファイルの読込み
        /// </summary>
        /// <param name="path">パスワードファイルフルパス</param>
        /// <param name="passwd">パスワード文字列</param>
        /// <returns>正常に読込みが出来たか</returns>
        public static bool LoadOfPasswordOnly(string path, out string passwd)
        {
            // Reads only the password from a project file and leaves ProjectDataService untouched;
            // on a failed load passwd stays empty.
            bool ret = false;
            passwd = "";
            object projInstance = new Object();

            projInstance = _pjFile_.LoadFile(path);

            if (projInstance != null)
            {
                passwd = ((Project)projInstance)._systemsetting_.system_Password;
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// プロジェクトファイルの読込み
        /// </summary>
        /// <param name="path">プロジェクトファイルフルパス</param>
        /// <returns>正常に読込みが出来たか</returns>
        public static bool LoadOfProjectFile(string path)
        {
            // The loaded project is installed before ProjectValiableClear runs, so the clearing
            // applies to the new project; true is returned whatever CopyBackupFile returns.
            bool ret = false;
            object projInstance = new Object();

            projInstance = _pjFile_.LoadFile(path);

            if (projInstance != null)
            {
                //プロジェクト情報更新
                ProjectDataService.projectInstance = (Project)projInstance;
                //プロジェクト変数初期化
                ProjectDataService.ProjectValiableClear();

                //ロギングファイルのバックアップコピー
                _lgFile_.CopyBackupFile(path);

                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// プロジェクトファイルの保存
        /// </summary>
        /// <param name="path">プロジェクトファイルフルパス</param>
        /// <returns>正常に保存出来たか</returns>
        public static bool SaveOfProjectFile(string path)
        {
            bool ret = false;

            // Because of &&, the password file is written only after the project file has saved; a
            // failed password write still leaves the saved project file in place.
            if (_pjFile_.SaveFile(path) && _psFile_.SaveFile(ProjectDataService.Pasword, _pjFile_.projectName))
            {
                ret = true;
            }

            return ret;
        }


        /// <summary>
        /// プロジェクトファイルパスのプロパティ
        /// </summary>
        public static string ProjectFilePath
        {
            get
            {
                return _pjFile_.projectFilePath;
            }
        }

        /// <summary>
        /// プロジェクト名のプロパティ
        /// </summary>
        public static string ProjectName
        {
            get
            {
                return _pjFile_.projectName;
            }
        }



        /// <summary>
        /// Writes to the file name set by the most recent LoggingStart; before any LoggingStart
        /// that name is null.
        /// </summary>
        public static void DebugLogging(double temp, double loadfactor, int stat1, int stat2)
        {
            _lgFile_.SaveFileDebugLogging(_dblogFileName_, temp, loadfactor, stat1, stat2);
        }
    }
}
