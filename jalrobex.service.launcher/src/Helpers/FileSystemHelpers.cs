/*
 * Recursively copies a directory tree, creating destination folders as needed and copying files
 * one level at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace jalrobex.service.launcher.Helpers
{
    public static class FileSystemHelpers
    {
        public static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs, bool overwrite)
        {
            var dir = new DirectoryInfo(sourceDirName);

            // A missing source throws before anything is created, so this failure leaves the
            // destination untouched.
            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " +sourceDirName);
            }

            DirectoryInfo[] dirs = dir.GetDirectories();

            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                string tempPath = Path.Combine(destDirName, file.Name);
                // With overwrite false, an existing file of the same name makes CopyTo throw,
                // which stops the copy part way.
                file.CopyTo(tempPath, overwrite);
            }

            if (copySubDirs)
            {
                // Each subfolder recurses with the same flags.
                foreach (DirectoryInfo subdir in dirs)
                {
                    string tempPath = Path.Combine(destDirName, subdir.Name);
                    DirectoryCopy(subdir.FullName, tempPath, copySubDirs, overwrite);
                }
            }
        }
    }
}
