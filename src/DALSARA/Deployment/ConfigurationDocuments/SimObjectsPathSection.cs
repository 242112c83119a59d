using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace DALSARA.Deployment.ConfigurationDocuments
{
    /// <summary>
    /// Wraps the "Entry.N" sections of a simobjects.cfg-style ini file and appends new entries
    /// after the highest index found at construction time.
    /// </summary>
    public class SimObjectPathSectionCollection
    {
        private IniFile _iniFile;
        public SimObjectsPathSection[] Sections { get; set; }
        public int MaxIndex { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="iniFile"></param>
        public SimObjectPathSectionCollection(IniFile iniFile)
        {
            // The same ini instance is shared with every section read here, and it receives all
            // later writes.
            _iniFile = iniFile;

            //get all sections
            List<string> sectionNames = _iniFile.GetSectionNames();
            // Sections created later are added to it; sections removed later stay in it.
            List<SimObjectsPathSection> sections = new List<SimObjectsPathSection>();
            foreach (string sectionName in sectionNames)
            {
                //create the section only if the section name matches the pattern
                if (Regex.IsMatch(sectionName, @"Entry\.\d+"))
                {
                    // Built without a sim folder, so AbsolutePath stays null for these sections.
                    SimObjectsPathSection section = new SimObjectsPathSection(iniFile, sectionName);

                    //update max index
                    if (section.SectionIndex > MaxIndex)
                    {
                        // MaxIndex starts at 0, so with no matching sections the first created
                        // entry becomes "Entry.1"; with Entry.3 and Entry.7 present it becomes
                        // "Entry.8".
                        MaxIndex = section.SectionIndex;
                    }

                    sections.Add(section);
                }
            }

            //create array
            Sections = sections.ToArray();
        }

        /// <summary>
        /// Creates a path section if not existing
        /// </summary>
        /// <param name="path"></param>
        public void CreatePathSection(string title, string path)
        {
            //check of existing section with the same path
            if (GetSimobjectsPathSection(path) != null)
            {
                //section already exists, abort
                return;
            }

            //today for next index
            MaxIndex++;

            // Because the name is derived from MaxIndex and not from Sections, two calls in a row
            // get distinct indexes (for example Entry.8 then Entry.9).
            string sectionName = string.Format("Entry.{0}", MaxIndex);
            _iniFile.WriteValue(sectionName, "Title", title);
            _iniFile.WriteValue(sectionName, "Path", path);
            _iniFile.WriteValue(sectionName, "Required", "True");
            _iniFile.WriteValue(sectionName, "Active", "True");
            Sections = Sections.Concat(new[] { new SimObjectsPathSection(_iniFile, sectionName) }).ToArray();
        }

        /// <summary>
        /// Removes a simobjects path section
        /// </summary>
        /// <param name="sectionTitle"></param>
        public bool RemovePathSection(string sectionTitle)
        {
            SimObjectsPathSection section = GetSimobjectsPathSectionByTitle(sectionTitle);
            if (section == null)
            {
                return false;
            }

            // Only the first section with a matching title is deleted; other sections with the
            // same title stay in the file.
            _iniFile.DeleteSection(section.SectionName);
            return true;
        }

        /// <summary>
        /// Get the section matching the given section path
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private SimObjectsPathSection GetSimobjectsPathSection(string path)
        {
            foreach (SimObjectsPathSection section in Sections)
            {
                // The path comparison is exact and case-sensitive, so the same folder written with
                // different casing or a trailing separator counts as a new path and gets its own
                // entry.
                if (section.SimObjectContainerPath.Equals(path))
                {
                    return section;
                }
            }

            return null;
        }

        /// <summary>
        /// Get the section matching the given section title
        /// </summary>
        /// <param name="title"></param>
        /// <returns></returns>
        private SimObjectsPathSection GetSimobjectsPathSectionByTitle(string title)
        {
            foreach (SimObjectsPathSection section in Sections)
            {
                // Titles are compared exactly and case-sensitively.
                if (section.Title.Equals(title))
                {
                    return section;
                }
            }

            return null;
        }
    }

    /// <summary>
    /// A SimObjectsPathSection line in sim.cfg
    /// </summary>
    public class SimObjectsPathSection : IDocumentItem
    {
        #region Properties

        #region IDocumentItem
        public bool ToBeRemoved { get; set; }
        public bool ToBeDisabled { get; set; }

        public event IssuesCheckRequestedEvent IssuesCheckRequested;

        public ConfigFolder FolderOfOrigin { get; set; }
        public string IssueTitle { get; set; }
        public string IssueDescription { get; set; }
        public bool IsFixable { get; set; }
        #endregion

        public string SectionName { get; set; }

        public int SectionIndex { get; set; }

        public string Title { get; set; }

        public string Active { get; set; }
        public string Required { get; set; }
        public string SimObjectContainerPath { get; set; }

        /// <summary>
        /// The absolute path, only available if the Simulator folder is given in the constructor
        /// </summary>
        public string AbsolutePath { get; set; }
        #endregion

        #region IDocumentItem Implementation
        /// <summary>
        /// Check for any issues (duplicate addon, invalid configurations,...)
        /// </summary>
        /// <param name="addons"></param>
        public void CheckIssues(List<IDocumentItem> addons)
        {
            IssueTitle = null;
            IssueDescription = null;
            //check validity of simconnect package
            if (!IsValid())
            {
                IssueTitle = "This SimObject Path Section is invalid!";
                IssueDescription = "Path is empty!";
                return;
            }

            //check for duplicates
            List<string> duplicateSections = CheckDuplicates(addons);
            if ((duplicateSections != null) && (duplicateSections.Count > 0))
            {
                string mergedList = string.Join(Environment.NewLine, duplicateSections);
                IssueTitle = "Duplicate addon!";
                IssueDescription = "This SimObject Path Section is duplicate with following sections:" + Environment.NewLine + mergedList;
                return;
            }
        }

        /// <summary>
        /// Fix any issue (duplicate addon, [...])
        /// </summary>
        public void FixIssue()
        {
            if (!IsFixable)
            {
                return;
            }

            throw new Exception("Not yet implemented!");
        }
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ini"></param>
        /// <param name="sectionName"></param>
        public SimObjectsPathSection(IniFile iniFile, String sectionName) : this(null, iniFile, sectionName)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="simFolder">The sim folder, if given, the path section will check the validity of the stored buildPat</param>
        /// <param name="ini"></param>
        /// <param name="sectionName"></param>
        public SimObjectsPathSection(string simFolder, IniFile iniFile, String sectionName)
        {
            SectionName = sectionName;
            // Takes the first run of digits in the name, so "Entry.12" gives 12; a name with no
            // digits makes int.Parse throw.
            SectionIndex = int.Parse(Regex.Match(sectionName, @"\d+").Value);
            SimObjectContainerPath = iniFile.ReadValue(sectionName, "Path");
            Title = iniFile.ReadValue(sectionName, "Title");

            Required = iniFile.ReadValue(sectionName, "Required");
            Active = iniFile.ReadValue(sectionName, "Active");

            if (!string.IsNullOrWhiteSpace(simFolder))
            {
                // Path.Combine returns the stored path unchanged when it is already absolute, so
                // only relative paths end up under simFolder.
                AbsolutePath = Path.Combine(simFolder, SimObjectContainerPath);
            }
        }

        /// <summary>
        /// Check the simobjects section validity
        /// </summary>
        /// <returns></returns>
        private bool IsValid()
        {
            //check for empty path
            if (string.IsNullOrWhiteSpace(SimObjectContainerPath))
            {
                return false;
            }

            //check that the absolute path exists
            if (!Directory.Exists(AbsolutePath))
            {
                return false;
            }

            //all done
            return true;
        }

        /// <summary>
        /// Check if the given document item is a duplicate of this item
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private bool IsDuplicateOf(IDocumentItem item)
        {
            // Only other path sections can be duplicates; any other IDocumentItem, and this
            // section itself, is ignored.
            if (!(item is SimObjectsPathSection duplicateSection) || duplicateSection == this)
            {
                return false;
            }

            // The comparison ignores case, because Windows paths are case-insensitive.
            return AbsolutePath.ToUpper().Equals(duplicateSection.AbsolutePath.ToUpper());
        }

        /// <summary>
        /// Check for the section duplicity
        /// </summary>
        /// <param name="sections"></param>
        /// <returns></returns>
        private List<string> CheckDuplicates(List<IDocumentItem> sections)
        {
            List<string> duplicates = new List<string>();

            foreach (SimObjectsPathSection section in sections.OfType<SimObjectsPathSection>())
            {
                if (IsDuplicateOf(section))
                {
                    //Add to the list, as LaunchAddon's "NameAndFolderType" format does
                    duplicates.Add(section.Title + " (" + section.FolderOfOrigin.DisplayName + ")");
                }
            }

            return duplicates;
        }
    }
}
