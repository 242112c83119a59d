using System.Collections.Generic;
using System.Text;
using DALSARA.Deployment.ConfigurationIssues;

namespace DALSARA.Deployment.ConfigurationDocuments
{
    /// <summary>
    /// Collection of ConfigurationDocument instances
    /// </summary>
    public class ConfigurationDocumentCollection<T> : List<T> where T : ConfigurationDocument
    {
        /// <summary>
        /// Filled by the caller; only Items is created in the constructor, the issue sets start out
        /// null.
        /// </summary>
        public List<IDocumentItem> Items { get; set; }

        /// <summary>
        /// Collection of invalid items
        /// </summary>
        public HashSet <IDocumentItem> InvalidItems { get; set; }

        /// <summary>
        /// Collection of empty items
        /// </summary>
        public HashSet<IDocumentItem> EmptyItems { get; set; }

        /// <summary>
        /// Collection of clashing items
        /// </summary>
        public Dictionary<IDocumentItem, List<IDocumentItem>> ClashingItems { get; set; }

        /// <summary>
        /// Collection of duplicate items mapped by original source as key
        /// and by collection of duplicates as value
        /// </summary>
        public Dictionary<IDocumentItem, List<IDocumentItem>> DuplicateItems { get; set; }

        /// <summary>
        /// Not read or written by any code in this file.
        /// </summary>
        public List<ConfigurationIssue> Issues { get; set; }

        public ConfigurationDocumentCollection()
        {
            Items = new List<IDocumentItem>();
        }

        /// <summary>
        /// Gets whether configuration is valid
        /// </summary>
        public bool IsValid
        {
            // A null set makes its "?." comparison false, so IsValid stays false until all four
            // sets have been assigned, even when they would be empty.
            get { return InvalidItems?.Count < 1 && EmptyItems?.Count < 1 && ClashingItems?.Count < 1 && DuplicateItems?.Count < 1; }
        }

        /// <summary>
        /// Writes nothing when the collection holds no documents. Every document needs Folder set,
        /// or listing it throws.
        /// </summary>
        public void AddListToReport(StringBuilder reportBuilder, string listHeader)
        {
            if (Count < 1)
                return;
            if (!string.IsNullOrWhiteSpace(listHeader))
                reportBuilder.AppendLine(listHeader);
            foreach (var file in this)
            {
                reportBuilder.AppendLine($"[{file.Folder.Type}]: {file.FullName}");
            }
            if (IsValid)
                reportBuilder.AppendLine("All configuration items are valid.");
            else
                reportBuilder.AppendLine("Some issues found!");
            reportBuilder.AppendLine();
        }

        /// <summary>
        /// Each item compares itself against the whole list, including itself; the item classes
        /// skip self-comparison. Each item with an issue is then filed by the kind of its issue.
        /// </summary>
        public void Evaluate()
        {
            InvalidItems = new HashSet<IDocumentItem>();
            EmptyItems = new HashSet<IDocumentItem>();
            ClashingItems = new Dictionary<IDocumentItem, List<IDocumentItem>>();
            DuplicateItems = new Dictionary<IDocumentItem, List<IDocumentItem>>();
            foreach(var item in Items)
            {
                item.CheckIssues(Items);
            }
            foreach (var item in Items)
            {
                if (item.IssueTitle == null)
                    continue;
                List<IDocumentItem> others = Items.FindAll(other => other != item && other.IssueTitle == item.IssueTitle);
                if (item.IssueTitle.EndsWith("empty!"))
                    EmptyItems.Add(item);
                else if (item.IssueTitle.EndsWith("invalid!"))
                    InvalidItems.Add(item);
                else if (item.IssueTitle == "Duplicate addon!")
                    DuplicateItems[item] = others;
                else if (item.IssueTitle == "Clashing addon!")
                    ClashingItems[item] = others;
            }
        }

        /// <summary>
        /// Not called anywhere in this file. It returns null rather than an empty block when there
        /// is nothing to report. The underline and the closing line are as long as the title.
        /// </summary>
        private string GetIssues(HashSet<IDocumentItem> items, string title)
        {
            if (items == null || items.Count < 1)
                return null;
            StringBuilder builder = new StringBuilder();
            builder.AppendLine(title);
            builder.AppendLine(new string('-', title.Length));
            foreach (IDocumentItem item in items)
            {
                builder.Append(item.ToString());
            }
            builder.AppendLine(new string('=', title.Length));
            return builder.ToString();
        }
    }
}
