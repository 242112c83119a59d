/*
 * Wraps a single System.Net.WebClient for talking to the content server: two version checks, a
 * credential check, and two file downloads. Download progress and completion are re-raised as this
 * class's ProgressChanged and FileDownloaded events, which carry this wrapper instead of the inner
 * client. Because one inner client is shared, its operations must run one at a time;
 * System.Net.WebClient throws NotSupportedException when a second request starts while one is
 * pending.
 */
using System;
using System.Net;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace DALSARA.Deployment
{
    public class WebClient
    {
        public event ProgressChangedEvent ProgressChanged;
        public event FileDownloadedEvent FileDownloaded;

        private System.Net.WebClient _webClient;
        public WebClient()
        {
            _webClient = new System.Net.WebClient();
            // Hooked once for the lifetime of the wrapper, so every completed file download raises
            // FileDownloaded.
            _webClient.DownloadFileCompleted += (sender, e) => FileDownloaded.Invoke(this);
        }

        /// <summary>
        /// Three-state result: true only when the body is exactly UP-TO-DATE (case-sensitive),
        /// false for any other body, and null when the request fails or is cancelled.
        /// </summary>
        public async Task<bool?> IsInstallerUpToDate()
        {
            var assemblyVersion = GetExecutingAssemblyVersion();
            try
            {
                // The version is sent in its four-part form, for example 1.2.0.0.
                var url = $"http://apc.example/version_check.aspx?file_name=lkpr_installer&version={assemblyVersion}";
                var result = await _webClient.DownloadStringTaskAsync(new Uri(url));
                return result.Equals("UP-TO-DATE");
            }
            catch (TaskCanceledException ex)
            {
                return null;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        public async Task<bool?> IsApcUpToDate()
        {
            var assemblyVersion = GetExecutingAssemblyVersion();
            try
            {
                var url = $"http://apc.example/version_check.aspx?file_name=lkpr_apc_data&version={assemblyVersion}";
                var result = await _webClient.DownloadStringTaskAsync(new Uri(url));
                return result.Equals("UP-TO-DATE");
            }
            catch (TaskCanceledException ex)
            {
                return null;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// The escape below matters because a '+' in a query string is decoded as a space.
        /// bool.Parse accepts True or False in any letter case and throws FormatException for any
        /// other body; network errors also propagate.
        /// </summary>
        public async Task<bool> EvaluateCredentials(string userName, string serial)
        {
            // escape '+' characters
            serial = serial.Replace("+", "%2B");
            string uri = "http://apc.example/authenticate.aspx?auth_id=" + userName + "&serial=" + serial;
            return bool.Parse(await _webClient.DownloadStringTaskAsync(new Uri(uri)));
        }

        public async Task DownloadInstallerUpdater()
        {
            // The relative target name resolves against the process's current directory.
            await _webClient.DownloadFileTaskAsync(new Uri( "http://apc.example/content.aspx?filename=installer_updater.zip"), "installer_updater.zip");
        }

        public async Task DownloadContentFileWithProgress(string fileName, string targetFolder, string authId, string serial)
        {
            // Path.Combine returns fileName alone when it is rooted, so an absolute fileName
            // ignores targetFolder.
            string downloadTarget = System.IO.Path.Combine(targetFolder, fileName) ??
                                    "";
            // escape '+' characters
            serial = serial.Replace("+", "%2B");
            // Subscribed once however many files this instance downloads.
            _webClient.DownloadProgressChanged -= OnDownloadProgressChanged;
            _webClient.DownloadProgressChanged += OnDownloadProgressChanged;
            string uri = "http://apc.example/content.aspx?filename=" + fileName + "&auth_id=" + authId + "&serial=" + serial;
            await _webClient.DownloadFileTaskAsync(new Uri(uri), downloadTarget);
        }

        private void OnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // ProgressPercentage runs from 0 to 100.
            ProgressChanged.Invoke(this, e.ProgressPercentage);
        }

        private Version GetExecutingAssemblyVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version;
        }
    }
}
