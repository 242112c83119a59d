/*
 * Loads the numbered "Entry.N" sections of an INI file in a ConfigFolder into
 * SimObjectsPathSection objects and notes the highest index. UpdatePathSection appends a new entry
 * for a path that is not already listed. Construction goes through GetSimobjectsConfig, which
 * returns null when the file is missing. The sim folder given there is kept and passed to every
 * section, both the loaded ones and those added later.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace DALSARA.Deployment.ConfigurationDocuments
{
    /// <summary>
    /// Represents simonbjects.cfg file.
    /// Format description to compare with:
    /// https://www.fsdeveloper.com/wiki/index.php?title=SimObjects_Group
    /// </summary>
    public class SimObjectsConfigurationDocument : ConfigurationDocument
    {
        private IniFile m_iniFile;
        private string m_simFolder;

        public SimObjectsPathSection[] Sections { get; set; }
        public int MaxIndex { get; set; }

        /// <summary>
        /// Any exception while reading is swallowed and leaves IsValid false, so IsValid tells
        /// whether Sections was filled.
        /// </summary>
        private SimObjectsConfigurationDocument(string simFolder, ConfigFolder folder, string filePath)
        {
            try
            {
                FullName = filePath;
                Folder = folder;
                m_simFolder = simFolder;
                m_iniFile = new IniFile(filePath);
                List<string> allSections = m_iniFile.GetSectionNames();
                List<SimObjectsPathSection> pathSections = new List<SimObjectsPathSection>();
                foreach (string entry in allSections)
                {
                    // The pattern is not anchored, so any section name that contains "Entry."
                    // followed by digits is loaded.
                    if (Regex.IsMatch(entry, @"Entry\.\d+"))
                    {
                        SimObjectsPathSection pathSection = new SimObjectsPathSection(simFolder, m_iniFile, entry);
                        // MaxIndex starts at 0, so in a file with no entries the first added path
                        // becomes Entry.1.
                        if (pathSection.SectionIndex > MaxIndex)
                            MaxIndex = pathSection.SectionIndex;
                        pathSections.Add(pathSection);
                    }
                }
                Sections = pathSections.ToArray();
                IsValid = true;
            }
            catch
            {
            }
        }

        public static SimObjectsConfigurationDocument GetSimobjectsConfig(string simFolder, ConfigFolder folder)
        {
            FileInfo file = new FileInfo(Path.Combine(folder.FullPath, "simobjects.cfg"));
            if (!file.Exists)
                return null;
            return new SimObjectsConfigurationDocument(simFolder, folder, file.FullName);
        }

        /// <summary>
        /// Adds a new path section for specified path unless such section already exists.
        /// </summary>
        public void UpdatePathSection(string path)
        {
            SimObjectsPathSection section = GetPathSection(path);
            if (section != null)
                return;
            // MaxIndex is raised before the write, so repeated calls in one instance get new
            // indices.
            // Entries are written without zero padding, for example "Entry.7".
            MaxIndex++;
            string sectionName = $"Entry.{MaxIndex }" ;
            m_iniFile.WriteValue(sectionName, "Path", path);
            // The added section is built by reading the entry back from the file, not from the
            // path passed in.
            Sections = Sections.Concat(new[] { new SimObjectsPathSection(m_simFolder, m_iniFile, sectionName) }).ToArray();
        }

        private SimObjectsPathSection GetPathSection(string path)
        {
            // The first section whose SimObjectContainerPath equals the path decides. When none
            // does, UpdatePathSection adds a new entry.
            foreach (SimObjectsPathSection item in Sections)
            {
                if (item.SimObjectContainerPath.Equals(path))
                    return item;
            }
            return null;
        }
    }
}
