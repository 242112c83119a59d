using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DALSARA.Deployment.ConfigurationIssues;

namespace DALSARA.Deployment.ConfigurationDocuments
{
    /// <summary>
    /// One [Area.N] section of scenery.cfg, with its keys loaded when it is created.
    /// </summary>
    public class ScenerySection : IDocumentItem
    {
        #region IDocumentItem members
        public event IssuesCheckRequestedEvent IssuesCheckRequested;

        public bool ToBeRemoved { get; set; }

        public bool ToBeDisabled { get; set; }

        /// <summary>
        /// whether current item has clashing name
        /// </summary>
        public bool HasClashingName { get; private set; }

        /// <summary>
        /// whether current item has clashing path
        /// </summary>
        public bool HasClashingPath { get; private set; }

        public ConfigFolder FolderOfOrigin { get; set; }
        /// <summary>
        /// title of current issue or null if there is no issue
        /// </summary>
        public string IssueTitle { get; set; }
        /// <summary>
        /// description of the issue in details
        /// </summary>
        public string IssueDescription { get; set; }
        /// <summary>
        /// whether current issue is fixable
        /// </summary>
        public bool IsFixable { get; set; }

        /// <summary>
        /// Same order and messages as LaunchAddon.CheckIssues: empty, invalid, duplicate, then
        /// clash, stopping at the first match.
        /// </summary>
        public void CheckIssues(List<IDocumentItem> addons)
        {
            IssueTitle = null;
            IssueDescription = null;
            //Check emptiness of this scenery area
            if (IsEmpty())
            {
                IssueTitle = "This addon is empty!";
                return;
            }
            //Check validity of this scenery area
            if (!IsValid())
            {
                IssueTitle = "This addon is invalid!";
                IssueDescription = "Either name or path is empty!";
                return;
            }
            //check duplicates
            List<string> duplicates = CheckDuplicates(addons);
            if (duplicates != null && duplicates.Count > 0)
            {
                string duplicatesJoined = string.Join(Environment.NewLine, duplicates);
                IssueTitle = "Duplicate addon!";
                IssueDescription = "This addon is duplicate of following addons:" +
                    $"{Environment.NewLine}{duplicatesJoined}";
                return;
            }
            //check clashes between addons
            List<string> clashingAddons = CheckClashes(addons);
            if (clashingAddons != null && clashingAddons.Count > 0)
            {
                string clashesJoined = string.Join(Environment.NewLine, clashingAddons);
                IssueTitle = "Clashing addon!";
                IssueDescription = "This addon is in conflict with following addons:" +
                    $"{Environment.NewLine}{clashesJoined}";
                return;
            }
            return;
        }

        public void FixIssue()
        {
            if (!IsFixable)
                return;
            throw new Exception("Not yet implemented!");
        }
        #endregion

