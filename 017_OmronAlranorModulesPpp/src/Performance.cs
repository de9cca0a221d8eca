/*
 * Records when a named processing step starts and stops as local clock times, and checks whether a
 * performance-monitoring key exists under the local machine registry hive. Start and Stop each
 * overwrite their own timestamp, so calling Start again restarts the interval, and neither checks
 * the order of calls.
 */
using System;
using Microsoft.Win32;
using Omron.Alranor.Modules.Tracing.CustomTrace;

namespace Omron.Alranor.Modules.Ppp
{
    /// <summary>
    /// 処理性能ログ出力クラス
    /// </summary>
    public class Performance
    {
        /// <summary>
        ///処理名称
        /// </summary>
        private string name;

        /// <summary>
        ///開始処理時間
        /// </summary>
        private DateTime start;

        /// <summary>
        ///停止処理時間
        /// </summary>
        private DateTime stop;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="name"></param>
        public Performance(String name)
        {
            this.name = name;
        }

        /// <summary>
        /// 開始処理
        /// </summary>
        public void Start()
        {
            start = DateTime.Now;
        }

        /// <summary>
        /// 停止処理
        /// </summary>
        public void Stop()
        {
            stop = DateTime.Now;
        }

        /// <summary>
        /// 性能観測機能管理情報の登録の有無を判定する。
        /// </summary>
        /// <returns>true:有 false:無</returns>
        private bool IsRegister()
        {
            RegistryKey regkey = null;

            try
            {
                //性能観測機能管理情報パス
                string fullpath = @"SYSTEM\CurrentControlSet\Services\OMRON_UC_Manager\Properties\Performance";

                //登録先情報
                regkey = Registry.LocalMachine.OpenSubKey(fullpath);
                // OpenSubKey gives null when the key is absent, so only the key's existence
                // decides the result and none of its values are read.
                if (regkey == null)
                {
                    return false;
                }

                return true;
            }
            catch 
            {                
                // Any exception while opening the key, such as denied read access, is reported as
                // not registered.
                return false;
            }
            finally
            {
                //レジストリハンドルのClose
                if (regkey != null)
                {
                    // The finally block runs after both returns above, so the handle is released
                    // whenever a key was opened.
                    regkey.Close();
                }
            }
        }
    }
}
