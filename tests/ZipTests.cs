/*
 * Checks ZipCreator and archive extraction against small folder trees built in a temporary folder.
 * The first test compresses a folder and a single file, then extracts them both keeping the tree
 * and flattened into one folder. It also shows how the boolean on CompressFolder affects entry
 * names. The second test builds archives by hand to check that extraction throws on an existing
 * file unless overwriting is allowed, creates folders that have no entry of their own, and rejects
 * entries whose path leads outside the target.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using DALSARA.Deployment;
using Xunit;

namespace VelteNix.Installer.Tests
{
    /// <summary>
    /// Zips.
    /// </summary>
    public class ZipTests
    {
        [Fact]
        public void ZipCreatorCompressesAndExtracts()
        {
            using (var temp = new TempFolder())
            {
                string a = temp.Write(Path.Combine("source", "a.txt"), "a");
                temp.Write(Path.Combine("source", "sub", "b.txt"), "b");
                Directory.CreateDirectory(temp.Combine("source", "empty"));
                string folderZip = temp.Combine("zips", "folder.zip");
                string fileZip = temp.Combine("file.zip");

                // With false, entries are expected to be named relative to the source folder, so
                // a.txt ends up directly under tree.
                ZipCreator.CompressFolder(temp.Combine("source"), folderZip, false);
                ZipCreator.CompressFile(a, fileZip);
                ZipCreator.ExtractToDirectory(folderZip, temp.Combine("tree"));
                Directory.CreateDirectory(temp.Combine("flat"));
                ZipCreator.Unzip(folderZip, temp.Combine("flat"));
                // fileZip also holds a.txt, and unzipping it into the same folder is expected not
                // to throw.
                ZipCreator.Unzip(fileZip, temp.Combine("flat"));
                // An unknown resource name is expected to write nothing and not throw.
                ZipCreator.WriteResourceToFile("missing.resource", temp.Combine("resource"));

                Assert.Equal("b", File.ReadAllText(temp.Combine("tree", "sub", "b.txt")));
                Assert.Equal("a", File.ReadAllText(temp.Combine("tree", "a.txt")));
                // Only top-level files are listed, which shows that Unzip drops folders. The names
                // are sorted because GetFiles gives no fixed order.
                Assert.Equal(new[] { "a.txt", "b.txt" }, Directory.GetFiles(temp.Combine("flat")).Select(Path.GetFileName).OrderBy(n => n));
                Assert.False(File.Exists(temp.Combine("resource")));
                // With true, the first entry is expected to carry the folder's own name, here
                // sub/b.txt, at the same path as the earlier archive.
                ZipCreator.CompressFolder(temp.Combine("tree", "sub"), folderZip, true);
                using (ZipArchive archive = ZipFile.OpenRead(folderZip))
                    Assert.Equal("sub/b.txt", archive.Entries[0].FullName);
            }
        }

        [Fact]
        public void ExtractionOverwritesOnlyWhenAskedAndStaysInsideTheFolder()
        {
            using (var temp = new TempFolder())
            {
                string zip = temp.Combine("data.zip");
                using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
                {
                    // The trailing slash makes this a directory entry.
                    archive.CreateEntry("folder/");
                    using (var writer = new StreamWriter(archive.CreateEntry("folder/a.txt").Open()))
                        writer.Write("new");
                    // No directory entry exists for unlisted, so extraction must create the folder
                    // itself.
                    archive.CreateEntry("unlisted/b.txt");
                }
                string target = temp.Combine("target");
                // The existing file makes the first extraction, without overwrite, throw.
                temp.Write(Path.Combine("target", "folder", "a.txt"), "old");

                using (ZipArchive archive = ZipFile.OpenRead(zip))
                {
                    Assert.Throws<IOException>(() => archive.ExtractToDirectory(target, false));
                    archive.ExtractToDirectory(target, true);
                }

                Assert.Equal("new", File.ReadAllText(Path.Combine(target, "folder", "a.txt")));
                Assert.True(File.Exists(Path.Combine(target, "unlisted", "b.txt")));
                using (ZipArchive archive = ZipFile.Open(temp.Combine("evil.zip"), ZipArchiveMode.Create))
                    archive.CreateEntry("../outside.txt");
                using (ZipArchive archive = ZipFile.OpenRead(temp.Combine("evil.zip")))
                    Assert.Throws<IOException>(() => archive.ExtractToDirectory(target, true));
                Assert.False(File.Exists(temp.Combine("outside.txt")));
            }
        }
    }
}
