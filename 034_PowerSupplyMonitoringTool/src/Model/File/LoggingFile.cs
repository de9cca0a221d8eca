using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Power_Supply_Monitoring_Tool.Properties;

namespace Power_Supply_Monitoring_Tool.Model.File
{
    /// <summary>
    /// ロギングファイル: the working CSV log (Logging.csv in the work folder). A header starts a
    /// new one; each sample adds a row of every unit's values; copies go next to the project file.
    /// </summary>
    class LoggingFile
    {
        /// <summary>
        /// Folder of the working log and the password files.
        /// </summary>
        public static string WorkFolder
        {
            get { return Path.Combine(Path.GetTempPath(), "Power Supply Monitoring Tool"); }
        }

        private static string WorkFile
        {
            get { return Path.Combine(WorkFolder, "Logging.csv"); }
        }

        private readonly CultureInfo _culture_;

        public LoggingFile(string cultureName)
        {
            try
            {
                _culture_ = string.IsNullOrEmpty(cultureName) ? CultureInfo.InvariantCulture : new CultureInfo(cultureName);
            }
            catch (CultureNotFoundException)
            {
                _culture_ = CultureInfo.InvariantCulture;
            }
        }

        /// <summary>
        /// ヘッダー書込み: one line per header list, then the column titles of every unit.
        /// </summary>
        public bool SaveFileHeader(string projectName, List<string>[] head)
        {
            var text = new StringBuilder();
            foreach (List<string> line in head)
            {
                text.Append(",").AppendLine(string.Join(",", line.ConvertAll(Quote)));
            }
            text.Append(Quote(Resources.CSV_DateTime));
            string[] columns =
            {
                Resources.CSV_Voltage, Resources.CSV_Current, Resources.CSV_PeakCurrent, Resources.CSV_ReplacementYear,
                Resources.CSV_ReplacementRatio, Resources.CSV_OperationTime, Resources.CSV_RunningTime, Resources.CSV_PowerSupllyStatus,
            };
            int units = head.Length > 0 ? head[0].Count : 0;
            for (int i = 0; i < units; i++)
            {
                foreach (string column in columns)
                {
                    text.Append(",").Append(Quote(column));
                }
            }
            text.AppendLine();
            return Write(text.ToString(), false);
        }

        /// <summary>
        /// データ書込み: a row of the time and each unit's values; a unit that did not answer
        /// gets empty cells.
        /// </summary>
        public bool SaveFileData(DateTime time, List<CommunicationInfo> rows)
        {
            var text = new StringBuilder(time.ToString("yyyy/MM/dd HH:mm:ss", _culture_));
            foreach (CommunicationInfo row in rows)
            {
                if (row.isComError)
                {
                    text.Append(",,,,,,,,");
                    continue;
                }
                text.Append(",").Append((row.voltage / 100d).ToString("F2", _culture_));
                text.Append(",").Append((row.current / 100d).ToString("F2", _culture_));
                text.Append(",").Append((row.peakholdCurrent / 100d).ToString("F2", _culture_));
                text.Append(",").Append((row.remainingLifeTime / 10d).ToString("F1", _culture_));
                text.Append(",").Append(row.remainingLifeRatio.ToString(_culture_));
                text.Append(",").Append(row.integrationOperationTime.ToString(_culture_));
                text.Append(",").Append(row.continuingOperationTime.ToString(_culture_));
                text.Append(",").Append(row.powerStatus.ToString(_culture_));
            }
            text.AppendLine();
            return Write(text.ToString(), true);
        }

        /// <summary>
        /// ファイル保存: copies the working log next to the project file as
        /// &lt;project&gt;_&lt;yyyyMMddHHmmss&gt;.csv. False when the project was never saved.
        /// </summary>
        public bool CopyFile(string projectFilePath)
        {
            return CopyTo(projectFilePath, "_" + DateTime.Now.ToString("yyyyMMddHHmmss"));
        }

        /// <summary>
        /// バックアップ: the log left by an earlier run is copied next to the project being loaded
        /// as &lt;project&gt;_backup.csv.
        /// </summary>
        public bool CopyBackupFile(string projectPath)
        {
            return CopyTo(projectPath, "_backup");
        }

        /// <summary>
        /// デバッグログ: temperature, load factor and the two states, one row per call.
        /// </summary>
        public bool SaveFileDebugLogging(string fileName, double temp, double loadfactor, int stat1, int stat2)
        {
            try
            {
                Directory.CreateDirectory(WorkFolder);
                System.IO.File.AppendAllText(Path.Combine(WorkFolder, fileName),
                    string.Format(CultureInfo.InvariantCulture, "{0:yyyy/MM/dd HH:mm:ss},{1},{2},{3},{4}\r\n", DateTime.Now, temp, loadfactor, stat1, stat2));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private bool CopyTo(string projectFilePath, string suffix)
        {
            try
            {
                if (string.IsNullOrEmpty(projectFilePath) || !System.IO.File.Exists(WorkFile))
                {
                    return false;
                }
                string folder = Path.GetDirectoryName(Path.GetFullPath(projectFilePath));
                string name = Path.GetFileNameWithoutExtension(projectFilePath);
                System.IO.File.Copy(WorkFile, Path.Combine(folder, name + suffix + ".csv"), true);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static bool Write(string text, bool append)
        {
            try
            {
                Directory.CreateDirectory(WorkFolder);
                if (append)
                {
                    System.IO.File.AppendAllText(WorkFile, text, Encoding.UTF8);
                }
                else
                {
                    System.IO.File.WriteAllText(WorkFile, text, Encoding.UTF8);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static string Quote(string value)
        {
            return "\"" + (value ?? "").Replace("\"", "\"\"") + "\"";
        }
    }
}
