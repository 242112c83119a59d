/*
 * Wraps an existing settings file of a given name inside a ConfigFolder in an IniFile.
 * GetSimConfig is the only caller of the private constructor and returns null when the folder path
 * or the name is blank or the file does not exist.
 */
using System.IO;

namespace DALSARA.Deployment.ConfigurationDocuments
{
    public class SimConfigurationDocument : ConfigurationDocument
    {
        private IniFile m_iniFile;

        private SimConfigurationDocument(ConfigFolder folder, string filePath)
        {
            try
            {
                FullName = filePath;
                Folder = folder;
                m_iniFile = new IniFile(filePath);
                // The IniFile only stores the path, so IsValid being true here does not mean the
                // file's content was read.
                IsValid = true;
            }
            catch
            {
            }
        }

        public static SimConfigurationDocument GetSimConfig(ConfigFolder folder, string simConfigurationDocumentName)
        {
            if (string.IsNullOrWhiteSpace(folder.FullPath) || string.IsNullOrWhiteSpace(simConfigurationDocumentName))
                return null;
            FileInfo file = new FileInfo(Path.Combine(folder.FullPath, simConfigurationDocumentName));
            if (!file.Exists)
                return null;
            return new SimConfigurationDocument(folder, file.FullName);
        }
    }
}
