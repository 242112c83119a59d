/*
 * Add-on issue that carries the document items that clash with its entry; ToString adds nothing.
 */
using System.Collections.Generic;
using DALSARA.Deployment.ConfigurationDocuments;

namespace DALSARA.Deployment.ConfigurationIssues
{
    public class ClashingAddonIssue : AddonIssue
    {
        public List<IDocumentItem> ClashingAddons { get; set; }
        public override string ToString() { return base.ToString(); }
    }
}
