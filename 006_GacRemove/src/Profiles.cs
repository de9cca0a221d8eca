/*
 * Loads the run settings from Assemblies.xml: where to write the log, which folders and file
 * patterns to search, an optional name filter and name prefixes to skip. Profile finds the profile
 * root element and passes it to LogSetting and Targets, then collects the exclusions itself. Any
 * exception while loading is written to standard error, and the properties not yet assigned stay
 * null.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Diagnostics;

namespace GacRemove {
    public class Profile {
        public LogSetting Log { get; private set; }
        public Targets Targets { get; private set; }
        public List<string> ExcludeFiles { get; private set; }
        public Profile() {
            try {
                // The path is relative, so the file is looked up in the process's working
                // directory, which can differ from the executable's folder.
                if(File.Exists("Assemblies.xml")) {
                    XmlDataDocument xmlDoc = new XmlDataDocument();
                    xmlDoc.Load("Assemblies.xml"); //Settingsファイルをロード
                    XmlNode xn = xmlDoc.SelectSingleNode("profile");
                    //ログファイル
                    Log = new LogSetting(xn);
                    //ターゲットの取得
                    this.Targets = new Targets(xn);
                    //除外ファイルの取得
                    ExcludeFiles = GetExcludeFiles(xn);
                }
            }
            catch(Exception ex) {
                Console.Error.WriteLine(ex);
            }
        }
        /// <summary>
        /// 除外ファイルの取得
        /// </summary>
        private List<string> GetExcludeFiles(XmlNode xn) {
            List<string> result = new List<string>();
            var excludefile = xn.SelectSingleNode("excludefile");
            if(excludefile != null) {
                XmlNodeList exclude = excludefile.SelectNodes("exclude");
                foreach(XmlNode nd in exclude) {
                    XmlElement node = nd as XmlElement;
                    // Each exclude element's file attribute is later used as a file-name prefix,
                    // and files whose names start with it are skipped.
                    result.Add(node.GetAttribute("file"));
                }
            }
            return result;
        }
    }
    /// <summary>
    /// ログファイルの設定を管理するクラス
    /// </summary>
    public class LogSetting {
        public string Path { get; private set; }
        public string FileName { get; private set; }
        public LogSetting(XmlNode xn) {
            XmlNode log = xn.SelectSingleNode("log");
            if(log != null) {
                XmlElement node = log as XmlElement;
                // The path attribute is taken relative to the Program Files folder, so App\Logs
                // gives, for example, C:\Program Files\App\Logs.
                Path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), node.GetAttribute("path"));
                FileName = node.GetAttribute("file");
            }
            else {
                //カレントディレクトリに.logファイルを作成する
                Path = Directory.GetCurrentDirectory();
                // With no log element, the log goes to the current directory and is named after
                // the running module, so GacRemove.exe writes GacRemove.log.
                FileName = Process.GetCurrentProcess().MainModule.ModuleName.Replace(".exe", ".log");
            }
        }
    }
    /// <summary>
    /// アセンブリファイルが格納されているパスの一覧
    /// </summary>
    public class Targets {
        public string WhereClause { get; private set; }
        public List<Target> TargetList { get; private set; }
        public Targets(XmlNode parent) {
            XmlElement node = parent.SelectSingleNode("targets") as XmlElement;
            // GetAttribute returns an empty string when whereclause is absent, and the search then
            // applies no name filter.
            WhereClause=node.GetAttribute("whereclause");

            XmlNodeList nodeList = parent.SelectSingleNode("targets").SelectNodes("target");
            TargetList = new List<Target>();
            foreach(XmlNode targetNode in nodeList) {
                TargetList.Add(new Target(targetNode));
            }
        }
    }
    public class Target {
        public string Path { get; private set; }
        public string FileName { get; private set; }
        public Target(XmlNode xn) {
            XmlElement el = xn as XmlElement;
            // Path is later joined to the system drive root, and FileName is a search pattern that
            // may hold wildcards such as *.dll.
            Path = el.GetAttribute("path");
            FileName = el.GetAttribute("file");
        }
    }
}
