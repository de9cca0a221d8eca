/*
 * Holds what was read about one assembly file found on disk: its full path, file name, file
 * version, a culture tag, and its creation and last-write times as preformatted text.
 */
using System;

namespace GacRemove {
    /// <summary>
    /// アセンブリのファイル名とパスを管理
    /// </summary>
    public class AssemblyFile {
        public string FullPath { get; private set; }
        public string Name { get; private set; }
        public string Version { get; private set; }
        public string Culture { get; private set; }
        /// <summary>
        /// IsExist starts as true and is the only property that can be set from outside the class.
        /// </summary>
        public bool IsExist { get; set; }
        public string CreationTime { get; private set; }
        public string LastWriteTime { get; private set; }
        public AssemblyFile(string fullPath, string name, string version, string culture, string creationTime, string lastWriteTime) {
            this.FullPath = fullPath;
            this.Name = name;
            this.Version = version;
            this.Culture = culture;
            this.IsExist = true;
            this.CreationTime = creationTime;
            this.LastWriteTime = lastWriteTime;
        }
    }
}
