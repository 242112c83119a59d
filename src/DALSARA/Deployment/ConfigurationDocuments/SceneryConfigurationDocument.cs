using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace DALSARA.Deployment.ConfigurationDocuments
{
    /// <summary>
    /// Utility class handling scenery.cfg file.
    /// 
    /// SectionDescriptor: must match [Area.(your_index)] where index is a 3 digit number corresponding
    /// to an area in the order they would be listed in the (future) scenery area addition dialogue. Area.999 cannot be used.
    /// 
    /// Title: provide a name for this scenery area
    /// 
    /// Above the title block are some lines starting with "//" which must be included
    /// 
    /// Local: identify the directory where the scenery ‘database’ lies relative to the folder containing this config file. 
    /// Do not use any scenery directories under the MSFS content top level. This has been eliminated to prevent future variations in
    /// this directory name affecting your scenery assets (Scenery, not science, is what we do).
    /// 
    /// Layer: is also required in each section: this defines where this scenery area appears in the list of scenery areas 
    /// displayed in the (reduced content) added scenery dialogue box or above or below the internal areas in the developer mode 
    /// list of scenery areas. 
    /// 
    /// Internal positions can be different layers in the ‘manual window’ of scenery areas. The developer scenery mode switches between 
    /// the reduced and full lists (as does the area editor dialogue). A reduced content user mode switcher is not currently supported 
    /// but may be included in future.
    /// 
    /// The layer and area indices follow the rules of the Area clearance where any scenery area must have an index higher than any area 
    /// that it can overlay, replace, hide or recolor. Similarly its layer number must be lower than any area it may overlay, 
    /// replace, hide or recolor.
    /// </summary>
    public class SceneryConfigurationDocument : ConfigurationDocument
    {
        private IniFile m_iniFile;
        /// <summary>
        /// Sections present in the scenery.cfg file
        /// </summary>
        public ScenerySection[] Sections { get; set; }
        /// <summary>
        /// Max area index found within sections
        /// </summary>
        public int MaxAreaIndex { get; set; }
        /// <summary>
        /// Max layer index found within scenery.cfg
        /// </summary>
        public int MaxLayerIndex { get; set; }

        /// <summary>
        /// Creates an instance of scenery sources for specified path
        /// </summary>
        private SceneryConfigurationDocument(ConfigFolder folder, string filePath)
        {
            // Any exception while reading leaves IsValid false, with Sections null or only partly
            // set. Later calls to GetScenerySection on such an instance would throw.
            try
            {
                FullName = filePath;
                Folder = folder;
                m_iniFile = new IniFile(filePath);
                List<string> allSections = m_iniFile.GetSectionNames();
                List<ScenerySection> sceneryAreaSections = new List<ScenerySection>();
                foreach (string entry in allSections)
                {
                    if (Regex.IsMatch(entry, @"Area\.\d+"))
                    {
                        ScenerySection sceneryEntry = new ScenerySection(m_iniFile, entry);
                        // MaxAreaIndex and MaxLayerIndex start at 0, so in a file with no areas
                        // the first new area is Area.001 at layer 1.
                        if (sceneryEntry.SectionIndex > MaxAreaIndex)
                            MaxAreaIndex = sceneryEntry.SectionIndex;
                        if (sceneryEntry.Layer > MaxLayerIndex)
                            MaxLayerIndex = sceneryEntry.Layer;
                        sceneryAreaSections.Add(sceneryEntry);
                    }
                }
                Sections = sceneryAreaSections.ToArray();
                IsValid = true;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns null when scenery.cfg does not exist in the folder.
        /// </summary>
        public static SceneryConfigurationDocument GetSceneryConfig(ConfigFolder folder)
        {
            FileInfo file = new FileInfo(Path.Combine(folder.FullPath, "scenery.cfg"));
            if (!file.Exists)
                return null;
            return new SceneryConfigurationDocument(folder, file.FullName);
        }

        /// <summary>
        /// Adds section with specified title and Local value, or modifies Local value of existing section with that title.
        /// </summary>
        public void UpdateScenerySection(string title, string localPath)
        {
            ScenerySection section = GetScenerySection(title);
            if (section == null)
            {
                // Index and layer are both raised one above the current maximum. For example,
                // with Area.041 as the highest area and 41 as the highest layer, the new section
                // is Area.042 with Layer 42, and a second new title gets Area.043 with Layer 43.
                string sectionId = $"Area.{(++MaxAreaIndex).ToString("000")}";
                m_iniFile.WriteValue(sectionId, "Title", title);
                m_iniFile.WriteValue(sectionId, "Layer", (++MaxLayerIndex).ToString());
                m_iniFile.WriteValue(sectionId, "Active", "TRUE");
                m_iniFile.WriteValue(sectionId, "Required", "FALSE");
                // The section starts active and not required.
                m_iniFile.WriteValue(sectionId, "Local", localPath);
                Sections = Sections.Concat(new[] { new ScenerySection(m_iniFile, sectionId) }).ToArray();
            }
            else
            {
                // Only Local is rewritten; the existing area keeps its index, layer and flags.
                m_iniFile.WriteValue(section.SectionDescriptor, "Local", localPath);
            }
        }

        public bool RemoveScenerySection(string title)
        {
            ScenerySection section = GetScenerySection(title);
            if (section == null)
                return false;
            // Deletes the whole section on disk and drops it from Sections.
            m_iniFile.WriteValue(section.SectionDescriptor, null, null);
            Sections = Sections.Where(item => item != section).ToArray();
            return true;
        }

        private ScenerySection GetScenerySection(string title)
        {
            foreach (ScenerySection item in Sections)
            {
                // Exact, case-sensitive title match. A section whose Title key is missing has
                // Title "" rather than null, so this does not throw for it.
                if (item.Title.Equals(title))
                    return item;
            }
            return null;
        }
    }
}
