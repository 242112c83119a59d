/*
 * Add-on issue kind with no data of its own beyond the entry.
 */
namespace DALSARA.Deployment.ConfigurationIssues
{
    public class EmptyAddonIssue : AddonIssue
    {
        public override string ToString() { return base.ToString(); }
    }
}
