/*
 * Loads the scenery area sections of an INI file into ScenerySection objects, then adds, retargets
 * or deletes areas by title. The constructor records the highest area index and layer it finds,
 * and UpdateScenerySection raises both to place a new area. Each change is written straight to the
 * file through IniFile, and Sections is rebuilt to match, so the maximums and Sections agree with
 * the file only while all changes go through this instance.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace DALSARA.Deployment.ConfigurationDocuments
{
    public class ScenerySectionCollection
    {
        private IniFile m_iniFile;

        public ScenerySection[] Sections { get; set; }
        public int MaxAreaIndex { get; set; }
        public int MaxLayerIndex { get; set; }

        /// <summary>
        /// Both maximums start at 0 and only grow. In a file with no area sections, the first added
        /// area becomes Area.001 with Layer 1. A section whose Layer value has no digits counts as
        /// layer 0.
        /// </summary>
        public ScenerySectionCollection(IniFile iniFile)
        {
            m_iniFile = iniFile;
            List<string> allSections = m_iniFile.GetSectionNames();
            List<ScenerySection> sceneryAreaSections = new List<ScenerySection>();
            foreach(string entry in allSections)
            {
                // The pattern is not anchored, so any section name that contains "Area." followed
                // by digits is taken, not only names that start with it.
                if (Regex.IsMatch(entry, @"Area\.\d+"))
                {
                    ScenerySection sceneryEntry = new ScenerySection(iniFile, entry);
                    if (sceneryEntry.SectionIndex > MaxAreaIndex)
                        MaxAreaIndex = sceneryEntry.SectionIndex;
                    if (sceneryEntry.Layer > MaxLayerIndex)
                        MaxLayerIndex = sceneryEntry.Layer;
                    sceneryAreaSections.Add(sceneryEntry);
                }
            }
            Sections = sceneryAreaSections.ToArray();
        }

        public void UpdateScenerySection(string title, string localPath)
        {
            ScenerySection section = GetScenerySection(title);
            if (section == null)
            {
                // The new area takes the next index above the highest existing one, padded to
                // three digits; with a maximum of 41 the new section is "Area.042". Both maximums
                // are raised, so a second call in the same instance gets the next index.
                string sectionId = $"Area.{(++MaxAreaIndex).ToString("000")}";
                m_iniFile.WriteValue(sectionId, "Title", title);
                m_iniFile.WriteValue(sectionId, "Layer", (++MaxLayerIndex).ToString());
                m_iniFile.WriteValue(sectionId, "Active", "TRUE");
                m_iniFile.WriteValue(sectionId, "Required", "FALSE");
                m_iniFile.WriteValue(sectionId, "Local", localPath);
                Sections = Sections.Concat(new[] { new ScenerySection(m_iniFile, sectionId) }).ToArray();
            }
            else
            {
                // Only Local is rewritten on disk. The existing ScenerySection in Sections is not
                // read again, so it still holds its earlier Local value.
                m_iniFile.WriteValue(section.SectionDescriptor, "Local", localPath);
            }
        }

        public bool RemoveScenerySection(string title)
        {
            ScenerySection section = GetScenerySection(title);
            if (section == null)
                return false;
            // A null key deletes the whole section; the entry is dropped from Sections too.
            m_iniFile.WriteValue(section.SectionDescriptor, null, null);
            Sections = Sections.Where(item => item != section).ToArray();
            return true;
        }

        /// <summary>
        /// Titles must match exactly, including case, and the first match in Sections order wins.
        /// </summary>
        private ScenerySection GetScenerySection(string title)
        {
            foreach (ScenerySection item in Sections)
            {
                if (item.Title.Equals(title))
                    return item;
            }
            return null;
        }
    }
}
