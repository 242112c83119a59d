/*
 * Contract for one item of a configuration document. The item can carry an issue with a title and
 * description, and can fix it when it is fixable. It can be marked for removal or disabling, and
 * it raises IssuesCheckRequested to ask for a new check.
 */
using System.Collections.Generic;

namespace DALSARA.Deployment.ConfigurationDocuments
{
    public delegate void IssuesCheckRequestedEvent();

    public interface IDocumentItem
    {
        event IssuesCheckRequestedEvent IssuesCheckRequested;
        bool ToBeRemoved { get; set; }
        bool ToBeDisabled { get; set; }
        ConfigFolder FolderOfOrigin { get; set; }
        string IssueTitle { get; set; }
        string IssueDescription { get; set; }
        bool IsFixable { get; set; }

        void FixIssue();
        void CheckIssues(List<IDocumentItem> items);
    }
}
