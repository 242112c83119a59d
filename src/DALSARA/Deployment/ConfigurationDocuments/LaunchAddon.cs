using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace DALSARA.Deployment.ConfigurationDocuments
{
    /// <summary>
    /// This class represents [Launch.Addon] section in exe.xml file.
    /// </summary>
    public class LaunchAddon : IDocumentItem
    {
        #region IDocumentItem members
        /// <summary>
        /// Declared by the item interface; no shown code raises this event.
        /// </summary>
        public event IssuesCheckRequestedEvent IssuesCheckRequested;

        [XmlIgnore]
        public AddOnType Type { get; set; }
        /// <summary>
        /// whether current item is to be removed
        /// </summary>
        [XmlIgnore]
        public bool ToBeRemoved { get; set; }
        /// <summary>
        /// whether current item is to be disabled
        /// </summary>
        [XmlIgnore]
        public bool ToBeDisabled { get; set; }
        /// <summary>
        /// whether current item has clashing name
        /// </summary>
        [XmlIgnore]
        public bool HasClashingName { get; private set; }
        /// <summary>
        /// whether current item has clashing path
        /// </summary>
        [XmlIgnore]
        public bool HasClashingPath { get; private set; }
        /// <summary>
        /// whether current item is duplicate
        /// </summary>
        [XmlIgnore]
        public bool IsDuplicateItem { get; private set; }

        [XmlIgnore]
        public ConfigFolder FolderOfOrigin { get; set; }
        /// <summary>
        /// title of current issue or null if there is no issue
        /// </summary>
        [XmlIgnore]
        public string IssueTitle { get; set; }
        /// <summary>
        /// description of the issue in details
        /// </summary>
        [XmlIgnore]
        public string IssueDescription { get; set; }
        /// <summary>
        /// whether current issue is fixable
        /// </summary>
        [XmlIgnore]
        public bool IsFixable { get; set; }

        /// <summary>
        /// Reports at most one issue per call, checked in order: empty, invalid, duplicate, clash.
        /// The first match sets IssueTitle and stops, so a duplicate is never also reported as a
        /// clash. An earlier issue is cleared first, so a second call on a changed list reports
        /// only what it finds.
        /// </summary>
        public void CheckIssues(List<IDocumentItem> addons)
        {
            IssueTitle = null;
            IssueDescription = null;
            //Check emptiness of this addon
            if(IsEmpty())
            {
                // An empty addon gets a title but no description.
                IssueTitle = "This addon is empty!";
                return;
            }
            //Check validity of this addon
            if (!IsValid())
            {
                IssueTitle = "This addon is invalid!";
                IssueDescription = "Either name or path is empty!";
                return;
            }
            //check duplicates
            List<string> duplicates = CheckDuplicates(addons);
            // A duplicate found here returns before the clash check, so IsInClashWith never runs
            // for this addon and HasClashingName and HasClashingPath keep their earlier values.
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

        /// <summary>
        /// Does nothing while IsFixable is false; with IsFixable true it always throws.
        /// </summary>
        public void FixIssue()
        {
            if (!IsFixable)
                return;
            throw new Exception("Not yet implemented!");
        }
        #endregion

        /// <summary>
        /// Gets or sets name of LaunchAddon attribute
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Gets or sets disabled attribute of LaunchAddon
        /// </summary>
        public string Disabled { get; set; }
        /// <summary>
        /// Gets or sets value of ManualLoad attribute of LaunchAddon
        /// </summary>
        public string ManualLoad { get; set; }
        /// <summary>
        /// Gets or sets path of LaunchAddon attribute
        /// </summary>
        public string Path { get; set; }
        /// <summary>
        /// Gets or sets CommandLine attribute of LaunchAddon
        /// </summary>
        public string CommandLine { get; set; }

        /// <summary>
        /// Gets whether Name and Path attributes are both empty
        /// </summary>
        public bool IsEmpty()
        {
            // Whitespace-only counts as empty. An addon with exactly one of Name or Path set is
            // neither empty nor valid, so CheckIssues reports it as invalid.
            return string.IsNullOrWhiteSpace(Name) && string.IsNullOrWhiteSpace(Path);
        }

        /// <summary>
        /// Gets whether current instance has valid path
        /// </summary>        
        public bool IsExePathValid(string exeXmlFolder)
        {
            // The path is tried both as given (relative paths resolve against the process working
            // directory) and relative to exeXmlFolder; either file existing is enough. If Path is
            // already absolute, Path.Combine returns it unchanged and both checks test the same
            // file.
            if (string.IsNullOrWhiteSpace(Path))
                return false;
            string pathInExeXmlFolder = System.IO.Path.Combine(exeXmlFolder, Path);
            FileInfo launchPath = new FileInfo(Path);
            FileInfo launchPathInExeXmlFolder = new FileInfo(pathInExeXmlFolder);
            return launchPath.Exists || launchPathInExeXmlFolder.Exists;
        }

        /// <summary>
        /// Gets detailed description of present instance
        /// </summary>
        public override string ToString()
        {
            // Disabled is shown only when it equals "TRUE" ignoring case; any other text, or none,
            // shows nothing.
            string isDisabled = (string.IsNullOrWhiteSpace(Disabled) || !Disabled.ToUpper().Equals("TRUE"))
                ? null : " - [Disabled]";
            string launchPath = string.IsNullOrWhiteSpace(Path) ? null
                : $"{Environment.NewLine}Path: {Path}";
            string cmdLine = string.IsNullOrWhiteSpace(CommandLine) ? null
               : $"{Environment.NewLine}CommandLine: {CommandLine}";
            // FolderOfOrigin must be set before this is called, or it throws a
            // NullReferenceException. The result always ends with a newline, so several entries
            // can be appended one after another.
            StringBuilder sb = new StringBuilder($"Name: {Name} [from {FolderOfOrigin.Type}]{isDisabled}");
            sb.Append(launchPath);
            sb.Append(cmdLine);
            sb.AppendLine();
            return sb.ToString();
        }

        /// <summary>
        /// Only "Detail" and "NameAndFolderType" are accepted; any other format, including null,
        /// throws FormatException.
        /// </summary>
        public string ToString(string format)
        {
            switch (format)
            {
                case "Detail":
                    return ToString();
                case "NameAndFolderType":
                    return Name + " (" + FolderOfOrigin.DisplayName + ")";
                default:
                    throw new FormatException(" invalid format string " + format);
            }
        }

        /// <summary>
        /// Gets whether name attribute of present instance matches specified other name
        /// </summary>
        private bool NameMatchesWith(string otherName)
        {
            return StringsMatches(Name, otherName);
        }

        /// <summary>
        /// Gets whether disabled attribute of present instance matches specified other disabled
        /// </summary>
        private bool DisabledMatchesWith(string otherDisabled)
        {
            return StringsMatches(Disabled, otherDisabled);
        }

        /// <summary>
        /// Gets whether path attribute of present instance matches specified other path
        /// </summary>
        private bool PathMatchesWith(string otherPath)
        {
            return StringsMatches(Path, otherPath);
        }

        /// <summary>
        /// Gets whether command line attribute of present instance matches specified other command line
        /// </summary>
        private bool CommandLineMatchesWith(string otherCommandLine)
        {
            return StringsMatches(CommandLine, otherCommandLine);
        }

        /// <summary>
        /// Gets whether specified strings match regardless of case
        /// </summary>
        private bool StringsMatches(string stringOne, string stringTwo)
        {
            // Two nulls match, but null never matches an empty string, so a missing attribute and
            // an empty attribute are treated as different.
            if (stringOne == null && stringTwo == null)
                return true;
            if (stringOne == null || stringTwo == null)
                return false;
            // ToUpper uses the current culture, so the result can vary between machines whose
            // culture rules differ.
            return stringOne.ToUpper().Equals(stringTwo.ToUpper());
        }

        /// <summary>
        /// Gets whether Name and Path attributes are NOT empty
        /// </summary>
        private bool IsValid()
        {
            return !string.IsNullOrWhiteSpace(Name) && !string.IsNullOrWhiteSpace(Path);
        }

        /// <summary>
        /// Gets whether current LaunchAddon instance has all relevant parameters EQUALS to specified item
        /// This is the condition where launch addon configuration is considered duplicate.
        /// </summary>
        private bool IsDuplicateOf(IDocumentItem item)
        {
            // Uses reference equality, so only the same instance is skipped. A separate object
            // with equal values still counts as a duplicate.
            LaunchAddon other = item as LaunchAddon;
            if (other == null || other == this)
                return false;
            return NameMatchesWith(other.Name) &&
                DisabledMatchesWith(other.Disabled) &&
                    PathMatchesWith(other.Path) && CommandLineMatchesWith(other.CommandLine);
        }

        /// <summary>
        /// Checking for duplicate items in specified collection. Gets descriptions of found duplicates.
        /// </summary>
        private List<string> CheckDuplicates(List<IDocumentItem> addons)
        {
            List<string> duplicates = new List<string>();
            // The foreach casts every element to LaunchAddon, so the list must hold only
            // LaunchAddon items (or nulls); any other item type throws InvalidCastException.
            foreach (LaunchAddon item in addons)
            {
                if (item != null && IsDuplicateOf(item))
                {
                    duplicates.Add(item.ToString("NameAndFolderType"));
                }
            }
            return duplicates;
        }

        /// <summary>
        /// Gets whether Name or Path attribute of specifies item collide with this instance
        /// </summary>
        private bool IsInClashWith(IDocumentItem item)
        {
            LaunchAddon other = item as LaunchAddon;
            if (other == null || other == this)
                return false;
            bool clashingName = NameMatchesWith(other.Name);
            bool clashingPath = PathMatchesWith(other.Path);
            // Items that are exact duplicates are left out here because CheckDuplicates reports
            // them.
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
            foreach (LaunchAddon item in addons)
            {
                if (item != null && IsInClashWith(item))
                {
                    clashingItems.Add(item.ToString("NameAndFolderType"));
                }
            }
            return clashingItems;
        }
    }
}
