/*
 * Base for configuration issues that concern a single launch add-on entry.
 */
using DALSARA.Deployment.ConfigurationDocuments;

namespace DALSARA.Deployment.ConfigurationIssues
{
    public abstract class AddonIssue : ConfigurationIssue
    {
        public LaunchAddon Addon { get; set; }
    }
}
