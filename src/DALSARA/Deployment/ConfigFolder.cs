/*
 * Resolves a per-user or machine-wide configuration directory from a folder kind plus a relative
 * path, and hands back a ConfigFolder only when that directory exists on disk. GetConfigFolder
 * maps the kind to a Windows special folder and joins and checks the path through GetRealPath.
 * DisplayName turns the kind back into a label for display.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Environment = System.Environment;

namespace DALSARA.Deployment
{
    public class ConfigFolder
    {
        public ConfigFolderType Type { get; set; }
        public string FullPath { get; set; }

        /// <summary>
        /// Label for the UI; any kind outside the three known values shows as Unknown.
        /// </summary>
        public string DisplayName
        {
            get
            {
                switch (Type)
                {
                    case ConfigFolderType.LocalAppDataFolder:
                        return "Local AppData";
                    case ConfigFolderType.ProgramDataFolder:
                        return "Program Data";
                    case ConfigFolderType.RoamingAppDataFolder:
                        return "Roaming AppData";
                    default:
                        return "Unknown";
                }
            }
        }
        /// <summary>
        /// Returns null rather than throwing when the directory is missing, so callers must
        /// null-check. For example, kind ProgramDataFolder with relative path X\Y yields the common
        /// application data folder joined with X\Y, if that directory exists.
        /// </summary>
        public static ConfigFolder GetConfigFolder(ConfigFolderType type, string relativePath)
        {
            var realPath = GetRealPath(GetAppropriateSpecialFolder(type), relativePath);
            if (string.IsNullOrWhiteSpace(realPath))
                return null;
            return new ConfigFolder { Type = type, FullPath = realPath};
        }

        private static string GetRealPath(Environment.SpecialFolder specialFolder, string relativePath)
        {
            // Path.Combine returns relativePath unchanged when it is rooted, so an absolute path
            // ignores the special folder.
            var path = System.IO.Path.Combine(Environment.GetFolderPath(specialFolder), relativePath);
            var di = new DirectoryInfo(path);
            if (!di.Exists)
                return null;
            // FullName gives the normalised absolute path that ends up in FullPath.
            return di.FullName;
        }

        private static Environment.SpecialFolder GetAppropriateSpecialFolder(ConfigFolderType type)
        {
            switch (type)
            {
                case ConfigFolderType.LocalAppDataFolder:
                    return Environment.SpecialFolder.LocalApplicationData;
                case ConfigFolderType.ProgramDataFolder:
                    return Environment.SpecialFolder.CommonApplicationData;
                case ConfigFolderType.RoamingAppDataFolder:
                    return Environment.SpecialFolder.ApplicationData;
                default:
                    return Environment.SpecialFolder.MyComputer;
            }
        }
    }
}