        /// <summary>
        /// Extracts section name 
        /// </summary>
        public string SectionDescriptor { get; set; }
        /// <summary>
        /// The first number found in the section name, so "Area.042" gives 42.
        /// </summary>
        public int SectionIndex { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// Stays 0 when the Layer key is missing or holds no digits.
        /// </summary>
        public int Layer { get; set; }
        public string Active { get; set; }
        public string Required { get; set; }
        public string Local { get; set; }

        /// <summary>
        /// Gets whether name attribute of present instance matches specified other name
        /// </summary>
        private bool NameMatchesWith(string otherName)
        {
            return StringsMatches(Title, otherName);
        }

        /// <summary>
        /// Gets whether active attribute of present instance matches specified other value
        /// </summary>
        private bool DisabledMatchesWith(string otherDisabled)
        {
            return StringsMatches(Active, otherDisabled);
        }

        /// <summary>
        /// Gets whether path attribute of present instance matches specified other path
        /// </summary>
        private bool PathMatchesWith(string otherPath)
        {
            return StringsMatches(Local, otherPath);
        }

        /// <summary>
        /// Gets whether specified strings match regardless of case
        /// </summary>
        private bool StringsMatches(string stringOne, string stringTwo)
        {
            if (stringOne == null && stringTwo == null)
                return true;
            if (stringOne == null || stringTwo == null)
                return false;
            return stringOne.ToUpper().Equals(stringTwo.ToUpper());
        }

        /// <summary>
        /// Extracts items info got from provided inifile and section name.
        /// </summary>
        public ScenerySection(IniFile iniFile, string sectionName)
        {
            SectionDescriptor = sectionName;
            // Takes the first run of digits in the name, so a name with digits before "Area."
            // gives the wrong index.
            SectionIndex = int.Parse(Regex.Match(sectionName, @"\d+").Value);
            Title = iniFile.ReadValue(sectionName, "Title");
            string layerValue = iniFile.ReadValue(sectionName, "Layer");
            if (!string.IsNullOrEmpty(layerValue))
            {
                // Only the first run of digits in the value is kept; a layer such as "-5" is read
                // as 5.
                layerValue = Regex.Match(layerValue, @"\d+").Value;
                if (!string.IsNullOrEmpty(layerValue))
                    Layer = int.Parse(layerValue);
            }
            Active = iniFile.ReadValue(sectionName, "Active");
            Required = iniFile.ReadValue(sectionName, "Required");
            Local = iniFile.ReadValue(sectionName, "Local");
        }

        /// <summary>
        /// Gets whether Title and Local attributes are both empty
        /// </summary>
        private bool IsEmpty()
        {
            return string.IsNullOrWhiteSpace(Title) && string.IsNullOrWhiteSpace(Local);
        }

        /// <summary>
        /// Gets whether Title and Local attributes are NOT empty
        /// </summary>
        private bool IsValid()
        {
            return !string.IsNullOrWhiteSpace(Title) && !string.IsNullOrWhiteSpace(Local);
        }

        /// <summary>
        /// Gets whether current scenery section has all relevant parameters EQUALS to specified item
        /// This is the condition where scenery section is considered duplicate.
        /// </summary>
        private bool IsDuplicateOf(IDocumentItem item)
        {
            ScenerySection other = item as ScenerySection;
            if (other == null || other == this)
                return false;
            return NameMatchesWith(other.Title) && DisabledMatchesWith(other.Active) && PathMatchesWith(other.Local);
        }

        /// <summary>
        /// Checking for duplicate items in specified collection. Gets descriptions of found duplicates.
        /// </summary>
        private List<string> CheckDuplicates(List<IDocumentItem> addons)
        {
            List<string> duplicates = new List<string>();
            foreach (ScenerySection item in addons.OfType<ScenerySection>())
            {
                if (IsDuplicateOf(item))
                {
                    duplicates.Add(item.GetNameAndFolderType());
                }
            }
            return duplicates;
        }

        /// <summary>
        /// Gets whether Title or Local attribute of specifies item collide with this instance
        /// </summary>
        private bool IsInClashWith(IDocumentItem item)
        {
            ScenerySection other = item as ScenerySection;
            if (other == null || other == this)
                return false;
            bool clashingName = NameMatchesWith(other.Title);
            bool clashingPath = PathMatchesWith(other.Local);
            bool isInClash = !IsDuplicateOf(item) && (clashingName || clashingPath);
            // CheckClashes clears these flags first, so after its loop they tell whether any item
            // clashed by name or by path.
            HasClashingName |= isInClash && clashingName;
            HasClashingPath |= isInClash && clashingPath;
            return isInClash;
        }

        /// <summary>
        /// Checking for clashing items in specified collection. Gets descriptions of found conflicts.
        /// </summary>
        private List<string> CheckClashes(List<IDocumentItem> addons)
        {
            List<string> clashingItems = new List<string>();
            HasClashingName = false;
            HasClashingPath = false;
            foreach (ScenerySection item in addons.OfType<ScenerySection>())
            {
                if (IsInClashWith(item))
                {
                    clashingItems.Add(item.GetNameAndFolderType());
                }
            }
            return clashingItems;
        }

        /// <summary>
        /// Title and folder type of this section, as LaunchAddon's "NameAndFolderType" format
        /// gives them.
        /// </summary>
        private string GetNameAndFolderType()
        {
            return Title + " (" + FolderOfOrigin.DisplayName + ")";
        }
    }
}
