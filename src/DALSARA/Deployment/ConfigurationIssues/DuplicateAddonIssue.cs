/*
 * Add-on issue that carries the document items listed as duplicates of its entry; ToString adds
 * nothing to the base.
 */
using System.Collections.Generic;
using DALSARA.Deployment.ConfigurationDocuments;

namespace DALSARA.Deployment.ConfigurationIssues
{
    public class DuplicateAddonIssue : AddonIssue
    {
        public List<IDocumentItem> DuplicateAddons { get; set; }
        public override string ToString() { return base.ToString(); }
    }
}
