/*
 * Reads and writes the project as one binary-serialized file and remembers the full path and base
 * name of the file last read or written, so the rest of the tool can show the name and save to the
 * same place again. The path and name change only after a successful load or save; a failed one
 * leaves them as they were.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Power_Supply_Monitoring_Tool.Properties;

namespace Power_Supply_Monitoring_Tool.Model.File
{
    /// <summary>
    /// プロジェクトファイル: the project (ProjectDataService.projectInstance) kept with the
    /// BinaryFormatter. The file last saved or loaded names the project.
    /// </summary>
    class ProjectFile
    {
        public string projectName { get; private set; }

        public string projectFilePath { get; private set; }

        public ProjectFile()
        {
            // Until a file is saved or loaded, the name comes from the resources and the empty
            // path marks a project not yet tied to a file.
            projectName = Resources.DefaultProjectName;
            projectFilePath = "";
        }

        /// <summary>
        /// 読込み: the Project in the file, or null when it cannot be read.
        /// </summary>
        public object LoadFile(string path)
        {
            try
            {
                using (FileStream stream = System.IO.File.OpenRead(path))
                {
                    object project = new BinaryFormatter().Deserialize(stream);
                    // A file holding any other serialized type is refused, and the remembered path
                    // stays unchanged.
                    if (!(project is ProjectData.Project))
                    {
                        return null;
                    }
                    SetPath(path);
                    return project;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// 保存
        /// </summary>
        public bool SaveFile(string path)
        {
            try
            {
                // File.Create replaces an existing file of that name.
                using (FileStream stream = System.IO.File.Create(path))
                {
                    new BinaryFormatter().Serialize(stream, ProjectDataService.projectInstance);
                }
                SetPath(path);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void SetPath(string path)
        {
            projectFilePath = Path.GetFullPath(path);
            // Example: "Line1.dat" gives the name "Line1", while the path becomes the absolute
            // form of the same file.
            projectName = Path.GetFileNameWithoutExtension(path);
        }
    }
}
