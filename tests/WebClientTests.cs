using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using ApcStandIn;
using DALSARA.Deployment;
using Xunit;
using WebClient = DALSARA.Deployment.WebClient;

namespace VelteNix.Installer.Tests
{
    /// <summary>
    /// The web client against the stand-in of the vendor's server, reached through the
    /// http_proxy setting.
    /// </summary>
    public class WebClientTests
    {
        [Fact]
        public async Task ClientChecksVersionsIsRefusedAndDownloadsWithProgress()
        {
            using (var temp = new TempFolder())
            {
                byte[] content = new byte[200000];
                new Random(1).NextBytes(content);
                File.WriteAllBytes(temp.Combine("lkpr_manual.zip"), content);
                // The server reports the client's own assembly version for the installer, so the
                // installer check is expected to say up to date.
                string clientVersion = typeof(WebClient).Assembly.GetName().Version.ToString();
                // Port 0 is passed in, and the real port is read from server.Port after Start so
                // the proxy and the restart can use it.
                var server = new ApcServer(0, new[] { "lkpr_installer=" + clientVersion, "lkpr_apc_data=99.0.0.0" }, temp.Path);
                server.Start();
                int port = server.Port;
                Environment.SetEnvironmentVariable("http_proxy", $"http://127.0.0.1:{port}");
                try
                {
                    var client = new WebClient();
                    var progress = new List<int>();
                    int downloaded = 0;
                    client.ProgressChanged += (sender, percentage) => progress.Add(percentage);
                    client.FileDownloaded += sender => downloaded++;
                    Directory.CreateDirectory(temp.Combine("download"));

                    Assert.True(await client.IsInstallerUpToDate());
                    Assert.False(await client.IsApcUpToDate());
                    Assert.False(await client.EvaluateCredentials("pilot@example.com", "AB+CD"));
                    await client.DownloadContentFileWithProgress("lkpr_manual.zip", temp.Combine("download"), "pilot@example.com", "AB+CD");

                    Assert.Equal(content, File.ReadAllBytes(temp.Combine("download", "lkpr_manual.zip")));
                    Assert.Equal(1, downloaded);
                    Assert.NotEmpty(progress);
                    // However many reports arrive, the last one must be 100.
                    Assert.Equal(100, progress[progress.Count - 1]);
                    // Any exception type is accepted for a file the server does not have.
                    await Assert.ThrowsAnyAsync<Exception>(() => client.DownloadContentFileWithProgress("missing.zip", temp.Combine("download"), "a", "b"));

                    server.Stop();
                    // With nothing listening, the check is expected to return null rather than
                    // false, so callers can tell unknown apart from outdated.
                    Assert.Null(await new WebClient().IsInstallerUpToDate());

                    // the proxy setting is read once: a newer installer is served on the same port
                    server = new ApcServer(port, new[] { "lkpr_installer=99.0.0.0" }, temp.Path);
                    server.Start();
                    Assert.False(await new WebClient().IsInstallerUpToDate());
                }
                finally
                {
                    server.Stop();
                    // Clearing the variable stops it from routing later tests to a closed port.
                    Environment.SetEnvironmentVariable("http_proxy", null);
                }
            }
        }

        [Fact]
        public async Task ContentCopyThatBreaksOffFails()
        {
            using (var temp = new TempFolder())
            {
                // The content throws IOException, but the test expects it to surface as
                // HttpRequestException.
                await Assert.ThrowsAsync<HttpRequestException>(() => new BrokenContent().ReadAsFileAsync(temp.Combine("part.zip"), true));
                // The ten bytes written before the break are expected to stay on disk.
                Assert.Equal(10, new FileInfo(temp.Combine("part.zip")).Length);
            }
        }

        /// <summary>
        /// Content whose connection is lost after the first ten bytes.
        /// </summary>
        private sealed class BrokenContent : HttpContent
        {
            protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
            {
                await stream.WriteAsync(new byte[10], 0, 10);
                throw new IOException("The connection was closed.");
            }

            /// <summary>
            /// Declaring 100 bytes while only 10 arrive makes the copy look cut short.
            /// </summary>
            protected override bool TryComputeLength(out long length)
            {
                length = 100;
                return true;
            }
        }
    }
}
