/*
 * Delegate types for reporting a finished file download and a changed progress percentage.
 */
namespace DALSARA.Deployment
{
    public delegate void FileDownloadedEvent(object sender);


    public delegate void ProgressChangedEvent(object sender, int progressPercentage);
}
