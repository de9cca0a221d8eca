using System;
using System.IO;

namespace Power_Supply_Monitoring_Tool.Model.File
{
    /// <summary>
    /// パスワードファイル: the project's password (as the project itself holds it) in
    /// &lt;projectName&gt;.pwd in the tool's work folder (LoggingFile.WorkFolder).
    /// </summary>
    class PasswordFile
    {
        public bool SaveFile(string password, string projectName)
        {
            try
            {
                Directory.CreateDirectory(LoggingFile.WorkFolder);
                System.IO.File.WriteAllText(Path.Combine(LoggingFile.WorkFolder, projectName + ".pwd"), password ?? "");
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
