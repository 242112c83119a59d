/*
 * Common base of configuration problems, each carrying a flag that records whether it was fixed.
 */
namespace DALSARA.Deployment.ConfigurationIssues
{
    public abstract class ConfigurationIssue
    {
        public bool IsFixed { get; set; }
    }
}
