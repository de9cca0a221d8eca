/*
 * Finds assembly files under the configured folders and removes each one from the Global Assembly
 * Cache, logging every step to the console and to a log file. All the work runs in the constructor
 * in a fixed order: it prepares the log path first so later log calls have a target, then searches
 * for files, then removes them. The search chains three Grep overloads: one lists matching paths,
 * one loops over them, and one reads each file's version and times.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Diagnostics;
using System.EnterpriseServices.Internal;

namespace GacRemove {
    public class RemoveGAC {
        /// <summary>
        /// Counts failed removals, and is set to 1 when the log folder cannot be prepared.
        /// </summary>
        private int failedCnt = 0;
        private Dictionary<string, AssemblyFile> assemblies = new Dictionary<string, AssemblyFile>();
        private Profile profile = new Profile();
        private string logFilePath = string.Empty;

        public RemoveGAC() {
            failedCnt = 0;
            //ログファイルパス名の設定
            if(SetLogFilePath() == false) {
                failedCnt = 1;
                return;
            }
            //アセンブリの検索
            GrepAssemblies();
            // When no files are found, the run ends here with zero failures, so the program exits
            // with success.
            if(assemblies.Count == 0) {
                CreateLog(null, "No File Exists.");
                return;
            }
            else
                CreateLog(null, string.Format("{0} Files found.", assemblies.Count));

            //アセンブリのGAC削除
            foreach (KeyValuePair<string, AssemblyFile> assembly in assemblies) {
                RemoveGacAssembly(assembly.Value);
            }
        }
        //失敗件数の取得
        public int FailedCnt { get { return failedCnt; } }
        /// <summary>
        /// GacからAssemblyを削除する。
        /// </summary>
        private void RemoveGacAssembly(AssemblyFile file) {
            Publish publish = new Publish();
            try {
                // GacRemove returns nothing, so success is judged by whether the file is gone from
                // its path afterwards; if the file is still there, it is logged as Failed.
                publish.GacRemove(file.FullPath);
                if(File.Exists(file.FullPath)) {
                    CreateLog(file, "Failed");
                    failedCnt++;
                }
                else
                    CreateLog(file, "Success");
            }
            catch(Exception ex) {
                CreateLog(file, "Failed:"+ex.Message);
                failedCnt++;
                // The exception is logged and counted, then rethrown, which ends the removal loop
                // and reaches Main, where the exit code becomes -1.
                throw;
            }
        }
        private void GrepAssemblies() {
            assemblies.Clear();
            foreach(var target in profile.Targets.TargetList) {
                Grep(Grep(target.Path, target.FileName));
            }
        }
        /// <summary>
        /// path配下からWilccardsに該当するファイルをすべて取得する。
        /// </summary>
        /// <param name="path">検索の起点となるパス名</param>
        /// <param name="Wildcards">ファイル名の指定(ワイルドカード可)</param>
        private string[] Grep(string path, string Wildcards) {
            List<string> assemblies = new List<string>();
            try {
                // The target path is joined to the system drive root, so C: and Windows\assembly
                // give C:\Windows\assembly, while a rooted target path replaces the drive
                // entirely.
                string rootPath = Path.Combine(Environment.GetEnvironmentVariable("SystemDrive") + Path.DirectorySeparatorChar, path);
                DirectoryInfo root = new DirectoryInfo(rootPath);
                var whereClause = profile.Targets.WhereClause; 
                FileInfo[] files = null;
                // Subfolders are searched too; when whereclause is set, only names containing it
                // are kept, and names starting with any exclude prefix are dropped in both
                // branches.
                if (string.IsNullOrEmpty(whereClause))
                    files = root.GetFiles(Wildcards, SearchOption.AllDirectories).Where(file => !profile.ExcludeFiles.Any(e => file.Name.StartsWith(e))).ToArray();
                else
                    files = root.GetFiles(Wildcards, SearchOption.AllDirectories).Where(file => file.Name.Contains(whereClause)).Where(file => !profile.ExcludeFiles.Any(e => file.Name.StartsWith(e))).ToArray();
                foreach(FileInfo file in files) {
                    assemblies.Add(file.FullName);
                }
                assemblies.Sort();
            }
            catch {
            }
            // A search that throws, for example on a missing folder, returns an empty array
            // without logging.
            return assemblies.ToArray();
        }
        /// <summary>
        /// pathで指定されたファイル名のバージョン他の検出
        /// </summary>
        /// <param name="files">対象アセンブリファイルの一覧</param>
        private void Grep(string[] files) {
            foreach(string filepath in files) {
                Grep(filepath);
            }
        }
        private void Grep(string filepath) {
            FileInfo file = new FileInfo(filepath);
            FileVersionInfo verison = FileVersionInfo.GetVersionInfo(filepath);
            // The culture tag is ja when the file name contains resource (case-sensitive), and
            // neutral otherwise.
            string culture = "neutral";
            if(file.Name.Contains("resource"))
                culture = "ja";
            // The key is the full file path, so copies of the same name and version in different
            // folders are all kept, and a path found twice is stored once.
            assemblies[filepath] = new AssemblyFile(filepath, file.Name, verison.FileVersion, culture, file.CreationTime.ToString("yyyy/MM/dd HH:mm:ss"), file.LastWriteTime.ToString("yyyy/MM/dd HH:mm:ss"));
        }
        /// <summary>
        /// ログファイルへの保存
        /// </summary>
        private void CreateLog(AssemblyFile file, string result) {
            //日付+ファイル名(バージョン、日付有り)
            string log = string.Format("{0}\t", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));
            if(file != null) {
                // A file line holds the timestamp, full path, name, version, creation time,
                // last-write time and result, separated by tabs.
                log += string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}", file.FullPath, file.Name, file.Version, file.CreationTime, file.LastWriteTime, result);
            }
            else
                log += result;
            SaveFile(log);
            Console.WriteLine(log);
        }
        /// <summary>
        /// ファイルへの出力
        /// </summary>
        private void SaveFile(string result) {
            try {
                // The log file is opened in append mode for each line and closed again, so lines
                // from earlier runs are kept.
                using(StreamWriter writer = new StreamWriter(logFilePath, true)) {
                    writer.WriteLine(result);
                }
            }
            catch {
            }
        }
        private bool SetLogFilePath() {
            bool result = false;
            string path = profile.Log.Path;
            // The full log path is set before the folder check, so it is assigned even when
            // creating the folder fails.
            logFilePath = System.IO.Path.Combine(path, profile.Log.FileName);
            try {
                if(!Directory.Exists(path)) {
                    Directory.CreateDirectory(path);
                }
                result = true;
            }
            catch {
            }
            return result;
        }

    }
}
