/*
 * Static helpers around System.IO.Compression for extracting archives, writing an embedded
 * resource to disk, and zipping a single file or a whole folder. Each method opens and disposes
 * its own archive or stream, so they share no state.
 */
using System.IO;
using System.IO.Compression;
using System.Reflection;

namespace DALSARA.Deployment
{
    public class ZipCreator
    {
        /// <summary>
        /// Throws if any extracted file already exists, unlike Unzip below, which overwrites.
        /// </summary>
        public static void ExtractToDirectory(string zipPath, string extractPath)
        {
            ZipFile.ExtractToDirectory(zipPath, extractPath);
        }
        /// <summary>
        /// used to write files embedded in the executing assembly
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="fileName"></param>
        public static void WriteResourceToFile(string resourceName, string fileName)
        {
            using (var resource = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                // A missing resource name produces no file and no error.
                if (resource == null)
                    return;
                // FileMode.Create truncates an existing file.
                using (var file = new FileStream(fileName, FileMode.Create, FileAccess.Write))
                {
                    resource.CopyTo(file);
                }
            }
        }

        public static void Unzip(string zipFileName, string destinationFolder)
        {
            using (ZipArchive archive = ZipFile.OpenRead(zipFileName))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    // Files are written straight into destinationFolder; folder entries have no
                    // file to write.
                    if (entry.Name == "")
                        continue;
                    // Entries with the same name in different archive folders collide here, and
                    // the last one extracted wins.
                    string destinationFilePath = System.IO.Path.Combine(destinationFolder, entry.Name);
                    entry.ExtractToFile(destinationFilePath, true);
                }
            }
        }

        /// <summary>
        /// The archive holds one entry named after the source file without its folders. Create mode
        /// needs a target path that does not exist yet.
        /// </summary>
        public static void CompressFile(string sourceFilePath, string targetFilePath) // Compress with path
        {
            string fileName = System.IO.Path.GetFileName(sourceFilePath);
            using (ZipArchive archive = ZipFile.Open(targetFilePath, ZipArchiveMode.Create))
            {
                archive.CreateEntryFromFile(sourceFilePath, fileName);
            }
        }

        // Compress full directory.
        public static void CompressFolder(string sourceFolderPath, string targetFileName, bool includeBaseDirectory)
        {
            // An existing archive is deleted first because CreateFromDirectory will not overwrite;
            // otherwise the target's parent folder is created if needed.
            if (File.Exists(targetFileName))
                File.Delete(targetFileName);
            else
            {
                string parentPath = System.IO.Path.GetDirectoryName(targetFileName);
                if (!string.IsNullOrEmpty(parentPath) && !Directory.Exists(parentPath)) // Create base directory.
                    Directory.CreateDirectory(parentPath);
            }
            // With includeBaseDirectory true, entries are prefixed by the source folder's own
            // name, for example Data\a.txt instead of a.txt.
            ZipFile.CreateFromDirectory(sourceFolderPath, targetFileName, CompressionLevel.Optimal, includeBaseDirectory);
        }
    }
}
