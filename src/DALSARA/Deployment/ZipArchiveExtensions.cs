/*
 * Extends ZipArchive with an extraction that can overwrite existing files and rejects entries
 * whose paths would land outside the destination folder.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace DALSARA.Deployment
{
    public static class ZipArchiveExtensions
    {
        public static void ExtractToDirectory(this ZipArchive archive, string destinationDirectoryName, bool overwrite)
        {
            if (!overwrite)
            {
                // Without overwrite, the framework method is used, and it throws if a target file
                // already exists.
                archive.ExtractToDirectory(destinationDirectoryName);
                return;
            }
            string destinationPath = System.IO.Path.GetFullPath(destinationDirectoryName);
            // The trailing separator keeps the prefix check exact; without it, C:\out would also
            // match C:\out2\file.
            if (!destinationPath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                destinationPath += System.IO.Path.DirectorySeparatorChar;
            foreach (ZipArchiveEntry file in archive.Entries)
            {
                string completeFileName = System.IO.Path.GetFullPath(System.IO.Path.Combine(destinationPath, file.FullName));
                // An entry name such as ..\x resolves above the destination and fails this prefix
                // test.
                if (!completeFileName.StartsWith(destinationPath, StringComparison.OrdinalIgnoreCase))
                    throw new IOException($"Entry {file.FullName} is outside the target directory.");
                // Parent folders are created first, so both file entries and folder entries leave
                // their directory on disk.
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(completeFileName));
                if (file.Name == "")
                {// Assuming Empty for Directory
                    continue;
                }
                file.ExtractToFile(completeFileName, true);
            }
        }
    }
}
